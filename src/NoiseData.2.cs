using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// CPU-side settings for one noise layer; enums here are flattened to uint in NoiseFilterS.
/// </summary>
public struct NoiseData
{
    public ENoiseApplication ApplicationType;
    public ENoiseType NoiseType;
    public ECellReturnType CellReturnType;

    public int Seed;
    public float Amplitude;
    public float Frequency;
    public int Octaves;


    public float Jitter;

    public float4 Scale;
    public float4 Offset;


    public float Persistance;
    public float Lacunarity;

    //SIN-Related
    public float RidgeGain;
    public float RidgeOffset;

}
