/*
 * Tests the noise editor through host commands. Run fails the test on any "Exception" in the
 * output, and Fresh opens the editor on a rebuilt default noise under a given name. Sent captures
 * the last container passed to OnValueChangedCallback, and Preview reads a buffer from the preview
 * render texture's material. The tests cover opening, every setting, filter lists, saving, loading
 * and deleting, a restart in separate host processes, disabled filters, the post-process bits and
 * the resolution caps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

[Collection("App")]
public class NoiseEditorTests
{
    static string Run(params string[] commands)
    {
        string printed = App.Run(commands);
        Assert.DoesNotContain("Exception", printed);
        return printed;
    }

    /// <summary>Opens the editor on a fresh default noise: reloading a noise with no file rebuilds it.</summary>
    static NoiseData Fresh(string name)
    {
        App.CloseScreens();
        // The name is set before the reload, so the reload targets that name.
        Run("click Noise Editor", $"set Noise Name = {name}", "click Reload from file");
        return UIManager.CurrentNoiseData;
    }

    /// <summary>What the noise last handed its listeners while the commands ran.</summary>
    static NoiseDataContainer Sent(NoiseData nd, params string[] commands)
    {
        NoiseDataContainer sent = null;
        Action<NoiseDataContainer> keep = ndc => sent = ndc;
        nd.OnValueChangedCallback += keep;
        Run(commands);
        // The handler is removed so later commands do not overwrite the result. The result is null
        // if the noise never notified its listeners.
        nd.OnValueChangedCallback -= keep;
        return sent;
    }

    static T[] Preview<T>(string buffer) where T : struct
    {
        // The whole buffer is copied out, with the length taken from its count.
        var b = Resources.Load<CustomRenderTexture>("Materials/NoisePreviewRT").material.GetBuffer(buffer);
        var data = new T[b.count];
        b.GetData(data);
        return data;
    }

    /// <summary>
    /// The title is the first Label in the editor.
    /// </summary>
    static string Title(NoiseData nd) => nd.Q<Label>().text;

    [Fact]
    public void NoiseEditorAndPreviewOpenAndClose()
    {
        var nd = Fresh("nt-open");
        Assert.True(UIManager.LeftPanel.Contains(nd) && UIManager.RightPanel.Contains(nd.NoisePreview));

        // The current state is read first because an earlier test may have left the preview either
        // shown or closed.
        bool shown = nd.NoisePreview.Visible;
        Run(shown ? "click Close Noise Preview" : "click Show Noise Preview");
        Assert.NotEqual(shown, nd.NoisePreview.Visible);
        // The preview holds an Image only while it is shown.
        Assert.Equal(!shown, nd.NoisePreview.Q<Image>() != null);
        Run(shown ? "click Show Noise Preview" : "click Close Noise Preview");
        Assert.Equal(shown, nd.NoisePreview.Q<Image>() != null);

        // A second click on Noise Editor closes both the editor and its preview.
        Run("click Noise Editor");
        Assert.False(UIManager.LeftPanel.Contains(nd) || UIManager.RightPanel.Contains(nd.NoisePreview));
    }

    [Fact]
    public void EverySettingReachesTheNoiseData()
    {
        var nd = Fresh("nt-settings");
        Assert.Equal("Noise Editor: nt-settings", Title(nd));
        // The "#2" settings target the second control with each label. Seed -5 ends up stored as
        // 0. X = 1000 is capped to 321 for 3D, while y and z keep 128. Scale and offset get w = 1
        // and w = 0. All four post-process bits set give RidgeInvPowNorm 15.
        Run("set Noise Name = nt-settings2", "set Dimensions = 3", "set Seed = -5", "set X = 1000",
            "set Scale = 2,3,4", "set Offset = 1,1,1", "set Ridged #2 = true", "set Invert #2 = true",
            "set Normalize 0-1 #2 = true", "set Use Power Function #2 = true", "set Pow Amount = 3");
        // After edits the title shows the new name with a trailing "*", while NoiseName itself has
        // none.
        Assert.Equal("Noise Editor: nt-settings2*", Title(nd));
        Assert.Equal("nt-settings2", nd.NoiseName);
        var d = nd.GetNoiseDataStructs().Data;
        Assert.Equal((3u, new uint3(321, 128, 128), 0u), (d.Dimensions, d.Resolution, d.Seed));
        Assert.Equal((new float4(2, 3, 4, 1), new float4(1, 1, 1, 0)), (d.Scale, d.Offset));
        Assert.Equal((15u, 3f), (d.RidgeInvPowNorm, d.PowAmount));

        // The resolution and the scale/offset fields follow the dimension count.
        var fields = new[] { (typeof(IntegerField), typeof(FloatField)), (typeof(Int2Field), typeof(Vector2Field)),
            (typeof(Int3Field), typeof(Vector3Field)), (typeof(Int4Field), typeof(Vector4Field)) };
        // In the basic foldout, child 3 is the resolution field and child 4 holds the scale and
        // offset fields; both change type with the dimension count.
        var basic = nd.Q<Foldout>();
        for (int dims = 1; dims <= 4; dims++)
        {
            Assert.Equal(dims, (int)Sent(nd, $"set Dimensions = {dims}").Data.Dimensions);
            Assert.IsType(fields[dims - 1].Item1, basic.ElementAt(3));
            Assert.Equal(new[] { fields[dims - 1].Item2, fields[dims - 1].Item2 }, basic.ElementAt(4).Children().Select(c => c.GetType()));
        }
        // The setting's label is used exactly as shown. With it on, resolution becomes a single
        // SliderInt, and 50 sets all three axes.
        Run("set Regular Length (Square, Cube, Hiper-Cube = true", "set Resolution = 50");
        Assert.IsType<SliderInt>(basic.ElementAt(3));
        Assert.Equal(new uint3(50), nd.GetNoiseDataStructs().Data.Resolution);
    }

    [Fact]
    public void FilterListsAndFilterSettingsReachTheNoiseData()
    {
        var nd = Fresh("nt-filters");
        // "Seed #3" is the seed of the newly added filter, after the noise's own seed and the
        // first filter's seed. Moving that filter up gives seeds [5, 0].
        Run("click Add -- 1", "set Seed #3 = 5", "click ↑ #2");
        Assert.Equal(new[] { 5, 0 }, nd.NoiseFilters.Select(f => f.Seed));
        Run("click ↓ #1");
        Assert.Equal(new[] { 0, 5 }, nd.NoiseFilters.Select(f => f.Seed));
        Run("click ✖ #1");
        Assert.Equal(5, Assert.Single(nd.NoiseFilters).Seed);

        // Folding the first item switches its arrow to ▶ and hides the filter with display None.
        Assert.Contains("Label \"▶ Item #1\"", Run("click ▼ Item #1 #1", "print"));
        Assert.Equal(DisplayStyle.None, nd.NoiseFilters[0].style.display.value);

        // With the noise filter folded away, the new domain warp filter's fields are the first shown.
        var sent = Sent(nd, "click Add -- 0", "set Add/Multiply = Multiplicative", "set Noise Type = Cell",
            "set Cellular Type = Distance2", "set Jitter = 0.5", "set Seed #2 = 3", "set Scale #2 = 2,2",
            "set Offset #2 = 1,2", "set Amplitude = 0.5", "set Frequency = 4", "set Octaves = 6",
            "set Persistence = 0.25", "set Lacunarity = 3", "set Ridged = true", "set Use Power Function = true",
            "set Pow Amount = 2");
        var dw = Assert.Single(sent.DWFilters);
        // Multiplicative gives ApplicationType 1; the noise and cell types are stored as 2.
        Assert.Equal((1u, 2u, 2u, 0.5f, 3u), (dw.ApplicationType, dw.NoiseType, dw.CellReturnType, dw.Jitter, dw.Seed));
        // A 2D scale and offset pad z and w with 1 for scale and 0 for offset.
        Assert.Equal((new float4(2, 2, 1, 1), new float4(1, 2, 0, 0)), (dw.Scale, dw.Offset));
        Assert.Equal((0.5f, 4f, 6u, 0.25f, 3f), (dw.Amplitude, dw.Frequency, dw.Octaves, dw.Persistance, dw.Lacunarity));
        // 5 = Ridged (1) + power function (4), the same bit layout the bits test checks.
        Assert.Equal((5u, 2f), (dw.RidgeInvPowNorm, dw.PowAmount));

        // The cellular foldout is present only while the noise type is Cell.
        static bool CellShown(NoiseFilter f) => f.Children().Any(c => c is Foldout { text: "Cellular Variables" });
        Assert.True(CellShown(nd.DWFilters[0]));
        Run("set Noise Type = Sin");
        Assert.False(CellShown(nd.DWFilters[0]));
        Run("click ▶ Item #1 #1");
        Assert.Equal(DisplayStyle.Flex, nd.NoiseFilters[0].style.display.value);
    }

    [Fact]
    public void SaveLoadReloadAndDelete()
    {
        var nd = Fresh("Default");
        Run("click Save");
        // Saving a noise named Default stores it, and renames the noise, as UnnamedNoiseWompWomp.
        Assert.Equal("UnnamedNoiseWompWomp", nd.NoiseName);
        Assert.NotNull(SaveLoadSystem.LoadNoiseData("UnnamedNoiseWompWomp"));

        // A new Guid gives each run its own file name.
        string name = "nt-save-" + Guid.NewGuid().ToString("N");
        // The noise's own Post process is the last foldout of the editor's body.
        Toggle[] PostProcess() => nd.Q<ScrollView>().Children().OfType<Foldout>().Last().Children().OfType<Toggle>().ToArray();
        Run($"set Noise Name = {name}", "set Seed = 7");
        PostProcess()[0].value = true;
        Run("click Save", "set Seed = 9");
        PostProcess()[0].value = false;
        // Seed 9 and the cleared toggle were never saved, so the reload brings back seed 7, the
        // first toggle on and a title without "*".
        Run("click Reload from file", "click Reload from file");
        Assert.Equal(7, nd.Seed);
        Assert.Equal(new[] { true, false, false, false }, PostProcess().Select(t => t.value));
        Assert.Equal("Noise Editor: " + name, Title(nd));
        Assert.Equal(7u, SaveLoadSystem.LoadNoiseData(name).Data.Seed);

        // The editor's own noise is renamed unsaved, so the saved one is the only row of that name.
        if (!nd.NoisePreview.Visible) Run("click Show Noise Preview");
        string printed = Run("set Noise Name = nt-unsaved", "click Load", "print");
        // The first row's bin button is disabled and every other bin is enabled.
        var bins = printed.Split('\n').Where(l => l.Contains("🗑️")).ToList();
        Assert.EndsWith("[disabled]", bins[0]);
        Assert.DoesNotContain(bins.Skip(1), l => l.Contains("disabled"));
        Assert.Contains($"Button \"{name}\"", printed);

        Run($"click {name}");
        var picked = UIManager.CurrentNoiseData;
        // Clicking a row makes that stored noise current and shows it in both panels with its
        // preview image.
        Assert.Same(UIManager.Instance.Noises[name], picked);
        Assert.True(UIManager.LeftPanel.Contains(picked) && UIManager.RightPanel.Contains(picked.NoisePreview));
        Assert.NotNull(picked.NoisePreview.Q<Image>());
        // The preview's data buffer now carries the picked noise's seed.
        Assert.Equal(7u, Preview<NoiseDataS>("_noiseDataBuffer")[0].Seed);

        // Turns the 0-based position in the sorted names into the 1-based # of its bin button,
        // counting one bin before it.
        int row = new SortedSet<string>(UIManager.Instance.Noises.Keys).ToList().IndexOf(name) + 2;
        // Picking the default row afterwards leaves the default as the current noise.
        printed = Run("click Load", $"click 🗑️ #{row}", "print", "click " + UIManager.DefaultNoiseData.NoiseName);
        Assert.DoesNotContain($"Button \"{name}\"", printed);
        Assert.False(UIManager.Instance.Noises.ContainsKey(name));
        Assert.DoesNotContain(name, SaveLoadSystem.GetNoiseDataFileNames());
        Assert.Same(UIManager.DefaultNoiseData, UIManager.CurrentNoiseData);
    }

    [Fact]
    public void SavedNoisesAreListedAfterARestart()
    {
        // Both host processes use this folder, so the second can list what the first saved.
        string folder = Directory.CreateTempSubdirectory("noisetool-restart").FullName;
        string Host(string commands)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "NoiseToolHost.dll"))
                { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.Environment["UNITY_PERSISTENT_DATA_PATH"] = folder;
            using var host = Process.Start(start);
            host.StandardInput.Write(commands);
            host.StandardInput.Close();
            string output = host.StandardOutput.ReadToEnd();
            // The first process must exit before the second starts, so that its save is on disk.
            host.WaitForExit();
            return output;
        }

        Host("click Noise Editor\nset Noise Name = Restarted\nset Seed = 42\nclick Save\n");
        string printed = Host("click Noise Editor\nclick Load\nclick Restarted\nprint\n");
        Assert.DoesNotContain("Exception", printed);
        Assert.Contains("Label \"Noise Editor: Restarted\"", printed);
        Assert.Contains("IntegerField \"Seed\" = 42", printed);
    }

    [Fact]
    public void DisabledFiltersAreLeftOutOfWhatThePreviewGets()
    {
        Fresh("nt-enabled");
        // Noise filters get seeds 1, 2 and 3 and domain-warp filters get seeds 4 and 5. After the
        // three Enabled clicks, only the filters with seeds 2 and 4 are left in what the preview
        // receives.
        Run("click Add -- 1", "click Add -- 2", "set Seed #2 = 1", "set Seed #3 = 2", "set Seed #4 = 3",
            "click Add -- 0", "click Add -- 1", "set Seed #5 = 4", "set Seed #6 = 5",
            "click Enabled #1", "click Enabled #3", "click Enabled #5");
        var data = Preview<NoiseDataS>("_noiseDataBuffer")[0];
        // The counts sent to the preview leave out disabled filters.
        Assert.Equal((1u, 1u), (data.NoiseFiltersCount, data.DWFiltersCount));
        Assert.Equal(2u, Assert.Single(Preview<NoiseFilterS>("_noiseFilterBuffer")).Seed);
        Assert.Equal(4u, Assert.Single(Preview<NoiseFilterS>("_dwFilterBuffer")).Seed);
    }

    [Fact]
    public void PostProcessBitsRoundTripThroughSaveAndLoad()
    {
        App.CloseScreens();
        string name = "nt-bits-" + Guid.NewGuid().ToString("N");
        // All 16 combinations of the four flags: bit 1 Ridged, 2 Invert, 4 UsePowerFunction, 8
        // Normalize01. The filter stores 15 - bits, so each of its flags is the opposite of the
        // noise's.
        for (uint bits = 0; bits < 16; bits++)
        {
            var filter = new NoiseFilterS { RidgeInvPowNorm = 15 - bits, Octaves = 1, PowAmount = 2 };
            SaveLoadSystem.SaveNoiseData(name, new NoiseDataContainer
            {
                Data = new NoiseDataS { Dimensions = 2, Resolution = new uint3(8), RidgeInvPowNorm = bits, PowAmount = 2, NoiseFiltersCount = 1 },
                NoiseFilters = new List<NoiseFilterS> { filter }, DWFilters = new List<NoiseFilterS>()
            });
            // As UIManager loads the saved noises when the program starts.
            var nd = new NoiseData(SaveLoadSystem.LoadNoiseData(name), name);
            var f = nd.NoiseFilters[0];
            Assert.Equal(((bits & 1) != 0, (bits & 2) != 0, (bits & 4) != 0, (bits & 8) != 0), (nd.Ridged, nd.Invert, nd.UsePowerFunction, nd.Normalize01));
            Assert.Equal(((bits & 1) == 0, (bits & 2) == 0, (bits & 4) == 0, (bits & 8) == 0), (f.Ridged, f.Invert, f.UsePowerFunction, f.Normalize01));
            var again = nd.GetNoiseDataStructs();
            // Rebuilding the structs from the loaded editor must give back the same bits for both
            // the noise and the filter.
            Assert.Equal((bits, 15 - bits), (again.Data.RidgeInvPowNorm, again.NoiseFilters[0].RidgeInvPowNorm));
            nd.Dispose();
        }
        // The one file name reused by all 16 saves is deleted at the end.
        SaveLoadSystem.DeleteNoiseDataFile(name);
    }

    [Fact]
    public void ResolutionIsCappedPerDimension()
    {
        var nd = Fresh("nt-cap");
        Run("set Dimensions = 1");
        nd.Resolution = new int4(40_000_000);
        // In 1D, x, y and z are all capped at 33553919, and w stays 1.
        Assert.Equal(new int4(33553919, 33553919, 33553919, 1), nd.Resolution);
        // Switching the dimension count applies the new cap to what is already set.
        foreach (var (dims, cap) in new[] { (2, 5791), (3, 321), (4, 321) })
        {
            Run($"set Dimensions = {dims}");
            Assert.Equal(new int4(cap, cap, cap, 1), nd.Resolution);
            nd.Resolution = new int4(40_000_000);
            Assert.Equal(new int4(cap, cap, cap, 1), nd.Resolution);
        }
    }
}
