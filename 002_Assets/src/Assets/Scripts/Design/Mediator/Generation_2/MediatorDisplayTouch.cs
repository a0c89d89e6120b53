/*
 * Central hub for display touch gestures. When a display device is added, it registers with
 * TouchInputService, fans each touch sample out to the press, release and swipe detectors, and
 * those detectors call back into PublishTouchGesture. Publishing drops None, applies per-group
 * cooldowns measured in unscaled time, and then runs every subscribed action with the gesture and
 * its position.
 */
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Serialized setting that ties a list of gestures to one cooldown group; all gestures in a group
/// share a single last-published time.
/// </summary>
[Serializable]
public class DisplayTouchGestureCooldownGroupSetting
{
    public DisplayLayoutTouchGestureCooldownGroup group;
    public float cooldownSeconds = 0.25f;
    public List<DisplayLayoutTouchGesture> gestures = new List<DisplayLayoutTouchGesture>();
}

public class MediatorDisplayTouch : SingletonMonoBehaviour<MediatorDisplayTouch>
{
    [SerializeField] private List<DisplayTouchBehaviorSwipe> touchBehaviorsSwipes = new List<DisplayTouchBehaviorSwipe>();
    [SerializeField] private DisplayTouchBehaviorBasicPress touchBehaviorBasicPress;
    [SerializeField] private DisplayTouchBehaviorBasicRelease touchBehaviorBasicRelease;
    [SerializeField] private List<DisplayTouchGestureCooldownGroupSetting> gestureCooldownGroups = new List<DisplayTouchGestureCooldownGroupSetting>();

    /// <summary>
    /// Last publish time per group, in Time.unscaledTime seconds. A group with no entry has never
    /// published and is not throttled.
    /// </summary>
    private readonly Dictionary<DisplayLayoutTouchGestureCooldownGroup, float> lastGestureGroupTimes = new Dictionary<DisplayLayoutTouchGestureCooldownGroup, float>();
    private ActionListWithT<SerializableKeyValuePair<DisplayLayoutTouchGesture, Vector2>> touchActionList = new ActionListWithT<SerializableKeyValuePair<DisplayLayoutTouchGesture, Vector2>>();

    void Awake()
    {
        GlobalDeviceManager.MediatorDeviceChangedEvent += DeviceChangedEvent;
    }

    private void DeviceChangedEvent(object sender, DeviceChangedEventArgs e)
    {
        if (e.deviceIdentifier.DeviceType == SimDeviceType.Display
            && e.eventType == DeviceChangedEventType.Added
            )
            TouchInputService.AddActionToList(NewTouch);
    }

    public static void PublishTouchGesture(DisplayLayoutTouchGesture gesture, Vector2 touchPosition)
    {
        if (gesture == DisplayLayoutTouchGesture.None)
            return;

        // The cooldown is checked and stamped before subscribers run, so a subscriber that
        // publishes again in the same group and frame is blocked.
        if (!Instance.CanPublishGesture(gesture))
            return;

        Instance.MarkGesturePublished(gesture);

        ErrorInformer.AddMessage($"Publishing touch gesture: {gesture.ToString()}");
        Instance.touchActionList.RunActions(new(gesture, touchPosition));
    }

    private bool CanPublishGesture(DisplayLayoutTouchGesture gesture)
    {
        DisplayTouchGestureCooldownGroupSetting cooldownGroupSetting = GetCooldownGroupSettingForGesture(gesture);
        // Gestures that are in no group, or in the None group, are never throttled.
        if (cooldownGroupSetting == null || cooldownGroupSetting.group == DisplayLayoutTouchGestureCooldownGroup.None)
            return true;

        float cooldownSeconds = Mathf.Max(0.0f, cooldownGroupSetting.cooldownSeconds);
        if (cooldownSeconds <= 0.0f)
            return true;

        if (!lastGestureGroupTimes.TryGetValue(cooldownGroupSetting.group, out float lastPublishTime))
            return true;

        // For example, a cooldown of 0.25 with the last publish at 10.0 blocks at 10.2 and allows
        // publishing again from 10.25. A negative cooldown is treated as zero and never blocks.
        return (Time.unscaledTime - lastPublishTime) >= cooldownSeconds;
    }

    private void MarkGesturePublished(DisplayLayoutTouchGesture gesture)
    {
        DisplayTouchGestureCooldownGroupSetting cooldownGroupSetting = GetCooldownGroupSettingForGesture(gesture);
        if (cooldownGroupSetting == null || cooldownGroupSetting.group == DisplayLayoutTouchGestureCooldownGroup.None)
            return;

        lastGestureGroupTimes[cooldownGroupSetting.group] = Time.unscaledTime;
    }

    private DisplayTouchGestureCooldownGroupSetting GetCooldownGroupSettingForGesture(DisplayLayoutTouchGesture gesture)
    {
        // The first setting that lists the gesture wins, so a gesture placed in several groups is
        // throttled only by the earliest of them.
        foreach (DisplayTouchGestureCooldownGroupSetting cooldownGroupSetting in gestureCooldownGroups)
        {
            if (cooldownGroupSetting == null || cooldownGroupSetting.gestures == null)
                continue;

            if (cooldownGroupSetting.gestures.Contains(gesture))
                return cooldownGroupSetting;
        }

        return null;
    }

    private void NewTouch(TouchInput touchInput)
    {
        // Each detector keeps its own history, so every one of them receives the same sample
        // independently.
        touchBehaviorBasicPress.NewTouchPosition(touchInput.TouchPositionNow, touchInput.TouchInputType);
        touchBehaviorBasicRelease.NewTouchPosition(touchInput.TouchPositionNow, touchInput.TouchInputType);

        foreach (DisplayTouchBehaviorSwipe swipe in touchBehaviorsSwipes)
        {
            swipe.NewTouchPosition(touchInput.TouchPositionNow, touchInput.TouchInputType);
        }
    }

    /// <summary>
    /// Uses the singleton instance. Subscribers receive the published gesture together with the
    /// touch position that triggered it.
    /// </summary>
    public static void SubscribeToTouchInput(Action<SerializableKeyValuePair<DisplayLayoutTouchGesture, Vector2>> action)
    {
        Instance.touchActionList.AddAction(action);
    }
}
