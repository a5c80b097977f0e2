// Stand-in for part of Unity's engine API (UnityEngine.Object and assets), written for this project's callers; not Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        internal Object Clone()
        {
            var copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            return copy;
        }

        /// <summary>Copies the original; a GameObject is copied with new instances of its components.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component c)
            {
                GameObject go = Instantiate(c.gameObject);
                return (T)(Object)go.components[c.gameObject.components.IndexOf(c)];
            }
            Object copy = original.Clone();
            copy.name = original.name + "(Clone)";
            if (copy is GameObject g) g.CopyComponentsFrom((GameObject)(Object)original);
            return (T)copy;
        }

        /// <summary>Destroys at once (Unity waits for the end of the frame); a GameObject first gets "OnDestroy" sent to its components.</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null || obj.destroyed) return;
            if (obj is GameObject go) go.Broadcast("OnDestroy");
            obj.destroyed = true;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public class Texture2D : Texture
    {
        readonly int _channels;
        readonly byte[] _pixels; // 8 bits per channel, rows from the bottom as in Unity

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture has invalid size " + width + "x" + height);
            this.width = width;
            this.height = height;
            _channels = textureFormat == TextureFormat.RGB24 ? 3 : 4;
            _pixels = new byte[width * height * _channels];
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != width * height)
                throw new ArgumentException("SetPixels: the array must hold width*height colors");
            for (int i = 0; i < colors.Length; i++)
            {
                Color c = colors[i];
                int p = i * _channels;
                _pixels[p] = ToByte(c.r);
                _pixels[p + 1] = ToByte(c.g);
                _pixels[p + 2] = ToByte(c.b);
                if (_channels == 4) _pixels[p + 3] = ToByte(c.a);
            }
        }

        /// <summary>Uploads to the GPU in Unity; the stand-in has nothing to upload.</summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            int rowBytes = width * _channels;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0); // filter: none
                    z.Write(_pixels, y * rowBytes, rowBytes);
                }
            }
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;                                  // bit depth
            header[9] = (byte)(_channels == 3 ? 2 : 6);     // truecolor / truecolor with alpha
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static byte ToByte(float v) => (byte)MathF.Round(Math.Clamp(v, 0f, 1f) * 255f);

        static void WriteBigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static readonly uint[] CrcTable = BuildCrcTable();

        static uint[] BuildCrcTable()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[12 + data.Length];
            WriteBigEndian(buf, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) buf[4 + i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, buf, 8, data.Length);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8 + data.Length; i++) crc = CrcTable[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
            WriteBigEndian(buf, 8 + data.Length, crc ^ 0xFFFFFFFFu);
            s.Write(buf);
        }
    }

    /// <summary>Renders nothing; keeps the material it is given.</summary>
    public class CustomRenderTexture : Texture
    {
        public Material material { get; set; }
    }

    /// <summary>Keeps the properties it is given; the stand-in renders nothing.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
        readonly Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, ComputeBuffer> _buffers = new Dictionary<string, ComputeBuffer>();

        public void SetInt(string name, int value) => _ints[name] = value;
        public int GetInt(string name) => _ints.TryGetValue(name, out int v) ? v : 0;
        public void SetVector(string name, Vector4 value) => _vectors[name] = value;
        public Vector4 GetVector(string name) => _vectors.TryGetValue(name, out Vector4 v) ? v : default;
        public void SetBuffer(string name, ComputeBuffer value) => _buffers[name] = value;
        /// <summary>Not in Unity (it cannot read a buffer back from a material); for tests.</summary>
        public ComputeBuffer GetBuffer(string name) => _buffers.TryGetValue(name, out ComputeBuffer b) ? b : null;
    }

    /// <summary>Named by src only (<c>using static UnityEngine.Mesh;</c>).</summary>
    public sealed class Mesh : Object { }

    /// <summary>Named by src only (a serialized field).</summary>
    public class Gradient { }

    /// <summary>Named by src only (a using alias).</summary>
    public static class ColorUtility { }
}
