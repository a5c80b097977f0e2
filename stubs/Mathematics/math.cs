// Stand-in for part of Unity's engine API (Unity.Mathematics.math), written for this project's callers; not Unity.
using System;

#pragma warning disable CS8981 // Unity names this class in lower case.

namespace Unity.Mathematics
{
    // Vector overloads are componentwise; scalar arguments reach them through the implicit broadcast.
    public static class math
    {
        public static float2 float2(float v) => new float2(v);

        public static int abs(int x) => x < 0 ? -x : x;
        public static int min(int a, int b) => a < b ? a : b;
        public static int max(int a, int b) => a > b ? a : b;
        public static int clamp(int x, int a, int b) => max(a, min(b, x));
        public static uint min(uint a, uint b) => a < b ? a : b;
        public static uint max(uint a, uint b) => a > b ? a : b;
        public static uint clamp(uint x, uint a, uint b) => max(a, min(b, x));

        public static float abs(float x) => MathF.Abs(x);
        public static float floor(float x) => MathF.Floor(x);
        public static float sqrt(float x) => MathF.Sqrt(x);
        /// <summary>
        /// Here min and max return b whenever b is NaN, so min(1, NaN) gives NaN, and so does each
        /// clamp and vector overload built on them. Unity returns the other argument when either
        /// one is NaN, so there min(1, NaN) gives 1.
        /// </summary>
        public static float min(float a, float b) => a < b ? a : b;
        public static float max(float a, float b) => a > b ? a : b;
        public static float pow(float x, float y) => MathF.Pow(x, y);
        public static float clamp(float x, float a, float b) => max(a, min(b, x));

        public static float2 abs(float2 v) => new float2(abs(v.x), abs(v.y));
        public static float3 abs(float3 v) => new float3(abs(v.x), abs(v.y), abs(v.z));
        public static float4 abs(float4 v) => new float4(abs(v.x), abs(v.y), abs(v.z), abs(v.w));
        public static float2 floor(float2 v) => new float2(floor(v.x), floor(v.y));
        public static float3 floor(float3 v) => new float3(floor(v.x), floor(v.y), floor(v.z));
        public static float4 floor(float4 v) => new float4(floor(v.x), floor(v.y), floor(v.z), floor(v.w));
        public static float2 sqrt(float2 v) => new float2(sqrt(v.x), sqrt(v.y));
        public static float3 sqrt(float3 v) => new float3(sqrt(v.x), sqrt(v.y), sqrt(v.z));
        public static float4 sqrt(float4 v) => new float4(sqrt(v.x), sqrt(v.y), sqrt(v.z), sqrt(v.w));

        public static float2 min(float2 a, float2 b) => new float2(min(a.x, b.x), min(a.y, b.y));
        public static float3 min(float3 a, float3 b) => new float3(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z));
        public static float4 min(float4 a, float4 b) => new float4(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z), min(a.w, b.w));
        public static float2 max(float2 a, float2 b) => new float2(max(a.x, b.x), max(a.y, b.y));
        public static float3 max(float3 a, float3 b) => new float3(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z));
        public static float4 max(float4 a, float4 b) => new float4(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z), max(a.w, b.w));
        public static float2 pow(float2 a, float2 b) => new float2(pow(a.x, b.x), pow(a.y, b.y));
        public static float3 pow(float3 a, float3 b) => new float3(pow(a.x, b.x), pow(a.y, b.y), pow(a.z, b.z));
        public static float4 pow(float4 a, float4 b) => new float4(pow(a.x, b.x), pow(a.y, b.y), pow(a.z, b.z), pow(a.w, b.w));

        public static float2 clamp(float2 x, float2 a, float2 b) => max(a, min(b, x));
        public static float3 clamp(float3 x, float3 a, float3 b) => max(a, min(b, x));
        public static float4 clamp(float4 x, float4 a, float4 b) => max(a, min(b, x));

        public static float dot(float2 a, float2 b) => a.x * b.x + a.y * b.y;
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float dot(float4 a, float4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static float length(float2 v) => MathF.Sqrt(dot(v, v));
        public static float length(float3 v) => MathF.Sqrt(dot(v, v));
        public static float length(float4 v) => MathF.Sqrt(dot(v, v));
    }
}
