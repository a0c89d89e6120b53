using System;
using System.Collections.Generic;
using System.Linq;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// A force feedback profile of a wheelbase: its settings by address, its name, and the bytes the wheelbase keeps
	/// for the program with it (the profile's guid, the simple-mode flag and the simple UI settings).
	/// </summary>
	public class WheelbaseProfile
	{
		public const int ByteStoreSize = 64;
		private const int GuidLength = 16;
		private const int IsSimpleIndex = GuidLength;
		private const int SimpleUISettingsIndex = GuidLength + 1;

		/// <summary>Settings of the simple UI, kept in the byte store.</summary>
		public enum SimpleUISetting
		{
			Smoothing = 0
		}

		private byte[] _byteStore = new byte[ByteStoreSize];

		public ushort ProfileIndexFw { get; private set; }
		public string Name { get; set; } = string.Empty;
		public Dictionary<WheelbaseProfileSettings, int> Settings { get; } = new Dictionary<WheelbaseProfileSettings, int>();

		/// <summary>True when the profile changed since it was last saved to the wheelbase.</summary>
		public bool Dirty { get; set; }

		public Guid guid;
		public bool hasNewGuid;

		public byte[] ByteStore
		{
			get => _byteStore;
			set
			{
				_byteStore = new byte[Math.Max(ByteStoreSize, value?.Length ?? 0)];
				value?.CopyTo(_byteStore, 0);
			}
		}

		public bool IsSimple
		{
			get => _byteStore[IsSimpleIndex] != 0;
			set
			{
				if (IsSimple == value) return;
				_byteStore[IsSimpleIndex] = Convert.ToByte(value);
				Dirty = true;
			}
		}

		public WheelbaseProfile(ushort profileIndexFw)
		{
			ProfileIndexFw = profileIndexFw;
			foreach (WheelbaseProfileSettings setting in Enum.GetValues(typeof(WheelbaseProfileSettings)))
			{
				Settings[setting] = 0;
			}
		}

		public void SetProfileIndexFw(ushort profileIndexFw)
		{
			ProfileIndexFw = profileIndexFw;
		}

		/// <summary>Sets a setting; the profile becomes dirty when the value changes.</summary>
		public bool SetSetting(WheelbaseProfileSettings setting, int value)
		{
			if (Settings.TryGetValue(setting, out int current) && current == value) return false;
			Settings[setting] = value;
			Dirty = true;
			return true;
		}

		public int GetSimpleUISetting(SimpleUISetting setting)
		{
			return _byteStore[SimpleUISettingsIndex + (int)setting];
		}

		public void SetSimpleUISetting(SimpleUISetting setting, int value)
		{
			byte stored = (byte)Math.Clamp(value, byte.MinValue, byte.MaxValue);
			if (_byteStore[SimpleUISettingsIndex + (int)setting] == stored) return;
			_byteStore[SimpleUISettingsIndex + (int)setting] = stored;
			Dirty = true;
		}

		/// <summary>True when both profiles have the same settings.</summary>
		public bool SettingsAreEqual(WheelbaseProfile other)
		{
			return other != null && Settings.Count == other.Settings.Count &&
			       Settings.All(pair => other.Settings.TryGetValue(pair.Key, out int value) && value == pair.Value);
		}
	}
}
