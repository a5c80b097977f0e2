/*
 * Edits an int4 through four labeled integer inputs laid out as a composite field, with the W
 * input fixed at 1 and disabled. An edit to X, Y or Z is clamped to MinValue..MaxValue, written
 * into a copy of the stored vector and assigned through value. The value setter forces w to 1,
 * skips equal vectors, and raises a pooled ChangeEvent after refreshing the inputs.
 * SetValueWithoutNotify stores a vector and refreshes the inputs without raising an event.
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
public partial class Int4Field : VisualElement, INotifyValueChanged<int4>
{
    private int4 _value;
    /// <summary>
    /// Bounds for each X, Y and Z edit; they default to the full int range, so nothing is clamped
    /// until they are narrowed. Changing them does not re-clamp the stored vector.
    /// </summary>
    public int MinValue = int.MinValue, MaxValue = int.MaxValue;
    private string _name;

    [UxmlAttribute("Name")]
    public string Name
    {
        get => _name;
        set
        {
            _name = value;
            // Finds the first Label descendant, which is the field's own label because it is added
            // before the inputs. In the constructors no label exists yet when Name is first set,
            // so the Label is then built from Name.
            if(this.Q<Label>() is Label label)
                label.text = _name;
        }
    }

    public int4 value
    {
        get => _value;
        set
        {
            // w is always 1, so the event and the stored value agree on it.
            value.w = 1;
            // The comparison runs after w is forced, so a vector that differs only in w counts as
            // unchanged.
            if (_value.Equals(value)) return;

            using ChangeEvent<int4> evt = ChangeEvent<int4>.GetPooled(_value, value);
            evt.target = this;
            _value = value;
            UpdateFields();
            // The event is sent after _value and the inputs are updated, so handlers that read
            // value see the new vector.
            SendEvent(evt);
        }
    }

    public IntegerField X { get; private set; }
    public IntegerField Y { get; private set; }
    public IntegerField Z { get; private set; }
    public IntegerField W { get; private set; }

    public Int4Field()
    {
        // These are the class names of Unity's built-in composite vector fields, so the same USS
        // rules lay this field out.
        AddToClassList("unity-base-field");
        AddToClassList("unity-composite-field");
        AddToClassList("unity-vector3-field");

        Name = "Int4 Field";

        var label = new Label(Name);
        label.AddToClassList("unity-base-field__label");
        label.AddToClassList("unity-composite-field__label");
        label.AddToClassList("unity-vector3-field__label");
        Add(label);

        var inputContainer = new VisualElement();
        inputContainer.AddToClassList("unity-base-field__input");
        inputContainer.AddToClassList("unity-composite-field__input");
        inputContainer.AddToClassList("unity-vector3-field__input");

        X = CreateField("X", 0);
        Y = CreateField("Y", 1);
        Z = CreateField("Z", 2);
        W = CreateField("W", 3);
        // The W input is shown at 1 and disabled, and UpdateFields does not write it.
        W.value = 1;
        W.SetEnabled(false);

        inputContainer.Add(X);
        inputContainer.Add(Y);
        inputContainer.Add(Z);
        inputContainer.Add(W);
        Add(inputContainer);
    }

    public Int4Field(string name)
    {
        AddToClassList("unity-base-field");
        AddToClassList("unity-composite-field");
        AddToClassList("unity-vector3-field");

        Name = name;

        var label = new Label(Name);
        label.AddToClassList("unity-base-field__label");
        label.AddToClassList("unity-composite-field__label");
        label.AddToClassList("unity-vector3-field__label");
        Add(label);

        var inputContainer = new VisualElement();
        inputContainer.AddToClassList("unity-base-field__input");
        inputContainer.AddToClassList("unity-composite-field__input");
        inputContainer.AddToClassList("unity-vector3-field__input");

        X = CreateField("X", 0);
        Y = CreateField("Y", 1);
        Z = CreateField("Z", 2);
        W = CreateField("W", 3);
        W.value = 1;

        W.SetEnabled(false);

        inputContainer.Add(X);
        inputContainer.Add(Y);
        inputContainer.Add(Z);
        inputContainer.Add(W);
        Add(inputContainer);
    }

    private IntegerField CreateField(string label, int index)
    {
        // The second argument is the input's maximum text length.
        var field = new IntegerField(label, 1000);
        field.RegisterValueChangedCallback(evt =>
        {
            var newVector = _value;
            var val = Mathf.Clamp(evt.newValue, MinValue, MaxValue);
            field.SetValueWithoutNotify(val);
            // index 0..3 selects x..w through the int4 indexer. With MinValue 0 and MaxValue 10,
            // typing 15 into Y shows 10 in Y, sets y of the copy to 10, and assigns the copy
            // through value, which raises the change event.
            newVector[index] = val;
            value = newVector;
        });
        return field;
    }

    private void UpdateFields()
    {
        X.SetValueWithoutNotify(_value.x);
        Y.SetValueWithoutNotify(_value.y);
        Z.SetValueWithoutNotify(_value.z);
        // Only the stored w is forced here; x, y and z passed to SetValueWithoutNotify are kept as
        // given, without clamping.
        _value.w = 1;
    }

    public void SetValueWithoutNotify(int4 newValue)
    {
        _value = newValue;
        UpdateFields();
    }
}
