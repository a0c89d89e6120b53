/*
 * Keeps a thread-safe bag of reusable instances of T. Initialize stores the generator and can
 * pre-fill the bag. GetT takes an idle item or builds a new one. Return puts an item back without
 * any check. ObjectPoolBase lets callers hand items back without knowing T. CreatedCount counts
 * every generator call. AvailableCount counts only the idle items. Until Initialize runs, any Get
 * on an empty bag throws.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace RaceHub.Scripts.Patterns.ObjectPools
{
    public class ObjectPool<T> : ObjectPoolBase,
        IDisposable
    {
        private readonly ConcurrentBag<T> _objects = new();
        private Func<T> _objectGenerator;
        private int createdCount;

        public int CreatedCount => createdCount;
        public int AvailableCount => _objects.Count;

        public void Initialize(Func<T> objectGenerator, int initialCapacity)
        {
            _objectGenerator = objectGenerator ?? throw new ArgumentNullException(nameof(objectGenerator));

            // Zero or a negative capacity skips the pre-fill, but the generator is still stored
            // for later use.
            if (initialCapacity <= 0) return;
            for (var i = 0; i < initialCapacity; i++) _objects.Add(CreateNew());
        }

        public override object Get()
        {
            return GetT();
        }

        public T GetT()
        {
            // With Initialize(gen, 2), two calls drain the bag and a third call builds an item, so
            // CreatedCount becomes 3 and AvailableCount becomes 0.
            if (!_objects.TryTake(out var item)) return CreateNew();
            return item;
        }

        public virtual void Return(T item)
        {
            _objects.Add(item);
        }

        private T CreateNew()
        {
            if (_objectGenerator == null) throw new InvalidOperationException("Object generator is null");

            var obj = _objectGenerator();
            Interlocked.Increment(ref createdCount);
            return obj;
        }

        public override void Return(object item)
        {
            Return((T)item);
        }

        public void Dispose()
        {
            // Only idle items in the bag are disposed; items still handed out are left alone.
            if (typeof(T).GetInterfaces().Contains(typeof(IDisposable)))
            {
                foreach (var item in _objects) ((IDisposable)item).Dispose();
            }

            _objects.Clear();
            GC.SuppressFinalize(this);
        }
    }

    public abstract class ObjectPoolBase
    {
        public abstract object Get();

        public abstract void Return(object item);
    }
}
