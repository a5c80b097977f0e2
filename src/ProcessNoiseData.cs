/*
 * Combines a stack of noise filters into one value per grid cell. getPos turns a flat thread index
 * into grid coordinates, which are centred in x and y and divided by the global scale. Two passes
 * then share one filter array through one index: the first DWFiltersCount filters build a single
 * warp value that is added to every coordinate, and the next NoiseFiltersCount filters build the
 * noise, which is divided by the sum of their amplitudes. PostProcess then applies the ridge,
 * invert, power and normalize flags in that fixed order, and ProcessNoiseFilter also calls it for
 * each single filter. The NativeArray and managed array overloads run the same steps.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;
using System.Runtime.CompilerServices;

/// <summary>
/// Combine Noise Filters
/// </summary>
public static class ProcessNoiseData
{
    /// <summary>
    /// Maps a flat thread index to grid coordinates, x fastest. With resolution (4,3,2) and
    /// dimensions 3, thread 17 gives x=1, y=1 (17/4=4, 4%3), z=1 (4/3=1, 1%2), so (1,1,1). Lower
    /// axes stay 0 when dimensions is 1 or 2.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float3 getPos(uint thread, uint dimensions, uint3 resolution)
    {
        // Axes beyond the requested dimensions stay 0, and each resolution component used on an
        // active axis is a modulo or divide operand, so it must be nonzero.
        uint zz = 0;
        uint yy = 0;
        uint xx = thread % resolution.x;

        if (dimensions > 1)
        {
            thread /= resolution.x;
            yy = thread % resolution.y;
        }
        if (dimensions > 2)
        {
            thread /= resolution.y;
            zz = thread % resolution.z;
        }

        return new float3(xx, yy, zz);
    }

    /// <summary>
    /// nfArray must hold at least DWFiltersCount + NoiseFiltersCount filters, with the warp filters
    /// first, because one index walks both loops.
    /// </summary>
    public static float processNoiseData(uint thread, NoiseDataS nd, NativeArray<NoiseFilterS> nfArray, bool useUnityNoise)
    {
        float3 pos = getPos(thread, nd.Dimensions, nd.Resolution);

        // Only x and y are shifted by half the resolution. With resolution (8,8,4), cell x=0
        // becomes -4 and x=7 becomes 3, while z keeps its 0..3 range.
        float2 temp = nd.Resolution.xy;
        temp /= 2f;
        pos.xy -= temp;

        // Each component is divided by its own Scale component, so a larger scale stretches the
        // pattern and a zero component gives non-finite coordinates.
        pos /= nd.Scale.xyz;
        
        float DomainWarpValue = 0f;

        //Domain Warp
        int filterIndex = 0;
        for (; filterIndex < nd.DWFiltersCount; filterIndex++)
        {
            float tempNoiseValue = 0;
            // Dimensions decides which coordinates the filter sees: 1 uses x, 2 uses xy, 3 uses
            // xyz, 4 appends w = 0, and any other count contributes 0. The global offset gains a
            // seed-derived vector times 100, and this is the same for every filter in the pass.
            switch (nd.Dimensions)
            {
                case 1:
                    tempNoiseValue = ProcessNoiseFilter.processNoiseFilter(pos.x, nfArray[filterIndex], nd.Offset.x + Lygia.random(nd.Seed) * 100, useUnityNoise);
                    break;
                case 2:
                    tempNoiseValue = ProcessNoiseFilter.processNoiseFilter(pos.xy, nfArray[filterIndex], nd.Offset.xy + Lygia.random2(nd.Seed) * 100, useUnityNoise);
                    break;
                case 3:
                    tempNoiseValue = ProcessNoiseFilter.processNoiseFilter(pos, nfArray[filterIndex], nd.Offset.xyz + Lygia.random3(nd.Seed) * 100, useUnityNoise);
                    break;
                case 4:
                    tempNoiseValue = ProcessNoiseFilter.processNoiseFilter(new float4(pos, 0), nfArray[filterIndex], nd.Offset + Lygia.random4(nd.Seed) * 100, useUnityNoise);
                    break;
                default:
                    tempNoiseValue = 0;
                    break;
            }
            // Amplitude scales each warp filter before it is combined, and the warp total is never
            // divided by the amplitudes.
            tempNoiseValue *= nfArray[filterIndex].Amplitude;
            // An additive filter adds its value; any other type scales the running total by (1 +
            // value), so a multiplicative filter first in the list leaves the total at 0.
            if (nfArray[filterIndex].ApplicationType == (uint)ENoiseApplication.Additive)
            {
                DomainWarpValue += tempNoiseValue;
            }
            else
            {
                DomainWarpValue += DomainWarpValue * tempNoiseValue;
            }
        }
        // The single warp value is added to x, y and z alike, so a warp of 0.3 moves (1,2,0) to
        // (1.3,2.3,0.3) before the noise filters sample it.
        pos += DomainWarpValue; //added domain warp to position

        //not domain warp
        float resultNoise = 0;
        float tempDampener = 0;
        // filterIndex carries over from the warp loop, so these filters are read starting at index
        // DWFiltersCount.
        for (; filterIndex < nd.DWFiltersCount + nd.NoiseFiltersCount; filterIndex++)
        {
            float tempNoiseValue = 0;
            switch (nd.Dimensions)
            {
                case 1:
                    tempNoiseValue = ProcessNoiseFilter.processNoiseFilter(pos.x, nfArray[filterIndex], nd.Offset.x + Lygia.random(nd.Seed) * 100, useUnityNoise);
                    break;
                case 2:
                    tempNoiseValue = ProcessNoiseFilter.processNoiseFilter(pos.xy, nfArray[filterIndex], nd.Offset.xy + Lygia.random2(nd.Seed) * 100, useUnityNoise);
                    break;
                case 3:
                    tempNoiseValue = ProcessNoiseFilter.processNoiseFilter(pos, nfArray[filterIndex], nd.Offset.xyz + Lygia.random3(nd.Seed) * 100, useUnityNoise);
                    break;
                case 4:
                    tempNoiseValue = ProcessNoiseFilter.processNoiseFilter(new float4(pos, 0), nfArray[filterIndex], nd.Offset + Lygia.random4(nd.Seed) * 100, useUnityNoise);
                    break;
                default:
                    tempNoiseValue = 0;
                    break;
            }

            // Raw amplitudes of every noise filter, additive or not, are summed into the divisor.
            tempDampener += nfArray[filterIndex].Amplitude;
            tempNoiseValue *= nfArray[filterIndex].Amplitude;

            if (nfArray[filterIndex].ApplicationType == (uint)ENoiseApplication.Additive)
            {
                resultNoise += tempNoiseValue;
            }
            else
            {
                // A running total of 0.5 and a filter value of 0.2 give 0.5 + 0.5 * 0.2 = 0.6.
                resultNoise += resultNoise * tempNoiseValue;
            }
        }
        // Two additive filters with amplitudes 1 and 3 returning 0.5 and -0.5 give (0.5 - 1.5) / 4
        // = -0.25. With no noise filters, or with amplitudes that sum to 0, this divides by zero
        // and yields NaN or an infinity.
        resultNoise /= tempDampener;
        //post global operations

        //END RETURN
        return PostProcess(resultNoise, nd.RidgeInvPowNorm, nd.PowAmount);
    }

    /// <summary>
    /// Same steps as the NativeArray overload, indexing a managed array instead.
    /// </summary>
    public static float processNoiseData(uint thread, NoiseDataS nd, NoiseFilterS[] nfArray, bool useUnityNoise)
    {
        float3 pos = getPos(thread, nd.Dimensions, nd.Resolution);

        float2 temp = nd.Resolution.xy;
        temp /= 2f;
        pos.xy -= temp;

        pos /= nd.Scale.xyz;
        
        float DomainWarpValue = 0f;

        //Domain Warp
        int filterIndex = 0;
        for (; filterIndex < nd.DWFiltersCount; filterIndex++)
        {
            float tempNoiseValue = 0;
            switch (nd.Dimensions)
            {
                case 1:
                    tempNoiseValue = ProcessNoiseFilter.processNoiseFilter(pos.x, nfArray[filterIndex], nd.Offset.x + Lygia.random(nd.Seed) * 100, useUnityNoise);
                    break;
                case 2:
                    tempNoiseValue = ProcessNoiseFilter.processNoiseFilter(pos.xy, nfArray[filterIndex], nd.Offset.xy + Lygia.random2(nd.Seed) * 100, useUnityNoise);
                    break;
                case 3:
                    tempNoiseValue = ProcessNoiseFilter.processNoiseFilter(pos, nfArray[filterIndex], nd.Offset.xyz + Lygia.random3(nd.Seed) * 100, useUnityNoise);
                    break;
                case 4:
                    tempNoiseValue = ProcessNoiseFilter.processNoiseFilter(new float4(pos, 0), nfArray[filterIndex], nd.Offset + Lygia.random4(nd.Seed) * 100, useUnityNoise);
                    break;
                default:
                    tempNoiseValue = 0;
                    break;
            }
            tempNoiseValue *= nfArray[filterIndex].Amplitude;
            if (nfArray[filterIndex].ApplicationType == (uint)ENoiseApplication.Additive)
            {
                DomainWarpValue += tempNoiseValue;
            }
            else
            {
                DomainWarpValue += DomainWarpValue * tempNoiseValue;
            }
        }
        pos += DomainWarpValue; //added domain warp to position

        //not domain warp
        float resultNoise = 0;
        float tempDampener = 0;
        for (; filterIndex < nd.DWFiltersCount + nd.NoiseFiltersCount; filterIndex++)
        {
            float tempNoiseValue = 0;
            switch (nd.Dimensions)
            {
                case 1:
                    tempNoiseValue = ProcessNoiseFilter.processNoiseFilter(pos.x, nfArray[filterIndex], nd.Offset.x + Lygia.random(nd.Seed) * 100, useUnityNoise);
                    break;
                case 2:
                    tempNoiseValue = ProcessNoiseFilter.processNoiseFilter(pos.xy, nfArray[filterIndex], nd.Offset.xy + Lygia.random2(nd.Seed) * 100, useUnityNoise);
                    break;
                case 3:
                    tempNoiseValue = ProcessNoiseFilter.processNoiseFilter(pos, nfArray[filterIndex], nd.Offset.xyz + Lygia.random3(nd.Seed) * 100, useUnityNoise);
                    break;
                case 4:
                    tempNoiseValue = ProcessNoiseFilter.processNoiseFilter(new float4(pos, 0), nfArray[filterIndex], nd.Offset + Lygia.random4(nd.Seed) * 100, useUnityNoise);
                    break;
                default:
                    tempNoiseValue = 0;
                    break;
            }

            tempDampener += nfArray[filterIndex].Amplitude;
            tempNoiseValue *= nfArray[filterIndex].Amplitude;

            if (nfArray[filterIndex].ApplicationType == (uint)ENoiseApplication.Additive)
            {
                resultNoise += tempNoiseValue;
            }
            else
            {
                resultNoise += resultNoise * tempNoiseValue;
            }
        }
        resultNoise /= tempDampener;
        //post global operations

        //END RETURN
        return PostProcess(resultNoise, nd.RidgeInvPowNorm, nd.PowAmount);
    }

    #region Apply Operations

    /// <summary>
    /// Folds the value about 0 and rescales it. For t in -1..1, t = -0.25 gives 2 * 0.25 - 1 =
    /// -0.5, t = 0 gives -1 and t = ±1 gives 1, so zero crossings become troughs.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Ridge(float t) //t in range -1 to 1
    {
        t = math.abs(t);
        return 2f * t - 1f;
    }

    /// <summary>
    /// The exponent is applied in 0..1 space: t = 0 with power 2 maps to 0.5, then 0.25, then back
    /// to -0.5. Inputs below -1 give a negative base, for which a fractional power returns NaN.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Power(float t, float power)
    {
        t = 0.5f * t + 0.5f;
        t = math.pow(t, power);
        return 2f * t - 1f;
    }

    /// <summary>
    /// Each bit turns on one step. For example, flags 3 turn 0.25 into -0.5 by ridge and then 0.5
    /// by inversion.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float PostProcess(float value, uint ridgeInvNormPow, float powAmount)
    {
        //bool0 = ridge
        if ((ridgeInvNormPow & 1u) != 0)
        {
            value = Ridge(value);
        }
        //bool1 = inversion
        if ((ridgeInvNormPow & 2u) != 0)
        {
            value *= -1f;
        }
        //bool2 = power
        if ((ridgeInvNormPow & 4u) != 0)
        {
            value = Power(value, powAmount);
        }
        //bool3 = normalize
        if ((ridgeInvNormPow & 8u) != 0)
        {
            // Maps -1..1 to 0..1. Because it runs last, the power step still sees signed values.
            value = value * 0.5f + 0.5f;
        }
        return value;
    }

    #endregion
}
