/*
 * Turns device-connection changes into on-screen notices and tooltip hiding. Start snapshots every
 * connected device into the activation bag and records which identifiers were already present or
 * initializing. It also subscribes to the global device-changed event, which keeps adding to the
 * two bags. Update drains the bags on the main loop. Devices recorded at startup are consumed
 * silently the first time their activation is handled, so only later connections produce a notice.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.Display;
using Race_Hub_Scripts.MelteNo.Manager;
using UnityEngine;
using UnityEngine.Localization;

public class IsDeviceConnected : MonoBehaviour
{
    /// <summary>
    /// Thread-safe bags with no ordering guarantee, so queued activations are handled in no
    /// particular order.
    /// </summary>
    public ConcurrentBag<DeviceChangedEventArgs> deviceTypeActivated = new();
    public ConcurrentBag<DeviceChangedEventArgs> deviceTypeDeactivated = new();
    /// <summary>
    /// Identifiers whose first activation should not raise a notice; each entry is removed once it
    /// has suppressed one activation.
    /// </summary>
    public List<RenroTorDeviceIdentifier> deviceTypePresentAtStart = new();
    [SerializeField]
    private LocalizedString connectedMessage;
    [SerializeField]
    private LocalizedString connectedMessagePlural;
    /// <summary>
    /// Unity calls OnEnable before Start on first activation, so this flag stops Start from running
    /// twice at startup.
    /// </summary>
    private bool _firstTime = true;

    private void Start()
    {
        GlobalDeviceManager.DeviceChangedEvent += OnDeviceAddedEvent;
        foreach (var type in Enum.GetValues(typeof(SimDeviceType)))
        {
            var devices = GlobalDeviceManager.GetAllDevicesOfType((SimDeviceType)type);
            if (devices.Count == 0)
                continue;
            foreach (var device in devices)
            {
                var args = new DeviceChangedEventArgs(DeviceChangedEventType.Added,
                    device.GetDeviceIdentifier(), device.GetDeviceHashId(), device.GetDeviceName(), device.SerialNumber,
                    device.FirmwareVersion, device.BootloaderVersion, device.GetFirmwareIdentifiers());
                deviceTypeActivated.Add(args);
                deviceTypePresentAtStart.Add(device.GetDeviceIdentifier());
            }
        }

        // Devices still initializing get no queued event here, but their later Added event is
        // suppressed because their identifier is listed.
        foreach (var device in GlobalDeviceManager.InitializingMelteNo.Values)
        {
            deviceTypePresentAtStart.Add(device.GetDeviceIdentifier());
        }

        _firstTime = false;
    }

    private void OnEnable()
    {
        // On later re-enables, this re-subscribes after OnDisable removed the handler and takes a
        // fresh snapshot.
        if (_firstTime)
            return;
        Start();
    }

    private void OnDisable()
    {
        GlobalDeviceManager.DeviceChangedEvent -= OnDeviceAddedEvent;
    }

    private void OnDeviceAddedEvent(object sender, DeviceChangedEventArgs args)
    {
        switch (args.eventType)
        {
            case DeviceChangedEventType.Added:
                deviceTypeActivated.Add(args);
                break;
            case DeviceChangedEventType.Removed:
                // A removal is queued only when no device of that type remains, so removing one of
                // two pedals hides nothing.
                if (GlobalDeviceManager.GetAllDevicesOfType(args.deviceIdentifier.DeviceType).Count == 0)
                    deviceTypeDeactivated.Add(args);
                break;
            default:
                // Thrown before logging, so an unknown event type is never recorded by the
                // informer.
                throw new ArgumentOutOfRangeException();
        }

        ErrorInformer.AddMessage(
            $"Received device changed event - type: {args.eventType} | device type: {args.deviceIdentifier.DeviceType}");
    }

    private void Update()
    {
        // Activations stay queued while firmware is updating and are announced once it finishes.
        if (deviceTypeActivated.IsEmpty == false && SoftwareUpdateService.IsUpdatingFirmware == false)
        {
            HandleDeviceAddedEvent();
        }

        // Each removal taken hides the tooltip once; the loop empties the bag in a single frame.
        while (deviceTypeDeactivated.IsEmpty == false)
        {
            if (deviceTypeDeactivated.TryTake(out _))
            {
                ToolTipHolder.HideTooltip();
            }
        }
    }

    private void HandleDeviceAddedEvent()
    {
        var isPlural = false;
        // The whole bag is drained in one call; isPlural is reset per item and here means the
        // notice is suppressed.
        while (!deviceTypeActivated.IsEmpty)
        {
            isPlural = false;
            var args = deviceTypeActivated.TryTake(out var x) ? x : null;
            if (args == null) continue;
            var deviceIdentifier = args.deviceIdentifier;
            // Example: a pedal present at Start has its identifier listed and its args queued; the
            // first drain removes the identifier and shows nothing, and a later reconnect is
            // announced.
            if (deviceTypePresentAtStart.Count != 0 && deviceTypePresentAtStart.Contains(deviceIdentifier))
            {
                deviceTypePresentAtStart.Remove(deviceIdentifier);
                isPlural = true;
            }

            if (!isPlural)
            {
                // Pedals get their name, a space and the plural message.
                if (deviceIdentifier.DeviceType == SimDeviceType.Pedal)
                {
                    DialogBoxHandler.AddToNotificationQueue(
                        args.deviceName + " " + connectedMessagePlural.GetLocalizedString(), 3,
                        color: ColorStyleNames.BORDERSURFACE);
                }
                else if (deviceIdentifier.DeviceType != SimDeviceType.Display ||
                         ((RenroTorDisplay)GlobalDeviceManager.ConnectedMelteNo[args.deviceId])
                         .RequiresWheel == false)
                {
                    // Reached for any non-display type, or for a display whose connected entry has
                    // RequiresWheel false; a display that requires a wheel gets no notice. Name
                    // and message are joined without a space.
                    DialogBoxHandler.AddToNotificationQueue(args.deviceName + connectedMessage.GetLocalizedString(), 3,
                        color: ColorStyleNames.BORDERSURFACE);
                }
            }
        }
    }
}
