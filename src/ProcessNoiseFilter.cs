using Unity.Burst;
using Unity.Mathematics;
using System.Runtime.CompilerServices;

/// <summary>
/// Holds functions to process pure individual Noise Filter Values
/// </summary>
public static class ProcessNoiseFilter
{
    #region 4D

    /// <summary>
    /// Perform Noise Calculation, used for 4D
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float evaluate(float4 sample, uint noiseType, uint cellReturnType = 0, float jitter = 1)
    {
        // Noise type 0 is cnoise, 1 is snoise, 2 is worley3; any other value returns 0.
        float3 tempWorley3 = new float3(0, 0, 0);
        switch (noiseType) //currently one of three
        {
            case 0:
                return Lygia.cnoise(sample);
            case 1:
                return Lygia.snoise(sample);
            case 2:
                // worley3 takes three axes, so w is added to each axis and not sampled as a fourth
                // dimension.
                tempWorley3 = Lygia.worley3(sample.xyz + sample.w, jitter);
                // Moves worley output from 0..1 to -1..1 to match the signed range of the other
                // noise types. Cell return type 0 takes z, 1 takes x and 2 takes y.
                tempWorley3 = tempWorley3 * 2 - 1;
                switch (cellReturnType)
                {
                    case 0:
                        return tempWorley3.z;
                    case 1:
                        return tempWorley3.x;
                    case 2:
                        return tempWorley3.y;
                    default:
                        return 0;
                }
            default:
                return 0;
        }
    }

    /// <summary>
    /// The Unity path has no jitter, and cell types 0 and 1 both return cellular().x, so type 0
    /// differs from the Lygia path.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float evaluateUnity(float4 sample, uint noiseType, uint cellReturnType = 0, float jitter = 1)
    {
        switch (noiseType) //currently one of three
        {
            case 0:
                return Unity.Mathematics.noise.cnoise(sample);
            case 1:
                return Unity.Mathematics.noise.snoise(sample);
            case 2:
                switch (cellReturnType)
                {
                    case 0:
                        // cellular output is moved from 0..1 to -1..1.
                        return Unity.Mathematics.noise.cellular(sample.xyz + sample.w).x * 2 - 1;
                    case 1:
                        return Unity.Mathematics.noise.cellular(sample.xyz + sample.w).x * 2 - 1;
                    case 2:
                        return Unity.Mathematics.noise.cellular(sample.xyz + sample.w).y * 2 - 1;
                    default:
                        return 0;
                }
            default:
                return 0;
        }
    }

    #endregion

    #region 3D

    /// <summary>
    /// Perform Noise Calculation, used for 3D
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float evaluate(float3 sample, uint noiseType, uint cellReturnType = 0, float jitter = 1)
    {
        switch (noiseType) //currently one of three
        {
            case 0:
                return Lygia.cnoise(sample);
            case 1:
                return Lygia.snoise(sample);
            case 2:
                var temp = Lygia.worley3(sample, jitter);
                temp = temp * 2 - 1;
                switch (cellReturnType)
                {
                    case 0:
                        return temp.z;
                    case 1:
                        return temp.x;
                    case 2:
                        return temp.y;
                    default:
                        return 0;
                }
            default:
                return 0;
        }

    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float evaluateUnity(float3 sample, uint noiseType, uint cellReturnType = 0, float jitter = 1)
    {
        switch (noiseType) //currently one of three
        {
            case 0:
                return Unity.Mathematics.noise.cnoise(sample);
            case 1:
                return Unity.Mathematics.noise.snoise(sample);
            case 2:
                switch (cellReturnType)
                {
                    case 0:
                        return Unity.Mathematics.noise.cellular(sample).x * 2 - 1;
                    case 1:
                        return Unity.Mathematics.noise.cellular(sample).x * 2 - 1;
                    case 2:
                        return Unity.Mathematics.noise.cellular(sample).y * 2 - 1;
                    default:
                        return 0;
                }
            default:
                return 0;
        }
    }

    #endregion

    #region 2D

    /// <summary>
    /// Perform Noise Calculation, used for 2D
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float evaluate(float2 sample, uint noiseType, uint cellReturnType = 0, float jitter = 1)
    {
        switch (noiseType) //currently one of three
        {
            case 0:
                return Lygia.cnoise(sample);
            case 1:
                return Lygia.snoise(sample);
            case 2: //worley3 calcs between 3d, but on 2D sample, only uses xy, so shouldn't have impact
                // A 2D sample is passed to worley3, so only the xy plane varies.
                var temp = Lygia.worley3(sample, jitter);
                temp = temp * 2 - 1;
                switch (cellReturnType)
                {
                    case 0:
                        return temp.z;
                    case 1:
                        return temp.x;
                    case 2:
                        return temp.y;
                    default:
                        return 0;
                }
            default:
                return 0;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float evaluateUnity(float2 sample, uint noiseType, uint cellReturnType = 0, float jitter = 1)
    {
        switch (noiseType) //currently one of three
        {
            case 0:
                return Unity.Mathematics.noise.cnoise(sample);
            case 1:
                return Unity.Mathematics.noise.snoise(sample);
            case 2:
                switch (cellReturnType)
                {
                    case 0:
                        return Unity.Mathematics.noise.cellular(sample).x * 2 - 1;
                    case 1:
                        return Unity.Mathematics.noise.cellular(sample).x * 2 - 1;
                    case 2:
                        return Unity.Mathematics.noise.cellular(sample).y * 2 - 1;
                    default:
                        return 0;
                }
            default:
                return 0;
        }
    }

    #endregion

    #region 1D

    /// <summary>
    /// Perform Noise Calculation, used for 1D
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float evaluate(float sample, uint noiseType, uint cellReturnType = 0, float jitter = 1)
    {
        switch (noiseType) //currently one of three
        {
            case 0:
                // 1D samples along the diagonal (s,s) of the 2D noise, since these noise functions
                // take at least two axes.
                float2 temp = new float2(sample, sample);
                return Lygia.cnoise(temp);
            case 1:
                return Lygia.snoise(new float2(sample, sample));
            case 2: //worley3 calcs between 3d, but on 2D sample, only uses xy, so shouldn't have impact
                var temp2 = Lygia.worley3(new float2(sample, sample), jitter);
                temp2 = temp2 * 2 - 1;
                switch (cellReturnType)
                {
                    case 0:
                        return temp2.z;
                    case 1:
                        return temp2.x;
                    case 2:
                        return temp2.y;
                    default:
                        return 0;
                }
            default:
                return 0;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float evaluateUnity(float sample, uint noiseType, uint cellReturnType = 0, float jitter = 1)
    {
        switch (noiseType) //currently one of three
        {
            case 0:
                return Unity.Mathematics.noise.cnoise(new float2(sample, sample));
            case 1:
                return Unity.Mathematics.noise.snoise(new float2(sample, sample));
            case 2:
                switch (cellReturnType)
                {
                    case 0:
                        return Unity.Mathematics.noise.cellular(math.float2(sample)).x * 2 - 1;
                    case 1:
                        return Unity.Mathematics.noise.cellular(math.float2(sample)).x * 2 - 1;
                    case 2:
                        return Unity.Mathematics.noise.cellular(math.float2(sample)).y * 2 - 1;
                    default:
                        return 0;
                }
            default:
                return 0;
        }
    }

    #endregion


    /// <summary>
    /// Using the current values and the NoiseFilterS file, perform the multi octave calculation/summation
    /// </summary>
    public static float processNoiseFilter(float4 pos, NoiseFilterS noiseFilter, float4 nd_offset, bool usingUnity)
    {
        float scalecounter = 1, amplitudecounter = 1;
        float tempscale = noiseFilter.Frequency;
        float sumdamper = 0, sum = 0;

        for (uint i = 0; i < noiseFilter.Octaves; i++)
        {
            // The offset term grows with lacunarity each octave, so octaves drift apart as well as
            // shrink; the per-octave seed (Seed + i) also gives each octave its own shift.
            float4 position = pos / noiseFilter.Scale * tempscale + (noiseFilter.Offset + nd_offset + Lygia.random4(noiseFilter.Seed + i) * 100) * scalecounter;


            float temp = 0;
            if (usingUnity)
            {
                temp = evaluateUnity(position, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);
            }
            else
            {
                temp = evaluate(position, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);
            }

            sum += temp * amplitudecounter;

            sumdamper += amplitudecounter;
            tempscale *= noiseFilter.Lacunarity;
            scalecounter *= noiseFilter.Lacunarity;
            amplitudecounter *= noiseFilter.Persistance;
        }
        // Zero Octaves returns 0 here and skips the division.
        sum = sumdamper > 0 ? sum / sumdamper : sum;

        //Post process noise data and return results
        return ProcessNoiseData.PostProcess(sum, noiseFilter.RidgeInvPowNorm, noiseFilter.PowAmount);
    }

    public static float processNoiseFilter(float3 pos, NoiseFilterS noiseFilter, float3 nd_offset, bool usingUnity)
    {
        float amplitudeCounter = 1;
        float scaleCounter = noiseFilter.Frequency;
        float poworker = 1;
        float sumDamper = 0f, sum = 0f;

        for (uint i = 0; i < noiseFilter.Octaves; i++)
        {
            // poworker scales the offset the same way scalecounter does in the 4D overload.
            float3 position = pos / noiseFilter.Scale.xyz * scaleCounter + (noiseFilter.Offset.xyz + nd_offset + Lygia.random3(noiseFilter.Seed + i) * 100) * poworker;

            float temp = 0;
            if (usingUnity)
            {
                temp = evaluateUnity(position, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);
            }
            else
            {
                temp = evaluate(position, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);
            }
            sum += temp * amplitudeCounter;

            sumDamper += amplitudeCounter;
            scaleCounter *= noiseFilter.Lacunarity;
            poworker *= noiseFilter.Lacunarity;
            amplitudeCounter *= noiseFilter.Persistance;
        }

        // Zero Octaves returns 0 here and skips the division.
        sum = sumDamper > 0 ? sum / sumDamper : sum; //protect from divide by zero

        //Post process noise data and return results
        return ProcessNoiseData.PostProcess(sum, noiseFilter.RidgeInvPowNorm, noiseFilter.PowAmount);
    }

    public static float processNoiseFilter(float2 pos, NoiseFilterS noiseFilter, float2 nd_offset, bool usingUnity)
    {
        float amplitudeCounter = 1f;
        float scaleCounter = noiseFilter.Frequency;
        float poworker = 1;
        float sumDamper = 0f, sum = 0f;

        for (uint i = 0; i < noiseFilter.Octaves; i++)
        {
            float2 position = pos / noiseFilter.Scale.xy * scaleCounter + (noiseFilter.Offset.xy + nd_offset + Lygia.random2(noiseFilter.Seed + i) * 100) * poworker;

            float temp = 0;
            if (usingUnity)
            {
                temp = evaluateUnity(position, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);
            }
            else
            {
                temp = evaluate(position, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);
            }

            sum += temp * amplitudeCounter;

            sumDamper += amplitudeCounter;
            scaleCounter *= noiseFilter.Lacunarity;
            poworker *= noiseFilter.Lacunarity;
            amplitudeCounter *= noiseFilter.Persistance;
        }

        // Zero Octaves returns 0 here and skips the division.
        sum = sumDamper > 0 ? sum / sumDamper : sum;

        //Post process noise data and return results
        return ProcessNoiseData.PostProcess(sum, noiseFilter.RidgeInvPowNorm, noiseFilter.PowAmount);
    }

    public static float processNoiseFilter(float pos, NoiseFilterS noiseFilter, float nd_offset, bool usingUnity)
    {

        float scalecounter = 1, amplitudecounter = 1;
        float tempscale = noiseFilter.Frequency;
        float sumdamper = 0, sum = 0;

        for (uint i = 0; i < noiseFilter.Octaves; i++)
        {
            // Roles are named differently here: amplitudecounter grows by Lacunarity and scales
            // the offset, while scalecounter shrinks by Persistance and is the octave weight.
            float position = pos / noiseFilter.Scale.x * tempscale + (noiseFilter.Offset.x + nd_offset + Lygia.random(noiseFilter.Seed + i) * 100) * amplitudecounter;

            float temp = 0;
            if (usingUnity)
            {
                temp = evaluateUnity(position, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);
            }
            else
            {
                temp = evaluate(position, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);
            }

            sum += temp * scalecounter;
            sumdamper += scalecounter;
            tempscale *= noiseFilter.Lacunarity;
            amplitudecounter *= noiseFilter.Lacunarity;
            scalecounter *= noiseFilter.Persistance;
        }
        // Zero Octaves returns 0 here and skips the division.
        sum = sumdamper > 0 ? sum / sumdamper : sum;

        //Post process noise data and return results
        return ProcessNoiseData.PostProcess(sum, noiseFilter.RidgeInvPowNorm, noiseFilter.PowAmount);
    }
}
