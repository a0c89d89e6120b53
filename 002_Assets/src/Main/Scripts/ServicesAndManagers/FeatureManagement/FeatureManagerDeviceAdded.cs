/*
 * Turns device connect and disconnect events into feature flags. Each serialized pair maps a
 * device type to its set of features. On Init every device feature is switched off and the class
 * subscribes to device changes. Events go into a bag and are processed by a drain loop, which sets
 * the per-device features for matching types and then recomputes the global LED features from the
 * sets of device ids with LEDs and with static color.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers.FeatureManagement.DataObjects;
using UnityEngine;

namespace ServicesAndManagers.FeatureManagement
{
	[Serializable]
	public class FeatureManagerDeviceAdded : FeatureManager<SimDeviceType, FeatureManagerDeviceData>
	{
		/// <summary>
		/// Stops a second drain from starting while one is running; events that arrive meanwhile
		/// are only queued and picked up by the running loop.
		/// </summary>
		private bool queueRunning;
		private ConcurrentBag<DeviceChangedEventArgs> deviceChangedQueue = new ConcurrentBag<DeviceChangedEventArgs>();
		private HashSet<int> devicesWithLEDsSet = new HashSet<int>();
		private HashSet<int> devicesWithStaticColorSet = new HashSet<int>();

		public FeatureManagerDeviceAdded()
		{
			AddInitAction(() =>
			{
				foreach (var keyValuePair in featureTypePair)
				{
					FeatureManagementService.SetFeatureDisabled(keyValuePair.Key.device);
				}

				GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChangedEvent;
			});
		}

		private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs e)
		{
			deviceChangedQueue.Add(e);

			if (!queueRunning)
			{
				RunDeviceChangedQueue();
			}
		}

		private void RunDeviceChangedQueue()
		{
			queueRunning = true;
			var runAttempts = 0;
			// One drain handles at most 10 events, and any left over stay in the bag until the
			// next event starts a drain.
			var runAttemptMax = 10;
			while (deviceChangedQueue.Count > 0)
			{
				runAttempts++;
				
				if (runAttempts > runAttemptMax)
				{
					break;
				}
				
				// ConcurrentBag does not guarantee order, so events may not be taken in the order
				// they arrived.
				deviceChangedQueue.TryTake(out var deviceChangedEventArgs);
				foreach (var keyValuePair in featureTypePair)
				{
					if (deviceChangedEventArgs.deviceIdentifier.DeviceType.Equals(keyValuePair.Value))
					{
						if (deviceChangedEventArgs.eventType == DeviceChangedEventType.Added)
						{
							if (!GlobalDeviceManager.TryGetDevice<RenroTorDevice>(deviceChangedEventArgs.deviceId,
								out var renroTorDevice))
							{
								ErrorInformer.AddErrorMessage( "FeatureManagementDeviceAdded: Added device " + deviceChangedEventArgs.deviceName  +" was missing from connected devices");
								// Skips only this pair and leaves the device's feature states as
								// they were.
								continue;
							}
							
							var hasLeds = renroTorDevice.HasLeds();
							if (hasLeds)
							{
								devicesWithLEDsSet.Add(deviceChangedEventArgs.deviceId);
								// Static color is counted only for device types whose data names a
								// static feature other than None.
								if (keyValuePair.Key.deviceLEDStaticSupported != RaceHubFeatureType.None)
								{
									devicesWithStaticColorSet.Add(deviceChangedEventArgs.deviceId);
								}
							}
							FeatureManagementService.SetFeatureState(keyValuePair.Key.device,true);
							// LED support and idle LED support both follow whether the device
							// reports LEDs.
							FeatureManagementService.SetFeatureState(keyValuePair.Key.deviceLEDSupported, hasLeds);
							FeatureManagementService.SetFeatureState(keyValuePair.Key.deviceLEDIdleSupported, hasLeds);
						}
						else if (deviceChangedEventArgs.eventType == DeviceChangedEventType.Removed)
						{
							devicesWithLEDsSet.Remove(deviceChangedEventArgs.deviceId);
							devicesWithStaticColorSet.Remove(deviceChangedEventArgs.deviceId);
							FeatureManagementService.SetFeatureState(keyValuePair.Key.device, false);
							FeatureManagementService.SetFeatureState(keyValuePair.Key.deviceLEDSupported, false);
							FeatureManagementService.SetFeatureState(keyValuePair.Key.deviceLEDIdleSupported, false);
						}
					}
				}
				
				// Recomputed after each event: adding one LED device makes the set size 1 and
				// turns DeviceLED on, and removing it drops the size to 0 and turns it off.
				FeatureManagementService.SetFeatureState(RaceHubFeatureType.DeviceLED, devicesWithLEDsSet.Count > 0);
				FeatureManagementService.SetFeatureState(RaceHubFeatureType.DeviceLEDIdleSupport, devicesWithLEDsSet.Count > 0);
				FeatureManagementService.SetFeatureState(RaceHubFeatureType.DeviceLEDStaticSupport, devicesWithStaticColorSet.Count > 0);
			}

			queueRunning = false;
		}
	}
}
