/*
 * Packs one noise filter's settings into a serializable struct with a fixed sequential layout.
 */
using Unity.Mathematics;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Pack = 1 keeps fields in declared order without padding, so reordering or adding fields changes
/// the byte layout.
/// </summary>
[Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct NoiseFilterS
{
    public uint ApplicationType;    
    public uint NoiseType;     
    public uint CellReturnType;     
    public float Jitter;

    public uint Seed;

    public float4 Scale;
    public float4 Offset;

    public float Amplitude;
    public float Frequency;
    public uint Octaves;
    public float Persistance;
    public float Lacunarity;

    public uint RidgeInvPowNorm;
    public float PowAmount;
}
