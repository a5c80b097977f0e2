// Stand-in for part of Unity's engine API (Unity.Collections), written for this project's callers; not Unity.
using System;

namespace Unity.Collections
{
    public enum Allocator { Temp = 2, TempJob = 3, Persistent = 4 }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class WriteOnlyAttribute : Attribute { }

    /// <summary>
    /// An array handle: copies of the struct share one storage, and Dispose releases it for all of
    /// them. Disposing a default (never created) array does nothing.
    /// </summary>
    public struct NativeArray<T> : IDisposable where T : struct
    {
        sealed class Storage { public T[] Items; }

        Storage _storage;
        readonly int _length;

        public NativeArray(int length, Allocator allocator)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            _storage = new Storage { Items = new T[length] };
            _length = length;
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));
            _storage = new Storage { Items = (T[])array.Clone() };
            _length = array.Length;
        }

        public bool IsCreated => _storage != null;

        public int Length => _length;

        public T this[int index]
        {
            get => Items[index];
            set => Items[index] = value;
        }

        public void CopyTo(T[] array)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));
            if (array.Length != _length) throw new ArgumentException("source and destination length must be the same");
            Items.CopyTo(array, 0);
        }

        public void Dispose()
        {
            if (_storage == null) return;
            _ = Items;
            _storage.Items = null;
            _storage = null;
        }

        internal Span<T> AsSpan() => Items;

        T[] Items => _storage?.Items ?? throw new ObjectDisposedException(
            "The Unity.Collections.NativeArray has been deallocated, it is not allowed to access it");
    }
}
