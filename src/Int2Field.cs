/*
 * Edits an int2 as two integer inputs, X and Y, under one caption, styled with the built-in
 * composite field classes. The value is kept in _value. Each input's change callback clamps the
 * typed number to the range MinValue to MaxValue, writes it into a copy of _value at its index,
 * and then assigns value. The value setter ignores an equal value. Otherwise it stores the new
 * value, refreshes both inputs and sends a ChangeEvent. SetValueWithoutNotify only stores the
 * value and refreshes the inputs.
 */
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class Int2Field : VisualElement, INotifyValueChanged<int2>
{
    #region Var

    private int2 _value;

    private string _name;

    /// <summary>
    /// These bounds apply to each typed component. By default they span the whole int range, so
    /// nothing is clamped. Changing them does not clamp the current value again.
    /// </summary>
    public int MinValue = int.MinValue, MaxValue = int.MaxValue;

    #endregion

    #region Property

    /// <summary>
    /// Имя поля
    /// </summary>
    [UxmlAttribute("Name")]
    public string Name
    {
        get => _name;
        set
        {
            _name = value;
            // In the constructors Name is set before any label exists, so this lookup finds
            // nothing there. Later assignments rename the first Label found in this element.
            var label = this.Q<Label>();
            if (label != null)
                label.text = _name;
        }
    }

    /// <summary>
    /// Значение поля
    /// </summary>
    public int2 value
    {
        get => _value;
        set
        {
            // An equal value returns early, so assigning the same value sends no ChangeEvent.
            if (_value.Equals(value))
                return;

            using (var evt = ChangeEvent<int2>.GetPooled(_value, value))
            {
                evt.target = this;
                // The event is created with the old and new values first. Then _value is replaced
                // and the inputs are refreshed before the event is sent, so handlers see the new
                // state.
                _value = value;

                UpdateFields();
                SendEvent(evt);
            }
        }
    }

    /// <summary>
    /// Поле для числа X
    /// </summary>
    public IntegerField X { get; private set; }
    
    /// <summary>
    /// Поле для числа Y
    /// </summary>
    public IntegerField Y { get; private set; }

    #endregion

    #region Methods

    public Int2Field()
    {
        AddToClassList("unity-base-field");
        AddToClassList("unity-composite-field");
        AddToClassList("unity-vector3-field");

        // This caption is used when the element is built without a name, for example from UXML.
        Name = "Int2 Field";

        Label label = new Label(Name);
        label.AddToClassList("unity-base-field__label");
        label.AddToClassList("unity-composite-field__label");
        label.AddToClassList("unity-vector3-field__label");
        Add(label);

        VisualElement inputContainer = new VisualElement();
        inputContainer.AddToClassList("unity-base-field__input");
        inputContainer.AddToClassList("unity-composite-field__input");
        inputContainer.AddToClassList("unity-vector3-field__input");

        X = CreateField("X", 0);
        Y = CreateField("Y", 1);

        inputContainer.Add(X);
        inputContainer.Add(Y);

        Add(inputContainer);
    }

    public Int2Field(string name)
    {
        AddToClassList("unity-base-field");
        AddToClassList("unity-composite-field");
        AddToClassList("unity-vector3-field");

        Name = name;

        Label label = new Label(Name);
        label.AddToClassList("unity-base-field__label");
        label.AddToClassList("unity-composite-field__label");
        label.AddToClassList("unity-vector3-field__label");
        Add(label);

        VisualElement inputContainer = new VisualElement();
        inputContainer.AddToClassList("unity-base-field__input");
        inputContainer.AddToClassList("unity-composite-field__input");
        inputContainer.AddToClassList("unity-vector3-field__input");

        X = CreateField("X", 0);
        Y = CreateField("Y", 1);

        inputContainer.Add(X);
        inputContainer.Add(Y);

        Add(inputContainer);
    }

    /// <summary>
    /// Создает поле IntegerField с ограничением на значения (MinValue - MaxValue)
    /// </summary>
    /// <param name="label">Имя поля</param>
    /// <param name="index">Индекс поля, за которое относиться значение (X = 0, Y = 1)</param>
    private IntegerField CreateField(string label, int index)
    {
        IntegerField field = new IntegerField(label, 1000);
        field.RegisterValueChangedCallback(evt =>
        {
            int2 newValue = this._value;
            // For example, with MinValue 0 and MaxValue 10, typing 15 into Y shows 10 and sets
            // value.y to 10, while x is kept from _value.
            int clampped = Mathf.Clamp(evt.newValue, MinValue, MaxValue);
            // Writes the clamped number back silently, so the input shows the stored number and
            // this callback does not run again.
            field.SetValueWithoutNotify(clampped);
            newValue[index] = clampped;
            value = newValue;
        });

        return field;
    }

    /// <summary>
    /// Метод обновляет значение всех полей
    /// </summary>
    private void UpdateFields()
    {
        X.SetValueWithoutNotify(_value.x);
        Y.SetValueWithoutNotify(_value.y);
    }

    /// <summary>
    /// Устанавливает новое значение без уведомлений
    /// </summary>
    public void SetValueWithoutNotify(int2 newValue)
    {
        // No clamping happens here and no event is sent, even when the value changes.
        _value = newValue;
        UpdateFields();
    }
    #endregion
}
