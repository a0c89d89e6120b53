// Stand-in for Unity.Collections (NativeArray<T>, Allocator, and the job safety attributes of
// Unity.Collections.LowLevel.Unsafe). A NativeArray here is a view on a managed array: a sub-array shares it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }

    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DeallocateOnJobCompletionAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        private T[] _array;
        private int _offset;
        private int _length;

        /// <summary>
        /// Both the allocator and the options argument are ignored: the managed array always starts
        /// zeroed, even for UninitializedMemory, and Allocator.Invalid does not throw here as it
        /// does in Unity.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length));
            _array = new T[length];
            _offset = 0;
            _length = length;
        }

        public NativeArray(NativeArray<T> array, Allocator allocator) : this(array.Length, allocator)
        {
            Array.Copy(array._array, array._offset, _array, 0, array._length);
        }

        public int Length => _length;
        public bool IsCreated => _array != null;

        public T this[int index]
        {
            get => _array[Check(index)];
            set => _array[Check(index)] = value;
        }

        private int Check(int index)
        {
            if (_array == null) throw new ObjectDisposedException("NativeArray");
            if ((uint)index >= (uint)_length) throw new IndexOutOfRangeException($"Index {index} is out of range of '{_length}' Length.");
            return _offset + index;
        }

        public NativeArray<T> GetSubArray(int start, int length)
        {
            if (start < 0 || length < 0 || start + length > _length) throw new ArgumentOutOfRangeException(nameof(start));
            return new NativeArray<T> { _array = _array, _offset = _offset + start, _length = length };
        }

        public void CopyFrom(NativeArray<T> array)
        {
            if (array._length != _length) throw new ArgumentException("source and destination length must be the same");
            Array.Copy(array._array, array._offset, _array, _offset, _length);
        }

        public void CopyTo(T[] array)
        {
            if (array.Length != _length) throw new ArgumentException("source and destination length must be the same");
            Array.Copy(_array, _offset, array, 0, _length);
        }

        public T[] ToArray()
        {
            var result = new T[_length];
            CopyTo(result);
            return result;
        }

        /// <summary>
        /// Only this copy of the struct is cleared, so sub-arrays and copies made earlier still
        /// read and write the managed array, whereas in Unity with safety checks every copy throws
        /// once the array is disposed.
        /// </summary>
        public void Dispose()
        {
            _array = null;
            _length = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (var i = 0; i < _length; i++) yield return _array[_offset + i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableContainerSafetyRestrictionAttribute : Attribute { }
}
