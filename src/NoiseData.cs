/*
 * A UI Toolkit element that edits one noise definition: seed, dimension count, resolution, the
 * inherited pre- and post-process settings, and two lists of filters, noise and domain warp. Every
 * edit ends in MarkDirty, which snapshots the settings into a NoiseDataContainer, drops disabled
 * filters, and raises OnValueChangedCallback; both constructors wire that event to their own
 * NoisePreview. A dirty flag adds an asterisk to the title until SaveNoise or LoadFromStruct
 * clears it. LoadFromStruct empties the element and rebuilds the whole UI from the container.
 * Show, Hide and Toggle move the element in and out of its target panel and hand the right panel
 * to the preview.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;
using static UnityEngine.Mesh;

[UxmlElement]
public partial class NoiseData : NoiseUIBase, IToggleable, IDisposable
{
    private VisualElement _target;
    public VisualElement Target
    {
        get => _target;
        set => _target = value;
    }

    public bool Visible { get; set; }

    [Min(0)] public int Seed;

    public string NoiseName = "Default";

    [Range(1, 4)]
    private int _dimensions = 2;

    public int Dimensions
    {
        get => _dimensions;
        set
        {
            // Clamps to 1..4 and pushes the result into the slider, so _dimensionsField must
            // already exist; the slider's own change callback then re-applies Resolution.
            _dimensions = math.clamp(value, 1, 4);
            _dimensionsField.value = _dimensions;
        }
    }

    private Label _title;
    private TextField _noiseNameField;

    private Foldout _basicFoldout;
    SliderInt _dimensionsField;
    Toggle _squareResolution;

    private VisualElement _resolutionField;

    public VisualElement _bottomButtons;

    public event Action<NoiseDataContainer> OnValueChangedCallback;
    
    private int4 _resolution = int4.zero + 128;

    public int4 Resolution
    {
        get => _resolution;
        set
        {
            // Caps the cell count per axis, using at most three axes. Traced: 1 dimension gives
            // 33553920 - 1 = 33553919; 2 gives truncated sqrt 5792 - 1 = 5791; 3 or 4 gives
            // truncated cube root 322 - 1 = 321.
            int maxRes = (int)math.pow(33553920f, 1f / math.min(Dimensions, 3)) - 1;
            _resolution.x = math.clamp(value.x, 1, maxRes);
            _resolution.y = math.clamp(value.y, 1, maxRes);
            _resolution.z = math.clamp(value.z, 1, maxRes);
            // The setter always forces w to 1. Only the four-dimension field writes w, and it
            // writes _resolution directly.
            _resolution.w = 1;

            // Rebuilds the resolution field so it shows the clamped values, then pushes a preview
            // update and sets the dirty mark.
            OnUpdateDimensions();
            MarkDirty();
        }
    }

    [Header("NoiseFilters")]
    public List<NoiseFilter> NoiseFilters = new();

    [Header("DomainWarpFilters")]
    public List<NoiseFilter> DWFilters = new();

    public NoisePreview NoisePreview { get; private set; }

    /// <summary>
    /// Set by MarkDirty unless previewOnly is passed; cleared by SaveNoise and LoadFromStruct. It
    /// only drives the title asterisk.
    /// </summary>
    bool _isDirty = false;

    /// <summary>
    /// Builds a default noise with one filter. MarkDirty(true) sends the first preview without
    /// flagging unsaved changes.
    /// </summary>
    public NoiseData()
    {
        NoisePreview = new();
        OnValueChangedCallback += NoisePreview.OnNoiseUpdate;

        NoiseFilters.Add(new NoiseFilter(this));

        BuildUI();
        MarkDirty(true);

        _target = UIManager.LeftPanel;
    }

    /// <summary>
    /// LoadFromStruct builds the UI itself, so this constructor does not call BuildUI.
    /// </summary>
    public NoiseData(NoiseDataContainer ndc, string name)
    {
        NoisePreview = new();
        OnValueChangedCallback += NoisePreview.OnNoiseUpdate;

        LoadFromStruct(ndc, name);

        _target = UIManager.LeftPanel;
    }

    public void MarkDirty(bool previewOnly = false)
    {
        // The snapshot's filter lists parallel NoiseFilters and DWFilters, and they still include
        // disabled filters. The loops below take those out.
        var ndc = GetNoiseDataStructs();


        // id is the index in the shrinking snapshot list. For filters [on, off, on]: i=0 gives id
        // 1; i=1 removes at 1 and id stays 1; i=2 checks the third filter, which now sits at index
        // 1.
        int id = 0;
        for (int i = 0; i < NoiseFilters.Count; i++)
        {
            if (!NoiseFilters[i].enabledSelf)
            {
                ndc.Data.NoiseFiltersCount--;
                ndc.NoiseFilters.RemoveAt(id);
                id--;
            }
            id++;
        }

        id = 0;
        for (int i = 0; i < DWFilters.Count; i++)
        {
            if (!DWFilters[i].enabledSelf)
            {
                ndc.Data.DWFiltersCount--;
                ndc.DWFilters.RemoveAt(id);
                id--;
            }
            id++;
        }

        // Listeners get every change, even when the data is already dirty or the call is
        // preview-only. Only the flag and title update below are skipped.
        OnValueChangedCallback?.Invoke(ndc);

        if (_isDirty || previewOnly)
            return;

        _isDirty = true;

        if (_title != null)
            _title.text = "Noise Editor: " + NoiseName + "*";
    }

    protected void BuildUI()
    {
        // Order matters here. _squareResolution and _preProcessContainer must be in the foldout
        // before OnUpdateDimensions runs, because the resolution field reads the toggle and is
        // inserted relative to the foldout's children.
        AddToClassList("noise-menu");

        _title = new Label("Noise Editor: " + NoiseName).AddClass("title");
        Add(_title);

        ScrollView scrollView = new ScrollView { }.AddClass("noise-data-body");
        Add(scrollView);

        {
            _noiseNameField = new TextField("Noise Name") { value = NoiseName };
            _noiseNameField.RegisterValueChangedCallback((evt) =>
            {
                NoiseName = evt.newValue;
                // Without this call the name change would not reach the preview or the title.
                MarkDirty();
            });
            scrollView.Add(_noiseNameField);

            _basicFoldout = new Foldout() { text = "Basic Settings", value = true };
            scrollView.Add(_basicFoldout);

            _dimensionsField = new SliderInt("Dimensions") { value = Dimensions, lowValue = 1, highValue = 4, showInputField = true };
            _dimensionsField.RegisterValueChangedCallback((evt) =>
            {
                // The backing field is written directly so that the Dimensions setter is not
                // re-entered, since it would write the slider again.
                _dimensions = evt.newValue;

                // Set again through Resolution, so the cap of the new dimension count applies; the
                // setter rebuilds the fields and marks the data dirty.
                Resolution = _resolution;
            });
            _basicFoldout.Add(_dimensionsField);

            var seedField = new IntegerField("Seed") { value = Seed };
            seedField.RegisterValueChangedCallback((evt) =>
            {
                // A negative seed is stored as 0, and the field is corrected without raising a
                // second change event.
                int clamped = Math.Max(0, evt.newValue);

                Seed = clamped;
                seedField.SetValueWithoutNotify(clamped);

                MarkDirty();
            });
            _basicFoldout.Add(seedField);

            _squareResolution = new Toggle("Regular Length (Square, Cube, Hiper-Cube");
             _squareResolution.RegisterValueChangedCallback((evt) =>
            {
                OnUpdateDimensions();
                MarkDirty();
            });
            _basicFoldout.Add(_squareResolution);

            _basicFoldout.Add(_preProcessContainer);
            OnUpdateDimensions();

            var noiseFilters = new NoiseFilterListField(this, NoiseFilters) { text = "Noise Filters" };
            scrollView.Add(noiseFilters);

            var dwFilters = new NoiseFilterListField(this, DWFilters) { text = "Domain Warp Filters" };
            scrollView.Add(dwFilters);

            BuildPostProcess();
            scrollView.Add(_postProcessContainer);
        }

        _bottomButtons = new();
        _bottomButtons.AddToClassList("horizontal");
        _bottomButtons.AddToClassList("grow");
        _bottomButtons.AddToClassList("height-25");
        _bottomButtons.AddToClassList("end");
        Add(_bottomButtons);

        var saveButton = new Button { text = "Save" }.AddClass("grow").AddClass("dark");
        saveButton.clicked += SaveNoise;
        _bottomButtons.Add(saveButton);

        var loadButton = new Button { text = "Load" }.AddClass("grow").AddClass("dark");
        loadButton.clicked += () => UIManager.NoiseLoader.Toggle();
        _bottomButtons.Add(loadButton);

        var reloadButton = new Button { text = "Reload from file" }.AddClass("grow").AddClass("dark");
        reloadButton.clicked += ReloadNoiseFromFile;
        _bottomButtons.Add(reloadButton);
    }
    public void OnUpdateDimensions()
    {
        // Removes the old resolution field, if any, because its type depends on the dimension
        // count and the square toggle.
        if (_basicFoldout.contentContainer.Contains(_resolutionField))
            _basicFoldout.Remove(_resolutionField);

        _resolutionField = GetResolutionField();
        // Index 3 places the field after the slider, the seed and the toggle, and ahead of the
        // pre-process container.
        _basicFoldout.Insert(3, _resolutionField);

        // The pre-process block and every filter are rebuilt for the current dimension count.
        BuildPreProcess(Dimensions);

        foreach (var filter in NoiseFilters)
            filter.OnUpdateDimensions();

        foreach (var filter in DWFilters)
            filter.OnUpdateDimensions();
    }

    VisualElement GetResolutionField()
    {
        // Same cap as in the Resolution setter. For example, two dimensions give a slider maximum
        // of 5791.
        int maxRes = (int)math.pow(33553920f, 1f / math.min(Dimensions, 3)) - 1;

        if (_squareResolution.value == true)
        {
            SliderInt field = new("Resolution") { showInputField = true, lowValue = 1, highValue = maxRes };
            field.SetValueWithoutNotify(Resolution.x);

            // Turning square mode on immediately collapses y and z to x, so the stored data
            // matches the single slider.
            _resolution = new int4(Resolution.x, Resolution.x, Resolution.x, 1);
            field.RegisterValueChangedCallback((evt) =>
            {
                _resolution = new int4(evt.newValue, evt.newValue, evt.newValue, 1);

                MarkDirty();
            });
            return field;
        }

        // These callbacks write _resolution directly rather than through the Resolution setter, so
        // typing does not rebuild the field that is being edited.
        switch (Dimensions)
        {
            case 1:
                IntegerField field1 = new("Resolution") { value = Resolution.x };
                field1.RegisterValueChangedCallback((evt) =>
                {
                    // IntegerField has no bounds of its own, so its input is clamped here to
                    // 1..maxRes.
                    var newValue = Math.Clamp(evt.newValue, 1, maxRes);
                    _resolution = new int4(newValue, Resolution.y, Resolution.z, 1);
                    MarkDirty();
                });
                return field1;
            case 2:
                Int2Field field2 = new("Resolution") { value = Resolution.xy, MinValue = 1, MaxValue = maxRes};
                field2.RegisterValueChangedCallback((evt) =>
                {
                    // Keeps the existing z and sets w to 1.
                    _resolution = new int4(evt.newValue, Resolution.z, 1);
                    MarkDirty();
                });
                return field2;
            case 3:
                Int3Field field3 = new("Resolution") { value = Resolution.xyz, MinValue = 1, MaxValue = maxRes };
                field3.RegisterValueChangedCallback((evt) =>
                {
                    _resolution = new int4(evt.newValue, 1);
                    MarkDirty();
                });
                return field3;
            case 4:
                Int4Field field4 = new("Resolution") { value = Resolution, MinValue = 1, MaxValue = maxRes};
                field4.RegisterValueChangedCallback((evt) =>
                {
                    _resolution = evt.newValue;
                    MarkDirty();
                });
                return field4;
        }

        // Reached for any dimension count outside 1..4; no field is created then.
        return null;
    }

    /// <summary>
    /// Hook from the base class, so edits to the inherited scale, offset and post-process settings
    /// also reach the preview and the dirty mark.
    /// </summary>
    protected override void OnValueChanged()
    {
        MarkDirty();
    }

    public void LoadFromStruct(NoiseDataContainer ndc, string name)
    {
        // Removes every child element; BuildUI at the end recreates the whole UI around the loaded
        // values.
        Clear();
        
        NoiseName = name;
        var data = ndc.Data;

        // Assigns the backing fields directly, so the clamps in the Dimensions and Resolution
        // setters are not applied to loaded data.
        _dimensions = (int)data.Dimensions;
        // Only xyz is stored in the container, so w comes back as 1.
        _resolution = new int4((int3)data.Resolution, 1);
        Seed = (int)data.Seed;

        Scale = data.Scale;
        Offset = data.Offset;

        // Bit layout of RidgeInvPowNorm: bit 0 ridged, bit 1 invert, bit 2 power function, bit 3
        // normalize to 0..1.
        Ridged = (data.RidgeInvPowNorm & (1 << 0)) != 0;
        Invert = (data.RidgeInvPowNorm & (1 << 1)) != 0;
        UsePowerFunction = (data.RidgeInvPowNorm & (1 << 2)) != 0;
        Normalize01 = (data.RidgeInvPowNorm & (1 << 3)) != 0;
        PowAmount = data.PowAmount;

        NoiseFilters.Clear();
        // Each filter is rebuilt from its stored struct and owned by this noise.
        foreach (var filter in ndc.NoiseFilters)
            NoiseFilters.Add(new NoiseFilter(this, filter));

        DWFilters.Clear();
        foreach (var filter in ndc.DWFilters)
            DWFilters.Add(new NoiseFilter(this, filter));

        // The setters above marked the data dirty; a fresh load starts clean.
        _isDirty = false;
        BuildUI();
        MarkDirty(true);
    }

    /// <summary>
    /// The counts taken here include disabled filters. MarkDirty lowers them after it removes those
    /// filters from its copy.
    /// </summary>
    public NoiseDataContainer GetNoiseDataStructs()
    {
        var ndc = new NoiseDataContainer();

        ndc.Data = new()
        {
            Dimensions = (uint)_dimensions,
            Resolution = (uint3)_resolution.xyz,
            Seed = (uint)Seed,

            Scale = Scale,
            Offset = Offset,

            NoiseFiltersCount = (uint)NoiseFilters.Count,
            DWFiltersCount = (uint)DWFilters.Count,
            RidgeInvPowNorm = GetPostProcessCombinedBools(),
            PowAmount = PowAmount
        };

        var nfsList = new List<NoiseFilterS>();
        foreach (var filter in NoiseFilters)
            nfsList.Add(filter.GetNoiseFilterStruct());

        var dwfsList = new List<NoiseFilterS>();
        foreach (var filter in DWFilters)
            dwfsList.Add(filter.GetNoiseFilterStruct());

        ndc.NoiseFilters = nfsList;
        ndc.DWFilters = dwfsList;

        return ndc;
    }

    public void SaveNoise()
    {
        // The default name is never saved under its own name; it is swapped for a placeholder, and
        // the name field is updated without firing its callback.
        if (NoiseName == "Default")
        {
            NoiseName = "UnnamedNoiseWompWomp";

            _noiseNameField.SetValueWithoutNotify(NoiseName);
        }

        _isDirty = false;
        _title.text = "Noise Editor: " + NoiseName;

        var ndc = GetNoiseDataStructs();
        SaveLoadSystem.SaveNoiseData(NoiseName, ndc);

        // The saved noise is listed in the loader at once, as after a restart. Building it binds
        // the shared preview material, so this noise binds it again.
        var noises = UIManager.Instance.Noises;
        // If a different instance, or none, is registered under this name, the listed one is
        // disposed and replaced by a new instance built from the saved container.
        if (!noises.TryGetValue(NoiseName, out var listed) || listed != this)
        {
            listed?.Dispose();
            noises[NoiseName] = new NoiseData(ndc, NoiseName);
            MarkDirty(true);
        }
    }

    public void Show()
    {
        Visible = true;
        // The target panel holds only this editor, so any other content is cleared first.
        _target.Clear();
        _target.Add(this);

        MainButtons.NoiseEditorBtn.SetActiveButton();

        // The preview takes the right panel only when nothing else is in it.
        if (UIManager.RightPanel.childCount == 0)
            NoisePreview.Target = UIManager.RightPanel;
    }

    public void Hide()
    {
        Visible = false;
        if (_target.Contains(this))
            _target.Remove(this);

        // The right panel is released only if this preview holds it.
        if (NoisePreview.Target == UIManager.RightPanel)
            NoisePreview.Target = null;

        // When the texture editor occupies the right panel, its preview moves to the left panel
        // that this editor has just left.
        if (UIManager.RightPanel.Contains(UIManager.TextureEditorUI))
            UIManager.TextureEditorUI.TexturePreview.Target = UIManager.LeftPanel;

        MainButtons.NoiseEditorBtn.SetInactiveButton();
    }

    public bool Toggle()
    {
        // Visibility is recomputed from the panel itself rather than trusted from the Visible
        // flag. The return value is the new state.
        Visible = _target.Contains(this);

        if (Visible)
        {
            Hide();
            return false;
        }

        Show();
        return true;
    }

    private void ReloadNoiseFromFile()
    {
        NoiseDataContainer ndc;

        // A noise with no file (such as the default before it is saved) is rebuilt as a fresh
        // default; the temporary instance's preview is disposed straight away.
        if (Array.IndexOf(SaveLoadSystem.GetNoiseDataFileNames(), NoiseName) >= 0)
        {
            // The current name is matched exactly against the saved file names, and LoadFromStruct
            // keeps that name.
            ndc = SaveLoadSystem.LoadNoiseData(NoiseName);
        }
        else
        {
            var ndata = new NoiseData();
            ndc = ndata.GetNoiseDataStructs();
            ndata.Dispose();
        }

        LoadFromStruct(ndc, NoiseName);
    }

    /// <summary>
    /// Releases only the preview. The element itself and its filters stay wherever they are
    /// attached.
    /// </summary>
    public void Dispose()
    {
        NoisePreview?.Dispose();
    }
    private void OnDestroy() => Dispose();
    private void OnDisable() => Dispose();
}
