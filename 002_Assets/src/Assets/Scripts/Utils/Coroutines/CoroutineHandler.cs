/*
 * Lets code start Unity coroutines without a MonoBehaviour of its own. Requests go into a static
 * thread-safe queue, and the singleton's Update drains it each frame, starting every coroutine on
 * the instance. Optional callbacks receive the Coroutine handle right after start and run on
 * completion.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using MyBox;
using ServicesAndManagers;
using UnityEngine;

public class CoroutineHandler : SingletonMonoBehaviour<CoroutineHandler>
{
  /// <summary>
  /// Static, so requests from every caller share one queue.
  /// </summary>
  static readonly ConcurrentQueue<CoroutineObject> CoroutinesToStart = new();

  private void Update()
  {
    while (!CoroutinesToStart.IsEmpty)
    {
      if (CoroutinesToStart.TryDequeue(out CoroutineObject coroutine))
      {
        Coroutine cor = null;

        if (coroutine.returnAction == null)
        {
          cor = Instance.StartCoroutine(coroutine.coroutine);
        }
        else
        {
          cor = Instance.StartCoroutine(coroutine.coroutine);
          // Invoked after starting so the caller receives the live handle, for example to pass to
          // StopCoroutineExternal.
          coroutine.returnAction(cor);
        }
        
        
        // The completion callback is attached only when a handle exists.
        if (coroutine.onCoroutineFinished != null && cor != null) {
          cor.OnComplete(coroutine.onCoroutineFinished);
        }
        
      }
    }
    
  }

  public static void StartCoroutineExternalWithAction(IEnumerator coroutine,
    Action<Coroutine> returnAction = null, Action onCoroutineFinished = null)
  {
    RunActionWhenInstanceExists(() => {
      CoroutinesToStart.Enqueue(new CoroutineObject(coroutine, returnAction, onCoroutineFinished));
    });
  }
  
  public static void StopCoroutineExternal(Coroutine coroutine)
  {
    // A null handle is ignored.
    if (coroutine == null) {
      return;
    }
    
    SingletonMonoBehaviour<CoroutineHandler>.Instance.StopCoroutine(coroutine);
  }
}

struct CoroutineObject
{
  public IEnumerator coroutine;
  public Action<Coroutine> returnAction;
  public Action onCoroutineFinished;

  public CoroutineObject(IEnumerator coroutine, Action<Coroutine> returnAction = null, Action onCoroutineFinished = null)
  {
    this.coroutine = coroutine;
    this.returnAction = returnAction;
    this.onCoroutineFinished = onCoroutineFinished;
  }
}
