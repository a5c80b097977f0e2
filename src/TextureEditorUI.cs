using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;

using static TextNoiseComputerGPU;

[UxmlElement]
public partial class TextureEditorUI : VisualElement, INoiseGetter, IToggleable
{
    /// <summary>
    /// The noise this texture is built from. OnNoiseUpdate is subscribed to it, shown or hidden,
    /// and must be unsubscribed before it is replaced.
    /// </summary>
    NoiseData _noiseData;


    Toggle _multiplyWNoise;
    public readonly TextureColorListField TextureColorFields;

    Button _noiseDataBtn;
    VisualElement _noisePreviewTarget;
    TextField _textureNameField;

    ComputeShader _textShader;
    ComputeBuffer _noiseDataBuffer;
    ComputeBuffer _noiseFiltersBuffer;
    ComputeBuffer _textColorFieldsBuffer;

    /// <summary>
    /// Always the right panel. Writes are ignored and only logged.
    /// </summary>
    public VisualElement Target
    {
        get => UIManager.RightPanel;
        set => Debug.LogWarning("Cannot be set");
    }
    public bool Visible { get; set; }
    public TexturePreview TexturePreview { get; private set; }

    public string TextureName 
    { 
        get => _textureNameField.value;
        set => _textureNameField.value = value;
    }

    #region Init
    public TextureEditorUI()
    {
        TextureColorFields = new() { text = "Colorinos" };

        TextureColorFields.OnTextureColorChanged += OnTextureUpdate;

        _noiseData = UIManager.CurrentNoiseData;
        
        _noiseData.OnValueChangedCallback += OnNoiseUpdate;

        BuildUI();

        // TexturePreview has to exist before OnNoiseUpdate runs, because that method forwards to
        // it.
        TexturePreview = new(_noiseData.GetNoiseDataStructs(), GetStruct());

        // The preview constructor already ran one noise update, so this second call computes the
        // same data again.
        OnNoiseUpdate(_noiseData.GetNoiseDataStructs());

        UIManager.TextureLoader.ReceiveTextureData += LoadTextureData;
    }
    public TextureEditorUI(NoiseData noiseData)
    {
        TextureColorFields = new() { text = "Colorinos" };

        _noiseData = noiseData;
        _noiseData.OnValueChangedCallback += OnNoiseUpdate;

        UIManager.CurrentNoiseData = noiseData;
        TextureColorFields.OnTextureColorChanged += OnTextureUpdate;

        BuildUI();

        TexturePreview = new(_noiseData.GetNoiseDataStructs(), GetStruct());

        OnNoiseUpdate(_noiseData.GetNoiseDataStructs());

        UIManager.TextureLoader.ReceiveTextureData += LoadTextureData;
    }

    private void BuildUI()
    {
        AddToClassList("noise-menu");

        Label title = new("Texture Editor");
        title.AddToClassList("title");
        Add(title);

        ScrollView wrapper = new();
        wrapper.AddToClassList("grow");
        Add(wrapper);

        _textureNameField = new("Texture Name") { value = "Texture Name"};

        wrapper.Add(_textureNameField);

        Foldout noiseDataFoldout = new() { text = "Noise Data" };
        wrapper.Add(noiseDataFoldout);

        _noisePreviewTarget = new();
        noiseDataFoldout.Add(_noisePreviewTarget);

        // The button text is set here and updated by GetNoise, which LoadTextureData also uses.
        _noiseDataBtn = new(() => _noiseData.Toggle()) { text = "Selected Noise: " + _noiseData.NoiseName };
        _noiseDataBtn.AddToClassList("grow");

        noiseDataFoldout.Add(_noiseDataBtn);

        Button loadNoiseBtn = new(() => UIManager.NoiseLoader.Toggle()) { text = "Load Noise" };
        loadNoiseBtn.AddToClassList("dark");

        noiseDataFoldout.Add(loadNoiseBtn);

        _multiplyWNoise = new() { text = "Multply with noise" };
        _multiplyWNoise.RegisterValueChangedCallback(evt =>
        {
            OnTextureUpdate();
        });
        wrapper.Add(_multiplyWNoise);

        wrapper.Add(TextureColorFields);

        // Bottom Div

        VisualElement bottomDiv = new();
        bottomDiv.AddToClassList("horizontal");
        bottomDiv.AddToClassList("grow");
        bottomDiv.AddToClassList("height-25");
        bottomDiv.AddToClassList("end");
        Add(bottomDiv);

        Button saveBtn = new() { text = "Save" };
        saveBtn.AddToClassList("grow");
        saveBtn.AddToClassList("dark");
        saveBtn.clicked += SaveTextureData;
        bottomDiv.Add(saveBtn);

        Button loadBtn = new() { text = "Load" };
        loadBtn.AddToClassList("grow");
        loadBtn.AddToClassList("dark");
        loadBtn.clicked += () => UIManager.TextureLoader.Toggle();
        bottomDiv.Add(loadBtn);

        Button pngBtn = new() { text = "Save PNG" };
        pngBtn.AddToClassList("grow");
        pngBtn.AddToClassList("dark");
        pngBtn.clicked += SaveToPng;
        bottomDiv.Add(pngBtn);
    }
#endregion

    /// <summary>
    /// Gets and Sets a new NoiseData object to be used, also updates UI and binds listeners
    /// </summary>
    /// <param name="noiseData"></param>
    public void GetNoise(NoiseData noiseData)
    {
        // Detaching the old noise first keeps its changes from reaching this editor after the
        // switch.
        if (_noiseData != null)
            _noiseData.OnValueChangedCallback -= OnNoiseUpdate;
        _noiseData = noiseData;
        _noiseDataBtn.text = "Selected noise: " + _noiseData.NoiseName;
        _noiseData.OnValueChangedCallback += OnNoiseUpdate;
        OnNoiseUpdate(_noiseData.GetNoiseDataStructs());

        UIManager.CurrentNoiseData = noiseData;
    }

    public void OnNoiseUpdate(NoiseDataContainer ndc)
    {
        // The depth is forced to 1 so the texture is computed as a single 2D slice.
        ndc.Data.Resolution.z = 1;
        TexturePreview.OnNoiseUpdate(ndc);
    }

    public void OnTextureUpdate()
    {
        TexturePreview.OnTextureUpdate(GetStruct());
    }

    /// <summary>
    /// Goes through all TextureColorFields and calls their GetStruct method for colors
    /// </summary>
    /// <returns>A list of all the colors used in the Editor</returns>
    private List<TextureColorStruct> GetTextureColorStructs()
    {
        List<TextureColorStruct> textureColorStructs = new();

        foreach (var textureColor in TextureColorFields.ItemList)
        {
            // Disabled colour fields are left out of both the preview and the saved data.
            if (textureColor.enabledSelf)
                textureColorStructs.Add( textureColor.GetStruct());
        }
        return textureColorStructs;
    }

    /// <summary>
    /// Gets all the texture data into a TextureDataS texture
    /// </summary>
    /// <returns>TextureDataS struct containing all the data</returns>
    public TextureDataS GetStruct()
    {
        return new()
        {
            Name = TextureName,
            NoiseName = _noiseData.NoiseName,
            MultiplyWNoise = _multiplyWNoise.value ? 1 : 0,
            TextColors = GetTextureColorStructs()
        };
    }

    private void SaveTextureData()
    {
        SaveLoadSystem.SaveTextureData(GetStruct());
    }

    /// <summary>
    /// Gets data from TextureDataS and adjusts the UI and preview accordingly
    /// </summary>
    /// <param name="textureData"></param>
    public void LoadTextureData(TextureDataS textureData)
    {
        // The default noise is not in Noises; any other name must still be there, or the indexer
        // throws. The noise is switched as a pick in the noise loader switches it.
        NoiseData noiseData = textureData.NoiseName == UIManager.DefaultNoiseData.NoiseName
            ? UIManager.DefaultNoiseData : UIManager.Instance.Noises[textureData.NoiseName];
        UIManager.Instance.GetNoise(noiseData);
        GetNoise(noiseData);
        TextureName = textureData.Name;
        _multiplyWNoise.value = textureData.MultiplyWNoise != 0;
        // The list is cleared before loading so colours from earlier entries are not mixed in.
        TextureColorFields.ItemList.Clear();

        foreach (var textureColor in textureData.TextColors)
        {
            TextureColorFields.AddItem(new TextureColorField(textureColor));
        }

        OnTextureUpdate();
    }


    /// <summary>
    /// Saves the normals and the colors of the texture as images
    /// </summary>
    private void SaveToPng()
    {
        float3[] normals = TexturePreview.GetNormals();
        // The image size comes from the noise resolution: x by y, or x by 1 for a 1D noise, whose
        // one row is all that is computed. The normals array must hold exactly width*height
        // entries for SetPixels to accept it.
        int height = _noiseData.Dimensions == 1 ? 1 : _noiseData.Resolution.y;
        Texture2D normalsTex = new Texture2D(_noiseData.Resolution.x, height, TextureFormat.RGB24, false, false);
        Color[] pixels = new Color[normals.Length];

        for (int i = 0; i < normals.Length; ++i)
        {
            var normal = normals[i];
            // Maps each normal component from [-1, 1] into the [0, 1] colour range. For example,
            // -1 becomes 0, 0 becomes 0.5 and 1 becomes 1.
            normal += 1;
            normal *= 0.5f;
            pixels[i] = new(normal.x, normal.y, normal.z, 1f);
        }
        normalsTex .SetPixels(pixels);
        normalsTex .Apply();

        SaveLoadSystem.SaveTexture(TextureName + "_normals", normalsTex);


        float3[] colors = TexturePreview.GetColorsArray();
        Texture2D result = new Texture2D(_noiseData.Resolution.x, height, TextureFormat.RGB24, false, false); 
        pixels = new Color[colors.Length];

        for(int i = 0; i < colors.Length; ++i)
        {
            var color = colors[i];
            // The computed colours are linear, so they are converted to gamma space before being
            // written to the RGB24 image.
            pixels[i] = new(Mathf.LinearToGammaSpace(color.x), Mathf.LinearToGammaSpace(color.y), Mathf.LinearToGammaSpace(color.z), 1); 
        }

        result.SetPixels(pixels);
        result.Apply();

        SaveLoadSystem.SaveTexture(TextureName, result);

    }

    public void Show()
    {
        Visible = true;

        // Swaps the globally current noise to this editor's noise, keeping the previous noise's
        // visibility.
        if (UIManager.CurrentNoiseData != _noiseData)
        {
            bool wasVisible = UIManager.CurrentNoiseData.Visible;

            UIManager.CurrentNoiseData.Hide();
            UIManager.CurrentNoiseData = _noiseData;

            if (wasVisible)
                _noiseData.Show();
        }

        UIManager.BenchmarkUI.Hide();

        _noiseData.NoisePreview.Target = _noisePreviewTarget;
        // The texture preview takes the left panel only when the noise editor is not shown there.
        TexturePreview.Target = UIManager.CurrentNoiseData.Visible ? null : UIManager.LeftPanel;
        Target.Clear();
        Target.Add(this);

        UIManager.NoiseLoader.Subscribe(this);
        MainButtons.TextureEditorBtn.SetActiveButton();
    }

    public void Hide()
    {
        Visible = false;

        UIManager.NoiseLoader.Unsubscribe(this);

        TexturePreview.Target = null;
        Target.Clear();
        MainButtons.TextureEditorBtn.SetInactiveButton();
        _noiseData.NoisePreview.Target = UIManager.CurrentNoiseData.Visible ? UIManager.RightPanel : null;
    }

    public bool Toggle()
    {
        if (Visible)
        {
            Hide();
            return false;
        }

        Show();
        return true;
    }

}
