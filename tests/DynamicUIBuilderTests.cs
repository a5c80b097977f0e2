/*
 * Checks that DynamicUIBuilder.GetObjectUI builds a control for each field of Target. Each control
 * must match the field's type, respect [Range], start with the field's value and write changes
 * back into the object. List fields get an editor that adds, moves and removes items. All walks
 * the tree, F finds a control by its label (or by Name for the Int2/3/4 fields), and Click sends a
 * click to the n-th button whose text starts with a prefix. One test walks through all of this in
 * order on a single Target.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

public class DynamicUIBuilderTests
{
    public enum Mode { A, B, C }

    /// <summary>
    /// New list items start as ("new", 1), which the move assertions below rely on.
    /// </summary>
    public class Item { public string name = "new"; public int count = 1; }

    /// <summary>
    /// A value-type item, so edits must be stored back into the list rather than into a copy.
    /// </summary>
    public struct Point { public int px; }

    public class Target
    {
        public string text = "hi";
        public int number = 7;
        /// <summary>
        /// A [Range] int gets a SliderInt bounded 0 to 100; the float version gets a Slider.
        /// </summary>
        [Range(0, 100)] public int rangedInt = 50;
        public int2 i2 = new int2(1, 2);
        public int3 i3 = new int3(1, 2, 3);
        public int4 i4 = new int4(1, 2, 3, 1);
        public float f = 1.5f;
        [Range(0, 100)] public float rangedFloat = 40.5f;
        public float2 f2 = new float2(1, 2);
        public float3 f3 = new float3(1, 2, 3);
        public float4 f4 = new float4(1, 2, 3, 4);
        public bool flag = true;
        public Mode mode = Mode.B;
        public List<Item> items = new List<Item>();
        public List<Point> points = new List<Point>();
        /// <summary>
        /// A double has no control and is shown as the label "Unsupported: unsupported (Double)".
        /// </summary>
        public double unsupported = 2;
        /// <summary>
        /// A private [SerializeField] field still gets a control labelled "hidden"; Hidden exposes
        /// it for the assertions.
        /// </summary>
        [SerializeField] private int hidden = 9;
        public int Hidden => hidden;
    }

    static IEnumerable<VisualElement> All(VisualElement e) =>
        new[] { e }.Concat(e.hierarchy.Children().SelectMany(All));

    /// <summary>
    /// Int2/3/4Field are matched by Name, and the other controls by reading a "label" property
    /// through reflection; First throws when nothing matches.
    /// </summary>
    static T F<T>(VisualElement root, string label) where T : VisualElement =>
        All(root).OfType<T>().First(c => c switch
        {
            Int2Field a => a.Name == label, Int3Field a => a.Name == label, Int4Field a => a.Name == label,
            _ => (string)c.GetType().GetProperty("label")?.GetValue(c) == label,
        });

    /// <summary>
    /// Matches buttons by text prefix in tree order, and n picks among the matches, so "↓" with 0
    /// is the first item's down button.
    /// </summary>
    static void Click(VisualElement root, string text, int n = 0) =>
        All(root).OfType<Button>().Where(b => b.text.StartsWith(text)).ElementAt(n).SendEvent(ClickEvent.GetPooled());

    [Fact]
    public void ControlsShowAndWriteBackFieldsAndListEditorAddsMovesRemoves()
    {
        var t = new Target();
        var ui = DynamicUIBuilder.GetObjectUI(t);

        // Each control starts with its field's value.
        Assert.Equal("hi", F<TextField>(ui, "text").value);
        Assert.Equal(7, F<IntegerField>(ui, "number").value);
        var sliderInt = F<SliderInt>(ui, "rangedInt");
        Assert.Equal((50, 0, 100), (sliderInt.value, sliderInt.lowValue, sliderInt.highValue));
        Assert.Equal(new int2(1, 2), F<Int2Field>(ui, "i2").value);
        Assert.Equal(new int3(1, 2, 3), F<Int3Field>(ui, "i3").value);
        Assert.Equal(new int4(1, 2, 3, 1), F<Int4Field>(ui, "i4").value);
        Assert.Equal(1.5f, F<FloatField>(ui, "f").value);
        Assert.Equal(40.5f, F<Slider>(ui, "rangedFloat").value);
        Assert.Equal(new Vector2(1, 2), F<Vector2Field>(ui, "f2").value);
        Assert.Equal(new Vector3(1, 2, 3), F<Vector3Field>(ui, "f3").value);
        Assert.Equal(new Vector4(1, 2, 3, 4), F<Vector4Field>(ui, "f4").value);
        Assert.True(F<Toggle>(ui, "flag").value);
        Assert.Equal(Mode.B, F<EnumField>(ui, "mode").value);
        Assert.Equal(9, F<IntegerField>(ui, "hidden").value);
        Assert.Contains(All(ui).OfType<Label>(), l => l.text == "Unsupported: unsupported (Double)");

        // A change in a control is written back into the field.
        F<TextField>(ui, "text").value = "bye";
        F<IntegerField>(ui, "number").value = 8;
        sliderInt.value = 75;
        F<Int2Field>(ui, "i2").Y.value = 5;
        F<Int3Field>(ui, "i3").Z.value = 6;
        F<Int4Field>(ui, "i4").X.value = 4;
        F<Slider>(ui, "rangedFloat").value = 60.25f;
        F<Vector3Field>(ui, "f3").value = new Vector3(4, 5, 6);
        F<Vector4Field>(ui, "f4").value = new Vector4(5, 6, 7, 8);
        // The toggle is flipped with a click event, so flag goes from true to false.
        F<Toggle>(ui, "flag").SendEvent(ClickEvent.GetPooled());
        F<EnumField>(ui, "mode").value = Mode.C;
        F<IntegerField>(ui, "hidden").value = 10;
        Assert.Equal(("bye", 8, 75, new int2(1, 5), new int3(1, 2, 6), new int4(4, 2, 3, 1)),
            (t.text, t.number, t.rangedInt, t.i2, t.i3, t.i4));
        Assert.Equal((60.25f, new float3(4, 5, 6), new float4(5, 6, 7, 8), false, Mode.C, 10),
            (t.rangedFloat, t.f3, t.f4, t.flag, t.mode, t.Hidden));

        // The list editor adds items of the list's type, edits them in place, moves and removes them.
        Click(ui, "Add items");
        Click(ui, "Add items");
        Assert.Equal(2, t.items.Count);
        All(ui).OfType<TextField>().Where(f => f.label == "name").ElementAt(1).value = "second";
        Click(ui, "↓", 0);
        Assert.Equal(new[] { "second", "new" }, t.items.Select(i => i.name));
        All(ui).OfType<IntegerField>().Where(f => f.label == "count").ElementAt(1).value = 3;
        Click(ui, "↑", 1);
        Assert.Equal(new[] { ("new", 3), ("second", 1) }, t.items.Select(i => (i.name, i.count)));
        Click(ui, "✖", 0);
        Assert.Equal("second", Assert.Single(t.items).name);
        // Only one name field remains, so the editor rebuilds its rows after a removal.
        Assert.Single(All(ui).OfType<TextField>().Where(f => f.label == "name"));

        // A struct item's edits are stored back into the list.
        Click(ui, "Add points");
        // The point's px field is edited through its control, and the new value must appear in the
        // list.
        F<IntegerField>(ui, "px").value = 5;
        Assert.Equal(5, Assert.Single(t.points).px);
    }
}
