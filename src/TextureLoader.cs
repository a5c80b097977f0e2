/*
 * Lists saved texture data files as buttons. BuildList reads every file name from SaveLoadSystem,
 * loads each entry into TextureDataDict and builds a row for it. A row's main button sends its
 * entry through ReceiveTextureData and closes the loader. Its delete button removes the entry from
 * the dictionary, from storage and from the list. Target must be set before Show, Hide or Toggle,
 * because they use it without a null check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class TextureLoader : VisualElement, IToggleable
{
    public Dictionary<string, TextureDataS> TextureDataDict { get; private set; }
    VisualElement _target;
    public Action<TextureDataS> ReceiveTextureData;
    ScrollView _textureListField;

    public VisualElement Target 
    { 
        get => _target; 
        set => _target = value;
    }
    public bool Visible {  get; set; }

    #region Init
    public TextureLoader() 
    {
        TextureDataDict = new();

        AddToClassList("center-screen");

        BuildUI();
        BuildList();
    }

    private void BuildList()
    {
        _textureListField.Clear();

        // SortedSet puts the rows in alphabetical order and drops duplicate names.
        foreach (var fileName in new SortedSet<string>(SaveLoadSystem.GetTextureDataFileNames()))
        {
            // The indexer overwrites existing keys, so rebuilding on each Show does not throw on
            // names that were already loaded.
            TextureDataDict[fileName] = SaveLoadSystem.LoadTextureData(fileName);
            var element = BuildTextButton(TextureDataDict[fileName]);
            _textureListField.Add(element);
        }
    }

    private VisualElement BuildTextButton(TextureDataS txd)
    {
        VisualElement ldElement = new();
        ldElement.AddToClassList("horizontal");

        // The lambda captures the struct given at build time, and that is the value sent to
        // listeners.
        Button button = new(() => {
            ReceiveTextureData?.Invoke(txd);
            Hide();
        })
        { text = txd.Name };
        button.AddToClassList("w-max");
        button.AddToClassList("grow");
        ldElement.Add(button);

        Button deleteBtn = new(() => { 
            TextureDataDict.Remove(txd.Name);
            SaveLoadSystem.DeleteTextureDataFile(txd.Name); 
            _textureListField.Remove(ldElement); 
        }) { text = "🗑️" };
        
        deleteBtn.AddToClassList("close-button");
        ldElement.Add(deleteBtn);

        return ldElement;
    }

    private void BuildUI()
    {
        VisualElement title = new();
        title.AddToClassList("title");
        title.AddToClassList("horizontal");

        Label tLabel = new("Load Noises");
        tLabel.AddToClassList("grow");

        // Closing removes the element directly without calling Hide, so Visible is not updated
        // here.
        Button closeButton = new(() => parent.Remove(this)) { text = "✖" };
        closeButton.AddToClassList("close-button");

        title.Add(tLabel);
        title.Add(closeButton);

        Add(title);

        _textureListField = new();
        _textureListField.AddToClassList("grow");
        Add(_textureListField);
    }

    #endregion
    public void Show()
    {
        BuildList(); //Refresh Names

        if (!_target.Contains(this))
            _target.Add(this);

        Visible = true;
    }

    public void Hide()
    {
        if (_target.Contains(this))
            _target.Remove(this);

        Visible = false;
    }

    public bool Toggle()
    {
        // Visible is recomputed from whether the element is really attached, which covers closing
        // through the close button.
        Visible = _target.Contains(this);

        if (Visible)
        {
            Hide();
            return false;
        }
        Show();
        return true;
    }
}
