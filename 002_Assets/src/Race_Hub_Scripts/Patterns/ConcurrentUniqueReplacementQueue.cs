using System.Collections.Generic;

namespace Race_Hub_Scripts.Patterns
{
	/// <summary>
	/// Queue in which each key waits at most once: a newer value for a waiting key replaces the older one.
	/// </summary>
	public class ConcurrentUniqueReplacementQueue<TKey, TValue>
	{
		private readonly object _lock = new object();
		private readonly LinkedList<TKey> _order = new LinkedList<TKey>();
		private readonly Dictionary<TKey, TValue> _values = new Dictionary<TKey, TValue>();

		public int Count
		{
			get
			{
				lock (_lock)
				{
					return _order.Count;
				}
			}
		}

		/// <summary>Adds a value under its key; a value already waiting under the key is replaced and keeps its place.</summary>
		public void Enqueue(TKey key, TValue value)
		{
			lock (_lock)
			{
				if (!_values.ContainsKey(key))
				{
					_order.AddLast(key);
				}

				_values[key] = value;
			}
		}

		/// <summary>Takes the oldest waiting value, or default when none waits.</summary>
		public TValue Dequeue()
		{
			lock (_lock)
			{
				if (_order.Count == 0)
				{
					return default;
				}

				TKey key = _order.First.Value;
				_order.RemoveFirst();
				TValue value = _values[key];
				_values.Remove(key);
				return value;
			}
		}

		public void Clear()
		{
			lock (_lock)
			{
				_order.Clear();
				_values.Clear();
			}
		}
	}
}
