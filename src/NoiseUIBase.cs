/*
 * Base UI Toolkit element for editing the parameters of a noise source: a four-component scale and
 * offset, plus post-process flags and a power amount. Subclasses call BuildPreProcess with a
 * dimension count and BuildPostProcess to create or recreate the controls. Each control writes
 * back through a property setter, and each setter calls the virtual OnValueChanged hook.
 * GetPostProcessCombinedBools packs the four flags into one bitmask.
 */
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;


[UxmlElement]
public abstract partial class NoiseUIBase : VisualElement
{
    /// <summary>
    /// Only the first "dimensions" components get an editor field; the rest keep whatever they
    /// already hold, which by default is offset 0 and scale 1.
    /// </summary>
    protected float4 _offset = new float4(0);
    protected float4 _scale = new float4(1);

    /// <summary>
    /// Setters call OnValueChanged on every assignment, even when the new value equals the old one.
    /// </summary>
    public float4 Offset { get => _offset; set { _offset = value; OnValueChanged(); } }
    public float4 Scale { get => _scale; set { _scale = value; OnValueChanged(); } }

    protected VisualElement _preProcessContainer;
    VisualElement _scaleField;
    VisualElement _offsetField;

    bool _normalize01;
    bool _invert;
    bool _ridged;
    float _powAmount = 1f;

    bool _usePowerFunctions;

    public bool Normalize01 { get => _normalize01; protected set { _normalize01 = value; OnValueChanged(); } }
    public bool Invert { get => _invert; protected set { _invert = value; OnValueChanged(); } }
    public bool Ridged { get => _ridged; protected set { _ridged = value; OnValueChanged(); } }
    /// <summary>
    /// The clamp matches the slider's 0 to 10 range, so a value of 12 is stored as 10 and -1 is
    /// stored as 0.
    /// </summary>
    public float PowAmount { get => _powAmount; protected set { _powAmount = Mathf.Clamp(value, 0f, 10f); OnValueChanged(); } }

    public bool UsePowerFunction { get => _usePowerFunctions; protected set { _usePowerFunctions = value; OnValueChanged(); } }


    protected Foldout _postProcessContainer;
    Slider _powSlider;

    /// <summary>
    /// Both containers are only created here; subclasses decide where to attach them in the
    /// hierarchy.
    /// </summary>
    public NoiseUIBase()
    {
        _preProcessContainer = new VisualElement();
        _postProcessContainer = new Foldout() { text = "Post process" };
    }

    /// <summary>
    /// The old scale and offset fields are removed first, so a rebuild with a different dimension
    /// count replaces them instead of adding a second pair.
    /// </summary>
    protected void BuildPreProcess(int dimensions)
    { 
        if(_preProcessContainer.contentContainer.Contains(_scaleField)) _preProcessContainer.Remove(_scaleField);
        if (_preProcessContainer.contentContainer.Contains(_offsetField)) _preProcessContainer.Remove(_offsetField);

        // The callbacks assign through the properties so that OnValueChanged fires for every edit.
        _scaleField = GetFloatDimensionsField(dimensions, "Scale", Scale, (newVal) => { Scale = newVal; });
        _offsetField = GetFloatDimensionsField(dimensions, "Offset", Offset, (newVal) => { Offset = newVal; });
        _preProcessContainer.Add(_scaleField);
        _preProcessContainer.Add(_offsetField);
    }

    protected void BuildPostProcess()
    {
        // A rebuild (LoadFromStruct) reuses the container, so the toggles of an earlier build go.
        _postProcessContainer.Clear();

        var ridgedToggle = new Toggle("Ridged") { value = Ridged };
        ridgedToggle.RegisterValueChangedCallback(evt =>
        {
            Ridged = evt.newValue;
        });
        _postProcessContainer.Add(ridgedToggle);




        var invertToggle = new Toggle("Invert") { value = Invert};
        invertToggle.RegisterValueChangedCallback(evt =>
        {
            Invert = evt.newValue;
        });
        _postProcessContainer.Add(invertToggle);



        var normalize01Toggle = new Toggle("Normalize 0-1") { value = Normalize01 };
        normalize01Toggle.RegisterValueChangedCallback(evt =>
        {
            Normalize01 = evt.newValue;
        });
        _postProcessContainer.Add(normalize01Toggle);


        var usePowToggle = new Toggle("Use Power Function") { value = UsePowerFunction };
        // Turning the flag on or off adds or removes the slider; when added it goes at the end of
        // the container, below the toggles.
        usePowToggle.RegisterValueChangedCallback(evt =>
        {
            UsePowerFunction = evt.newValue;

            if(UsePowerFunction)
            {
                _postProcessContainer.Add(_powSlider);
            }
            else
            {
                _postProcessContainer.Remove(_powSlider);
            }
        });
        _postProcessContainer.Add(usePowToggle);

        // The toggle callback reads this field only when it fires, so it always uses the slider
        // built in this pass.
        _powSlider = new Slider("Pow Amount", 0, 10, SliderDirection.Horizontal, 0){ value = PowAmount, showInputField = true };
        _powSlider.RegisterValueChangedCallback(evt =>
        {
            PowAmount = evt.newValue;
        });

        // Initial visibility follows the flag stored at build time.
        if (UsePowerFunction)
        {
            _postProcessContainer.Add(_powSlider);
        }
    }

    /// <summary>
    /// Bit 0 is Ridged, bit 1 Invert, bit 2 UsePowerFunction and bit 3 Normalize01; for example,
    /// Ridged plus Normalize01 gives 1 | 8 = 9.
    /// </summary>
    public uint GetPostProcessCombinedBools()
    {
        uint combinedBools = 0;
        if (Ridged) combinedBools = (combinedBools | (1 << 0));
        if (Invert) combinedBools = (combinedBools | (1 << 1));
        if (UsePowerFunction) combinedBools = (combinedBools | (1 << 2));
        if (Normalize01) combinedBools = (combinedBools | (1 << 3));
        return combinedBools;
    }

    /// <summary>
    /// Each edit starts from initialValue as it was at build time and overwrites only the edited
    /// components. For example, in 2D with initialValue (1,1,5,5), entering (2,3) reports
    /// (2,3,5,5).
    /// </summary>
    VisualElement GetFloatDimensionsField(int dimensions, string name, float4 initialValue, Action<float4> onValueChanged)
    {
        switch (dimensions)
        {
            case 1:
                var fF = new FloatField(name, 1000) { value = initialValue.x };
                fF.RegisterValueChangedCallback(evt =>
                {
                    float4 copy = initialValue;
                    copy.x = evt.newValue;
                    onValueChanged(copy);
                });
                return fF;
            case 2:
                var vF = new Vector2Field(name) { value = initialValue.xy };
                vF.RegisterValueChangedCallback(evt =>
                {
                    float4 copy = initialValue;
                    copy.xy = evt.newValue;
                    onValueChanged(copy);
                });
                return vF;
            case 3:
                var v3F = new Vector3Field(name) { value = initialValue.xyz };
                v3F.RegisterValueChangedCallback(evt =>
                {
                    float4 copy = initialValue;
                    copy.xyz = evt.newValue;
                    onValueChanged(copy);
                });
                return v3F;
            case 4:
                var v4F = new Vector4Field(name) { value = initialValue };
                v4F.RegisterValueChangedCallback(evt =>
                {
                    onValueChanged(evt.newValue);
                });
                return v4F;
            // Any dimension count outside 1 to 4 gives no field.
            default:
                return null;
        }
    }

    /// <summary>
    /// Empty hook that every property setter calls; subclasses override it to react to parameter
    /// changes.
    /// </summary>
    protected virtual void OnValueChanged()
    {
    }
}
