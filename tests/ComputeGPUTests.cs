/*
 * Tests that the GPU computers size their results to the latest noise update, and that the text
 * computer keeps its texture-colour buffer bound to the right kernel. A 2D update at 8 gives 8 × 8
 * = 64 values even after a 16 came in between, while a 1D update at 8 gives 8. These tests run in
 * the "ComputeShaders" collection.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("ComputeShaders")]
public class ComputeGPUTests
{
    [Fact]
    public void ResultsFollowTheLatestResolution()
    {
        var gpu = new ComputeGPUNoiseData(ShaderTests.Ndc(2, 8));
        gpu.OnNoiseUpdate(ShaderTests.Ndc(2, 16));
        gpu.OnNoiseUpdate(ShaderTests.Ndc(2, 8));
        Assert.Equal(64, gpu.GetResult().Length);
        Assert.Equal(64, gpu.ResultsBuffer.count);
        // An empty result keeps the buffer it has, as a ComputeBuffer cannot be empty.
        gpu.OnNoiseUpdate(ShaderTests.Ndc(2, 0));
        Assert.Equal(64, gpu.ResultsBuffer.count);
        gpu.Dispose();

        var naive = new ComputeGPUNoiseDataNaive(ShaderTests.Ndc(1, 8));
        naive.OnNoiseUpdate(ShaderTests.Ndc(1, 16));
        naive.OnNoiseUpdate(ShaderTests.Ndc(1, 8));
        Assert.Equal(8, naive.GetResult().Length);
        naive.Dispose();
    }

    /// <summary>
    /// Exposes the protected colour buffer, and the buffer bound under "_textureColorsBuffer" to a
    /// given kernel, so the two can be compared by reference.
    /// </summary>
    class TextComputer : TextNoiseComputerGPU
    {
        public ComputeBuffer TextureColors => _textureColorsBuffer;
        public ComputeBuffer BoundColors(string kernel) => _computeNoiseShader.GetBuffer(_computeNoiseShader.FindKernel(kernel), "_textureColorsBuffer");
    }

    [Fact]
    public void TextureColoursFollowTheKernelAfterADimensionChange()
    {
        var colours = new TextureDataS { TextColors = new List<TextureColorStruct> { new TextureColorStruct() } };
        var text = new TextComputer();
        text.OnNoiseUpdate(ShaderTests.Ndc(2, 8));
        text.OnTextureUpdate(colours);
        // Going from 2D to 3D must bind the same colours buffer to the ComputeText3D kernel.
        text.OnNoiseUpdate(ShaderTests.Ndc(3, 8));
        Assert.NotNull(text.TextureColors);
        Assert.Same(text.TextureColors, text.BoundColors("ComputeText3D"));
        text.Dispose();

        // Colours given before any noise wait for it instead of dispatching.
        var early = new TextComputer();
        early.OnTextureUpdate(colours);
        Assert.Null(early.ColorsBuffer);
        early.Dispose();
    }
}
