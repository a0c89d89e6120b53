/*
 * Base for the touch gesture detectors. Each incoming touch sample is added to a time-stamped
 * history, and samples older than maxTemporalTouchTime are trimmed from the tail. The subclass's
 * HandleIncomingTouch then inspects the remaining window and decides whether touchGesture is
 * published through MediatorDisplayTouch.
 */
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public abstract class DisplayTouchBehaviorBase
{
    public DisplayLayoutTouchGesture touchGesture;

    /// <summary>
    /// The newest sample sits at index 0 and the oldest at the end, so subclasses measure time
    /// spans as entry [0] minus entry [Count-1].
    /// </summary>
    protected List<SerializableKeyValuePair<(Vector2,TouchInputType), DateTime>> temporalTouchPositions = new List<SerializableKeyValuePair<(Vector2, TouchInputType), DateTime>>();
    [SerializeField] private float maxTemporalTouchTime = 0.5f;

    #region Methods

    // already filtered with new touch time to see the entire sequence
    protected abstract bool HandleIncomingTouch();

    public void NewTouchPosition(Vector2 touchPosition, TouchInputType type)
    {
        temporalTouchPositions.Insert(0, new(new(touchPosition, type), DateTime.Now));

        // remove old positions
        while (temporalTouchPositions[temporalTouchPositions.Count -1].Value < DateTime.Now.AddSeconds(-maxTemporalTouchTime))
            temporalTouchPositions.RemoveAt(temporalTouchPositions.Count - 1);

        // publish if available
        if(HandleIncomingTouch())
            PublishTouchGesture(touchPosition);
    }

    public void ClearTouchPositions()
    {
        temporalTouchPositions.Clear();
    }

    public void PublishTouchGesture(Vector2 touchPosition)
    {
        MediatorDisplayTouch.PublishTouchGesture(touchGesture, touchPosition);
    }
    #endregion
}
