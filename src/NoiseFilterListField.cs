/*
 * Shows a NoiseData's noise filters as a CustomListField. New filters are created from that
 * NoiseData, and each OnValueChanged after construction marks it dirty with MarkDirty(false).
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class NoiseFilterListField : CustomListField<NoiseFilter>
{
    public NoiseData NoiseData;

    public NoiseFilterListField()
    {
        Debug.LogWarning("Never call this");
    }

    public NoiseFilterListField(NoiseData nd, List<NoiseFilter> nfs )
    {
        NoiseData = nd;
        ItemList = nfs;
        BuildUI();
        // Builds the rows only; the noise data is marked dirty on later edits.
        base.OnValueChanged();
    }

    protected override void AddItem()
    {
        // New filters are built from NoiseData, so it must be set first; the two-argument
        // constructor sets it.
        var nf = new NoiseFilter(NoiseData);
        ItemList.Add(nf);
        OnValueChanged();
    }

    protected override void OnValueChanged()
    {
        base.OnValueChanged();
        NoiseData.MarkDirty(false);
    }
}
