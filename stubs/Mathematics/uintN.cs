// Stand-in for part of Unity's engine API (Unity.Mathematics uint2/uint3), written for this project's callers; not Unity.
using System;

namespace Unity.Mathematics
{
    // Arithmetic is componentwise; a scalar operand is broadcast through the implicit scalar conversion.
    [Serializable]
    public struct uint2 : IEquatable<uint2>
    {
        public uint x, y;
        public uint2(uint x, uint y) { this.x = x; this.y = y; }
        public uint2(uint v) : this(v, v) { }

        public uint this[int i]
        {
            get => i switch { 0 => x, 1 => y, _ => throw new IndexOutOfRangeException() };
            set { if (i == 0) x = value; else if (i == 1) y = value; else throw new IndexOutOfRangeException(); }
        }

        public static implicit operator uint2(uint v) => new uint2(v);
        public static explicit operator uint2(float2 v) => new uint2((uint)v.x, (uint)v.y);
        public static explicit operator uint2(int2 v) => new uint2((uint)v.x, (uint)v.y);
        public static explicit operator int2(uint2 v) => new int2((int)v.x, (int)v.y);

        public static uint2 operator +(uint2 a, uint2 b) => new uint2(a.x + b.x, a.y + b.y);
        public static uint2 operator -(uint2 a, uint2 b) => new uint2(a.x - b.x, a.y - b.y);
        public static uint2 operator *(uint2 a, uint2 b) => new uint2(a.x * b.x, a.y * b.y);
        public static uint2 operator /(uint2 a, uint2 b) => new uint2(a.x / b.x, a.y / b.y);
        public static uint2 operator %(uint2 a, uint2 b) => new uint2(a.x % b.x, a.y % b.y);

        public bool Equals(uint2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is uint2 v && Equals(v);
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

        public uint this[int i]
        {
            get => i switch { 0 => x, 1 => y, 2 => z, _ => throw new IndexOutOfRangeException() };
            set { if (i == 0) x = value; else if (i == 1) y = value; else if (i == 2) z = value; else throw new IndexOutOfRangeException(); }
        }

        public static implicit operator uint3(uint v) => new uint3(v);
        public static explicit operator uint3(float3 v) => new uint3((uint)v.x, (uint)v.y, (uint)v.z);
        public static explicit operator uint3(int3 v) => new uint3((uint)v.x, (uint)v.y, (uint)v.z);
        public static explicit operator int3(uint3 v) => new int3((int)v.x, (int)v.y, (int)v.z);

        public static uint3 operator +(uint3 a, uint3 b) => new uint3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static uint3 operator -(uint3 a, uint3 b) => new uint3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static uint3 operator *(uint3 a, uint3 b) => new uint3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static uint3 operator /(uint3 a, uint3 b) => new uint3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static uint3 operator %(uint3 a, uint3 b) => new uint3(a.x % b.x, a.y % b.y, a.z % b.z);

        public bool Equals(uint3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is uint3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"uint3({x}, {y}, {z})";
    }
}
