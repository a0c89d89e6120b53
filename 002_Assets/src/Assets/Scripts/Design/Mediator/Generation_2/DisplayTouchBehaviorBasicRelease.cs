/*
 * Publishes a release gesture once touch samples stop arriving. Every sample starts a delayed
 * watcher, and only the watcher started by the newest sample may publish, after
 * releaseDelaySeconds pass with no further touch.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

[Serializable]
public class DisplayTouchBehaviorBasicRelease : DisplayTouchBehaviorBase
{
    private DateTime lastTouchTime = DateTime.MinValue;
    private int touchVersion = 0;

    [SerializeField] private float releaseDelaySeconds = 0.1f;

    [SerializeField] private bool touchActive = false;
    [SerializeField] private bool releasePublished = false;
    [SerializeField] private float secondsSinceLastTouch = 0f;

    protected override bool HandleIncomingTouch()
    {
        touchActive = true;
        releasePublished = false;
        secondsSinceLastTouch = 0f;
        lastTouchTime = DateTime.Now;

        touchVersion++;
        WatchForReleaseAsync(touchVersion);
        // Returns false, so the base never publishes touchGesture; the release is sent from the
        // watcher instead, with a zero position.
        return false;
    }

    async void WatchForReleaseAsync(int versionAtStart)
    {
        // The delay is converted to whole milliseconds with a floor of 1, so the 0.1 s default
        // waits 100 ms.
        await Task.Delay(Mathf.Max(1, Mathf.RoundToInt(releaseDelaySeconds * 1000f)));

        if (!touchActive || releasePublished) // release already published
            return;

        if (versionAtStart != touchVersion) // a newer touch arrived so this check is stale
            return;

        secondsSinceLastTouch = (float)(DateTime.Now - lastTouchTime).TotalSeconds;
        if (secondsSinceLastTouch < releaseDelaySeconds)
            return;

        touchActive = false;
        releasePublished = true;
        MediatorDisplayTouch.PublishTouchGesture(DisplayLayoutTouchGesture.release, Vector2.zero);
    }
}
