/*
 * Two IJobFor jobs that each write one NoiseResult element per index from processNoiseData,
 * reading shared settings and filters. The second is Burst compiled and calls the
 * ProcessNoiseDataBurst version.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using static Unity.Mathematics.math;
using static ProcessNoiseData;
using static ProcessNoiseDataBurst;

public struct ComputeNoiseJob : IJobFor
{
    [ReadOnly]
    public NoiseDataS NoiseData;

    [ReadOnly]
    public NativeArray<NoiseFilterS> NoiseFilters;

    [WriteOnly]
    public NativeArray<float> NoiseResult;

    public bool UseUnityNoise;

    /// <summary>
    /// The job index is passed on as the linear sample index for the noise function.
    /// </summary>
    public void Execute(int index)
    {
        NoiseResult[index] = ProcessNoiseData.processNoiseData((uint)index, NoiseData, NoiseFilters, UseUnityNoise);
    }
}

[BurstCompile]
public struct ComputeNoiseBurstJob : IJobFor
{
    [ReadOnly]
    public NoiseDataS NoiseData;

    [ReadOnly]
    public NativeArray<NoiseFilterS> NoiseFilters;

    [WriteOnly]
    public NativeArray<float> NoiseResult;

    public bool UseUnityNoise;

    public void Execute(int index)
    {
        NoiseResult[index] = ProcessNoiseDataBurst.processNoiseData((uint)index, NoiseData, NoiseFilters, UseUnityNoise);
    }
}
