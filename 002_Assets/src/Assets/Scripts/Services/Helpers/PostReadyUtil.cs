using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace Race_Hub_Scripts.Services {
	/// <summary>
	/// Runs actions once the scene is ready (from its first Update on), on the main thread:
	/// post ready actions in Update, the late ones in LateUpdate.
	/// </summary>
	public class PostReadyUtil : MonoBehaviour {
		private static readonly ConcurrentQueue<Action> PostReadyActions = new ConcurrentQueue<Action>();
		private static readonly ConcurrentQueue<Action> PostReadyActionsLateUpdate = new ConcurrentQueue<Action>();

		public static void AddPostReadyAction(Action action) {
			PostReadyActions.Enqueue(action);
		}

		public static void AddPostReadyActionLateUpdate(Action action) {
			PostReadyActionsLateUpdate.Enqueue(action);
		}

		private void Update() {
			RunActions(PostReadyActions);
		}

		private void LateUpdate() {
			RunActions(PostReadyActionsLateUpdate);
		}

		// Runs the actions queued so far; actions they queue run the next frame.
		private static void RunActions(ConcurrentQueue<Action> actions) {
			for ( int count = actions.Count; count > 0 && actions.TryDequeue(out var action); count-- )
				action();
		}
	}
}
