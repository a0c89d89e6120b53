/*
 * Holds wheelbase XML profiles in memory, keyed by profile guid, each stored with the file path it
 * came from. A single scene instance is published in a static field at Awake, and the static
 * methods all go through it, so they only work after that Awake. When _autoImport is set, Start
 * asks the import service to load every profile from the wheelbase device folder. Saving writes a
 * profile back to the path it was added with.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.Wheelbase;
using UnityEngine;

namespace ServicesAndManagers.ProfileManagers
{
	public class WheelbaseProfileManager : MonoBehaviour, IDeviceProfileManager
	{
		private static WheelbaseProfileManager Instance;

		[SerializeField]
		private bool _autoImport;
		public bool AutoImport => _autoImport;
		public bool AutoImportComplete { get; private set; }
		public bool DestroyOnAwake { get; set; }

		private ConcurrentDictionary<Guid, DeviceProfileXmlContainer<WheelbaseProfileXML>> _profiles = new ConcurrentDictionary<Guid, DeviceProfileXmlContainer<WheelbaseProfileXML>>();

		public static event EventHandler<WheelbaseProfileXML> profileAddedEvent;

		private void Awake()
		{
			// When DestroyOnAwake is already true at Awake, the object is destroyed and Instance
			// keeps its previous value.
			if (DestroyOnAwake)
			{
				Destroy(this.gameObject);
			}
			else
			{
				Instance = this;
			}
		}

		private void Start()
		{
			if (_autoImport)
			{
				XMLImportExportService.ImportAllProfilesFromDeviceDirectory(SimDeviceType.Wheelbase, XmlImportExportType.Profile);
				// Set only after the import call returns, so readers can tell the startup import
				// has finished.
				AutoImportComplete = true;
			}
		}

		public static IDeviceProfileManager GetInstance()
		{
			return Instance;
		}

		public void AddProfile(IRenroTorDeviceProfileXML profile, string path, bool triggerEvent = true)
		{
			// Only an exact WheelbaseProfileXML passes this check; any other type is ignored
			// without a message.
			if (profile.GetType() != typeof(WheelbaseProfileXML)) return;
			AddProfile((WheelbaseProfileXML) profile, path, triggerEvent);
		}

		public static void AddProfile(WheelbaseProfileXML profile, string path, bool triggerEvent = true)
		{
			profile.ValidateValues(path);
			// A new guid is added and a known guid has its entry replaced, both with a new
			// container that holds this path; AddOrUpdate returns the stored container, and its
			// profile is sent to listeners when triggerEvent is true.
			var existingProfile= Instance._profiles.AddOrUpdate(profile.guid, new DeviceProfileXmlContainer<WheelbaseProfileXML>(profile, path), (guid, container) =>
			{
				container = new DeviceProfileXmlContainer<WheelbaseProfileXML>(profile, path);
				return container;
			});

			if (triggerEvent && existingProfile != null)
			{
				OnProfileAddedEvent(existingProfile.ProfileXML);
			}
		}

		public IRenroTorDeviceProfileXML GetProfileGeneric(Guid guid)
		{
			return GetProfile(guid);
		}

		public static WheelbaseProfileXML GetProfile(Guid key)
		{
			// The dictionary indexer throws KeyNotFoundException for an unknown guid.
			return Instance._profiles[key].ProfileXML;
		}

		public IEnumerable<IRenroTorDeviceProfileXML> GetAllProfilesGeneric()
		{
			return GetAllProfiles();
		}

		public static IEnumerable<WheelbaseProfileXML> GetAllProfiles()
		{
			// This is a lazy projection over the current values, evaluated only when it is
			// enumerated.
			return Instance._profiles.Values.Select(item => item.ProfileXML);
		}

		public void SaveProfile(Guid profileId)
		{
			SaveProfileStatic(profileId);
		}

		public static void SaveProfileStatic(Guid profileId)
		{
			if (!Instance._profiles.ContainsKey(profileId))
			{
				ErrorInformer.AddMessageWithTrace($"No profile with guid: {profileId}, was found", Environment.StackTrace);
				return;
			}

			var profileContainer = Instance._profiles[profileId];
			XMLImportExportService.ExportXmlToPath(profileContainer.ProfileXML, profileContainer.ProfilePath, true, XmlImportExportType.Profile);
		}

		private static void OnProfileAddedEvent(WheelbaseProfileXML e)
		{
			profileAddedEvent?.Invoke(null, e);
		}
	}
}
