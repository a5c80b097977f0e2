/*
 * Checks, against worked cases, that getPos turns a flat thread index into a grid position and
 * that the plain and Burst PostProcess give the same result for each mix of bits.
 */
using Unity.Mathematics;
using Xunit;

public class ProcessNoiseDataTests
{
    [Theory]
    [InlineData(1u, 17u, 17f, 0f, 0f)]
    [InlineData(2u, 17u, 1f, 1f, 0f)]
    [InlineData(3u, 17u, 1f, 1f, 1f)]
    public void GetPosWalksXFastest(uint dimensions, uint thread, float x, float y, float z)
    {
        // A 1D noise takes its whole index along x, so it gets a 32-wide row. On 4 by 3 by 2,
        // thread 17 = 1 + 4·1 + 12·1, so 3D expects (1, 1, 1) and 2D expects (1, 1, 0).
        var resolution = dimensions == 1 ? new uint3(32, 1, 1) : new uint3(4, 3, 2);
        Assert.Equal(new float3(x, y, z), ProcessNoiseData.getPos(thread, dimensions, resolution));
    }

    [Theory]
    [InlineData(0.5f, 0u, 1f, 0.5f)]
    [InlineData(-0.5f, 1u, 1f, 0f)]        // ridge: 2|t|-1
    [InlineData(0.5f, 2u, 1f, -0.5f)]      // invert
    [InlineData(0f, 4u, 2f, -0.5f)]        // power in 0..1 space
    [InlineData(-1f, 8u, 1f, 0f)]          // normalize to 0..1
    [InlineData(0.25f, 3u, 1f, 0.5f)]      // ridge then invert
    [InlineData(0f, 12u, 2f, 0.25f)]       // power then normalize
    public void PostProcessAppliesEachBitInOrder(float value, uint bits, float pow, float expected)
    {
        // Bits 1, 2, 4 and 8 pick ridge, invert, power and normalize. For bits 12, value 0 maps to
        // 0.5 in 0..1 space and squares to 0.25. It maps back to -0.5, and normalize gives (-0.5 +
        // 1) / 2 = 0.25.
        Assert.Equal(expected, ProcessNoiseData.PostProcess(value, bits, pow), 5);
        Assert.Equal(expected, ProcessNoiseDataBurst.PostProcess(value, bits, pow), 5);
    }
}
