// Stand-in for part of Unity's engine API (ComputeBuffer, ComputeShader), written for this project's callers; not Unity.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Unity.Collections;

namespace UnityEngine
{
    /// <summary>A GPU buffer kept as count*stride bytes in memory.</summary>
    public sealed class ComputeBuffer : IDisposable
    {
        byte[] _data;

        public ComputeBuffer(int count, int stride)
        {
            if (count <= 0) throw new ArgumentException("Attempting to create a zero length compute buffer", nameof(count));
            if (stride <= 0) throw new ArgumentException("Attempting to create a compute buffer with a stride of zero", nameof(stride));
            this.count = count;
            this.stride = stride;
            _data = new byte[count * stride];
        }

        public int count { get; }
        public int stride { get; }

        public bool IsValid() => _data != null;

        public void Dispose() => _data = null;

        public void SetData(Array data) => CopyArray(data, true);
        public void SetData<T>(List<T> data) where T : struct => SetBytes(MemoryMarshal.AsBytes(CollectionsMarshal.AsSpan(data)));
        public void SetData<T>(NativeArray<T> data) where T : struct => SetBytes(MemoryMarshal.AsBytes(data.AsSpan()));

        public void GetData(Array data) => CopyArray(data, false);

        Span<byte> Storage(int bytes)
        {
            if (_data == null) throw new ObjectDisposedException(nameof(ComputeBuffer), "The compute buffer has been released");
            if (bytes > _data.Length)
                throw new ArgumentException($"Accessing {bytes} bytes at offset 0 for Compute Buffer of size {_data.Length} bytes is not possible.");
            return _data.AsSpan(0, bytes);
        }

        void SetBytes(ReadOnlySpan<byte> bytes) => bytes.CopyTo(Storage(bytes.Length));

        /// <summary>Copies the raw bytes of an array of structs in or out; Unity refuses non-blittable arrays.</summary>
        void CopyArray(Array data, bool toBuffer)
        {
            Span<byte> storage = Storage(data.Length * RuntimeHelpers.SizeOf(data.GetType().GetElementType().TypeHandle));
            GCHandle handle;
            try { handle = GCHandle.Alloc(data, GCHandleType.Pinned); }
            catch (ArgumentException) { throw new ArgumentException("Array passed to ComputeBuffer.SetData/GetData must be blittable."); }
            try
            {
                if (toBuffer) Marshal.Copy(handle.AddrOfPinnedObject(), _data, 0, storage.Length);
                else Marshal.Copy(_data, 0, handle.AddrOfPinnedObject(), storage.Length);
            }
            finally { handle.Free(); }
        }
    }

    /// <summary>Knows its kernels from the "#pragma kernel" lines of its source and keeps what is bound to it; runs nothing.</summary>
    public sealed class ComputeShader : Object
    {
        readonly Dictionary<(int, string), ComputeBuffer> _buffers = new Dictionary<(int, string), ComputeBuffer>();
        readonly Dictionary<string, int> _ints = new Dictionary<string, int>();

        internal ComputeShader(string source)
        {
            var names = new List<string>();
            foreach (Match m in Regex.Matches(source, @"^[ \t]*#pragma[ \t]+kernel[ \t]+(\w+)", RegexOptions.Multiline))
                names.Add(m.Groups[1].Value);
            _kernelNames = names;
        }

        /// <summary>The kernel names in order; the index is the kernel index.</summary>
        readonly List<string> _kernelNames;

        public int FindKernel(string name)
        {
            int index = _kernelNames.IndexOf(name);
            if (index < 0) throw new ArgumentException($"Kernel '{name}' not found.");
            return index;
        }

        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => _buffers[(CheckKernel(kernelIndex), name)] = buffer;
        public void SetInt(string name, int value) => _ints[name] = value;

        /// <summary>The GPU stand-in runs nothing; it only checks the kernel index.</summary>
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) => CheckKernel(kernelIndex);

        /// <summary>Not in Unity; for tests.</summary>
        public ComputeBuffer GetBuffer(int kernelIndex, string name) => _buffers.TryGetValue((kernelIndex, name), out ComputeBuffer b) ? b : null;
        /// <summary>Not in Unity; for tests.</summary>
        public int GetInt(string name) => _ints.TryGetValue(name, out int v) ? v : 0;

        int CheckKernel(int kernelIndex)
        {
            if (kernelIndex < 0 || kernelIndex >= _kernelNames.Count) throw new ArgumentException($"Kernel index ({kernelIndex}) out of range");
            return kernelIndex;
        }
    }
}
