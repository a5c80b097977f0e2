using Unity.Mathematics;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// The noise's global settings as the computers read them. Pack = 1 keeps the fields in declared
/// order with no padding, matching the shader-side layout.
/// </summary>
[Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct NoiseDataS
{
    public uint Dimensions;
    public uint3 Resolution;
    public uint Seed;

    public float4 Scale;
    public float4 Offset;

    public uint NoiseFiltersCount;
    public uint DWFiltersCount;

    public uint RidgeInvPowNorm;
    public float PowAmount;
}
