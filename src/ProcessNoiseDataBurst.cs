/*
 * Repeats the ProcessNoiseData pipeline in a class marked BurstCompile. getPos turns a thread
 * index into a grid cell, the cell is centred and scaled, warp filters shift it, and noise filters
 * are averaged by amplitude before PostProcess applies the global flags. Per-filter values still
 * come from ProcessNoiseFilter, which post-processes each filter through
 * ProcessNoiseData.PostProcess and not through the copy here, so the two classes give equal
 * results only while their helpers stay alike.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;
using System.Runtime.CompilerServices;

/// <summary>
/// Combine Noise Filters
/// </summary>
[BurstCompile]
public static class ProcessNoiseDataBurst
{
    /// <summary>
    /// Converts a flat index to a cell with x varying fastest. With resolution (5,4,3) and 3
    /// dimensions, thread 27 gives x = 27 % 5 = 2, then 27 / 5 = 5 so y = 5 % 4 = 1, then 5 / 4 = 1
    /// so z = 1.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float3 getPos(uint thread, uint dimensions, uint3 resolution)
    {
        uint zz = 0;
        uint yy = 0;
        uint xx = thread % resolution.x;

        // With dimensions 1 the y and z steps are skipped, so the whole index wraps along x only.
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
    /// nfArray must hold at least nd.DWFiltersCount + nd.NoiseFiltersCount filters, with the warp
    /// filters first.
    /// </summary>
    public static float processNoiseData(uint thread, NoiseDataS nd, NativeArray<NoiseFilterS> nfArray, bool useUnityNoise)
    {
        float3 pos = getPos(thread, nd.Dimensions, nd.Resolution);

        // Centring covers x and y only, so cell (0,0) of a 10 by 6 grid starts at (-5,-3) before
        // scaling.
        float2 temp = nd.Resolution.xy;
        temp /= 2f;
        pos.xy -= temp;

        pos /= nd.Scale.xyz;
        
        float DomainWarpValue = 0f;

        //Domain Warp
        int filterIndex = 0;
        // Warp filters accumulate into one value. When there are no warp filters it stays 0 and
        // pos is unchanged.
        for (; filterIndex < nd.DWFiltersCount; filterIndex++)
        {
            float tempNoiseValue = 0;
            // Each case passes the global offset plus a seed-derived term times 100. Unsupported
            // dimension counts contribute 0.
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
                // A multiplicative filter sets total to total * (1 + value), so a total of 0.4
                // with value -0.5 becomes 0.2.
                DomainWarpValue += DomainWarpValue * tempNoiseValue;
            }
        }
        pos += DomainWarpValue; //added domain warp to position

        //not domain warp
        float resultNoise = 0;
        float tempDampener = 0;
        // The upper bound is the sum of both counts because filterIndex continues from the warp
        // pass.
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

            // The divisor collects raw amplitudes, so when every filter is additive the result is
            // an amplitude-weighted average.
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
        // Amplitudes 2 and 2 with additive values 1 and 0 give (2 + 0) / 4 = 0.5. A zero total
        // amplitude divides by zero.
        resultNoise /= tempDampener;
        //post global operations

        //END RETURN
        return PostProcess(resultNoise, nd.RidgeInvPowNorm, nd.PowAmount);
    }

    /// <summary>
    /// Managed-array twin of the overload above, with the same steps and the same requirements on
    /// the filter count.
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
    /// Ridge of 0.5 is 0 and of -1 is 1, so values near 0 fall toward -1.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Ridge(float t) //t in range -1 to 1
    {
        t = math.abs(t);
        return 2f * t - 1f;
    }

    /// <summary>
    /// With power 0.5 on t = -0.5, the value maps to 0.25, its square root is 0.5, and that maps
    /// back to 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Power(float t, float power)
    {
        t = 0.5f * t + 0.5f;
        t = math.pow(t, power);
        return 2f * t - 1f;
    }

    /// <summary>
    /// Flags combine by bitwise OR. For example, 2 | 8 = 10 inverts and then normalizes, so 0.6
    /// becomes -0.6 and then 0.2.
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
            // Inversion runs after ridge, so flags 3 turn ridged troughs into peaks.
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
            value = value * 0.5f + 0.5f;
        }
        return value;
    }

    #endregion
}
