using System;
using UnityEngine;

/// <summary>
/// A timed animation of a layout (a shift of the layout, a notification's state). Play starts it, it ends after its
/// duration and then runs its end playback action.
/// </summary>
public class TweenPlaylist : MonoBehaviour
{
    [SerializeField] private float duration = 1f;
    public bool playEndPlaybackActions = true;
    private Action _endPlaybackAction;
    private float _time;

    public bool IsPlaying { get; private set; }

    public void Play()
    {
        _time = 0f;
        IsPlaying = true;
    }

    public virtual void Stop()
    {
        IsPlaying = false;
    }

    public void SetEndPlaybackAction(Action action)
    {
        _endPlaybackAction = action;
    }

    private void Update()
    {
        if (!IsPlaying)
            return;
        _time += Time.deltaTime;
        if (_time < duration)
            return;
        IsPlaying = false;
        if (playEndPlaybackActions)
            _endPlaybackAction?.Invoke();
    }
}
