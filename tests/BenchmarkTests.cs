/*
 * Tests the benchmark screen and the CPU noise computers. BenchmarkTests drives the shared host
 * with text commands. OnBenchmarkScreen opens the screen, Settings applies a combination of
 * toggles, and the tests then click, wait and read the computer the screen built through
 * reflection. Results are compared with Expected, which evaluates
 * ProcessNoiseData.processNoiseData once per index. Because the tests share the "App" collection
 * they run one at a time, and OnBenchmarkScreen restores the current noise's size after each test.
 * CpuComputerTests builds its own containers and material without App and checks that four CPU
 * computer classes agree with Expected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

[Collection("App")]
public class BenchmarkTests
{
    /// <summary>
    /// Selects private instance fields for reflection; CpuComputerTests reuses it to inject a
    /// material into NoiseToMaterial.
    /// </summary>
    internal const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    // The only way to see which computer UpdateComputeMode built.
    static ComputeNoiseBase Computer => (ComputeNoiseBase)typeof(BenchmarkUI).GetField("_noiseComputer", Private).GetValue(UIManager.BenchmarkUI);

    /// <summary>
    /// Walks depth-first in pre-order over hierarchy children rather than Children(), so it also
    /// reaches elements held inside composite controls.
    /// </summary>
    static IEnumerable<VisualElement> All(VisualElement e) =>
        new[] { e }.Concat(Enumerable.Range(0, e.hierarchy.childCount).SelectMany(i => All(e.hierarchy[i])));

    /// <summary>
    /// Returns the texts in tree order, so a test can count the labels before a run and Skip that
    /// many afterwards to get only the new ones.
    /// </summary>
    static List<string> ResultLabels() => All(UIManager.BenchmarkUI).OfType<Label>().Select(l => l.text).Where(t => t.Contains("Number of renders")).ToList();

    /// <summary>
    /// Builds the reference values the computers must match exactly, one per point of the noise's
    /// grid, by calling processNoiseData with each index.
    /// </summary>
    internal static float[] Expected(NoiseDataContainer ndc, bool unity)
    {
        var nd = ndc.Data;
        // Stretches the scale by the per-axis resolution, with w kept as 1; for example, scale 0.5
        // with resolution (9,7,5) becomes (4.5,3.5,2.5,0.5).
        nd.Scale *= new float4((float3)nd.Resolution, 1);
        // Domain-warp filters come first and noise filters after them, in one array.
        var filters = ndc.DWFilters.Concat(ndc.NoiseFilters).ToArray();
        // Resolution z counts for three or more dimensions, so with (9,7,5) there are 9 values for
        // 1D, 63 for 2D and 315 for both 3D and 4D.
        int count = (int)(nd.Resolution.x * (nd.Dimensions > 1 ? nd.Resolution.y : 1) * (nd.Dimensions > 2 ? nd.Resolution.z : 1));
        return Enumerable.Range(0, count).Select(i => ProcessNoiseData.processNoiseData((uint)i, nd, filters, unity)).ToArray();
    }

    /// <summary>Opens the benchmark screen and runs the test, putting the current noise's size back afterwards.</summary>
    static void OnBenchmarkScreen(Action test)
    {
        // The Benchmark button toggles its screen, so any screen left open is closed first and the
        // click below then opens it.
        App.CloseScreens();
        var noise = UIManager.CurrentNoiseData;
        int dimensions = noise.Dimensions;
        int4 resolution = noise.Resolution;
        try
        {
            Assert.DoesNotContain("Exception", App.Run("click Benchmark"));
            test();
        }
        finally
        {
            // Runs even when an assertion fails. Dimensions are set before resolution because a
            // dimension change re-caps the resolution, so the saved resolution is applied under
            // the restored dimension count.
            noise.Dimensions = dimensions;
            noise.Resolution = resolution;
        }
    }

    /// <summary>
    /// The fourth option is labelled "SharedMemory" in GPU mode and "BurstCompiled" otherwise, so
    /// optimized maps to whichever the chosen mode shows. The printed text is returned so callers
    /// can look for "Exception".
    /// </summary>
    static string Settings(EComputeMode mode, bool unity, bool multi, bool optimized, bool mesh, bool ret) => App.Run(
        $"set Compute mode = {mode}", $"set Use Unity noise functions = {unity}", $"set Multi-threaded = {multi}",
        $"set {(mode == EComputeMode.GPU ? "SharedMemory" : "BurstCompiled")} = {optimized}",
        $"set With mesh update = {mesh}", $"set With Return Results = {ret}");

    [Fact]
    public void ComputeOnceShowsAResultForACpuModeAndTheGpu()
    {
        OnBenchmarkScreen(() =>
        {
            int labels = ResultLabels().Count;
            // Jobs mode with Unity noise, multi-threading, Burst and mesh update on, and returning
            // results off.
            string printed = Settings(EComputeMode.CPU_UsingJobsSystem, true, true, true, true, false);
            printed += App.Run("click Compute Once", "wait 0.3");
            float[] result = Computer.GetResult();
            // The reference is built with unity set to true to match the setting above; any
            // difference in any value fails the test.
            Assert.Equal(Expected(UIManager.CurrentNoiseData.GetNoiseDataStructs(), true), result);
            // With mesh update on, the prefab quad's private material must hold the same values in
            // its _result buffer and the current dimension count in _dimensions.
            var quad = Resources.Load<GameObject>("Prefabs/BenchQuad").GetComponent<NoiseToMaterial>();
            var material = (Material)typeof(NoiseToMaterial).GetField("_material", Private).GetValue(quad);
            var drawn = new float[result.Length];
            material.GetBuffer("_result").GetData(drawn);
            Assert.Equal(result, drawn);
            Assert.Equal(UIManager.CurrentNoiseData.Dimensions, material.GetInt("_dimensions"));

            // The second run uses the GPU with mesh update off and waits longer before its label
            // is read.
            printed += Settings(EComputeMode.GPU, true, true, true, false, false);
            printed += App.Run("click Compute Once", "wait 1.3");
            Assert.IsType<ComputeGPUNoiseData>(Computer);
            // Only the labels added by these two runs, in order: the CPU one first, then the GPU
            // one.
            var added = ResultLabels().Skip(labels).ToList();
            Assert.Equal(2, added.Count);
            Assert.Contains("-CPU_UsingJobsSystem", added[0]);
            Assert.Contains("-GPU", added[1]);
            // The trailing newline keeps a count such as 12 from matching "= 1".
            Assert.All(added, l => Assert.Contains("Number of renders = 1\n", l));
            // The noise editor is disabled while a long benchmark runs (see the next test), so it
            // must be enabled again after these single runs.
            Assert.True(UIManager.CurrentNoiseData.enabledSelf);
            Assert.DoesNotContain("Exception", printed);
        });
    }

    [Fact]
    public void SmallBenchmarkSavesOneJsonOfTheSweep()
    {
        OnBenchmarkScreen(() =>
        {
            // The GPU stand-in computes nothing: 20 runs of 1 s warm-up and 1 s Duration.
            string printed = Settings(EComputeMode.GPU, false, false, true, false, false) + App.Run("set Duration of benchmark = 1");
            // Deleting the file first makes the loop below wait for a new file rather than find
            // one left by an earlier run.
            string file = Path.Combine(Application.persistentDataPath, "Benchmarks", UIManager.BenchmarkUI.GetBenchmarkName());
            if (File.Exists(file)) File.Delete(file);
            printed += App.Run("click Start Small Benchmark (1s)");
            // Waits at most 120 one-second steps for the file to appear.
            for (int i = 0; i < 120 && !File.Exists(file); i++) printed += App.Run("wait 1");
            var results = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Dictionary<string, float>>>>(File.ReadAllText(file));
            Assert.Equal(new[] { "1D", "2D", "3D", "4D" }, results.Keys);
            // The 1D keys are cubes: 32768 is 32³, since 1D covers about res³ values.
            Assert.Equal("32768", results["1D"].Keys.First());
            // Five resolutions per dimension; for 1D these are 32, 64, 128, 256 and 320, each
            // cubed.
            Assert.All(results.Values, d => Assert.Equal(5, d.Count));
            // Each entry must have at least one render, a time above the 1 s Duration and a
            // positive average.
            Assert.All(results.Values.SelectMany(d => d.Values), run => Assert.True(run["num_renders"] > 0 && run["time_taken"] > 1 && run["avg"] > 0));
            Assert.Contains("Button \"Start Benchmark\"", printed + App.Run("print"));
            Assert.True(UIManager.CurrentNoiseData.enabledSelf);
            Assert.DoesNotContain("Exception", printed);
        });
    }

    [Fact]
    public void LongBenchmarkStartsOnTheGpuAndStopsAtOnce()
    {
        OnBenchmarkScreen(() =>
        {
            // These CPU settings are chosen so that the check below shows the long benchmark
            // ignoring them.
            string printed = Settings(EComputeMode.CPU_CSharp, true, true, true, true, true);
            // After any run the button reads "Start Benchmark".
            string start = App.Run("print").Contains("\"Start Long Benchmark\"") ? "Start Long Benchmark" : "Start Benchmark";
            printed += App.Run("click " + start, "wait 0.1");
            // Setting 0 of the GPU: every toggle off.
            Assert.IsType<ComputeGPUNoiseDataNaive>(Computer);
            // The noise editor stays disabled while the benchmark runs.
            Assert.False(UIManager.CurrentNoiseData.enabledSelf);
            // Within the GPU warm-up no frame has been recorded yet.
            printed += App.Run("click Stop Benchmark", "print");
            Assert.Contains("Button \"Start Benchmark\"", printed);
            // Stopping puts the button label back and enables the editor again.
            Assert.True(UIManager.CurrentNoiseData.enabledSelf);
            Assert.DoesNotContain("Exception", printed);
        });
    }

    [Fact]
    public void SettingsBuildTheMatchingComputerAndFileName()
    {
        // Changing the settings alone, without any compute click, must rebuild the computer and
        // change the file name.
        OnBenchmarkScreen(() =>
        {
            string name = UIManager.CurrentNoiseData.NoiseName, printed = "";
            foreach (var (mode, unity, multi, opt, mesh, ret, type, suffix) in new (EComputeMode, bool, bool, bool, bool, bool, Type, string)[]
            {
                (EComputeMode.GPU, true, true, true, false, false, typeof(ComputeGPUNoiseData), "GPU_SharedMemory"),
                (EComputeMode.GPU, false, false, false, true, true, typeof(ComputeGPUNoiseDataNaive), "GPU_with_mesh_update_with_return"),
                (EComputeMode.CPU_UsingJobsSystem, false, true, true, false, false, typeof(ComputeCPUNoiseJobsBurst), "CPU_UsingJobsSystem_BurstCompiled_multi_threaded"),
                (EComputeMode.CPU_UsingJobsSystem, true, false, false, true, true, typeof(ComputeCPUNoiseJobs), "CPU_UsingJobsSystem_unity_noise_with_mesh_update_with_return"),
                (EComputeMode.CPU_CSharp, true, false, true, false, false, typeof(ComputeCPUNoiseDataBurst), "CPU_CSharp_unity_noise_BurstCompiled"),
                (EComputeMode.CPU_CSharp, false, true, false, true, false, typeof(ComputeCPUNoiseData), "CPU_CSharp_with_mesh_update_multi_threaded"),
            })
            {
                // The name is the noise name, "-", the mode and the names of the toggles that are
                // on. For example, the second row (GPU, shared memory off, mesh on, return on)
                // gives "GPU_with_mesh_update_with_return"; Unity noise and multi-threading never
                // appear in a GPU name.
                printed += Settings(mode, unity, multi, opt, mesh, ret);
                var computer = Computer;
                Assert.IsType(type, computer);
                Assert.Equal(name + "-" + suffix + ".json", UIManager.BenchmarkUI.GetBenchmarkName());
                // GPU computers are checked only for their type and name; CPU computers must also
                // carry the multi-threaded and Unity noise flags.
                if (mode == EComputeMode.GPU) continue;
                Assert.Equal(multi, computer.ComputeParallel);
                // UseUnityNoise is a public field of each CPU type, so it is read from the row's
                // own type.
                Assert.Equal(unity, (bool)type.GetField("UseUnityNoise").GetValue(computer));
            }
            Assert.DoesNotContain("Exception", printed);
        });
    }

    [Fact]
    public void DimResSwitcherSweepsEveryDimensionOverTheTestResolutions()
    {
        OnBenchmarkScreen(() =>
        {
            var bench = UIManager.BenchmarkUI;
            var noise = UIManager.CurrentNoiseData;
            // A slow run (5 s or more) skips to the next dimension; after 4D the sweep ends at the first resolution.
            noise.Dimensions = 3;
            Assert.True(bench.DimResSwitcher(5));
            Assert.Equal((4, 32), (noise.Dimensions, noise.Resolution.x));
            Assert.False(bench.DimResSwitcher(5));

            noise.Dimensions = 1;
            // Records the state after each step, so the starting state is not in the list. The
            // loop stops at the false returned after 4D at 320.
            var sweep = new List<(int, int)>();
            while (bench.DimResSwitcher(0)) sweep.Add((noise.Dimensions, noise.Resolution.x));
            // Each dimension covers about res^3 values: 1D res^3, 2D (res^1.5)^2.
            var expected = new[] { 64, 128, 256, 320 }.Select(r => (1, r * r * r))
                .Concat(new[] { 181, 512, 1448, 4096, 5724 }.Select(r => (2, r)))
                .Concat(new[] { 3, 4 }.SelectMany(d => new[] { 32, 64, 128, 256, 320 }.Select(r => (d, r))));
            // The 2D values are res^1.5 rounded: 32^1.5 ≈ 181 and 320^1.5 ≈ 5724. The 1D values
            // are cubes, for example 64³ = 262144.
            Assert.Equal(expected, sweep);
        });
    }
}

public class CpuComputerTests
{
    /// <summary>
    /// The octave count also shifts the seed, so each filter differs in seed as well as in
    /// application type.
    /// </summary>
    static NoiseFilterS Filter(uint application, uint octaves) => new NoiseFilterS
    {
        ApplicationType = application, Amplitude = 0.7f, Frequency = 1.3f, Octaves = octaves, Persistance = 0.5f,
        Lacunarity = 2, Seed = 3 + octaves, Scale = new float4(0.3f), Offset = new float4(1, 2, 3, 4), Jitter = 1
    };

    /// <summary>
    /// The axes have different sizes (9, 7, 5). A new container is built on each call, so every
    /// computer and Expected get their own lists.
    /// </summary>
    static NoiseDataContainer Ndc(uint dimensions) => new NoiseDataContainer
    {
        Data = new NoiseDataS { Dimensions = dimensions, Resolution = new uint3(9, 7, 5), Scale = new float4(0.5f), Seed = 11, NoiseFiltersCount = 2, DWFiltersCount = 2, RidgeInvPowNorm = 1 },
        NoiseFilters = new List<NoiseFilterS> { Filter(0, 3), Filter(1, 2) },
        DWFilters = new List<NoiseFilterS> { Filter(0, 1), Filter(1, 2) }
    };

    [Theory]
    [InlineData(1u)]
    [InlineData(2u)]
    [InlineData(3u)]
    [InlineData(4u)]
    public void EveryCpuComputerGivesTheNoiseOfProcessNoiseData(uint dimensions)
    {
        // The material is injected into the quad's private field. The two computers given the quad
        // write their results into it.
        var quad = new GameObject("Quad").AddComponent<NoiseToMaterial>();
        var material = new Material();
        typeof(NoiseToMaterial).GetField("_material", BenchmarkTests.Private).SetValue(quad, material);
        foreach (bool unity in new[] { false, true })
        {
            float[] expected = BenchmarkTests.Expected(Ndc(dimensions), unity);
            // For each Unity-noise choice, all eight combinations of class and parallel flag must
            // equal the reference exactly.
            foreach (bool parallel in new[] { false, true })
                foreach (ComputeNoiseBase computer in new ComputeNoiseBase[]
                {
                    new ComputeCPUNoiseData(Ndc(dimensions), quad) { UseUnityNoise = unity, ComputeParallel = parallel },
                    new ComputeCPUNoiseDataBurst(Ndc(dimensions)) { UseUnityNoise = unity, ComputeParallel = parallel },
                    new ComputeCPUNoiseJobs(Ndc(dimensions), quad) { UseUnityNoise = unity, ComputeParallel = parallel },
                    new ComputeCPUNoiseJobsBurst(Ndc(dimensions)) { UseUnityNoise = unity, ComputeParallel = parallel },
                })
                {
                    computer.Compute();
                    Assert.True(expected.SequenceEqual(computer.GetResult()), $"{computer.GetType()} {unity} {parallel}");
                    computer.Dispose();
                }
            // The last computer given the quad is ComputeCPUNoiseJobs with parallel on, so the
            // buffer holds its output.
            var drawn = new float[expected.Length];
            material.GetBuffer("_result").GetData(drawn);
            Assert.Equal(expected, drawn);
        }
        Assert.Equal((int)dimensions, material.GetInt("_dimensions"));
        // The resolution vector carries w = 1.
        Assert.Equal(new Vector4(9, 7, 5, 1), material.GetVector("_resolution"));
    }
}
