/*
 * Tests the Lygia noise and hash functions only through their outputs, at seeded pseudo-random
 * points, so each run checks the same values. The combined noise test takes every entry of the
 * Noises table through the same checks: a repeat call gives the same value, every value lies in
 * its stated range, the values span more than half that range, and a continuous entry changes
 * little under a tiny step. The other two tests check that the random functions stay in [0,1), and
 * that the worley distances are ordered and, with jitter 0, match the distances to cell centres.
 */
using System;
using System.Linq;
using Unity.Mathematics;
using Xunit;

public class LygiaTests
{
    // Each noise as a function of a float4 (unused axes ignored), with its range and whether it
    // must be continuous (the cell value is constant per cell, so it jumps at cell borders).
    static readonly (string Name, Func<float4, float> F, float Lo, float Hi, bool Continuous)[] Noises =
    {
        ("cnoise2", p => Lygia.cnoise(p.xy), -1, 1, true),
        ("cnoise3", p => Lygia.cnoise(p.xyz), -1, 1, true),
        ("cnoise4", p => Lygia.cnoise(p), -1, 1, true),
        ("snoise2", p => Lygia.snoise(p.xy), -1, 1, true),
        ("snoise3", p => Lygia.snoise(p.xyz), -1, 1, true),
        ("snoise4", p => Lygia.snoise(p), -1, 1, true),
        ("worley2.F1", p => Lygia.worley3(p.xy, 1f).x, 0, 1, true),
        ("worley2.F2", p => Lygia.worley3(p.xy, 1f).y, 0, 1, true),
        ("worley2.cell", p => Lygia.worley3(p.xy, 1f).z, 0, 1, false),
        ("worley3.F1", p => Lygia.worley3(p.xyz, 0.6f).x, 0, 1, true),
        ("worley3.F2", p => Lygia.worley3(p.xyz, 2f).y, 0, 1, true),
        ("worley3.cell", p => Lygia.worley3(p.xyz, 1f).z, 0, 1, false),
    };

    /// <summary>
    /// Each component is uniform in [-range, range); for example, NextDouble 0.75 with range 50
    /// gives (0.75*2-1)*50 = 25.
    /// </summary>
    static float4[] Points(int count, float range, int seed)
    {
        var rng = new Random(seed);
        float R() => (float)(rng.NextDouble() * 2 - 1) * range;
        return Enumerable.Range(0, count).Select(_ => new float4(R(), R(), R(), R())).ToArray();
    }

    [Fact]
    public void NoisesAreDeterministicInRangeVariedAndContinuous()
    {
        var points = Points(3000, 50f, 1);
        // steps[i] is paired with points[i]; each component is within 0.001, so a step is at most
        // sqrt(4)*0.001 = 0.002 long.
        var steps = Points(3000, 1e-3f, 2);
        foreach (var (name, f, lo, hi, continuous) in Noises)
        {
            float min = float.MaxValue, max = float.MinValue;
            for (int i = 0; i < points.Length; i++)
            {
                float v = f(points[i]);
                // The same point must give exactly the same value twice.
                Assert.Equal(v, f(points[i]));
                Assert.True(v >= lo && v <= hi, $"{name}({points[i]}) = {v} out of [{lo},{hi}]");
                min = Math.Min(min, v);
                max = Math.Max(max, v);
                // Slopes stay below 10, so a step of at most 0.002 moves the value by under 0.02.
                if (continuous)
                    Assert.True(Math.Abs(f(points[i] + steps[i]) - v) < 0.02f, $"{name} jumps near {points[i]}");
            }
            // Over 3000 points, a [-1,1] noise must reach a min-to-max spread above 1.
            Assert.True(max - min > (hi - lo) * 0.5f, $"{name} spans only {min}..{max}");
        }
    }

    [Fact]
    public void RandomIsASeededHashInZeroToOne()
    {
        for (uint seed = 0; seed < 200; seed++)
        {
            float4 r4 = Lygia.random4(seed);
            float[] all = { Lygia.random(seed), Lygia.random2(seed).x, Lygia.random2(seed).y, Lygia.random3(seed).z, r4.x, r4.y, r4.z, r4.w };
            // 0.99999994f is the largest float below 1, so this bounds every value to [0,1).
            Assert.All(all, v => Assert.InRange(v, 0f, 0.99999994f));
            Assert.Equal(Lygia.random(seed), Lygia.random(seed));
            Assert.Equal(r4, Lygia.random4(seed));
        }
        // At least 191 of 200 consecutive seeds must hash to different values.
        Assert.True(Enumerable.Range(0, 200).Select(s => Lygia.random((uint)s)).Distinct().Count() > 190);
        Assert.InRange(Enumerable.Range(0, 2000).Average(s => Lygia.random3((uint)s).y), 0.45, 0.55);
    }

    [Fact]
    public void WorleyOrdersDistancesAndJitterZeroGivesTheGrid()
    {
        foreach (var p in Points(2000, 30f, 3))
        {
            foreach (float jitter in new[] { 0f, 0.5f, 1f, 2f })
            {
                float3 w2 = Lygia.worley3(p.xy, jitter), w3 = Lygia.worley3(p.xyz, jitter);
                // F1 must not exceed F2 at any of these jitters, including 2.
                Assert.True(w2.x <= w2.y && w3.x <= w3.y);
            }
            // Jitter 0: the feature points are the cell centres, so F1 is the distance to the
            // nearest centre, 0 at a centre where F2 is the distance 1 to the next centre.
            float2 f2 = p.xy - math.floor(p.xy);
            float3 f3 = p.xyz - math.floor(p.xyz);
            Assert.Equal(math.length(f2 - 0.5f), Lygia.worley3(p.xy, 0f).x, 4);
            Assert.Equal(math.length(f3 - 0.5f), Lygia.worley3(p.xyz, 0f).x, 4);
            float3 centre = math.floor(p.xyz) + 0.5f;
            // The z cell value at a centre is compared with itself, so only F1 = 0 and F2 = 1 are
            // checked there.
            Assert.Equal(new float3(0f, 1f, Lygia.worley3(centre, 0f).z), Lygia.worley3(centre, 0f));
            Assert.Equal(0f, Lygia.worley3(centre.xy, 0f).x);
            Assert.Equal(1f, Lygia.worley3(centre.xy, 0f).y);
        }
    }
}
