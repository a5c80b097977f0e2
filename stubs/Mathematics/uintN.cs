// Stand-in for part of Unity's engine API (Unity.Mathematics uint2/uint3), written for this project's callers; not Unity.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct uint2 : IEquatable<uint2>
    {
        public uint x, y;
        public uint2(uint x, uint y) { this.x = x; this.y = y; }

        public bool Equals(uint2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is uint2 v && Equals(v);
        /// <summary>
        /// HashCode.Combine is seeded per process, so these hashes vary between runs, unlike
        /// Unity's deterministic math.hash.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"uint2({x}, {y})";
    }

    [Serializable]
    public struct uint3 : IEquatable<uint3>
    {
        public uint x, y, z;
        public uint3(uint x, uint y, uint z) { this.x = x; this.y = y; this.z = z; }
        public uint3(uint v) : this(v, v, v) { }

        public uint2 xy => new uint2(x, y);

        public static explicit operator uint3(float3 v) => new uint3((uint)v.x, (uint)v.y, (uint)v.z);
        public static explicit operator uint3(int3 v) => new uint3((uint)v.x, (uint)v.y, (uint)v.z);
        public static explicit operator int3(uint3 v) => new int3((int)v.x, (int)v.y, (int)v.z);

        public bool Equals(uint3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is uint3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"uint3({x}, {y}, {z})";
    }
}
