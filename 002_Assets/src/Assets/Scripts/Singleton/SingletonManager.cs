/*
 * Holds two thread-safe queues of callbacks that take a bool and runs them on the main thread.
 * Awake drains the main queue once with false. Each LateUpdate then drains the late queue before
 * the main queue, both with true, so work queued after startup runs by the end of the frame.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ServicesAndManagers
{
	public class SingletonManager : SingletonMonoBehaviour<SingletonManager>
	{
		/// <summary>
		/// ConcurrentBag gives no ordering, so callbacks in one queue may run in any order. The
		/// identifier string travels with each callback but is not read here.
		/// </summary>
		private static readonly ConcurrentBag<KeyValuePair<Action<bool>, string>> SingletonActions = new();
		private static readonly ConcurrentBag<KeyValuePair<Action<bool>, string>> SingletonActionsLate = new();
		

		public static void AddToSingletonActions(Action<bool> action, string identifier)
		{
			SingletonActions.Add(new KeyValuePair<Action<bool>, string>(action, identifier));
		}

		public static void AddToSingletonActionsLate(Action<bool> action, string identifier)
		{
			SingletonActionsLate.Add(new KeyValuePair<Action<bool>, string>(action, identifier));
		}

		private void Awake()
		{
			RunSingletonActions(false);
		}

		private void LateUpdate()
		{
			if (SingletonActionsLate.Count > 0)
				RunSingletonActionsLate(true);
			if(SingletonActions.Count > 0)
				RunSingletonActions(true);

		}

		private static void RunSingletonActions(bool createNewInstanceIfNoneExists)
		{
			// Keeps taking until the bag is empty, so callbacks added during the drain can run in
			// the same pass.
			while (SingletonActions.TryTake(out var kvp))
			{
				kvp.Key.Invoke(createNewInstanceIfNoneExists);
			}
		}

		private static void RunSingletonActionsLate(bool createNewInstanceIfNoneExists)
		{
			while (SingletonActionsLate.TryTake(out var kvp))
			{
				kvp.Key.Invoke(createNewInstanceIfNoneExists);
			}
		}
	}
}
