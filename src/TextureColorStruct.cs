using Unity.Mathematics;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// One colour band of a texture: it starts at MinValue, and its top GradientTop part blends toward
/// the next band's colour.
/// </summary>
[Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TextureColorStruct
{
    public float MinValue;
    public float GradientTop;
    public float4 Color;
}
