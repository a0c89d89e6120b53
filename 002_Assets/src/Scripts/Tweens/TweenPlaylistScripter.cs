using System;

/// <summary>
/// A playlist for one state of a display notification. Stopped while it plays, it runs its alternative end action.
/// </summary>
public class TweenPlaylistScripter : TweenPlaylist
{
    private Action _altEndPlaybackAction;

    public void Setup()
    {
        Stop();
    }

    public void PlayFromBeginning()
    {
        Play();
    }

    public override void Stop()
    {
        bool wasPlaying = IsPlaying;
        base.Stop();
        if (wasPlaying && playEndPlaybackActions)
            _altEndPlaybackAction?.Invoke();
    }

    public void SetAltEndPlayBackAction(Action action)
    {
        _altEndPlaybackAction = action;
    }
}
