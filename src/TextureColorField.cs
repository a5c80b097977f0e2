/*
 * Edits one color band through a color picker, a min-value slider whose range MinMinValue and
 * MaxMinValue set, and a gradient-percentage slider in 0..1. A change in any of the three controls
 * raises OnValueChanged with the current TextureColorStruct. The value setter applies a struct
 * silently and then raises the event once. BuildUI must run before any property or
 * SetValueWithoutNotify is used, because they all read or write the child controls, and each
 * constructor calls it first. Show, Hide and Toggle switch the display and keep Visible in step.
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
public partial class TextureColorField : VisualElement, INotifyValueChanged<TextureColorStruct>, IToggleable
{
    public TextureColorStruct value
    {
        // Builds a new struct from the controls on each read; the color's r, g, b and a go into a
        // float4, matching GetStruct.
        get => new TextureColorStruct()
        {
            MinValue = MinValue,
            GradientTop = GradientTop,
            Color = new float4(Color.r, Color.g, Color.b, Color.a)
        };
        set
        {
            // Raises OnValueChanged but sends no ChangeEvent.
            SetValueWithoutNotify(value);
            OnValueChanged?.Invoke(GetStruct());
        }
    }
    
    private Slider _minValueSlider;
    private Slider _gradientTopSlider;
    private ColorPickerElement _colorPicker;
    public event Action<TextureColorStruct> OnValueChanged;
    
    /// <summary>
    /// Setting this or MinMinValue moves the slider's bounds, which the list field uses to keep
    /// neighboring bands ordered.
    /// </summary>
    public float MaxMinValue { 
        get => _minValueSlider.highValue;
        set => _minValueSlider.highValue = value;
    }
    
    public float MinMinValue
    {
        get => _minValueSlider.lowValue;
        set => _minValueSlider.lowValue = value;
    }
    
    public float MinValue
    {
        get => _minValueSlider.value;
        // Clamped to the current bounds and set without notify, so no OnValueChanged is raised.
        // With bounds 0.2..0.5, setting 0.7 stores 0.5.
        set => _minValueSlider.SetValueWithoutNotify(Mathf.Clamp(value, MinMinValue, MaxMinValue));
    }
    
    public float GradientTop
    {
        get => _gradientTopSlider.value;
        private set => _gradientTopSlider.value = Mathf.Clamp(value, 0, 1);
    }

    public Color Color
    {
        get => _colorPicker.value;
        set => _colorPicker.value = value;
    }
    
    public TextureColorField()
    {
        // The default color is a random hue at full saturation and brightness.
        var initStruct = new TextureColorStruct()
        {
            MinValue = 0,
            GradientTop = 0,
            Color = (Vector4)Color.HSVToRGB(Random.Range(0, 1f), 1, 1)
        };
        // BuildUI comes first because SetValueWithoutNotify writes into the controls it creates.
        BuildUI();
        SetValueWithoutNotify(initStruct);
    }
    
    public TextureColorField(float minValue)
    {
        var initStruct = new TextureColorStruct()
        {
            MinValue = minValue,
            GradientTop = 0,
            Color = (Vector4)Color.HSVToRGB(Random.Range(0, 1f), 1, 1)
        };
        BuildUI();
        SetValueWithoutNotify(initStruct);
    }

    public TextureColorField(TextureColorStruct initValue)
    {
        BuildUI();
        SetValueWithoutNotify(initValue);
    }
    
    public TextureColorStruct GetStruct()
    {
        return new TextureColorStruct()
        {
            MinValue = MinValue,
            GradientTop = GradientTop,
            Color = (Vector4)Color
        };
    }

    void BuildUI()
    {
        AddToClassList("noise-menu");
        AddToClassList("border");
        
        _colorPicker = new ColorPickerElement();
        _colorPicker.OnValueChanged += (col) =>
        {
            OnValueChanged?.Invoke(GetStruct());
        };
        Add(_colorPicker);
        
        // The slider starts with range 0..1; MinMinValue and MaxMinValue narrow it later.
        _minValueSlider = new Slider("Color Min Value") { value = 1f, showInputField = true, lowValue = 0, highValue = 1};
        _minValueSlider.RegisterValueChangedCallback(evt =>
        {
            // The sliders pass value and the picker passes GetStruct; both build the same struct
            // from the controls.
            OnValueChanged?.Invoke(value);
        });
        Add(_minValueSlider);
        
        _gradientTopSlider = new Slider("Gradient % at upper value") { value = 0, showInputField = true, lowValue = 0, highValue = 1};
        _gradientTopSlider.RegisterValueChangedCallback(evt =>
        {
            OnValueChanged?.Invoke(value);
        });
        Add(_gradientTopSlider);
    }

    public void SetValueWithoutNotify(TextureColorStruct newValue)
    {
        _minValueSlider.SetValueWithoutNotify(newValue.MinValue);
        _gradientTopSlider.SetValueWithoutNotify(newValue.GradientTop);
        _colorPicker.SetValueWithoutNotify(newValue.Color);
    }
    
    public void Show()
    {
        style.display = DisplayStyle.Flex;
        Visible = true;
    }

    public void Hide()
    {
        style.display = DisplayStyle.None;
        Visible = false;
    }
    
    /// <summary>
    /// Returns the state after the switch, true when the element is now shown.
    /// </summary>
    public bool Toggle()
    {
        if (Visible)
        {
            Hide();
        }
        else
        {
            Show();
        }
        return Visible;
    }
    public VisualElement Target { get; set; }
    /// <summary>
    /// Starts false and changes only through Show and Hide, so the first Toggle calls Show.
    /// </summary>
    public bool Visible { get; set; }
}
