/*
 * A lock-guarded first-in-first-out queue in which each key appears at most once. Enqueuing an
 * existing key replaces its value but keeps its place in line. A linked list holds the key order,
 * a dictionary holds the current value for each key, and every member takes the same lock. For
 * example, Enqueue(A,1), Enqueue(B,2), Enqueue(A,3) leaves the order A then B, and Dequeue returns
 * 3 and then 2.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;

namespace Patterns
{
    public class ConcurrentUniqueReplacementQueue<TKey, TVal>
    {
        protected readonly LinkedList<TKey> list;
        protected readonly Dictionary<TKey, TVal> dictionary;

        protected readonly object lockObj = new object();

        public int Count
        {
            get
            {
                lock (lockObj)
                {
                    return list.Count;
                }
            }
        }

        public bool IsEmpty
        {
            get
            {
                lock (lockObj)
                {
                    return list.Count == 0;
                }
            }
        }

        public ConcurrentUniqueReplacementQueue()
        {
            list = new LinkedList<TKey>();
            // For enum keys, the dictionary is presized to the number of declared enum values.
            if (typeof(Enum).IsAssignableFrom(typeof(TKey)))
            {
                dictionary = new Dictionary<TKey, TVal>(Enum.GetValues(typeof(TKey)).Length);
            }
            else
            {
                dictionary = new Dictionary<TKey, TVal>();
            }
        }

        /// <summary>
        /// The given list and dictionary are used as they are; the count check in Enqueue assumes
        /// they hold the same keys.
        /// </summary>
        public ConcurrentUniqueReplacementQueue(LinkedList<TKey> list, Dictionary<TKey, TVal> dictionary)
        {
            this.list = list;
            this.dictionary = dictionary;
        }

        public TVal Dequeue()
        {
            lock (lockObj)
            {
                // Dequeue on an empty queue logs an error with the stack trace and returns default
                // rather than throwing.
                if (list.Count == 0)
                {
                    ErrorInformer.AddErrorWithTrace("The queue is empty", Environment.StackTrace);
                    return default;
                }

                var key = list.First.Value;
                dictionary.Remove(key, out var val);
                list.RemoveFirst();
                return val;
            }
        }

        public void Enqueue(TKey key, TVal element)
        {
            lock (lockObj)
            {
                dictionary[key] = element;
                // The dictionary grows only when the key is new, so only then is the key appended;
                // a replaced key keeps its position.
                if (dictionary.Count > list.Count)
                {
                    list.AddLast(key);    
                }
            }
        }

        public void Clear()
        {
            lock (lockObj)
            {
                dictionary.Clear();
                list.Clear();
            }
        }

        public bool ContainsCommand(TKey key)
        {
            lock (lockObj)
            {
                return dictionary.ContainsKey(key);
            }
        }

        public bool DequeueCommandIfExists(TKey key, out TVal element)
        {
            lock (lockObj)
            {
                // The lock on the same object is re-entrant, so this nested call does not block.
                // list.Remove searches the list linearly.
                if (!ContainsCommand(key))
                {
                    element = default;
                    return false;
                }

                dictionary.Remove(key, out var val);
                list.Remove(key);
                element = val;
                return true;
            }
        }
    }
}
