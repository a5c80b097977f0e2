using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

//(Unity 6000.0.23)
//https://docs.unity3d.com/Manual/JobSystemCreatingJobs.html  
//https://docs.unity3d.com/Manual/JobSystemScheduling.html
public struct ComputeNoiseJob : IJobFor, ComputeNoise.INoiseComputeOverrider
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
    /// Called once per index by the job system; index selects the pixel within PixelArr.
    /// </summary>
    public void Execute(int index)
    {
        // All noise work is delegated to the shared overrider method so both jobs stay identical.
        GetNoise2D_JS(
            index, PixelArr, NoiseTypeArr, NoiseApplyArr,
            Filters, FilterLength,
            TextureSize);
    }
}
