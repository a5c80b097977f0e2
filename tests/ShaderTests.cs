/*
 * Compiles every kernel of the project's compute shaders with glslangValidator. It also checks
 * that the real GPU noise and texture computers find their kernels and bind each buffer and int
 * their shader source declares. The shader folder is found by walking up from the test binaries to
 * the folder holding src/NoiseTool.csproj. Kernel names and declarations come from the .compute
 * text by regular expressions, so "declared" means exactly what those patterns match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

// The compute shaders are loaded once and shared, so the tests that bind to them run one at a time.
[CollectionDefinition("ComputeShaders")]
public class ComputeShadersCollection { }

[Collection("ComputeShaders")]
public class ShaderTests
{
    /// <summary>
    /// The smallest noise the computers are fed: one filter with two octaves, unit scale, an
    /// n-cubed resolution and an empty DWFilters list. It is internal so other tests can reuse it.
    /// </summary>
    internal static NoiseDataContainer Ndc(uint dimensions, uint resolution) => new NoiseDataContainer
    {
        Data = new NoiseDataS { Dimensions = dimensions, Resolution = new uint3(resolution), Scale = new float4(1f), NoiseFiltersCount = 1 },
        NoiseFilters = new List<NoiseFilterS> { new NoiseFilterS { Amplitude = 1, Frequency = 1, Octaves = 2, Scale = new float4(1f) } },
        DWFilters = new List<NoiseFilterS>()
    };

    static string ShaderFolder()
    {
        // If the walk passes the filesystem root, dir becomes null and the assert below fails with
        // the starting folder in its message.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "src", "NoiseTool.csproj"))) dir = dir.Parent;
        Assert.True(dir != null, "repo root (the folder holding src/) not found above " + AppContext.BaseDirectory);
        return Path.Combine(dir.FullName, "src", "Resources", "ComputeShaders");
    }

    static IEnumerable<string> Kernels(string source) =>
        Regex.Matches(source, @"^\s*#pragma\s+kernel\s+(\w+)", RegexOptions.Multiline).Select(m => m.Groups[1].Value);

    static (int Code, string Output) Glslang(string file, string kernel)
    {
        // Each run writes SPIR-V to its own temp file, so parallel runs never collide, and finally
        // deletes it on every path.
        string spv = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".spv");
        var info = new ProcessStartInfo("glslangValidator") { RedirectStandardOutput = true, RedirectStandardError = true };
        // -D reads the input as HLSL, -S comp selects the compute stage, -e makes the kernel the
        // entry point and -V emits Vulkan SPIR-V.
        foreach (string a in new[] { "-D", "-S", "comp", "-e", kernel, "-V", file, "-o", spv }) info.ArgumentList.Add(a);
        try
        {
            using var p = Process.Start(info);
            // Stderr is read asynchronously while stdout is drained, so a full stderr pipe cannot
            // stall the child before it exits.
            var err = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd() + err.Result;
            p.WaitForExit();
            return (p.ExitCode, output);
        }
        catch (Win32Exception) { return (-1, "glslangValidator is not installed (apt-get install glslang-tools)"); }
        finally { File.Delete(spv); }
    }

    [Fact]
    public void EveryKernelCompiles()
    {
        var jobs = Directory.GetFiles(ShaderFolder(), "*.compute")
            .SelectMany(f => Kernels(File.ReadAllText(f)).Select(k => (File: f, Kernel: k))).ToList();
        Assert.Equal(9, jobs.Count);
        // Compiles in parallel, then asserts in list order, so each failure names its file and
        // kernel along with the tool's output.
        var results = jobs.AsParallel().Select(j => (j, r: Glslang(j.File, j.Kernel))).ToList();
        foreach (var (j, r) in results)
        {
            string where = $"{Path.GetFileName(j.File)} {j.Kernel}: {r.Output}";
            Assert.True(r.Code == 0, where);
            Assert.DoesNotContain("ERROR", r.Output);
            Assert.DoesNotContain("Entry point not found", r.Output);
        }
    }

    /// <summary>
    /// The real computers find their kernels; every buffer a shader declares is bound by the C#
    /// to the kernel in use, and its ints are set.
    /// </summary>
    [Fact]
    public void ComputersFindTheirKernelsAndBindEveryBuffer()
    {
        // A buffer counts as bound when GetBuffer on that kernel is non-null. A top-level int or
        // uint counts as set only when it is non-zero, so every such variable must hold a non-zero
        // value after setup.
        void AssertBound(string shaderName, string kernel)
        {
            var shader = Resources.Load<ComputeShader>("ComputeShaders/" + shaderName);
            string source = File.ReadAllText(Path.Combine(ShaderFolder(), shaderName + ".compute"));
            int index = shader.FindKernel(kernel);
            foreach (Match m in Regex.Matches(source, @"StructuredBuffer<\w+>\s+(\w+)\s*;"))
                Assert.True(shader.GetBuffer(index, m.Groups[1].Value) != null, $"{kernel}: {m.Groups[1].Value} not bound");
            foreach (Match m in Regex.Matches(source, @"^(?:int|uint)\s+(\w+)\s*;", RegexOptions.Multiline))
                Assert.True(shader.GetInt(m.Groups[1].Value) != 0, $"{shaderName}: {m.Groups[1].Value} not set");
        }

        // Each computer is built before its shader is checked and disposed afterwards. The 3D
        // computer is checked on ComputeNoiseData3D and the naive one on ComputeNoiseData.
        var opt = new ComputeGPUNoiseData(Ndc(3, 8));
        AssertBound("ComputeNoiseOpt", "ComputeNoiseData3D");
        opt.Dispose();
        var naive = new ComputeGPUNoiseDataNaive(Ndc(2, 8));
        AssertBound("ComputeNoise", "ComputeNoiseData");
        naive.Dispose();

        var text = new TextNoiseComputerGPU();
        text.OnNoiseUpdate(Ndc(2, 8));
        // Two bands with MultiplyWNoise on make the band count and the multiply flag non-zero,
        // which the int check needs.
        text.OnTextureUpdate(new TextureDataS { MultiplyWNoise = 1, TextColors = new List<TextureColorStruct> { new TextureColorStruct(), new TextureColorStruct { MinValue = 0.5f } } });
        AssertBound("ComputeNoiseText", "ComputeText2D");
        text.Dispose();
    }
}
