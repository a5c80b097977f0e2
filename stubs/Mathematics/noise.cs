// Stand-in for part of Unity's engine API (Unity.Mathematics.noise), written for this project's callers; not Unity.
using System;

#pragma warning disable CS8981 // Unity names this class in lower case.

namespace Unity.Mathematics
{
    /// <summary>
    /// Gradient (Perlin) noise, simplex noise and cellular (Worley) noise built on an integer hash of
    /// the lattice points. Deterministic and continuous; values differ from Unity's own tables.
    /// </summary>
    public static class noise
    {
        // Avalanching 32-bit mix; chaining it over the coordinates gives one hash per lattice point.
        static uint Mix(uint h) { h ^= h >> 16; h *= 0x7feb352dU; h ^= h >> 15; h *= 0x846ca68bU; return h ^ (h >> 16); }
        static uint Hash(int x, int y) => Mix((uint)x + Mix((uint)y));
        static uint Hash(int x, int y, int z) => Mix((uint)x + Mix((uint)y + Mix((uint)z)));
        static uint Hash(int x, int y, int z, int w) => Mix((uint)x + Mix((uint)y + Mix((uint)z + Mix((uint)w))));
        static int Floor(float v) => (int)MathF.Floor(v);

        // dot(gradient, d): 2D picks one of 8 unit directions; 3D one of 12 edge directions (two
        // of x,y,z at +-1, length sqrt 2); 4D one of 32 (three of x,y,z,w at +-1, length sqrt 3).
        static float Grad(uint h, float x, float y)
        {
            float u = (h & 1) != 0 ? -x : x, v = (h & 2) != 0 ? -y : y;
            return (h & 4) != 0 ? (u + v) * 0.70710678f : (h & 8) != 0 ? u : v;
        }
        static float Grad(uint h, float x, float y, float z)
        {
            float a = (h & 1) != 0 ? -x : x, b = (h & 2) != 0 ? -y : y, c = (h & 4) != 0 ? -z : z;
            switch ((h >> 3) % 3) { case 0: return b + c; case 1: return a + c; default: return a + b; }
        }
        static float Grad(uint h, float x, float y, float z, float w)
        {
            float a = (h & 1) != 0 ? -x : x, b = (h & 2) != 0 ? -y : y, c = (h & 4) != 0 ? -z : z, d = (h & 8) != 0 ? -w : w;
            switch ((h >> 4) & 3) { case 0: return b + c + d; case 1: return a + c + d; case 2: return a + b + d; default: return a + b + c; }
        }

        // Quintic fade 6t^5 - 15t^4 + 10t^3, with zero first and second derivative at 0 and 1.
        static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
        static float W(int c, float u) => c != 0 ? u : 1f - u;

        // Classic noise: the corner contributions dot(gradient, offset) blended by the faded cell
        // position. Each result is scaled so the largest value (all corner gradients pointing at the
        // cell centre) is 1.
        public static float cnoise(float2 p)
        {
            int ix = Floor(p.x), iy = Floor(p.y);
            float fx = p.x - ix, fy = p.y - iy, ux = Fade(fx), uy = Fade(fy), sum = 0f;
            for (int c = 0; c < 4; c++)
            {
                int cx = c & 1, cy = c >> 1;
                sum += W(cx, ux) * W(cy, uy) * Grad(Hash(ix + cx, iy + cy), fx - cx, fy - cy);
            }
            return Math.Clamp(sum * 1.41421356f, -1f, 1f);
        }

        public static float cnoise(float3 p)
        {
            int ix = Floor(p.x), iy = Floor(p.y), iz = Floor(p.z);
            float fx = p.x - ix, fy = p.y - iy, fz = p.z - iz, ux = Fade(fx), uy = Fade(fy), uz = Fade(fz), sum = 0f;
            for (int c = 0; c < 8; c++)
            {
                int cx = c & 1, cy = (c >> 1) & 1, cz = c >> 2;
                sum += W(cx, ux) * W(cy, uy) * W(cz, uz) * Grad(Hash(ix + cx, iy + cy, iz + cz), fx - cx, fy - cy, fz - cz);
            }
            return Math.Clamp(sum, -1f, 1f);
        }

        public static float cnoise(float4 p)
        {
            int ix = Floor(p.x), iy = Floor(p.y), iz = Floor(p.z), iw = Floor(p.w);
            float fx = p.x - ix, fy = p.y - iy, fz = p.z - iz, fw = p.w - iw;
            float ux = Fade(fx), uy = Fade(fy), uz = Fade(fz), uw = Fade(fw), sum = 0f;
            for (int c = 0; c < 16; c++)
            {
                int cx = c & 1, cy = (c >> 1) & 1, cz = (c >> 2) & 1, cw = c >> 3;
                sum += W(cx, ux) * W(cy, uy) * W(cz, uz) * W(cw, uw)
                     * Grad(Hash(ix + cx, iy + cy, iz + cz, iw + cw), fx - cx, fy - cy, fz - cz, fw - cw);
            }
            return Math.Clamp(sum * (2f / 3f), -1f, 1f);
        }

        // Simplex noise: skew the input onto the integer lattice, find the simplex by ranking the
        // offsets inside the cell, then sum each corner's (0.5 - r^2)^4 * dot(gradient, offset).
        // Corner k moves by 1 along the k largest offsets and unskews by k*G. The final factors
        // scale the measured extremes to about +-1.
        public static float snoise(float2 p)
        {
            const float F = 0.36602540f, G = 0.21132487f; // (sqrt3 - 1) / 2, (3 - sqrt3) / 6
            float s = (p.x + p.y) * F;
            int i = Floor(p.x + s), j = Floor(p.y + s);
            float t0 = (i + j) * G, x0 = p.x - i + t0, y0 = p.y - j + t0, sum = 0f;
            int rx = x0 > y0 ? 1 : 0, ry = 1 - rx;
            for (int k = 0; k <= 2; k++)
            {
                int ox = rx >= 2 - k ? 1 : 0, oy = ry >= 2 - k ? 1 : 0;
                float dx = x0 - ox + k * G, dy = y0 - oy + k * G, t = 0.5f - dx * dx - dy * dy;
                if (t > 0f) { t *= t; sum += t * t * Grad(Hash(i + ox, j + oy), dx, dy); }
            }
            return Math.Clamp(sum * SimplexScale2, -1f, 1f);
        }

        public static float snoise(float3 p)
        {
            const float F = 1f / 3f, G = 1f / 6f;
            float s = (p.x + p.y + p.z) * F;
            int i = Floor(p.x + s), j = Floor(p.y + s), l = Floor(p.z + s);
            float t0 = (i + j + l) * G, x0 = p.x - i + t0, y0 = p.y - j + t0, z0 = p.z - l + t0, sum = 0f;
            int rx = (x0 > y0 ? 1 : 0) + (x0 > z0 ? 1 : 0), ry = (y0 >= x0 ? 1 : 0) + (y0 > z0 ? 1 : 0), rz = 3 - rx - ry;
            for (int k = 0; k <= 3; k++)
            {
                int ox = rx >= 3 - k ? 1 : 0, oy = ry >= 3 - k ? 1 : 0, oz = rz >= 3 - k ? 1 : 0;
                float dx = x0 - ox + k * G, dy = y0 - oy + k * G, dz = z0 - oz + k * G, t = 0.5f - dx * dx - dy * dy - dz * dz;
                if (t > 0f) { t *= t; sum += t * t * Grad(Hash(i + ox, j + oy, l + oz), dx, dy, dz); }
            }
            return Math.Clamp(sum * SimplexScale3, -1f, 1f);
        }

        public static float snoise(float4 p)
        {
            const float F = 0.30901699f, G = 0.13819660f; // (sqrt5 - 1) / 4, (5 - sqrt5) / 20
            float s = (p.x + p.y + p.z + p.w) * F;
            int i = Floor(p.x + s), j = Floor(p.y + s), l = Floor(p.z + s), m = Floor(p.w + s);
            float t0 = (i + j + l + m) * G, x0 = p.x - i + t0, y0 = p.y - j + t0, z0 = p.z - l + t0, w0 = p.w - m + t0, sum = 0f;
            int rx = (x0 > y0 ? 1 : 0) + (x0 > z0 ? 1 : 0) + (x0 > w0 ? 1 : 0);
            int ry = (y0 >= x0 ? 1 : 0) + (y0 > z0 ? 1 : 0) + (y0 > w0 ? 1 : 0);
            int rz = (z0 >= x0 ? 1 : 0) + (z0 >= y0 ? 1 : 0) + (z0 > w0 ? 1 : 0), rw = 6 - rx - ry - rz;
            for (int k = 0; k <= 4; k++)
            {
                int ox = rx >= 4 - k ? 1 : 0, oy = ry >= 4 - k ? 1 : 0, oz = rz >= 4 - k ? 1 : 0, ow = rw >= 4 - k ? 1 : 0;
                float dx = x0 - ox + k * G, dy = y0 - oy + k * G, dz = z0 - oz + k * G, dw = w0 - ow + k * G;
                float t = 0.5f - dx * dx - dy * dy - dz * dz - dw * dw;
                if (t > 0f) { t *= t; sum += t * t * Grad(Hash(i + ox, j + oy, l + oz, m + ow), dx, dy, dz, dw); }
            }
            return Math.Clamp(sum * SimplexScale4, -1f, 1f);
        }

        const float SimplexScale2 = 99f, SimplexScale3 = 76f, SimplexScale4 = 62f;

        // Cellular noise: one feature point per cell, placed at a hashed position within the middle
        // 80% of the cell. Cells up to two away are searched (skipping any whose region cannot beat
        // the current second distance), which always contains the two nearest points, so F1 and F2
        // are exact and continuous. Returns (F1, F2), clamped to [0,1].
        const float Lo = 0.1f, Span = 0.8f;
        static readonly int[] Order = { 0, -1, 1, -2, 2 };
        static float Coord(uint h) => Lo + (h >> 8) * (Span / 16777216f);
        static float Gap(float f, int o) { float g = MathF.Max(0f, MathF.Max(o + Lo - f, f - (o + Lo + Span))); return g * g; }
        static void Keep(float d, ref float d1, ref float d2) { if (d < d1) { d2 = d1; d1 = d; } else if (d < d2) d2 = d; }
        static float2 Result(float d1, float d2) => new float2(MathF.Min(MathF.Sqrt(d1), 1f), MathF.Min(MathF.Sqrt(d2), 1f));

        public static float2 cellular(float2 p)
        {
            int ix = Floor(p.x), iy = Floor(p.y);
            float fx = p.x - ix, fy = p.y - iy, d1 = float.MaxValue, d2 = float.MaxValue;
            foreach (int ox in Order)
            {
                float gx = Gap(fx, ox);
                if (gx >= d2) continue;
                foreach (int oy in Order)
                {
                    if (gx + Gap(fy, oy) >= d2) continue;
                    uint h = Hash(ix + ox, iy + oy);
                    float dx = ox + Coord(h) - fx, dy = oy + Coord(Mix(h)) - fy;
                    Keep(dx * dx + dy * dy, ref d1, ref d2);
                }
            }
            return Result(d1, d2);
        }

        public static float2 cellular(float3 p)
        {
            int ix = Floor(p.x), iy = Floor(p.y), iz = Floor(p.z);
            float fx = p.x - ix, fy = p.y - iy, fz = p.z - iz, d1 = float.MaxValue, d2 = float.MaxValue;
            foreach (int ox in Order)
            {
                float gx = Gap(fx, ox);
                if (gx >= d2) continue;
                foreach (int oy in Order)
                {
                    float gy = gx + Gap(fy, oy);
                    if (gy >= d2) continue;
                    foreach (int oz in Order)
                    {
                        if (gy + Gap(fz, oz) >= d2) continue;
                        uint h = Hash(ix + ox, iy + oy, iz + oz), h2 = Mix(h);
                        float dx = ox + Coord(h) - fx, dy = oy + Coord(h2) - fy, dz = oz + Coord(Mix(h2)) - fz;
                        Keep(dx * dx + dy * dy + dz * dz, ref d1, ref d2);
                    }
                }
            }
            return Result(d1, d2);
        }
    }
}
