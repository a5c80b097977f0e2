/*
 * Builds a UI Toolkit panel for editing one noise filter's settings and converts those settings to
 * and from the NoiseFilterS struct that the compute code consumes. The constructors that take a
 * NoiseData build the panel, one of them after loading values from an existing struct. Every
 * control's callback writes its field and then calls NoiseData.MarkDirty. The cellular foldout
 * stays in the panel only while the noise type is Cell. Show, Hide and Toggle switch the element's
 * display between Flex and None.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class NoiseFilter : NoiseUIBase, IToggleable
{
    /// <summary>
    /// Not used: Show, Hide and Toggle change this filter's own display style.
    /// </summary>
    public VisualElement Target { get; set; }
    public bool Visible { get; set; } = true;
    public NoiseData NoiseData { get; private set; }
    public ENoiseApplication ApplicationType;
    public ENoiseType NoiseType;
    [Header("Celular Only")]
    public ECellReturnType CellReturnType = ECellReturnType.Distance1;
    [Range(0, 2)] public float Jitter = 1f;
    [Header("Variables")]
    [Min(0)] public int Seed;
    [Range(0f, 1f)] public float Amplitude = 1f;
    [Range(0.001f, 100f)] public float Frequency = 1f;
    [Header("FBM Settings")]
    [Range(1, 24)] public int Octaves = 4;
    [Range(0f, 1f)] public float Persistance = 0.5f;
    [Range(0.01f, 100)] public float Lacunarity = 2f;
    
    VisualElement _mainVarContainer;
    VisualElement _cellularContainer;
    VisualElement _basicContainer;
    VisualElement _fbmContainer;
    public EnumField ApplicationTypeField;

    /// <summary>
    /// Only reached through UxmlSerializedData.CreateInstance; it sets no NoiseData and builds no
    /// controls.
    /// </summary>
    public NoiseFilter()
    {
        Debug.LogWarning("Not to be called!");
    }

    public NoiseFilter(NoiseData nd)
    {
        NoiseData = nd;
        BuildUI();
    }

    public NoiseFilter(NoiseData nd, NoiseFilterS nfs)
    {
        NoiseData = nd;
        // Values are loaded before BuildUI so the controls start from them, and so the cellular
        // foldout is added when the loaded type is Cell.
        LoadFromStruct(nfs);
        BuildUI();
    }

    void BuildUI()
    {
        AddToClassList("filter-menu");
        _mainVarContainer = new Foldout{text = "Type Variables"};
        _cellularContainer = new Foldout{text = "Cellular Variables"};
        _basicContainer = new Foldout{text = "Basic variables"};
        _fbmContainer = new Foldout{text = "FBM Variables"};
        Add(_mainVarContainer); 
        if(NoiseType == ENoiseType.Cell) Add(_cellularContainer);
        Add(_basicContainer); 
        Add(_fbmContainer);
        Add(_postProcessContainer);
        
        ApplicationTypeField = new EnumField("Add/Multiply", ApplicationType);
        ApplicationTypeField.RegisterValueChangedCallback(evt =>
        {
            ApplicationType = (ENoiseApplication)evt.newValue;
            NoiseData.MarkDirty();
        }); 
        _mainVarContainer.Add(ApplicationTypeField);
        
        var TypeField = new EnumField("Noise Type", NoiseType);
        TypeField.RegisterValueChangedCallback(evt =>
        {
            NoiseType = (ENoiseType)evt.newValue;
            if(NoiseType == ENoiseType.Cell && !contentContainer.Contains(_cellularContainer))
            {
                // Index 1 puts the cellular foldout back right after the type-variables foldout,
                // where the initial build placed it.
                Insert(1, _cellularContainer);
            }
            if(NoiseType != ENoiseType.Cell && contentContainer.Contains(_cellularContainer))
            {
                Remove(_cellularContainer);
            }
            NoiseData.MarkDirty();
        }); 
        _mainVarContainer.Add(TypeField);
        
        var CellRTField = new EnumField("Cellular Type", CellReturnType);
        CellRTField.RegisterValueChangedCallback(evt =>
        {
            CellReturnType = (ECellReturnType)evt.newValue;
            NoiseData.MarkDirty();
        }); 
        _cellularContainer.Add(CellRTField);
        
        
        // The slider is created with a 0 to 10 range, which is then narrowed to 0 to 2, the span
        // of the field's Range attribute; the Amplitude and Frequency sliders below follow the
        // same pattern.
        var JitterField = new Slider("Jitter", 0f, 10f, SliderDirection.Horizontal, 0f) ;
        JitterField.value = Jitter;
        JitterField.lowValue = 0f;
        JitterField.highValue = 2f;
        JitterField.showInputField = true;
        JitterField.RegisterValueChangedCallback(evt =>
        {
            Jitter = evt.newValue;
            NoiseData.MarkDirty();
        });
        _cellularContainer.Add(JitterField);
        
        var seed = new IntegerField("Seed", 1000);
        seed.SetValueWithoutNotify(Seed);
        seed.RegisterValueChangedCallback(evt =>
        {
            // IntegerField has no minimum, so a negative entry is clamped to 0 and written back
            // without notify, which avoids a second callback; -5 becomes 0. This also keeps the
            // uint cast in GetNoiseFilterStruct from turning -1 into 4294967295.
            int clamped = evt.newValue < 0? 0: evt.newValue;
            seed.SetValueWithoutNotify(clamped);
            Seed = clamped;
            NoiseData.MarkDirty();
        });
        _basicContainer.Add(seed);
        
        // Builds the pre-process controls for the current number of dimensions before their
        // container is added to the basic foldout.
        OnUpdateDimensions();
        _basicContainer.Add(_preProcessContainer);
        
        var AmplitudeField = new Slider("Amplitude", 0f, 10f, SliderDirection.Horizontal, 0f);
        AmplitudeField.value = Amplitude;
        AmplitudeField.lowValue = 0f;
        AmplitudeField.highValue = 1f;
        AmplitudeField.showInputField = true;
        AmplitudeField.RegisterValueChangedCallback(evt =>
        {
            Amplitude = evt.newValue;
            NoiseData.MarkDirty();
        });
        _basicContainer.Add(AmplitudeField);

        var FrequencyField = new Slider("Frequency", 0f, 10f, SliderDirection.Horizontal, 0f);
        FrequencyField.value = Frequency;
        FrequencyField.lowValue = 0.001f;
        FrequencyField.highValue = 100f;
        FrequencyField.showInputField = true;
        FrequencyField.RegisterValueChangedCallback(evt =>
        {
            Frequency = evt.newValue;
            NoiseData.MarkDirty();
        });
        _basicContainer.Add(FrequencyField);
        
        _fbmContainer.Add(new Label("FBM Settings"));
        
        var OctavesField = new SliderInt("Octaves", 1, 24, SliderDirection.Horizontal, 0f);
        OctavesField.value = Octaves;
        OctavesField.showInputField = true;
        OctavesField.RegisterValueChangedCallback(evt =>
        {
            Octaves = evt.newValue;
            NoiseData.MarkDirty();
        });
        _fbmContainer.Add(OctavesField);
        
        var PersistenceField = new Slider("Persistence", 0f, 1f, SliderDirection.Horizontal, 0f);
        PersistenceField.value = Persistance;
        PersistenceField.showInputField = true;
        PersistenceField.RegisterValueChangedCallback(evt =>
        {
            Persistance = evt.newValue;
            NoiseData.MarkDirty();
        });
        _fbmContainer.Add(PersistenceField);
        
        var LacunarityField = new Slider("Lacunarity", 0.01f, 100f, SliderDirection.Horizontal, 0f);
        LacunarityField.value = Lacunarity;
        LacunarityField.showInputField = true;
        LacunarityField.RegisterValueChangedCallback(evt =>
        {
            Lacunarity = evt.newValue;
            NoiseData.MarkDirty();
        });
        _fbmContainer.Add(LacunarityField);
        
        BuildPostProcess();
    }
    
    public void OnUpdateDimensions()
    {
        // Rebuilds the pre-process controls from NoiseData.Dimensions, so it can be called again
        // when the dimension count changes.
        BuildPreProcess(NoiseData.Dimensions);
    }

    /// <summary>
    /// Sends the base class's value-change notification to MarkDirty, as every control built here
    /// does.
    /// </summary>
    protected override void OnValueChanged()
    {
        NoiseData.MarkDirty();
    }

    public void Show()
    {
        Visible = true;
        style.display = UnityEngine.UIElements.DisplayStyle.Flex;
    }

    public void Hide()
    {
        Visible = false;
        style.display = UnityEngine.UIElements.DisplayStyle.None;
    }

    public bool Toggle()
    {
        if (Visible) Hide();
        else Show();
        // Returns the visibility after the switch, so true means the filter is now shown.
        return Visible;
    }

    public NoiseFilterS GetNoiseFilterStruct()
    {
        // Enums are stored as their underlying values and cast back in LoadFromStruct.
        // RidgeInvPowNorm combines the post-process flags into a single value that LoadFromStruct
        // reads back bit by bit.
        return new NoiseFilterS
        {
            ApplicationType = (uint)ApplicationType,
            NoiseType = (uint)NoiseType,
            CellReturnType = (uint)CellReturnType,
            Jitter = Jitter,
            Seed = (uint)Seed,
            Offset = Offset,
            Scale = Scale,
            Amplitude = Amplitude,
            Frequency = Frequency,
            RidgeInvPowNorm = GetPostProcessCombinedBools(),
            PowAmount = PowAmount,
            Octaves = (uint)Octaves,
            Persistance = Persistance,
            Lacunarity = Lacunarity,
        };
    }

    public void LoadFromStruct(NoiseFilterS nfStruct)
    {
        ApplicationType = (ENoiseApplication)nfStruct.ApplicationType;
        NoiseType = (ENoiseType)nfStruct.NoiseType;
        CellReturnType = (ECellReturnType)nfStruct.CellReturnType;
        Jitter = nfStruct.Jitter;
        Seed = (int)nfStruct.Seed;
        Offset = nfStruct.Offset;
        Scale = nfStruct.Scale;
        Amplitude = nfStruct.Amplitude;
        Frequency = nfStruct.Frequency;
        // Bit 0 is Ridged, bit 1 Invert, bit 2 UsePowerFunction and bit 3 Normalize01; a value of
        // 0b0101 (5) turns on only Ridged and UsePowerFunction.
        Ridged = (nfStruct.RidgeInvPowNorm & 0b0001) > 0;
        Invert = (nfStruct.RidgeInvPowNorm & 0b0010) > 0;
        UsePowerFunction = (nfStruct.RidgeInvPowNorm & 0b0100) > 0;
        Normalize01 = (nfStruct.RidgeInvPowNorm & 0b1000) > 0;
        PowAmount = nfStruct.PowAmount;
        Octaves = (int)nfStruct.Octaves;
        Persistance = nfStruct.Persistance;
        Lacunarity = nfStruct.Lacunarity;
    }

    [Serializable] public new class UxmlSerializedData : NoiseUIBase.UxmlSerializedData
    {
        /// <summary>
        /// UXML creation goes through the parameterless constructor, which builds no controls.
        /// </summary>
        public override object CreateInstance() => new NoiseFilter();
    }
}
