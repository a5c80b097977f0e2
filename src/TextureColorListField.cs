/*
 * Keeps an ordered list of TextureColorField bands whose min values stay ascending. On each
 * change, whether it comes from the list or from any band, it re-chains each band's min-value
 * bounds to its neighbors, runs the base list handling and then raises OnTextureColorChanged.
 */
using System;
using UnityEngine.UIElements;
using Unity.Mathematics;
using Unity.Properties;
using UnityEngine;
using Random = UnityEngine.Random;
using Unity.Collections;
using UnityEngine.Rendering;

[UxmlElement]
public partial class TextureColorListField : CustomListField<TextureColorField>
{
    public event Action OnTextureColorChanged;
    
    public TextureColorListField()
    {
        BuildUI();
        // Starts with two bands, whose min values are 0 and 0.1.
        AddItem();
        AddItem();
    }
    protected override void OnValueChanged()
    {
        UpdateMinMaxMinValues();
        base.OnValueChanged();
        OnTextureColorChanged?.Invoke();
    }

    protected override void AddItem()
    {
        // New bands are spaced by 0.1 per existing band, so a third band starts at 0.2.
        var item = new TextureColorField(ItemList.Count * 0.1f);
        item.OnValueChanged += OnChildValueChanged;
        ItemList.Add(item);
        OnValueChanged();
    }
    
    /// <summary>
    /// Subscribes an existing field the same way AddItem subscribes a new one.
    /// </summary>
    public void AddItem(TextureColorField item)
    {
        item.OnValueChanged += OnChildValueChanged;
        ItemList.Add(item);
        OnValueChanged();
    }

    public void UpdateMinMaxMinValues()
    {
        int count = ItemList.Count;
        if (count == 0)
            return;

        // The first band is pinned to min value 0 and the last band may reach 1. With min values
        // 0, 0.3 and 0.6, band 0 gets range 0..0.3, band 1 gets 0..0.6 and band 2 gets 0.3..1.
        ItemList[0].MinMinValue = 0;
        ItemList[0].MinValue = 0;
        ItemList[count - 1].MaxMinValue = 1;

        for (int i = 0; i < count - 1; i++)
        {
            ItemList[i].MaxMinValue = ItemList[i + 1].MinValue;
            ItemList[i + 1].MinMinValue = ItemList[i].MinValue;
        }
    }
    
    void OnChildValueChanged(TextureColorStruct textureColor) => OnValueChanged();
}
