using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Same as ComputeNoiseJob but Burst-compiled, so the shared method must stay Burst-compatible.
/// </summary>
[BurstCompile]
//(Unity 6000.0.23)
//https://docs.unity3d.com/Manual/JobSystemCreatingJobs.html  
//https://docs.unity3d.com/Manual/JobSystemScheduling.html
public struct ComputeNoiseBurstJob : IJobFor, ComputeNoise.INoiseComputeOverrider
{
    [WriteOnly]
    public NativeArray<Vector4> PixelArr;
    [ReadOnly]
    public NativeArray<ENoiseType> NoiseTypeArr;
    [ReadOnly]
    public NativeArray<ENoiseApplication> NoiseApplyArr;

    public NativeArray<NoiseFilterS> Filters;
    public int FilterLength;

    public int2 TextureSize;

    /// <summary>
    /// Called once per pixel index in parallel-safe fashion through IJobFor.
    /// </summary>
    public void Execute(int index)
    {
        GetNoise2D_JS(
            index, PixelArr, NoiseTypeArr, NoiseApplyArr,
            Filters, FilterLength,
            TextureSize);
    }
}
