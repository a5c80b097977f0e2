// Shared by the noise compute shaders: the layouts of NoiseDataS, NoiseFilterS and
// TextureColorStruct (same field order and types as the C# structs), and the HLSL twins of
// src/Lygia.cs, src/ProcessNoiseFilter.cs (Lygia path only) and src/ProcessNoiseData.cs, step for
// step. A file including this one defines getFilter(index, nd): warp filters first, then noise
// filters, as the C# filter array.
#ifndef NOISE_COMMON_INCLUDED
#define NOISE_COMMON_INCLUDED

struct NoiseDataS
{
    uint Dimensions;
    uint3 Resolution;
    uint Seed;

    float4 Scale;
    float4 Offset;

    uint NoiseFiltersCount;
    uint DWFiltersCount;

    uint RidgeInvPowNorm;
    float PowAmount;
};

struct NoiseFilterS
{
    uint ApplicationType;
    uint NoiseType;
    uint CellReturnType;
    float Jitter;

    uint Seed;

    float4 Scale;
    float4 Offset;

    float Amplitude;
    float Frequency;
    uint Octaves;
    float Persistance;
    float Lacunarity;

    uint RidgeInvPowNorm;
    float PowAmount;
};

struct TextureColorStruct
{
    float MinValue;
    float GradientTop;
    float4 Color;
};

NoiseFilterS getFilter(uint index, NoiseDataS nd);

// ---------------------------------------------------------------- Lygia (src/Lygia.cs)

uint hash(uint x)
{
    x += 0x6A09E667u;
    x ^= x >> 16;
    x *= 0x9E3779B1u;
    x ^= x >> 13;
    x *= 0x85EBCA77u;
    x ^= x >> 16;
    return x;
}

float unitFloat(uint h)
{
    return (float)(h >> 8) * (1.0 / 16777216.0);
}

uint hashLattice(float4 c)
{
    int4 ic = (int4)c;
    return hash(asuint(ic.x) + hash(asuint(ic.y) + hash(asuint(ic.z) + hash(asuint(ic.w)))));
}

float random(float x)
{
    return unitFloat(hash(asuint(x)));
}

float2 random2(float x)
{
    uint h0 = hash(asuint(x));
    uint h1 = hash(h0);
    return float2(unitFloat(h0), unitFloat(h1));
}

float3 random3(float x)
{
    uint h0 = hash(asuint(x));
    uint h1 = hash(h0);
    uint h2 = hash(h1);
    return float3(unitFloat(h0), unitFloat(h1), unitFloat(h2));
}

float4 random4(float x)
{
    uint h0 = hash(asuint(x));
    uint h1 = hash(h0);
    uint h2 = hash(h1);
    uint h3 = hash(h2);
    return float4(unitFloat(h0), unitFloat(h1), unitFloat(h2), unitFloat(h3));
}

float4 gradient(uint h, int n)
{
    float4 s = float4((h & 1u) != 0 ? -1.0 : 1.0, (h & 2u) != 0 ? -1.0 : 1.0, (h & 4u) != 0 ? -1.0 : 1.0, (h & 8u) != 0 ? -1.0 : 1.0);
    if (n == 2)
    {
        if ((h & 16u) == 0) return float4(s.x, s.y, 0.0, 0.0);
        return (h & 32u) == 0 ? float4(s.x * 1.41421356, 0.0, 0.0, 0.0) : float4(0.0, s.y * 1.41421356, 0.0, 0.0);
    }
    uint k = (h >> 8) % (uint)n;
    return float4(k == 0 ? 0.0 : s.x, k == 1 ? 0.0 : s.y, (k == 2 || n < 3) ? 0.0 : s.z, (k == 3 || n < 4) ? 0.0 : s.w);
}

float perlin(float4 p, int n)
{
    float4 i = floor(p);
    float4 f = p - i;
    float4 u = f * f * f * (f * (f * 6.0 - 15.0) + 10.0);
    float sum = 0.0;
    for (int c = 0; c < (1 << n); c++)
    {
        float4 o = float4(c & 1, (c >> 1) & 1, (c >> 2) & 1, (c >> 3) & 1);
        float4 w = o * u + (1.0 - o) * (1.0 - u);
        sum += w.x * w.y * w.z * w.w * dot(gradient(hashLattice(i + o), n), f - o);
    }
    return sum;
}

float simplex(float4 p, int n, float F, float G)
{
    float4 m = float4(1.0, 1.0, n > 2 ? 1.0 : 0.0, n > 3 ? 1.0 : 0.0);
    float4 i = floor(p + (p.x + p.y + p.z + p.w) * F) * m;
    float4 x0 = p - i + (i.x + i.y + i.z + i.w) * G * m;
    float4 r = float4(0.0, 0.0, 0.0, 0.0);
    float c = x0.x > x0.y ? 1.0 : 0.0;
    r.x += c; r.y += 1.0 - c;
    if (n > 2)
    {
        c = x0.x > x0.z ? 1.0 : 0.0; r.x += c; r.z += 1.0 - c;
        c = x0.y > x0.z ? 1.0 : 0.0; r.y += c; r.z += 1.0 - c;
    }
    if (n > 3)
    {
        c = x0.x > x0.w ? 1.0 : 0.0; r.x += c; r.w += 1.0 - c;
        c = x0.y > x0.w ? 1.0 : 0.0; r.y += c; r.w += 1.0 - c;
        c = x0.z > x0.w ? 1.0 : 0.0; r.z += c; r.w += 1.0 - c;
    }
    float sum = 0.0;
    for (int k = 0; k <= n; k++)
    {
        float e = n - k;
        float4 o = float4(r.x >= e ? 1.0 : 0.0, r.y >= e ? 1.0 : 0.0, r.z >= e ? 1.0 : 0.0, r.w >= e ? 1.0 : 0.0) * m;
        float4 d = x0 - o + k * G * m;
        float t = 0.5 - dot(d, d);
        if (t > 0.0)
        {
            t *= t;
            sum += t * t * dot(gradient(hashLattice(i + o), n), d);
        }
    }
    return sum;
}

float cnoise(float2 p) { return clamp(perlin(float4(p.x, p.y, 0.0, 0.0), 2), -1.0, 1.0); }
float cnoise(float3 p) { return clamp(perlin(float4(p, 0.0), 3), -1.0, 1.0); }
float cnoise(float4 p) { return clamp(perlin(p, 4), -1.0, 1.0); }

float snoise(float2 p) { return clamp(simplex(float4(p.x, p.y, 0.0, 0.0), 2, 0.36602540, 0.21132487) * 70.0, -1.0, 1.0); }
float snoise(float3 p) { return clamp(simplex(float4(p, 0.0), 3, 0.33333333, 0.16666667) * 76.0, -1.0, 1.0); }
float snoise(float4 p) { return clamp(simplex(p, 4, 0.30901699, 0.13819660) * 62.0, -1.0, 1.0); }

float3 worley(float3 p, int n, float jitter)
{
    float j = clamp(jitter, 0.0, 1.0);
    float3 m = float3(1.0, 1.0, n > 2 ? 1.0 : 0.0);
    float3 i = floor(p);
    float3 f = p - i;
    int zr = n > 2 ? 2 : 0;
    float d1 = 16.0, d2 = 16.0, v = 0.0;
    for (int z = -zr; z <= zr; z++)
    {
        for (int y = -2; y <= 2; y++)
        {
            for (int x = -2; x <= 2; x++)
            {
                float3 c = float3(x, y, z);
                uint h = hashLattice(float4(i + c, 0.0));
                float3 jit = float3(unitFloat(hash(h)), unitFloat(hash(h ^ 1u)), unitFloat(hash(h ^ 2u)));
                float3 q = (c + 0.5 + (jit - 0.5) * j - f) * m;
                float d = dot(q, q);
                if (d < d1)
                {
                    d2 = d1;
                    d1 = d;
                    v = unitFloat(h);
                }
                else if (d < d2)
                {
                    d2 = d;
                }
            }
        }
    }
    return float3(min(sqrt(d1), 1.0), min(sqrt(d2), 1.0), v);
}

float3 worley3(float2 p, float jitter) { return worley(float3(p, 0.0), 2, jitter); }
float3 worley3(float3 p, float jitter) { return worley(p, 3, jitter); }

// ---------------------------------------------------------------- ProcessNoiseData post process

float Ridge(float t)
{
    t = abs(t);
    return 2.0 * t - 1.0;
}

float Power(float t, float power)
{
    t = 0.5 * t + 0.5;
    t = pow(t, power);
    return 2.0 * t - 1.0;
}

float PostProcess(float value, uint ridgeInvNormPow, float powAmount)
{
    if ((ridgeInvNormPow & 1u) != 0) value = Ridge(value);
    if ((ridgeInvNormPow & 2u) != 0) value *= -1.0;
    if ((ridgeInvNormPow & 4u) != 0) value = Power(value, powAmount);
    if ((ridgeInvNormPow & 8u) != 0) value = value * 0.5 + 0.5;
    return value;
}

// ---------------------------------------------------------------- ProcessNoiseFilter (Lygia path)

// Worley output moved from 0..1 to -1..1; cell return type 0 takes z, 1 x, 2 y.
float pickCell(float3 w, uint cellReturnType)
{
    w = w * 2.0 - 1.0;
    switch (cellReturnType)
    {
        case 0: return w.z;
        case 1: return w.x;
        case 2: return w.y;
        default: return 0.0;
    }
}

float evaluate(float4 samplePos, uint noiseType, uint cellReturnType, float jitter)
{
    switch (noiseType)
    {
        case 0: return cnoise(samplePos);
        case 1: return snoise(samplePos);
        case 2: return pickCell(worley3(samplePos.xyz + samplePos.w, jitter), cellReturnType);
        default: return 0.0;
    }
}

float evaluate(float3 samplePos, uint noiseType, uint cellReturnType, float jitter)
{
    switch (noiseType)
    {
        case 0: return cnoise(samplePos);
        case 1: return snoise(samplePos);
        case 2: return pickCell(worley3(samplePos, jitter), cellReturnType);
        default: return 0.0;
    }
}

float evaluate(float2 samplePos, uint noiseType, uint cellReturnType, float jitter)
{
    switch (noiseType)
    {
        case 0: return cnoise(samplePos);
        case 1: return snoise(samplePos);
        case 2: return pickCell(worley3(samplePos, jitter), cellReturnType);
        default: return 0.0;
    }
}

// 1D samples along the diagonal (s,s) of the 2D noise.
float evaluate(float samplePos, uint noiseType, uint cellReturnType, float jitter)
{
    return evaluate(float2(samplePos, samplePos), noiseType, cellReturnType, jitter);
}

float processNoiseFilter(float4 pos, NoiseFilterS nf, float4 nd_offset)
{
    float offsetCounter = 1.0, amplitudeCounter = 1.0;
    float scaleCounter = nf.Frequency;
    float sumDamper = 0.0, sum = 0.0;
    for (uint i = 0; i < nf.Octaves; i++)
    {
        float4 position = pos / nf.Scale * scaleCounter + (nf.Offset + nd_offset + random4((float)(nf.Seed + i)) * 100.0) * offsetCounter;
        float temp = evaluate(position, nf.NoiseType, nf.CellReturnType, nf.Jitter);
        sum += temp * amplitudeCounter;
        sumDamper += amplitudeCounter;
        scaleCounter *= nf.Lacunarity;
        offsetCounter *= nf.Lacunarity;
        amplitudeCounter *= nf.Persistance;
    }
    sum = sumDamper > 0.0 ? sum / sumDamper : sum;
    return PostProcess(sum, nf.RidgeInvPowNorm, nf.PowAmount);
}

float processNoiseFilter(float3 pos, NoiseFilterS nf, float3 nd_offset)
{
    float amplitudeCounter = 1.0;
    float scaleCounter = nf.Frequency;
    float offsetCounter = 1.0;
    float sumDamper = 0.0, sum = 0.0;
    for (uint i = 0; i < nf.Octaves; i++)
    {
        float3 position = pos / nf.Scale.xyz * scaleCounter + (nf.Offset.xyz + nd_offset + random3((float)(nf.Seed + i)) * 100.0) * offsetCounter;
        float temp = evaluate(position, nf.NoiseType, nf.CellReturnType, nf.Jitter);
        sum += temp * amplitudeCounter;
        sumDamper += amplitudeCounter;
        scaleCounter *= nf.Lacunarity;
        offsetCounter *= nf.Lacunarity;
        amplitudeCounter *= nf.Persistance;
    }
    sum = sumDamper > 0.0 ? sum / sumDamper : sum;
    return PostProcess(sum, nf.RidgeInvPowNorm, nf.PowAmount);
}

float processNoiseFilter(float2 pos, NoiseFilterS nf, float2 nd_offset)
{
    float amplitudeCounter = 1.0;
    float scaleCounter = nf.Frequency;
    float offsetCounter = 1.0;
    float sumDamper = 0.0, sum = 0.0;
    for (uint i = 0; i < nf.Octaves; i++)
    {
        float2 position = pos / nf.Scale.xy * scaleCounter + (nf.Offset.xy + nd_offset + random2((float)(nf.Seed + i)) * 100.0) * offsetCounter;
        float temp = evaluate(position, nf.NoiseType, nf.CellReturnType, nf.Jitter);
        sum += temp * amplitudeCounter;
        sumDamper += amplitudeCounter;
        scaleCounter *= nf.Lacunarity;
        offsetCounter *= nf.Lacunarity;
        amplitudeCounter *= nf.Persistance;
    }
    sum = sumDamper > 0.0 ? sum / sumDamper : sum;
    return PostProcess(sum, nf.RidgeInvPowNorm, nf.PowAmount);
}

float processNoiseFilter(float pos, NoiseFilterS nf, float nd_offset)
{
    float amplitudeCounter = 1.0, offsetCounter = 1.0;
    float scaleCounter = nf.Frequency;
    float sumDamper = 0.0, sum = 0.0;
    for (uint i = 0; i < nf.Octaves; i++)
    {
        float position = pos / nf.Scale.x * scaleCounter + (nf.Offset.x + nd_offset + random((float)(nf.Seed + i)) * 100.0) * offsetCounter;
        float temp = evaluate(position, nf.NoiseType, nf.CellReturnType, nf.Jitter);
        sum += temp * amplitudeCounter;
        sumDamper += amplitudeCounter;
        scaleCounter *= nf.Lacunarity;
        offsetCounter *= nf.Lacunarity;
        amplitudeCounter *= nf.Persistance;
    }
    sum = sumDamper > 0.0 ? sum / sumDamper : sum;
    return PostProcess(sum, nf.RidgeInvPowNorm, nf.PowAmount);
}

// ---------------------------------------------------------------- ProcessNoiseData

// Flat thread index to grid coordinates, x fastest; lower axes stay 0 below their dimension.
float3 getPos(uint thread, uint dimensions, uint3 resolution)
{
    uint zz = 0;
    uint yy = 0;
    uint xx = thread % resolution.x;
    if (dimensions > 1)
    {
        thread /= resolution.x;
        yy = thread % resolution.y;
    }
    if (dimensions > 2)
    {
        thread /= resolution.y;
        zz = thread % resolution.z;
    }
    return float3(xx, yy, zz);
}

float processFilter(float3 pos, NoiseFilterS nf, NoiseDataS nd)
{
    switch (nd.Dimensions)
    {
        case 1: return processNoiseFilter(pos.x, nf, nd.Offset.x + random((float)nd.Seed) * 100.0);
        case 2: return processNoiseFilter(pos.xy, nf, nd.Offset.xy + random2((float)nd.Seed) * 100.0);
        case 3: return processNoiseFilter(pos, nf, nd.Offset.xyz + random3((float)nd.Seed) * 100.0);
        case 4: return processNoiseFilter(float4(pos, 0.0), nf, nd.Offset + random4((float)nd.Seed) * 100.0);
        default: return 0.0;
    }
}

// processNoiseData from the grid position on: centre x and y, scale, warp filters, then the noise
// filters on the warped position, divided by the summed noise amplitudes, then post process.
float processNoiseDataAt(float3 pos, NoiseDataS nd)
{
    float2 temp = (float2)nd.Resolution.xy;
    temp /= 2.0;
    pos.xy -= temp;
    pos /= nd.Scale.xyz;

    float DomainWarpValue = 0.0;
    uint filterIndex = 0;
    for (; filterIndex < nd.DWFiltersCount; filterIndex++)
    {
        NoiseFilterS nf = getFilter(filterIndex, nd);
        float tempNoiseValue = processFilter(pos, nf, nd);
        tempNoiseValue *= nf.Amplitude;
        if (nf.ApplicationType == 0) DomainWarpValue += tempNoiseValue;
        else DomainWarpValue += DomainWarpValue * tempNoiseValue;
    }
    pos += DomainWarpValue;

    float resultNoise = 0.0;
    float tempDampener = 0.0;
    for (; filterIndex < nd.DWFiltersCount + nd.NoiseFiltersCount; filterIndex++)
    {
        NoiseFilterS nf = getFilter(filterIndex, nd);
        float tempNoiseValue = processFilter(pos, nf, nd);
        tempDampener += nf.Amplitude;
        tempNoiseValue *= nf.Amplitude;
        if (nf.ApplicationType == 0) resultNoise += tempNoiseValue;
        else resultNoise += resultNoise * tempNoiseValue;
    }
    resultNoise /= tempDampener;
    return PostProcess(resultNoise, nd.RidgeInvPowNorm, nd.PowAmount);
}

float processNoiseData(uint thread, NoiseDataS nd)
{
    return processNoiseDataAt(getPos(thread, nd.Dimensions, nd.Resolution), nd);
}

#endif
