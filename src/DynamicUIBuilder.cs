/*
 * Builds UI Toolkit editors for arbitrary objects by reflection. Each instance field that is
 * public or marked SerializeField becomes a control bound to that field, and edits are written
 * straight back with FieldInfo.SetValue. Fields whose type implements IList go to a foldout list
 * editor, and all others go to CreateSimpleField, which picks a control by exact type. Each list
 * item is shown through BuildObjectUI, so objects inside lists get the same treatment recursively.
 * GetObjectUI returns a new titled container, while BuildObjectUI fills an element the caller
 * already holds and can report each change through a callback.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;


public static class DynamicUIBuilder
{
    /// <summary>
    /// Returns a fresh container holding the type name as a title and a scroll view of field
    /// editors; unlike BuildObjectUI, no change callback is passed down to the controls.
    /// </summary>
    public static VisualElement GetObjectUI(object target)
    {
        var container = new VisualElement();
        var title = new Label(target.GetType().Name);
        title.AddToClassList("title");
        container.Add(title);
        var scroll = new ScrollView();
        // Private fields declared in base classes are not returned by this lookup, so such a field
        // never gets an editor even if it is marked SerializeField.
        foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
        {
            if (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)
            {
                string name = f.Name;
                Type type = f.FieldType;
                if (typeof(IList).IsAssignableFrom(type))
                {
                    CreateListView(scroll, target, f, name);
                }
                else
                {
                    CreateSimpleField(scroll, target, f, name);
                }
            }
        }
        container.Add(scroll);
        return container;
    }

    /// <summary>
    /// Same layout as GetObjectUI but added into an existing element, which is how list items nest
    /// their own fields recursively; onChanged runs after each change is written into target.
    /// </summary>
    public static void BuildObjectUI(this VisualElement root, object target, Action onChanged = null)
    {
        var title = new Label(target.GetType().Name);
        title.AddToClassList("title");
        root.Add(title);
        var scroll = new ScrollView();
        foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
        {
            if (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)
            {
                string name = f.Name;
                Type type = f.FieldType;
                if (typeof(IList).IsAssignableFrom(type))
                {
                    CreateListView(scroll, target, f, name);
                }
                else
                {
                    CreateSimpleField(scroll, target, f, name, onChanged);
                }
            }
        }
        root.Add(scroll);
    }

    /// <summary>
    /// Chooses a control by comparing the field's exact type, so a nullable or otherwise different
    /// type falls through to the Unsupported label. Every branch reads the current value once at
    /// build time, then writes each change back before invoking onChanged.
    /// </summary>
    private static void CreateSimpleField(VisualElement parent, object target, FieldInfo field, string fieldName, Action onChanged = null)
    {
        Type type = field.FieldType;
        

        if (type == typeof(string))
        {
            var t = new TextField(fieldName) { value = (string)field.GetValue(target) };
            t.RegisterValueChangedCallback(evt => { field.SetValue(target, evt.newValue); onChanged?.Invoke(); });
            parent.Add(t);
        }

        else if (type == typeof(int))
        {
            var r = field.GetCustomAttribute<RangeAttribute>();
            
            if (r == null)
            {
                // The second argument is the maximum text length of the input, not a numeric
                // bound; without a Range attribute the value itself is unbounded.
                var intField = new IntegerField(fieldName, 1000) { value = (int)field.GetValue(target) };
                intField.RegisterValueChangedCallback(evt => { field.SetValue(target, evt.newValue); onChanged?.Invoke(); });
                parent.Add(intField);
            }
            
            else
            {
                Debug.Log($"{fieldName}: {r.max}");
                // The Range attribute bounds, truncated to int, are given before the value, which the
                // slider clamps to its range.
                var rf = new SliderInt(fieldName, (int)r.min, (int)r.max)
                {
                    value = (int)field.GetValue(target),
                    showInputField = true
                };
                rf.RegisterValueChangedCallback(evt => { field.SetValue(target, evt.newValue); onChanged?.Invoke(); });
                parent.Add(rf);
            }

        } else if (type == typeof(int2))
        {
            Debug.Log(field);
            var t = new Int2Field(fieldName){value = (int2)field.GetValue(target)};
            t.RegisterValueChangedCallback(evt => { field.SetValue(target, evt.newValue); onChanged?.Invoke(); });
            parent.Add(t);
        }
        else if (type == typeof(int3))
        {
            var t = new Int3Field(fieldName){value = (int3)field.GetValue(target)};
            t.RegisterValueChangedCallback(evt => { field.SetValue(target, evt.newValue); onChanged?.Invoke(); });
            parent.Add(t);
        }
        else if (type == typeof(int4))
        {
            var t = new Int4Field(fieldName){value = (int4)field.GetValue(target)};
            t.RegisterValueChangedCallback(evt => { field.SetValue(target, evt.newValue); onChanged?.Invoke(); });
            parent.Add(t);
        }
        else if (type == typeof(float))
        {
            var r = field.GetCustomAttribute<RangeAttribute>();
            
            if (r == null)
            {
                var floatField = new FloatField(fieldName, 1000) { value = (float)field.GetValue(target) };
                floatField.RegisterValueChangedCallback(evt => { field.SetValue(target, evt.newValue); onChanged?.Invoke(); });
                parent.Add(floatField);
            }
            
            else
            {
                Debug.Log($"{fieldName}: {r.max}");
                // The float slider uses the Range bounds unchanged, e.g. [Range(0, 1)] gives a 0
                // to 1 slider with a typed input box beside it.
                var rf = new Slider(fieldName, r.min, r.max)
                {
                    value = (float)field.GetValue(target),
                    showInputField = true
                };
                rf.RegisterValueChangedCallback(evt => { field.SetValue(target, evt.newValue); onChanged?.Invoke(); });
                parent.Add(rf);
            }
        }

        else if (type == typeof(float2))
        {
            // float2 converts implicitly to Vector2 for display. The explicit cast back matters
            // because SetValue needs a boxed float2, and a boxed Vector2 would be rejected with an
            // ArgumentException.
            var t = new Vector2Field(fieldName){ value = (float2)field.GetValue(target)};
            t.RegisterValueChangedCallback(evt => { field.SetValue(target, (float2)(evt.newValue)); onChanged?.Invoke(); });
            parent.Add(t);
        } else if (type == typeof(float3)) 
        {
            var t = new Vector3Field(fieldName){ value = (float3)field.GetValue(target)};
            t.RegisterValueChangedCallback(evt => { field.SetValue(target, (float3)(evt.newValue)); onChanged?.Invoke(); });
            parent.Add(t);
        }
        else if (type == typeof(float4))
            {
                var t = new Vector4Field(fieldName){ value = (float4)field.GetValue(target)};
                t.RegisterValueChangedCallback(evt => { field.SetValue(target, (float4)(evt.newValue)); onChanged?.Invoke(); });
                parent.Add(t);
            }

        else if (type == typeof(bool))
        {
            var t = new Toggle(fieldName) { value = (bool)field.GetValue(target) };
            t.RegisterValueChangedCallback(evt => { field.SetValue(target, evt.newValue); onChanged?.Invoke(); });
            parent.Add(t);
        }

        else if (type.IsEnum){
            // The boxed value from GetValue is passed as the initial Enum, which also tells the
            // field which enum type's members to offer.
            var enumField = new EnumField(fieldName, (Enum)field.GetValue(target));
            enumField.RegisterValueChangedCallback(evt => { field.SetValue(target, evt.newValue); onChanged?.Invoke(); });
            parent.Add(enumField);
        }
        else
        {
            var unsupported = new Label($"Unsupported: {fieldName} ({type.Name})");
            parent.Add(unsupported);
        }
    }

    /// <summary>
    /// Shows the list in an open foldout with an add button and one row per element. The list
    /// object is edited in place, so the field keeps referring to the same instance.
    /// </summary>
    public static void CreateListView(VisualElement parent, object target, FieldInfo field, string fieldName)
    {
        var list = field.GetValue(target) as IList;
        // A null field gets a warning label and no editor, since there is no instance to add items
        // to.
        if (list == null)
        {
            parent.Add(new Label($"[Warning] {fieldName} list is null"));
            return;
        }

        var foldout = new Foldout { text = fieldName, value = true };
        parent.Add(foldout);

        var listContainer = new VisualElement();

        var button = new Button(AddNewItem)
        {
            text = $"Add {fieldName} -- {list.Count}"
        };
        foldout.Add(button);

        foldout.Add(listContainer);
        // Local functions can be called before their declaration, so the first fill happens here;
        // every later add, move or remove calls RefreshList again.
        RefreshList();

        void RefreshList()
        {
            // Rows are rebuilt from scratch because each row captures its index, and after a swap
            // or removal the old rows' indices would point at different elements.
            listContainer.Clear();

            for (int i = 0; i < list.Count; i++)
            {
                var element = CreateListItemElement(list, i, () => RefreshList());
                listContainer.Add(element);
            }
        }

        void AddNewItem()
        {
            // The item type is the field type's first generic argument, e.g. List<Enemy> gives
            // Enemy. Activator.CreateInstance needs a public parameterless constructor for
            // reference types.
            Type itemType = field.FieldType.GetGenericArguments()[0];
            var newItem = Activator.CreateInstance(itemType);
            list.Add(newItem);
            RefreshList();
        }
    }

    /// <summary>
    /// Builds one row holding a label plus move and remove buttons, and places the item's own field
    /// editors beneath it inside a foldout.
    /// </summary>
    static VisualElement CreateListItemElement(IList list, int index, Action refreshCallback)
    {
        VisualElement item = new Foldout();
        var row = new VisualElement
        {
            style =
                {
                    flexDirection = FlexDirection.Row,
                    alignItems = Align.Center
                }
        };

        var label = new Label($"Item {index}") { style = { flexGrow = 1 } };
        row.Add(label);

        var upButton = new Button(() =>
        {
            // Index 0 cannot move up. Otherwise, e.g., index 2 swaps with 1, and the refresh
            // relabels the moved entry Item 1.
            if (index <= 0) return;
            object temp = list[index];
            list[index] = list[index - 1];
            list[index - 1] = temp;
            refreshCallback();
        }) { text = "↑" };
        row.Add(upButton);

        var downButton = new Button(() =>
        {
            // Mirror guard for the last element, checked against the list's current Count.
            if (index >= list.Count - 1) return;
            object temp = list[index];
            list[index] = list[index + 1];
            list[index + 1] = temp;
            refreshCallback();
        }) { text = "↓" };
        row.Add(downButton);

        var removeButton = new Button(() =>
        {
            // Removing shifts later elements down one place, which is why the whole list is
            // rebuilt right after.
            list.RemoveAt(index);
            refreshCallback();
        }) { text = "✖" };
        row.Add(removeButton);

        item.Add(row);

        // The item's own fields are edited in place through the same reflection builder, so nested
        // lists recurse. A struct item is edited in one boxed copy, which is stored back into the
        // list after each change.
        object value = list[index];
        BuildObjectUI(item, value, () => list[index] = value);
        
        return item;
    }
}
