/*
 * Detects a stationary press. Within the trimmed touch window, the finger must stay within
 * maximumMovementDistance of the oldest sample and the window must span at least
 * minimumPressDurationSeconds. A latch then makes the press fire only once per hold.
 */
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using System;
using UnityEngine;

[Serializable]
public class DisplayTouchBehaviorBasicPress : DisplayTouchBehaviorBase
{
    #region Serialized Fields

    [SerializeField] private float minimumPressDurationSeconds = 0.05f;
    [SerializeField] private float maximumMovementDistance = 0.02f;

    [SerializeField] private float currentPressDuration;
    [SerializeField] private float currentMovementDistance;
    [SerializeField] private bool pressCancelled = false;

    #endregion

    #region Methods

    protected override bool HandleIncomingTouch()
    {
        currentPressDuration = 0f;
        currentMovementDistance = 0f;

        if(temporalTouchPositions == null || temporalTouchPositions.Count == 0)
        {
            pressCancelled = false;
            return false;
        }
        if (temporalTouchPositions.Count == 1)
        {
            pressCancelled = false;
            return false;
        }
        // The latch is set both on success and on too much movement. It stays set until the window
        // shrinks back to one sample or none, which means the earlier samples have aged out.
        if (pressCancelled)
            return false;

        SerializableKeyValuePair<(Vector2, TouchInputType), DateTime> firstTouchPosition = temporalTouchPositions[0];
        SerializableKeyValuePair<(Vector2, TouchInputType), DateTime> lastTouchPosition = temporalTouchPositions[temporalTouchPositions.Count - 1];
        currentPressDuration = (float)(firstTouchPosition.Value - lastTouchPosition.Value).TotalSeconds;

        var referencePosition = lastTouchPosition.Key.Item1;

        // Movement is the largest distance of any sample from the oldest one. For example, with
        // the defaults, a sample 0.03 away cancels the press, while samples all within 0.02 that
        // span 0.06 s publish it.
        for (int i = 0; i < temporalTouchPositions.Count; i++)
        {
            var distance = Vector2.Distance(referencePosition, temporalTouchPositions[i].Key.Item1);
            if (distance > currentMovementDistance)
                currentMovementDistance = distance;

            if (currentMovementDistance > maximumMovementDistance)
            {
                pressCancelled = true;
                return false;
            }
        }

        if(currentPressDuration < minimumPressDurationSeconds)
            return false;

        pressCancelled = true;
        return true;
    }
    #endregion
}
