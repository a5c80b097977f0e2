/*
 * Tests the host's top-level behaviour. The main buttons must open their screens, and a second
 * UIManager must leave the first in place. A reloaded scene must start on the default noise and
 * still respond to clicks. The last test starts the built NoiseToolHost.dll as a separate process
 * and pipes commands in on standard input.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

[Collection("App")]
public class HostTests
{
    [Fact]
    public void MainButtonsOpenTheirScreens()
    {
        App.CloseScreens();
        string printed = App.Run("click Noise Editor");
        Assert.True(UIManager.LeftPanel.Contains(UIManager.CurrentNoiseData));
        Assert.True(UIManager.RightPanel.Contains(UIManager.CurrentNoiseData.NoisePreview));

        printed += App.Run("click Benchmark");
        Assert.True(UIManager.RightPanel.Contains(UIManager.BenchmarkUI));

        // Texture Editor and Benchmark share the right panel, so opening one removes the other.
        printed += App.Run("click Texture Editor");
        Assert.True(UIManager.RightPanel.Contains(UIManager.TextureEditorUI));
        Assert.False(UIManager.RightPanel.Contains(UIManager.BenchmarkUI));
        Assert.DoesNotContain("Exception", printed);
    }

    [Fact]
    public void SecondManagerLeavesTheFirstAloneAndAReloadedSceneWorks()
    {
        App.CloseScreens();
        var first = UIManager.Instance;
        var second = new GameObject("UI 2");
        second.AddComponent<UIDocument>();
        second.AddComponent<UIManager>();
        // Start is run by hand on the second manager; the first must remain Instance, and
        // BenchmarkUI.Instance must stay the screen UIManager exposes.
        second.SendMessage("Start");
        Assert.Same(first, UIManager.Instance);
        Assert.Same(UIManager.BenchmarkUI, BenchmarkUI.Instance);

        App.Reload();
        Assert.NotSame(first, UIManager.Instance);
        // After Reload the current noise is the default again.
        Assert.Same(UIManager.CurrentNoiseData, UIManager.DefaultNoiseData);
        string printed = App.Run("click Noise Editor", "click Benchmark");
        Assert.True(UIManager.LeftPanel.Contains(UIManager.CurrentNoiseData));
        Assert.True(UIManager.RightPanel.Contains(UIManager.BenchmarkUI));
        Assert.Contains("Label \"Noise Editor: Default\"", App.Run("print"));
        Assert.DoesNotContain("Exception", printed);
    }

    /// <summary>
    /// The README's example, piped into the built host as a user runs it.
    /// </summary>
    [Fact]
    public void HostTakesTypedCommandsUntilInputEnds()
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "NoiseToolHost.dll"))
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
        };
        // The process gets a new temp directory through UNITY_PERSISTENT_DATA_PATH.
        start.Environment["UNITY_PERSISTENT_DATA_PATH"] = Directory.CreateTempSubdirectory().FullName;
        using var host = Process.Start(start);
        // Standard error is drained asynchronously while standard output is read to the end, so
        // neither pipe can fill up and stall the process.
        var errors = host.StandardError.ReadToEndAsync();
        host.StandardInput.Write("print\nclick Noise Editor\nprint\nclick Benchmark\nprint\nclick Texture Editor\nprint\n");
        // Closing input ends the command stream, after which the host is expected to exit.
        host.StandardInput.Close();
        string output = host.StandardOutput.ReadToEnd();
        Assert.True(host.WaitForExit(60000));

        Assert.Contains("Button \"Noise Editor\"", output);
        int editor = output.IndexOf("Label \"Noise Editor: Default");
        int benchmark = output.IndexOf("Label \"Benchmark Noises\"");
        int texture = output.IndexOf("Label \"Texture Editor\"");
        // IndexOf returns -1 when a label is missing, so the chain requires all three labels, in
        // the order the screens were opened.
        Assert.True(0 < editor && editor < benchmark && benchmark < texture, output);
        Assert.DoesNotContain("Exception", output + errors.Result);
    }
}
