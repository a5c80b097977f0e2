/*
 * Produces single-filter noise values for the combiners. The evaluate overloads sample Lygia noise
 * and the evaluateUnity overloads sample Unity.Mathematics noise for one to four dimensions,
 * choosing Perlin, Simplex or Cell by type code; for Cell they pick one output channel and rescale
 * it by 2x - 1. processNoiseFilter sums several octaves of one sampler, raising frequency and
 * offset by Lacunarity and lowering weight by Persistance each octave. It then divides by the
 * total weight and passes the result through ProcessNoiseData.PostProcess with the filter's own
 * flags.
 */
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
        // Perlin is cnoise, Simplex is snoise and Cell is worley3; any other type returns 0.
        float3 tempWorley3 = new float3(0, 0, 0);
        switch (noiseType) //currently one of three
        {
            case (uint)ENoiseType.Perlin:
                return Lygia.cnoise(sample);
            case (uint)ENoiseType.Simplex:
                return Lygia.snoise(sample);
            case (uint)ENoiseType.Cell:
                // The w component is added to each of x, y and z, so 4D cell noise is a 3D sample
                // shifted along the diagonal: (1,2,3,0.5) samples (1.5,2.5,3.5).
                tempWorley3 = Lygia.worley3(sample.xyz + sample.w, jitter);
                // Moves worley output from 0..1 to -1..1 to match the signed range of the other
                // noise types.
                tempWorley3 = tempWorley3 * 2 - 1;
                // Tile reads z, Distance1 reads x and Distance2 reads y of the rescaled result.
                // Any other code returns 0.
                switch (cellReturnType)
                {
                    case (uint)ECellReturnType.Tile:
                        return tempWorley3.z;
                    case (uint)ECellReturnType.Distance1:
                        return tempWorley3.x;
                    case (uint)ECellReturnType.Distance2:
                        return tempWorley3.y;
                    default:
                        return 0;
                }
            default:
                return 0;
        }
    }

    /// <summary>
    /// The Unity path has no jitter, and Tile and Distance1 both return cellular().x, so Tile
    /// differs from the Lygia path.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float evaluateUnity(float4 sample, uint noiseType, uint cellReturnType = 0, float jitter = 1)
    {
        switch (noiseType) //currently one of three
        {
            case (uint)ENoiseType.Perlin:
                return Unity.Mathematics.noise.cnoise(sample);
            case (uint)ENoiseType.Simplex:
                return Unity.Mathematics.noise.snoise(sample);
            case (uint)ENoiseType.Cell:
                switch (cellReturnType)
                {
                    case (uint)ECellReturnType.Tile:
                        // Each cellular channel is scaled by 2 and shifted by -1, matching the
                        // rescale applied to the Lygia worley result.
                        return Unity.Mathematics.noise.cellular(sample.xyz + sample.w).x * 2 - 1;
                    case (uint)ECellReturnType.Distance1:
                        return Unity.Mathematics.noise.cellular(sample.xyz + sample.w).x * 2 - 1;
                    case (uint)ECellReturnType.Distance2:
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
            case (uint)ENoiseType.Perlin:
                return Lygia.cnoise(sample);
            case (uint)ENoiseType.Simplex:
                return Lygia.snoise(sample);
            case (uint)ENoiseType.Cell:
                // Unlike the 4D overload, the sample goes to worley3 unchanged.
                var temp = Lygia.worley3(sample, jitter);
                // Each channel goes through 2x - 1, so a distance of 0.25 becomes -0.5.
                temp = temp * 2 - 1;
                switch (cellReturnType)
                {
                    case (uint)ECellReturnType.Tile:
                        return temp.z;
                    case (uint)ECellReturnType.Distance1:
                        return temp.x;
                    case (uint)ECellReturnType.Distance2:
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
            case (uint)ENoiseType.Perlin:
                return Unity.Mathematics.noise.cnoise(sample);
            case (uint)ENoiseType.Simplex:
                return Unity.Mathematics.noise.snoise(sample);
            case (uint)ENoiseType.Cell:
                // Uses the same channel mapping as the 4D Unity overload, but with no w term
                // added.
                switch (cellReturnType)
                {
                    case (uint)ECellReturnType.Tile:
                        return Unity.Mathematics.noise.cellular(sample).x * 2 - 1;
                    case (uint)ECellReturnType.Distance1:
                        return Unity.Mathematics.noise.cellular(sample).x * 2 - 1;
                    case (uint)ECellReturnType.Distance2:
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
            case (uint)ENoiseType.Perlin:
                return Lygia.cnoise(sample);
            case (uint)ENoiseType.Simplex:
                return Lygia.snoise(sample);
            case (uint)ENoiseType.Cell: //worley3 calcs between 3d, but on 2D sample, only uses xy, so shouldn't have impact
                // worley3 receives the float2 directly, and its three-channel result is rescaled
                // and split as in the 3D overload.
                var temp = Lygia.worley3(sample, jitter);
                temp = temp * 2 - 1;
                switch (cellReturnType)
                {
                    case (uint)ECellReturnType.Tile:
                        return temp.z;
                    case (uint)ECellReturnType.Distance1:
                        return temp.x;
                    case (uint)ECellReturnType.Distance2:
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
            case (uint)ENoiseType.Perlin:
                return Unity.Mathematics.noise.cnoise(sample);
            case (uint)ENoiseType.Simplex:
                return Unity.Mathematics.noise.snoise(sample);
            case (uint)ENoiseType.Cell:
                switch (cellReturnType)
                {
                    case (uint)ECellReturnType.Tile:
                        return Unity.Mathematics.noise.cellular(sample).x * 2 - 1;
                    case (uint)ECellReturnType.Distance1:
                        return Unity.Mathematics.noise.cellular(sample).x * 2 - 1;
                    case (uint)ECellReturnType.Distance2:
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
            case (uint)ENoiseType.Perlin:
                // A 1D sample is lifted to the diagonal point (s, s), so 1D Perlin, Simplex and
                // Cell noise all read a 2D field along the line x = y.
                float2 temp = new float2(sample, sample);
                return Lygia.cnoise(temp);
            case (uint)ENoiseType.Simplex:
                return Lygia.snoise(new float2(sample, sample));
            case (uint)ENoiseType.Cell: //worley3 calcs between 3d, but on 2D sample, only uses xy, so shouldn't have impact
                var temp2 = Lygia.worley3(new float2(sample, sample), jitter);
                temp2 = temp2 * 2 - 1;
                switch (cellReturnType)
                {
                    case (uint)ECellReturnType.Tile:
                        return temp2.z;
                    case (uint)ECellReturnType.Distance1:
                        return temp2.x;
                    case (uint)ECellReturnType.Distance2:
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
            case (uint)ENoiseType.Perlin:
                // The Unity path uses the same diagonal and builds (s, s) with math.float2 for
                // Cell.
                return Unity.Mathematics.noise.cnoise(new float2(sample, sample));
            case (uint)ENoiseType.Simplex:
                return Unity.Mathematics.noise.snoise(new float2(sample, sample));
            case (uint)ENoiseType.Cell:
                switch (cellReturnType)
                {
                    case (uint)ECellReturnType.Tile:
                        return Unity.Mathematics.noise.cellular(math.float2(sample)).x * 2 - 1;
                    case (uint)ECellReturnType.Distance1:
                        return Unity.Mathematics.noise.cellular(math.float2(sample)).x * 2 - 1;
                    case (uint)ECellReturnType.Distance2:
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
        // scaleCounter starts at Frequency and offsetCounter at 1, and both grow by Lacunarity
        // each octave, while amplitudeCounter starts at 1 and is multiplied by Persistance. With
        // Frequency 1, Lacunarity 2 and Persistance 0.5, three octaves use scales 1, 2, 4 and
        // weights 1, 0.5, 0.25.
        float offsetCounter = 1, amplitudeCounter = 1;
        float scaleCounter = noiseFilter.Frequency;
        float sumDamper = 0, sum = 0;

        // With Octaves = 0 the loop is skipped, leaving sum and sumDamper at 0, so the filter
        // post-processes 0.
        for (uint i = 0; i < noiseFilter.Octaves; i++)
        {
            // Scale divides each component before the octave frequency multiplies. The offset term
            // adds the filter offset, the caller's offset and a random vector from Seed + i times
            // 100, all scaled by offsetCounter, so each octave samples a different region.
            float4 position = pos / noiseFilter.Scale * scaleCounter + (noiseFilter.Offset + nd_offset + Lygia.random4(noiseFilter.Seed + i) * 100) * offsetCounter;


            float temp = 0;
            // usingUnity only chooses the sampler family, and the octave math is the same for
            // both.
            if (usingUnity)
            {
                temp = evaluateUnity(position, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);
            }
            else
            {
                temp = evaluate(position, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);
            }

            sum += temp * amplitudeCounter;

            // sumDamper collects the weights so the division below turns the sum into a weighted
            // average: samples 1, -1, 1 with weights 1, 0.5, 0.25 give 0.75 / 1.75, about 0.43.
            sumDamper += amplitudeCounter;
            scaleCounter *= noiseFilter.Lacunarity;
            offsetCounter *= noiseFilter.Lacunarity;
            amplitudeCounter *= noiseFilter.Persistance;
        }
        // The sum is divided only when the weights total above 0. A negative Persistance can also
        // bring the total to 0 or below, for example weights 1 and -1 over two octaves, and then
        // the undivided sum is kept.
        sum = sumDamper > 0 ? sum / sumDamper : sum;

        //Post process noise data and return results
        return ProcessNoiseData.PostProcess(sum, noiseFilter.RidgeInvPowNorm, noiseFilter.PowAmount);
    }

    /// <summary>
    /// The 3D version runs the same octave loop, reading only xyz of Scale and Offset and using
    /// random3 for the per-octave shift.
    /// </summary>
    public static float processNoiseFilter(float3 pos, NoiseFilterS noiseFilter, float3 nd_offset, bool usingUnity)
    {
        float amplitudeCounter = 1;
        float scaleCounter = noiseFilter.Frequency;
        float offsetCounter = 1;
        float sumDamper = 0f, sum = 0f;

        for (uint i = 0; i < noiseFilter.Octaves; i++)
        {
            // In the shown callers, nd_offset already holds the global seed term, so each octave
            // adds both the global seed shift and the per-filter seed shift.
            float3 position = pos / noiseFilter.Scale.xyz * scaleCounter + (noiseFilter.Offset.xyz + nd_offset + Lygia.random3(noiseFilter.Seed + i) * 100) * offsetCounter;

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
            offsetCounter *= noiseFilter.Lacunarity;
            amplitudeCounter *= noiseFilter.Persistance;
        }

        sum = sumDamper > 0 ? sum / sumDamper : sum; //protect from divide by zero

        //Post process noise data and return results
        return ProcessNoiseData.PostProcess(sum, noiseFilter.RidgeInvPowNorm, noiseFilter.PowAmount);
    }

    /// <summary>
    /// The 2D version reads Scale.xy and Offset.xy and uses random2.
    /// </summary>
    public static float processNoiseFilter(float2 pos, NoiseFilterS noiseFilter, float2 nd_offset, bool usingUnity)
    {
        float amplitudeCounter = 1f;
        float scaleCounter = noiseFilter.Frequency;
        float offsetCounter = 1;
        float sumDamper = 0f, sum = 0f;

        for (uint i = 0; i < noiseFilter.Octaves; i++)
        {
            float2 position = pos / noiseFilter.Scale.xy * scaleCounter + (noiseFilter.Offset.xy + nd_offset + Lygia.random2(noiseFilter.Seed + i) * 100) * offsetCounter;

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
            offsetCounter *= noiseFilter.Lacunarity;
            amplitudeCounter *= noiseFilter.Persistance;
        }

        sum = sumDamper > 0 ? sum / sumDamper : sum;

        //Post process noise data and return results
        return ProcessNoiseData.PostProcess(sum, noiseFilter.RidgeInvPowNorm, noiseFilter.PowAmount);
    }

    /// <summary>
    /// The 1D version uses the x components and the scalar random, and evaluate then lifts the
    /// position onto the (s, s) diagonal.
    /// </summary>
    public static float processNoiseFilter(float pos, NoiseFilterS noiseFilter, float nd_offset, bool usingUnity)
    {

        float amplitudeCounter = 1, offsetCounter = 1;
        float scaleCounter = noiseFilter.Frequency;
        float sumDamper = 0, sum = 0;

        for (uint i = 0; i < noiseFilter.Octaves; i++)
        {
            float position = pos / noiseFilter.Scale.x * scaleCounter + (noiseFilter.Offset.x + nd_offset + Lygia.random(noiseFilter.Seed + i) * 100) * offsetCounter;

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
            offsetCounter *= noiseFilter.Lacunarity;
            // With Persistance 1 every octave has the same weight, so the result is a plain mean
            // of the samples.
            amplitudeCounter *= noiseFilter.Persistance;
        }
        // With one octave the weight is 1, so the single sample passes through unchanged before
        // post-processing.
        sum = sumDamper > 0 ? sum / sumDamper : sum;

        //Post process noise data and return results
        return ProcessNoiseData.PostProcess(sum, noiseFilter.RidgeInvPowNorm, noiseFilter.PowAmount);
    }
}
