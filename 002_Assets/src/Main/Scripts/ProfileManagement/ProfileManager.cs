/*
 * Keeps the JSON profiles for one kind of setup in a sub folder of the app data profile folder,
 * plus an info file that records which profile id is the default. Init must run first: it builds
 * the paths, creates the folder, and writes a Default profile from the injected builder when the
 * info file is missing or empty. It then loads the info file and every JSON file and selects the
 * default. Most mutating calls only set a changed flag, and Refresh, called once per frame by the
 * owner, turns that flag into one deferred run of the registered change actions. Profiles live in
 * memory as a list and are written back as whole files on every add or update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Display.Profile;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.XML;
using SFB;
using UnityEngine;

namespace ProfileManagement
{
	[Serializable]
	public class ProfileManager<T, K> where T : class where K : class
	{
		/// <summary>
		/// Supplies a profile snapshot of the live setup whenever a default has to be created.
		/// </summary>
		private IProfileBuilder<T, K> _profileBuilder;
		private string defaultInfoFilePath;
		public string defaultSavePath { get; private set; }

		private static readonly ExtensionFilter[] Extensions = new[] {
			new ExtensionFilter("Settings", "json"),
		};
	
		[SerializeField]
		private string _profileSubFolderName = "Please name me";
		[SerializeField]
		private ProfileInfo _profileInfo;
		[SerializeField]
		List<ProfileManagerProfile<T, K>> profiles;
		[SerializeField]
		ProfileManagerProfile<T, K> currentProfile;
		[SerializeField]
		private ProfileManagerProfile<T, K> defaultProfile;

		/// <summary>
		/// Set by the mutators and cleared by Refresh, so several changes within one frame lead to
		/// a single run of the change actions.
		/// </summary>
		private bool profilesChanged;
		private List<Action> profilesChangedActionList = new List<Action>();

		public void Init(IProfileBuilder<T, K> profileBuilder)
		{
			_profileBuilder = profileBuilder;
			defaultSavePath = ProfileFolders.profileFolderAppdata + "/" + _profileSubFolderName;
			// With the sub folder name LED, this gives the profile folder path followed by
			// /LED/LED.profileInfo.
			defaultInfoFilePath = defaultSavePath + ("/") + _profileSubFolderName + ".profileInfo";
			// Order matters: the folder must exist before the default is saved into it, and the
			// default must be written before the info file is read.
			CreateDefaultDirectoryIfNotExisting();
			CreateDefaultProfileIfNoProfileExists();
			LoadProfileInfo();
			// Loading replaces the list with fresh objects, so the current profile is picked again
			// afterwards to point into the new list.
			LoadAllProfilesFromPath(defaultSavePath);
			SetCurrentProfileToDefault();
		}

		public void Refresh()
		{
			if (profilesChanged)
			{
				profilesChanged = false;
				// The flag is cleared before the coroutine starts, so a change made by an action
				// sets it again and is handled by a later Refresh.
				CoroutineHandler.StartCoroutineExternalWithAction(RunProfilesChangedActionList(), null);
			}
		}

		private IEnumerator RunProfilesChangedActionList()
		{
			// The actions run after the frame's rendering, once every Update of this frame has
			// run.
			yield return new WaitForEndOfFrame();
			ActionUtil.RunActionList(profilesChangedActionList);
		}

		private void CreateDefaultDirectoryIfNotExisting()
		{
			if (!Directory.Exists(defaultSavePath))
			{
				Directory.CreateDirectory(defaultSavePath);
			}
		}
	
		private void CreateDefaultProfileIfNoProfileExists()
		{
			try
			{
				if (!File.Exists(defaultInfoFilePath))
				{
					CreateDefault();
				}
				else
				{
					// An info file that exists but is empty is treated like a missing one.
					if (String.IsNullOrEmpty(File.ReadAllText(defaultInfoFilePath)))
					{
						CreateDefault();
					}
				}
			}
			catch (Exception exception)
			{
				ErrorInformer.AddErrorWithTrace("Error while checking for and/or creating default profile. " + exception);
			}
		}

		void CreateDefault()
		{
			var defaultProfile = BuildProfileFromCurrentSetup();
			// The snapshot is stored under the fixed id Default and saved through the same path as
			// any other profile.
			defaultProfile.id = "Default";
			UpdateOrAddProfile(defaultProfile, false);
			// Makes the new profile current so the next call can record its id as the default in
			// the info file.
			SetCurrentProfile(0);
			SetDefaultProfileToCurrent();
		}
	
		private ProfileManagerProfile<T, K> BuildProfileFromCurrentSetup()
		{
			return _profileBuilder.BuildProfileFromCurrentSetup();
		}

		private void LoadProfileInfo()
		{
			try
			{
				if (File.Exists(defaultInfoFilePath))
				{
					var json = File.ReadAllText(defaultInfoFilePath);
					// When the file is absent, _profileInfo keeps its serialized value.
					_profileInfo = JsonUtility.FromJson<ProfileInfo>(json);
				}
			}
			catch (Exception exception)
			{
				ErrorInformer.AddErrorWithTrace("Unable to load profile info. " + exception);
			}
		}

		private void SaveProfileInfo()
		{
			var json = _profileInfo.ToJson();

			try
			{
				if (File.Exists(defaultInfoFilePath))
				{
					File.Delete(defaultInfoFilePath);
				}

				File.WriteAllText(defaultInfoFilePath, json);
			}
			catch (Exception exception)
			{
				ErrorInformer.AddErrorWithTrace("Unable to save profile info. " + exception);
			}
		}

		private void AddProfileFromJsonFile(string jsonFilePath)
		{
			if (File.Exists(jsonFilePath))
			{
				try
				{
					var json = File.ReadAllText(jsonFilePath);
					var profile = JsonUtility.FromJson<ProfileManagerProfile<T, K>>(json);
					// A file that parses to null is reported and skipped; an exception is
					// reported, and loading goes on with the next file.
					if (profile != null)
					{
						profiles.Add(profile);
					}
					else
					{
						ErrorInformer.AddErrorMessage("Unable to load profile. Profile is null.");
					}
				}
				catch (Exception exception)
				{
					ErrorInformer.AddErrorWithTrace("Unable to load profile. " + exception);
				}
			}
		}

		private void LoadAllProfilesFromPath(string path)
		{
			profiles.Clear();

			// Only files ending in .json are read, so the .profileInfo file in the same folder is
			// not picked up.
			foreach (var file in Directory.GetFiles(path, "*.json"))
			{
				AddProfileFromJsonFile(file);
			}
			
			FindDefaultProfile();
			ProfilesChanged();
		}

		private void SaveProfiles()
		{
			foreach (var profile in profiles)
			{
				// The file name comes from the profile's name, not its id.
				var savePath = defaultSavePath + "/" + profile.name + ".json";
				var json = profile.ToJson();

				try
				{
					if (File.Exists(savePath))
					{
						File.Delete(savePath);
					}

					File.WriteAllText(savePath, json);
				}
				catch (Exception exception)
				{
					// A write error is reported for this profile, and the loop goes on with the
					// rest.
					ErrorInformer.AddErrorWithTrace("Unable to save profiles. " + exception);
				}
			}
		}

		private void ProfilesChanged()
		{
			profilesChanged = true;
		}

		private void FindDefaultProfile()
		{
			bool found = false;
			foreach (var profile in profiles)
			{ 
				// There is no break, so if several profiles share the default id the last one
				// wins; with no match the first profile is used, and with an empty list the
				// previous default stays.
				if (profile.id == _profileInfo.defaultProfileID)
				{
					defaultProfile = profile;
					found = true;
				}
			}

			if (!found && profiles.Count > 0)
			{
				defaultProfile = profiles[0];
			}
		}
		
		public void SetCurrentProfileToDefault()
		{
			FindDefaultProfile();
			currentProfile = defaultProfile;
			ProfilesChanged();
		}

		public void SetDefaultProfileToCurrent()
		{
			_profileInfo.defaultProfileID = currentProfile.id;
			defaultProfile = currentProfile;
			
			// Persists the choice right away so the same default is selected on the next Init.
			SaveProfileInfo();
			ProfilesChanged();
		}

		public void SetCurrentProfile(int index)
		{
			// An out of range index is reported and leaves the current profile unchanged.
			if (index < 0 || profiles.Count <= index)
			{
				ErrorInformer.AddErrorMessage("Attempted to set profile index that doesn't exist.");
				return;
			}
			
			currentProfile = profiles[index];
			ProfilesChanged();
		}
	
		public ProfileManagerProfile<T, K> GetCurrentProfile()
		{
			return currentProfile;
		}
		
		public List<T> GetCurrentProfileSerializables()
		{
			if(currentProfile == null)
			{
				// Returns null when no profile is current.
				return null;
			}
			return currentProfile.GetSerializables();
		}
		
		public K GetCurrentProfileSerializablesSingle()
		{
			return currentProfile.GetSerializablesSingle();
		}

		public int GetCurrentProfileIndex()
		{
			// Returns -1 when the current profile is not found in the list.
			return profiles.IndexOf(currentProfile);
		}

		public void ImportProfile(string filePath)
		{
			AddProfileFromJsonFile(filePath);
			// Saving after the import writes the imported profile into the default folder, so it
			// is loaded again on the next Init.
			SaveProfiles();
			ProfilesChanged();
		}

		public void ExportProfile(ProfileManagerProfile<T, K> profile)
		{
			// The file is written in the callback only after the user has chosen a path.
			FileSelectWrapper.SaveFilePanelAsync("Export Profile", defaultSavePath, "Profile", Extensions, (filePath) =>
			{
				if (File.Exists(filePath))
				{
					File.Delete(filePath);
				}

				File.WriteAllText(filePath, profile.ToJson());
			});
		}

		public void UpdateOrAddProfile(ProfileManagerProfile<T, K> profileToAddOrUpdate, bool noUpdate = false)
		{
			if (profileToAddOrUpdate == null)
			{
				ErrorInformer.AddErrorWithTrace("GetType received profile that is null.");
				return;
			}

			// An empty id stands for the current profile: it takes the current id, so the match
			// below overwrites the current profile's data.
			if (profileToAddOrUpdate.id == "")
			{
				profileToAddOrUpdate.id = currentProfile.id;
			}

			var found = false;
			foreach (var profile in profiles)
			{
				if (profile.id == profileToAddOrUpdate.id)
				{
					// On a match the existing object and its name are kept and only its data is
					// swapped, so references held elsewhere stay valid.
					profile.ReplaceSerializables(profileToAddOrUpdate.GetSerializables());
					profile.ReplaceSerializablesSingle(profileToAddOrUpdate.GetSerializablesSingle());
					found = true;
					break;
				}
			}

			if (!found)
			{
				profiles.Add(profileToAddOrUpdate);
			}

			SaveProfiles();
			// Passing noUpdate as true saves to disk without raising the change notification.
			if (!noUpdate)
			{
				ProfilesChanged();
			}
		}

		public void AddProfileChangeAction(Action action)
		{
			// The actions registered here run after Refresh sees a change; to remove one, pass the
			// same delegate instance.
			profilesChangedActionList.Add(action);
		}
		
		public void RemoveProfileChangeAction(Action action)
		{
			profilesChangedActionList.Remove(action);
		}
	}
}
