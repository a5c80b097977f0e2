// Stand-in for part of Unity's engine API (Unity.Mathematics.math), written for this project's callers; not Unity.
using System;

#pragma warning disable CS8981 // Unity names this class in lower case.

namespace Unity.Mathematics
{
    // Vector overloads are componentwise; scalar arguments reach them through the implicit broadcast.
    public static class math
    {
        public static float2 float2(float x, float y) => new float2(x, y);
        public static float2 float2(float v) => new float2(v);
        public static float3 float3(float x, float y, float z) => new float3(x, y, z);
        public static float3 float3(float2 xy, float z) => new float3(xy, z);
        public static float3 float3(float v) => new float3(v);
        public static float4 float4(float x, float y, float z, float w) => new float4(x, y, z, w);
        public static float4 float4(float3 xyz, float w) => new float4(xyz, w);
        public static float4 float4(float v) => new float4(v);

        public static int abs(int x) => x < 0 ? -x : x;
        public static int min(int a, int b) => a < b ? a : b;
        public static int max(int a, int b) => a > b ? a : b;
        public static int clamp(int x, int a, int b) => max(a, min(b, x));
        public static uint min(uint a, uint b) => a < b ? a : b;
        public static uint max(uint a, uint b) => a > b ? a : b;
        public static uint clamp(uint x, uint a, uint b) => max(a, min(b, x));

        public static float abs(float x) => MathF.Abs(x);
        public static float floor(float x) => MathF.Floor(x);
        public static float ceil(float x) => MathF.Ceiling(x);
        public static float frac(float x) => x - MathF.Floor(x);
        public static float sqrt(float x) => MathF.Sqrt(x);
        public static float sin(float x) => MathF.Sin(x);
        public static float cos(float x) => MathF.Cos(x);
        public static float exp(float x) => MathF.Exp(x);
        public static float sign(float x) => x > 0f ? 1f : x < 0f ? -1f : 0f;
        public static float round(float x) => MathF.Round(x);
        public static float min(float a, float b) => a < b ? a : b;
        public static float max(float a, float b) => a > b ? a : b;
        public static float pow(float x, float y) => MathF.Pow(x, y);
        /// <summary>Remainder of x / y with the sign of x.</summary>
        public static float fmod(float x, float y) => x % y;
        /// <summary>1 when x &gt;= threshold, else 0.</summary>
        public static float step(float threshold, float x) => x >= threshold ? 1f : 0f;
        public static float clamp(float x, float a, float b) => max(a, min(b, x));
        public static float lerp(float a, float b, float t) => a + t * (b - a);
        public static float smoothstep(float a, float b, float x) { float t = clamp((x - a) / (b - a), 0f, 1f); return t * t * (3f - 2f * t); }

        public static float2 abs(float2 v) => new float2(abs(v.x), abs(v.y));
        public static float3 abs(float3 v) => new float3(abs(v.x), abs(v.y), abs(v.z));
        public static float4 abs(float4 v) => new float4(abs(v.x), abs(v.y), abs(v.z), abs(v.w));
        public static float2 floor(float2 v) => new float2(floor(v.x), floor(v.y));
        public static float3 floor(float3 v) => new float3(floor(v.x), floor(v.y), floor(v.z));
        public static float4 floor(float4 v) => new float4(floor(v.x), floor(v.y), floor(v.z), floor(v.w));
        public static float2 ceil(float2 v) => new float2(ceil(v.x), ceil(v.y));
        public static float3 ceil(float3 v) => new float3(ceil(v.x), ceil(v.y), ceil(v.z));
        public static float4 ceil(float4 v) => new float4(ceil(v.x), ceil(v.y), ceil(v.z), ceil(v.w));
        public static float2 frac(float2 v) => new float2(frac(v.x), frac(v.y));
        public static float3 frac(float3 v) => new float3(frac(v.x), frac(v.y), frac(v.z));
        public static float4 frac(float4 v) => new float4(frac(v.x), frac(v.y), frac(v.z), frac(v.w));
        public static float2 sqrt(float2 v) => new float2(sqrt(v.x), sqrt(v.y));
        public static float3 sqrt(float3 v) => new float3(sqrt(v.x), sqrt(v.y), sqrt(v.z));
        public static float4 sqrt(float4 v) => new float4(sqrt(v.x), sqrt(v.y), sqrt(v.z), sqrt(v.w));
        public static float2 sin(float2 v) => new float2(sin(v.x), sin(v.y));
        public static float3 sin(float3 v) => new float3(sin(v.x), sin(v.y), sin(v.z));
        public static float4 sin(float4 v) => new float4(sin(v.x), sin(v.y), sin(v.z), sin(v.w));
        public static float2 cos(float2 v) => new float2(cos(v.x), cos(v.y));
        public static float3 cos(float3 v) => new float3(cos(v.x), cos(v.y), cos(v.z));
        public static float4 cos(float4 v) => new float4(cos(v.x), cos(v.y), cos(v.z), cos(v.w));
        public static float2 exp(float2 v) => new float2(exp(v.x), exp(v.y));
        public static float3 exp(float3 v) => new float3(exp(v.x), exp(v.y), exp(v.z));
        public static float4 exp(float4 v) => new float4(exp(v.x), exp(v.y), exp(v.z), exp(v.w));
        public static float2 sign(float2 v) => new float2(sign(v.x), sign(v.y));
        public static float3 sign(float3 v) => new float3(sign(v.x), sign(v.y), sign(v.z));
        public static float4 sign(float4 v) => new float4(sign(v.x), sign(v.y), sign(v.z), sign(v.w));
        public static float2 round(float2 v) => new float2(round(v.x), round(v.y));
        public static float3 round(float3 v) => new float3(round(v.x), round(v.y), round(v.z));
        public static float4 round(float4 v) => new float4(round(v.x), round(v.y), round(v.z), round(v.w));

        public static float2 min(float2 a, float2 b) => new float2(min(a.x, b.x), min(a.y, b.y));
        public static float3 min(float3 a, float3 b) => new float3(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z));
        public static float4 min(float4 a, float4 b) => new float4(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z), min(a.w, b.w));
        public static float2 max(float2 a, float2 b) => new float2(max(a.x, b.x), max(a.y, b.y));
        public static float3 max(float3 a, float3 b) => new float3(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z));
        public static float4 max(float4 a, float4 b) => new float4(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z), max(a.w, b.w));
        public static float2 pow(float2 a, float2 b) => new float2(pow(a.x, b.x), pow(a.y, b.y));
        public static float3 pow(float3 a, float3 b) => new float3(pow(a.x, b.x), pow(a.y, b.y), pow(a.z, b.z));
        public static float4 pow(float4 a, float4 b) => new float4(pow(a.x, b.x), pow(a.y, b.y), pow(a.z, b.z), pow(a.w, b.w));
        public static float2 fmod(float2 a, float2 b) => new float2(fmod(a.x, b.x), fmod(a.y, b.y));
        public static float3 fmod(float3 a, float3 b) => new float3(fmod(a.x, b.x), fmod(a.y, b.y), fmod(a.z, b.z));
        public static float4 fmod(float4 a, float4 b) => new float4(fmod(a.x, b.x), fmod(a.y, b.y), fmod(a.z, b.z), fmod(a.w, b.w));
        public static float2 step(float2 e, float2 x) => new float2(step(e.x, x.x), step(e.y, x.y));
        public static float3 step(float3 e, float3 x) => new float3(step(e.x, x.x), step(e.y, x.y), step(e.z, x.z));
        public static float4 step(float4 e, float4 x) => new float4(step(e.x, x.x), step(e.y, x.y), step(e.z, x.z), step(e.w, x.w));

        public static float2 clamp(float2 x, float2 a, float2 b) => max(a, min(b, x));
        public static float3 clamp(float3 x, float3 a, float3 b) => max(a, min(b, x));
        public static float4 clamp(float4 x, float4 a, float4 b) => max(a, min(b, x));
        public static float2 lerp(float2 a, float2 b, float2 t) => a + t * (b - a);
        public static float3 lerp(float3 a, float3 b, float3 t) => a + t * (b - a);
        public static float4 lerp(float4 a, float4 b, float4 t) => a + t * (b - a);
        public static float2 smoothstep(float2 a, float2 b, float2 x) { float2 t = clamp((x - a) / (b - a), 0f, 1f); return t * t * (3f - 2f * t); }
        public static float3 smoothstep(float3 a, float3 b, float3 x) { float3 t = clamp((x - a) / (b - a), 0f, 1f); return t * t * (3f - 2f * t); }
        public static float4 smoothstep(float4 a, float4 b, float4 x) { float4 t = clamp((x - a) / (b - a), 0f, 1f); return t * t * (3f - 2f * t); }

        public static float dot(float2 a, float2 b) => a.x * b.x + a.y * b.y;
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float dot(float4 a, float4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static float length(float2 v) => MathF.Sqrt(dot(v, v));
        public static float length(float3 v) => MathF.Sqrt(dot(v, v));
        public static float length(float4 v) => MathF.Sqrt(dot(v, v));
        public static float distance(float2 a, float2 b) => length(b - a);
        public static float distance(float3 a, float3 b) => length(b - a);
        public static float distance(float4 a, float4 b) => length(b - a);
    }
}
