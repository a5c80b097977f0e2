using System.IO;
using Xunit;

/// <summary>
/// The one program of this test run, started as the host starts it; the tests that use it run one
/// at a time in the "App" collection.
/// </summary>
public static class App
{
    static Host _host;
    public static Host Host => _host ??= Host.Start();

    /// <summary>
    /// Runs host commands and returns what they printed.
    /// </summary>
    public static string Run(params string[] commands)
    {
        var output = new StringWriter();
        foreach (var command in commands)
            Host.Execute(command, output);
        return output.ToString();
    }

    /// <summary>
    /// Destroys the scene and builds it again, as a scene load does; static state stays.
    /// </summary>
    public static void Reload()
    {
        UnityEngine.Object.Destroy(Host.Scene);
        _host = Host.Start();
    }

    /// <summary>
    /// Closes whatever screens an earlier test left open, through the main buttons.
    /// </summary>
    public static void CloseScreens()
    {
        _ = Host;
        // The open editor's title "Texture Editor" comes before the main button.
        if (UIManager.TextureEditorUI.Visible) Run("click Texture Editor #2");
        if (UIManager.BenchmarkUI.Visible) Run("click Benchmark");
        if (UIManager.LeftPanel.Contains(UIManager.CurrentNoiseData)) Run("click Noise Editor");
    }
}

[CollectionDefinition("App", DisableParallelization = true)]
public class AppCollection
{
}
