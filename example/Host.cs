using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Does the Unity player's part on the stand-in: builds the scene, calls Start and Update, shows the
/// screen as text and takes typed clicks and values.
/// </summary>
public class Host
{
    /// <summary>
    /// Set only by Start; Root reads through it.
    /// </summary>
    public GameObject Scene { get; private set; }
    public VisualElement Root => Scene.GetComponent<UIDocument>().rootVisualElement;

    /// <summary>
    /// Builds the scene with blank placeholders for the engine assets and sends it Start.
    /// </summary>
    public static Host Start()
    {
        // All placeholders go into Resources before the UI object exists, so they are present when
        // Start is sent.
        var quad = new GameObject("BenchQuad");
        var noiseToMaterial = quad.AddComponent<NoiseToMaterial>();
        // Set as Unity's loader sets a serialized private field.
        typeof(NoiseToMaterial).GetField("_material", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(noiseToMaterial, new Material());
        Resources.Add("Prefabs/BenchQuad", quad);
        Resources.Add("Materials/NoisePreviewRT", new CustomRenderTexture { material = new Material() });
        Resources.Add("Materials/TexturePreviewRT", new CustomRenderTexture { material = new Material() });

        var host = new Host { Scene = new GameObject("UI") };
        host.Scene.AddComponent<UIDocument>();
        // StyleSheet is assigned before Start is sent, so Start sees it set.
        host.Scene.AddComponent<UIManager>().StyleSheet = new StyleSheet();
        host.Send("Start", Console.Out);
        return host;
    }

    /// <summary>
    /// Sends a message to the scene; an exception is printed and the program goes on, as Unity logs it.
    /// </summary>
    public void Send(string message, TextWriter output)
    {
        Guard(() => Scene.SendMessage(message), output);
    }

    public void Frame(TextWriter output) => Send("Update", output);

    /// <summary>
    /// Calls Update about every 16 ms, taking the commands read from input between frames, until
    /// the input ends.
    /// </summary>
    public void Run(TextReader input, TextWriter output)
    {
        // ReadLine blocks, so a background thread reads input and queues lines. Frames keep
        // running while no input arrives, and the thread never keeps the process alive.
        var lines = new System.Collections.Concurrent.BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = input.ReadLine()) != null)
                lines.Add(line);
            // Marks the end of input; the loop below stops once the queue is also empty.
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!lines.IsCompleted)
        {
            // Each pass runs one Update, then every command queued since, then sleeps for about
            // one 60 Hz frame.
            Frame(output);
            while (lines.TryTake(out string line))
                Execute(line, output);
            Thread.Sleep(16);
        }
        // Sent once, after input ends and the last queued command has run.
        Send("OnDestroy", output);
    }

    /// <summary>
    /// click TEXT [#N], set LABEL [#N] = VALUE, print, wait SECONDS.
    /// </summary>
    public void Execute(string line, TextWriter output)
    {
        // The first word is the command and the trimmed remainder is its argument: "set Size #2 =
        // 3" gives "set" and "Size #2 = 3".
        line = line.Trim();
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
        switch (command)
        {
            case "":
                return;
            case "print":
                Print(Root, 0, output);
                return;
            case "wait":
                var clock = Stopwatch.StartNew();
                // Invariant culture, so "0.5" means half a second in any locale.
                double seconds = double.Parse(rest, CultureInfo.InvariantCulture);
                // Frames go on during a wait; lines typed meanwhile stay queued until it ends.
                while (clock.Elapsed.TotalSeconds < seconds)
                {
                    Frame(output);
                    Thread.Sleep(16);
                }
                return;
            case "click":
                // #N counts from 1 among matches, in the order Shown gives.
                var (text, index) = SplitIndex(rest);
                // An element with no text or label is named by its kind, e.g. Button.
                var target = Shown(Root).Where(e => TextOf(e) == text || (string.IsNullOrEmpty(TextOf(e)) && e.GetType().Name == text)).ElementAtOrDefault(index);
                if (target == null)
                    output.WriteLine($"No shown element '{text}' #{index + 1}");
                else
                    Guard(() => { using var evt = ClickEvent.GetPooled(); evt.target = target; target.SendEvent(evt); }, output);
                return;
            case "set":
                int equals = rest.IndexOf('=');
                // Without '=' the whole text is the label and the value is empty.
                var (label, fieldIndex) = SplitIndex(equals < 0 ? rest : rest.Substring(0, equals).Trim());
                string value = equals < 0 ? "" : rest.Substring(equals + 1).Trim();
                var field = Shown(Root).Where(e => ValueProperty(e) != null && LabelOf(e) == label).ElementAtOrDefault(fieldIndex);
                if (field == null)
                    output.WriteLine($"No shown field '{label}' #{fieldIndex + 1}");
                else
                    Guard(() => { var p = ValueProperty(field); p.SetValue(field, Parse(value, p.PropertyType, p.GetValue(field))); }, output);
                return;
            default:
                output.WriteLine($"Unknown command '{command}'; use click, set, print or wait");
                return;
        }
    }

    static void Guard(Action action, TextWriter output)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            // A reflective call wraps what the callee threw in TargetInvocationException; the
            // inner exception is printed instead.
            output.WriteLine(e.InnerException is { } inner && e is TargetInvocationException ? inner : e);
        }
    }

    static (string text, int index) SplitIndex(string text)
    {
        // The last " #" is used, so "Seed #1 #2" gives ("Seed #1", 1). A suffix that is not a
        // positive integer stays in the text, with index 0.
        int hash = text.LastIndexOf(" #", StringComparison.Ordinal);
        if (hash >= 0 && int.TryParse(text.Substring(hash + 2), out int n) && n > 0)
            return (text.Substring(0, hash).Trim(), n - 1);
        return (text, 0);
    }

    /// <summary>
    /// Only an inline display of None counts; StyleEnum equality also compares the keyword, so an
    /// unset display counts as shown.
    /// </summary>
    static bool Hidden(VisualElement e) => e.style.display == DisplayStyle.None;

    static IEnumerable<VisualElement> Children(VisualElement e)
    {
        // Walks hierarchy, so a field's own label element is reached.
        for (int i = 0; i < e.hierarchy.childCount; i++)
            yield return e.hierarchy[i];
    }

    /// <summary>
    /// Pre-order; a hidden element drops out with its whole subtree.
    /// </summary>
    static IEnumerable<VisualElement> Shown(VisualElement e)
    {
        if (Hidden(e))
            yield break;
        yield return e;
        foreach (var child in Children(e))
            foreach (var shown in Shown(child))
                yield return shown;
    }

    static object Property(object o, string name) =>
        o.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.GetValue(o);

    static PropertyInfo ValueProperty(VisualElement e)
    {
        return e.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(p => p.Name == "value" && p.CanWrite);
    }

    /// <summary>
    /// A field's label; a field without one takes the text of its first child label.
    /// </summary>
    static string LabelOf(VisualElement e) =>
        Property(e, "label") as string ?? (ValueProperty(e) != null ? (Children(e).FirstOrDefault() as Label)?.text : null);

    /// <summary>
    /// Non-empty text wins; otherwise the label, so a field is clicked by its label.
    /// </summary>
    static string TextOf(VisualElement e) =>
        Property(e, "text") is string text && text.Length > 0 ? text : LabelOf(e);

    static object Parse(string text, Type type, object current)
    {
        if (type == typeof(string)) return text;
        if (type == typeof(bool)) return bool.Parse(text);
        // The declared type can be Enum itself, so the runtime type of the current value is used;
        // names match ignoring case.
        if (type == typeof(Enum) || type.IsEnum) return Enum.Parse((current ?? Activator.CreateInstance(type)).GetType(), text, true);
        if (type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        // Vectors and colours: their fields in order, from x,y[,z[,w]].
        object boxed = current ?? Activator.CreateInstance(type);
        var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
        var parts = text.Split(',');
        for (int i = 0; i < parts.Length && i < fields.Length; i++)
            fields[i].SetValue(boxed, Convert.ChangeType(parts[i].Trim(), fields[i].FieldType, CultureInfo.InvariantCulture));
        return boxed;
    }

    /// <summary>
    /// Floats show at most three decimals (0.12345 prints 0.123, 2 prints 2). Structs print as
    /// comma-joined fields, the form Parse reads back.
    /// </summary>
    static string Format(object value) => value switch
    {
        null => "null",
        float f => f.ToString("0.###", CultureInfo.InvariantCulture),
        IFormattable f when value.GetType().IsPrimitive => f.ToString(null, CultureInfo.InvariantCulture),
        _ when value.GetType().IsValueType && !value.GetType().IsPrimitive && !value.GetType().IsEnum =>
            string.Join(",", value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => Format(f.GetValue(value)))),
        _ => value.ToString()
    };

    static void Print(VisualElement e, int depth, TextWriter output)
    {
        string line = new string(' ', depth * 2) + e.GetType().Name;
        string text = TextOf(e);
        if (!string.IsNullOrEmpty(text)) line += $" \"{text}\"";
        var value = ValueProperty(e);
        if (value != null) line += " = " + Format(value.GetValue(e));
        if (!e.enabledSelf) line += " [disabled]";
        if (Hidden(e)) line += " [hidden]";
        output.WriteLine(line);
        // A hidden element is listed with [hidden], but its children are not.
        if (Hidden(e))
            return;
        foreach (var child in Children(e))
            Print(child, depth + 1, output);
    }
}
