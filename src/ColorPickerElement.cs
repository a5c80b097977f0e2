/*
 * Edits an RGBA colour with four sliders over 0 to 1, above which sits a rounded button painted in
 * the current colour. The colour is not stored anywhere else: value is rebuilt from the slider
 * positions on every read. Every setter moves the sliders silently and repaints the preview, and
 * the notifying variants then raise OnValueChanged. Clicking the preview shows or hides the slider
 * panel by attaching or detaching its container.
 */
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class ColorPickerElement : VisualElement, INotifyValueChanged<Color>, IToggleable
{
    #region Var

    private Slider _redSlider;

    private Slider _greenSlider;

    private Slider _blueSlider;

    private Slider _alphaSlider;

    private Button _colorPreview;

    private VisualElement _mainConteiner;

    #endregion

    #region Property

    /// <summary>
    /// Raised after each notifying set, including every slider move. SetValueWithoutNotify never
    /// raises it.
    /// </summary>
    public event Action<Color> OnValueChanged;

    public Color value
    {
        get
        {
            // Reads the channels back from the sliders in r, g, b, a order.
            return new Color(_redSlider.value, _greenSlider.value, _blueSlider.value, _alphaSlider.value);
        }

        set
        {
            SetValueWithNotify(value);
        }
    }
    
    public VisualElement Target { get; set; }
    
    /// <summary>
    /// Starts false, and BuildUi does not attach the slider container, so the first Toggle call
    /// shows the sliders.
    /// </summary>
    public bool Visible { get; set; }
    
    #endregion

    #region Methods

    public ColorPickerElement()
    {
        BuildUi();
    }
    
    private void UpdatePreview()
    {
        _colorPreview.style.backgroundColor = value;
    }
    
    /// <summary>
    /// Inside this method the parameter value hides the property of the same name.
    /// </summary>
    private Slider CreateSlider(string label, float value)
    {
        Slider slider = new Slider(label, 0f, 1f)
        {
            value = value,
            style = { flexGrow = 1f },
            showInputField = true
        };
        return slider;
    }

    private void BuildUi()
    {
        style.flexDirection = FlexDirection.Column;

        _redSlider = CreateSlider("R", 0.5f);
        _greenSlider = CreateSlider("G", 0.5f);
        _blueSlider = CreateSlider("B", 0.5f);
        // Red, green and blue start at 0.5 and alpha at 1, so the first colour is an opaque mid
        // grey.
        _alphaSlider = CreateSlider("A", 1f);

        // The starting background is read from the sliders just created, so they must exist before
        // this line runs.
        _colorPreview = new Button(() => Toggle())
        {
            style =
            {
                height = 30,
                marginTop = 5,
                backgroundColor = this.value,
                borderTopLeftRadius = 4,
                borderTopRightRadius = 4,
                borderBottomLeftRadius = 4,
                borderBottomRightRadius = 4,
                flexGrow = 1f
            }
        };

        // Moving a slider repaints the preview and raises OnValueChanged with the new colour.
        _redSlider.RegisterValueChangedCallback(evt => SetValueWithNotify(value));
        _greenSlider.RegisterValueChangedCallback(evt => SetValueWithNotify(value));
        _blueSlider.RegisterValueChangedCallback(evt => SetValueWithNotify(value));
        _alphaSlider.RegisterValueChangedCallback(evt => SetValueWithNotify(value));

        // Only the preview is added to this element here. Show later appends this container after
        // it.
        _mainConteiner = new VisualElement();

        _mainConteiner.Add(_redSlider);
        _mainConteiner.Add(_greenSlider);
        _mainConteiner.Add(_blueSlider);
        _mainConteiner.Add(_alphaSlider);

        Add(_colorPreview);
    }

    public void SetValueWithoutNotify(Color newValue)
    {
        _redSlider.SetValueWithoutNotify(newValue.r);
        _greenSlider.SetValueWithoutNotify(newValue.g);
        _blueSlider.SetValueWithoutNotify(newValue.b);
        _alphaSlider.SetValueWithoutNotify(newValue.a);
        UpdatePreview();
    }

    /// <summary>
    /// Maps x, y, z and w to red, green, blue and alpha. For example, float4(1, 0, 0, 0.5) gives
    /// half-transparent red.
    /// </summary>
    public void SetValueWithoutNotify(float4 newValue)
    {
        _redSlider.SetValueWithoutNotify(newValue.x);
        _greenSlider.SetValueWithoutNotify(newValue.y);
        _blueSlider.SetValueWithoutNotify(newValue.z);
        _alphaSlider.SetValueWithoutNotify(newValue.w);
        UpdatePreview();
    }

    public void SetValueWithNotify(Color newValue)
    {
        _redSlider.SetValueWithoutNotify(newValue.r);
        _greenSlider.SetValueWithoutNotify(newValue.g);
        _blueSlider.SetValueWithoutNotify(newValue.b);
        _alphaSlider.SetValueWithoutNotify(newValue.a);
        UpdatePreview();

        // Reports this.value, which is the colour as the sliders now hold it, rather than
        // newValue.
        OnValueChanged?.Invoke(this.value);
    }

    public void SetValueWithNotify(float4 newValue)
    {
        _redSlider.SetValueWithoutNotify(newValue.x);
        _greenSlider.SetValueWithoutNotify(newValue.y);
        _blueSlider.SetValueWithoutNotify(newValue.z);
        _alphaSlider.SetValueWithoutNotify(newValue.w);
        UpdatePreview();

        OnValueChanged?.Invoke(this.value);
    }

    public void Show()
    {
        Visible = true;
        Add(_mainConteiner);
    }

    public void Hide()
    {
        Visible = false;
        Remove(_mainConteiner);
    }

    /// <summary>
    /// Returns the visibility after the flip, so true means the sliders are now shown.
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
    #endregion
}
