// Stand-in for part of Unity's engine API (Unity.Mathematics int2/int3/int4), written for this project's callers; not Unity.
using System;

namespace Unity.Mathematics
{
    // Arithmetic is componentwise; a scalar operand is broadcast through the implicit scalar conversion.
    [Serializable]
    public struct int2 : IEquatable<int2>
    {
        public int x, y;
        public int2(int x, int y) { this.x = x; this.y = y; }

        public int this[int i]
        {
            // In each of these structs an out-of-range index throws IndexOutOfRangeException,
            // unlike Unity, which throws ArgumentException and checks only when collection checks
            // are enabled.
            get => i switch { 0 => x, 1 => y, _ => throw new IndexOutOfRangeException() };
            set { if (i == 0) x = value; else if (i == 1) y = value; else throw new IndexOutOfRangeException(); }
        }

        public bool Equals(int2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is int2 v && Equals(v);
        /// <summary>
        /// HashCode.Combine is seeded per process, so these hashes change between runs, unlike
        /// Unity's deterministic math.hash.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"int2({x}, {y})";
    }

    [Serializable]
    public struct int3 : IEquatable<int3>
    {
        public int x, y, z;
        public int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        public int this[int i]
        {
            get => i switch { 0 => x, 1 => y, 2 => z, _ => throw new IndexOutOfRangeException() };
            set { if (i == 0) x = value; else if (i == 1) y = value; else if (i == 2) z = value; else throw new IndexOutOfRangeException(); }
        }

        public bool Equals(int3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is int3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"int3({x}, {y}, {z})";
    }

    [Serializable]
    public struct int4 : IEquatable<int4>
    {
        public static readonly int4 zero;
        public int x, y, z, w;
        public int4(int x, int y, int z, int w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public int4(int2 xy, int z, int w) : this(xy.x, xy.y, z, w) { }
        public int4(int3 xyz, int w) : this(xyz.x, xyz.y, xyz.z, w) { }
        public int4(int v) : this(v, v, v, v) { }

        public int2 xy => new int2(x, y);
        public int3 xyz => new int3(x, y, z);

        public int this[int i]
        {
            get => i switch { 0 => x, 1 => y, 2 => z, 3 => w, _ => throw new IndexOutOfRangeException() };
            set { if (i == 0) x = value; else if (i == 1) y = value; else if (i == 2) z = value; else if (i == 3) w = value; else throw new IndexOutOfRangeException(); }
        }

        public static implicit operator int4(int v) => new int4(v);

        /// <summary>
        /// This is the only arithmetic operator defined here, unlike Unity, which also has the
        /// other componentwise operators.
        /// </summary>
        public static int4 operator +(int4 a, int4 b) => new int4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);

        public bool Equals(int4 o) => x == o.x && y == o.y && z == o.z && w == o.w;
        public override bool Equals(object o) => o is int4 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => $"int4({x}, {y}, {z}, {w})";
    }
}
