/*
 * Edits an int3 as three integer inputs, X, Y and Z, under one caption, styled with the built-in
 * composite field classes. _value holds the state. Each input's change callback clamps the typed
 * number to the range MinValue to MaxValue and stores it at index 0, 1 or 2 of a copy. It then
 * assigns that copy through value. The value setter skips an equal value. Otherwise it updates
 * _value, rewrites all three inputs and sends a ChangeEvent. SetValueWithoutNotify does the same
 * without the equality check and without the event.
 */
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class Int3Field : VisualElement, INotifyValueChanged<int3>
{
    #region Var

    private int3 _value;

    private string _name;

    /// <summary>
    /// These bounds apply to each typed component. The defaults cover all of int, so no clamping
    /// occurs. New bounds are not applied to the value already stored.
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
            // Finds nothing during construction, because the caption label is added after Name is
            // set. Later assignments retitle the first Label found in this element.
            var label = this.Q<Label>();
            if (label != null)
                label.text = _name;
        }
    }

    /// <summary>
    /// Значение поля
    /// </summary>
    public int3 value
    {
        get => _value;
        set
        {
            // An equal value returns early, so setting the same int3 sends no ChangeEvent.
            if (_value.Equals(value))
                return;

            using (var evt = ChangeEvent<int3>.GetPooled(_value, value))
            {
                // The event already holds the old and new values. Then _value is replaced and the
                // three inputs are refreshed before dispatch, so handlers reading value or the
                // inputs see the new numbers.
                evt.target = this;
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
    
    /// <summary>
    /// Поле для числа Z
    /// </summary>
    public IntegerField Z { get; private set; }

    #endregion

    #region Methods

    public Int3Field()
    {
        AddToClassList("unity-base-field");
        AddToClassList("unity-composite-field");
        AddToClassList("unity-vector3-field");

        // This caption is used when the element is made without a name, for example from UXML.
        Name = "Int3 Field";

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
        Z = CreateField("Z", 2);

        inputContainer.Add(X);
        inputContainer.Add(Y);
        inputContainer.Add(Z);

        Add(inputContainer);
    }

    public Int3Field(string name)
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
        Z = CreateField("Z", 2);

        inputContainer.Add(X);
        inputContainer.Add(Y);
        inputContainer.Add(Z);

        Add(inputContainer);
    }

    /// <summary>
    /// Создает поле IntegerField с ограничением на значения (MinValue - MaxValue)
    /// </summary>
    /// <param name="label">Имя поля</param>
    /// <param name="index">Индекс поля, за которое относиться значение (X = 0, Y = 1, Z = 2)</param>
    private IntegerField CreateField(string label, int index)
    {
        IntegerField field = new IntegerField(label, 1000);
        field.RegisterValueChangedCallback(evt =>
        {
            int3 newValue = this._value;
            // For example, with MinValue -5 and MaxValue 5, typing -9 into Z shows -5 and sets
            // value.z to -5, while x and y are kept from _value.
            int clampped = Mathf.Clamp(evt.newValue, MinValue, MaxValue);
            // The silent write-back keeps the input showing the clamped number without running
            // this callback again.
            field.SetValueWithoutNotify(clampped);
            newValue[index] = clampped;
            // Going through the setter means an input that clamps to the number already stored
            // raises no event.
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
        Z.SetValueWithoutNotify(_value.z);
    }

    /// <summary>
    /// Устанавливает новое значение без уведомлений
    /// </summary>
    public void SetValueWithoutNotify(int3 newValue)
    {
        // The value is stored as given, with no clamping and no event.
        _value = newValue;
        UpdateFields();
    }
    #endregion
}
