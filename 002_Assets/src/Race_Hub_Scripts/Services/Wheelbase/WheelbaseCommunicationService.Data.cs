/*
 * Reads and writes a wheelbase's drive parameters, hardware settings, profiles and LEDs as
 * fixed-layout packet structs, and stores the results in the wheelbase model and the
 * hardware-settings dictionary. Packets are serialized to bufferSize bytes and sent through DAO.
 * The replies read here carry a result byte first, which Deserialize skips. Profiles travel in
 * three parts: part 0 holds the name and settings, and parts 1 and 2 each hold half of the byte
 * store. LED sequence packets share their strip and device-LED counters through ref parameters, so
 * they must be built in order from packet 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Utils;
using UnityEngine;

namespace Race_Hub_Scripts.Services.Wheelbase
{
	/// <summary>
	/// Drive parameters, hardware settings, profiles, LEDs and the input report of a wheelbase: the commands of the
	/// wheelbase communication service that its other piece calls.
	/// </summary>
	public partial class WheelbaseCommunicationService
	{
		/// <summary>
		/// Bytes of the NUL-padded ASCII name at the start of profile part 0; the settings follow
		/// from this offset.
		/// </summary>
		private const int ProfileNameLength = 24;
		/// <summary>
		/// Part 0 holds the name and settings; parts 1 and 2 each hold half of the byte store.
		/// </summary>
		private const int ProfilePartCount = 3;
		private const int ByteStorePartLength = WheelbaseProfile.ByteStoreSize / 2;
		/// <summary>
		/// Size of the address and value arrays of a settings packet; longer lists are cut to this
		/// many.
		/// </summary>
		private const int MaxParametersPerPacket = 8;

		/// <summary>Packet asking the drive to read the given parameters (at most eight), to be read back with read_drive_params.</summary>
		private WheelbaseSetSettingsDataPacket CreateWheelbaseSetSettingsDataPacket(List<int> registersToReadList)
		{
			// value1 holds the count, so ten registers give 8 and only the first eight addresses
			// are requested.
			var data = new WheelbaseSetSettingsDataPacket
			{
				reportID = (byte)WheelbaseReportIDs.outgoing,
				command = (byte)WheelbaseUsbCommand.start_read_drive_params,
				value1 = (byte)Math.Min(registersToReadList.Count, MaxParametersPerPacket)
			};
			for (var i = 0; i < data.value1; i++) data.addrs[i] = (ushort)registersToReadList[i];
			return data;
		}

		private void GetSmpRegisters(List<int> registersToReadList)
		{
			var data = ReadWheelbaseSetSettingsDataPacket(registersToReadList);
			if (data == null) return;
			var values = data.Value.values;
			// Uses the same clamp as the request, so value i belongs to address i; a new result
			// overwrites an earlier read of the same register.
			for (var i = 0; i < Math.Min(registersToReadList.Count, MaxParametersPerPacket); i++)
				_wheelbase._smpResultsDict[registersToReadList[i]] = values[i];
		}

		private void GetAllHardwareSettings()
		{
			// Each hardware setting's numeric value is its device address.
			var addresses = Enum.GetValues(typeof(WheelbaseHardwareSettings)).Cast<int>().ToList();
			var data = ReadWheelbaseSetSettingsDataPacket(addresses);
			if (data == null) return;
			var values = data.Value.values;
			// Value i is stored under the setting at address i, reinterpreted as unsigned.
			for (var i = 0; i < addresses.Count; i++)
				_hardwareSettingsDict[(WheelbaseHardwareSettings)addresses[i]] = (uint)values[i];
		}

		private void SendAllHardwareSettings()
		{
			var data = new WheelbaseSetSettingsDataPacket
			{
				reportID = (byte)WheelbaseReportIDs.outgoing,
				command = (byte)WheelbaseUsbCommand.set_settings
			};
			// Sorted by address and cut to eight; value1 is both the write position and the count
			// sent.
			foreach (var setting in _hardwareSettingsDict.OrderBy(x => x.Key).Take(MaxParametersPerPacket))
			{
				data.addrs[data.value1] = (ushort)setting.Key;
				data.values[data.value1] = (int)setting.Value;
				data.value1++;
			}

			// A failed send is only logged, and the dictionary is left as it was.
			if (!DAO.SendDataNoRead(data.Serialize(bufferSize), 5))
				ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.SendAllHardwareSettings - failed");
		}

		/// <summary>Reads a profile in its three parts; null when a part does not come.</summary>
		private unsafe WheelbaseProfile GetProfileData(ushort profileIndex)
		{
			var profile = new WheelbaseProfile(profileIndex);
			var byteStore = new byte[WheelbaseProfile.ByteStoreSize];
			for (ushort part = 0; part < ProfilePartCount; part++)
			{
				// value names the profile and value2 the part being asked for.
				var request = new WheelbaseCommandPacket
				{
					reportID = (byte)WheelbaseReportIDs.outgoing,
					command = (byte)WheelbaseUsbCommand.get_profile,
					value = profileIndex,
					value2 = part
				}.Serialize(bufferSize);
				var reply = DAO.SendDataWithReturn(request,
					FuncUtil.CreateUsbValidationFunc(WheelbaseReportIDs.incoming, WheelbaseUsbCommand.reply_profile));
				// A missing or failed part drops the whole profile rather than returning it half
				// filled.
				if (reply == null || reply[0] != (byte)CommunicationResult.Success) return null;

				// Deserialize starts after the result byte at reply[0].
				var packet = reply.Deserialize<WheelbaseProfileDataPacket>();
				// The echoed index and part must match the request, so a reply for another profile
				// or part is refused.
				if (packet.profileIndex != profileIndex || packet.part != part) return null;
				// View over the packet's 56-byte payload.
				var data = new Span<byte>(packet.data, 56);
				if (part == 0)
				{
					// Trailing NULs of a shorter name are trimmed.
					profile.Name = Encoding.ASCII.GetString(data.Slice(0, ProfileNameLength)).TrimEnd('\0');
					var settings = (WheelbaseProfileSettings[])Enum.GetValues(typeof(WheelbaseProfileSettings));
					// Setting i is a 4-byte int at offset 24 + 4i, taken in the order
					// Enum.GetValues returns; for example, i = 2 reads bytes 32 to 35.
					for (var i = 0; i < settings.Length; i++)
						profile.SetSetting(settings[i], BitConverter.ToInt32(data.Slice(ProfileNameLength + 4 * i, 4)));
				}
				else
				{
					// Part 1 fills the first half of the byte store and part 2 the second.
					data.Slice(0, ByteStorePartLength).CopyTo(byteStore.AsSpan((part - 1) * ByteStorePartLength));
				}
			}

			profile.ByteStore = byteStore;
			// The profile's guid is kept in the first 16 bytes of its byte store.
			profile.guid = new Guid(byteStore[..16]);
			// A profile that was just read matches the device.
			profile.Dirty = false;
			return profile;
		}

		/// <summary>Writes a profile of the wheelbase in its three parts, to its own index or to another.</summary>
		private unsafe void SendProfile(int profileIndex, int targetIndex = -1)
		{
			if (!_wheelbase.Profiles.TryGetValue(profileIndex, out var profile))
			{
				ErrorInformer.AddErrorWithTrace($"WheelbaseCommunicationService.SendProfile - no profile {profileIndex}");
				return;
			}

			// The default of -1 writes to the profile's own index; any other value copies the
			// profile to that slot.
			targetIndex = targetIndex < 0 ? profileIndex : targetIndex;
			for (byte part = 0; part < ProfilePartCount; part++)
			{
				var packet = new WheelbaseProfileDataPacket
				{
					reportID = (byte)WheelbaseReportIDs.outgoing,
					command = (byte)WheelbaseUsbCommand.set_profile,
					profileIndex = (ushort)targetIndex,
					part = part
				};
				// The payload of a new packet starts zeroed, so a name shorter than 24 bytes ends
				// up NUL-padded, as GetProfileData expects.
				var data = new Span<byte>(packet.data, 56);
				if (part == 0)
				{
					var name = Encoding.ASCII.GetBytes(profile.Name ?? string.Empty);
					// Names longer than 24 bytes are cut.
					name.AsSpan(0, Math.Min(name.Length, ProfileNameLength)).CopyTo(data);
					var settings = (WheelbaseProfileSettings[])Enum.GetValues(typeof(WheelbaseProfileSettings));
					// The same layout that GetProfileData reads back.
					for (var i = 0; i < settings.Length; i++)
						BitConverter.TryWriteBytes(data.Slice(ProfileNameLength + 4 * i, 4), profile.Settings[settings[i]]);
				}
				else
				{
					profile.ByteStore.AsSpan((part - 1) * ByteStorePartLength, ByteStorePartLength).CopyTo(data);
				}

				if (!DAO.SendDataNoRead(packet.Serialize(bufferSize), 5))
				{
					ErrorInformer.AddErrorMessage($"WheelbaseCommunicationService.SendProfile - part {part} of profile {profileIndex} was not sent");
					// Stops at the first failed part; parts sent before it stay written on the
					// device.
					return;
				}
			}
		}

		private void SetAllLeds(Color color)
		{
			var color32 = (Color32)color;
			// Red and green share value, with red in the high byte, and blue goes in value2: (255,
			// 128, 0) gives value 0xFF80 and value2 0.
			var packet = new WheelbaseCommandPacket
			{
				reportID = (byte)WheelbaseReportIDs.outgoing,
				command = (byte)WheelbaseUsbCommand.set_all_leds,
				value = (ushort)((color32.r << 8) | color32.g),
				value2 = color32.b
			}.Serialize(bufferSize);
			if (!DAO.SendDataNoRead(packet))
				ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.SetAllLeds - failed");
		}

		/// <summary>Reads the solid colour of the LED strips.</summary>
		private void GetAllLeds()
		{
			var packet = new WheelbaseCommandPacket
			{
				reportID = (byte)WheelbaseReportIDs.outgoing,
				command = (byte)WheelbaseUsbCommand.get_all_leds
			}.Serialize(bufferSize);
			var reply = DAO.SendDataWithReturn(packet,
				FuncUtil.CreateUsbValidationFunc(WheelbaseReportIDs.incoming, WheelbaseUsbCommand.reply_all_leds));
			if (reply == null || reply[0] != (byte)CommunicationResult.Success) return;
			var colors = reply.Deserialize<WheelbaseCommandPacket>();
			// Unpacks the same layout that SetAllLeds writes.
			_wheelbase.RGB = System.Drawing.Color.FromArgb(colors.value >> 8, colors.value & 0xFF, colors.value2 & 0xFF);
		}

		private void ParseHidButtonReport()
		{
			// The report is paired with the local time it was stored.
			_wheelbase.latestInputReport = (wheelbaseReport, DateTime.Now);
		}

		/// <summary>
		/// One packet of an LED sequence: the LED slots of all strips (maxStripLength each) from i * ledCountPerPacket
		/// on; slots past the end of a strip on this wheelbase are dark, the others take the device's LEDs in order.
		/// </summary>
		private unsafe WheelbaseLedLightSequence SetLedSequencePacket(IReadOnlyList<System.Drawing.Color> colors, int ledCountTotal, int i,
			WheelbaseLed firstWheelbaseLed, int deviceStripLength, int packagesToBeSent, ref int currentStripIndex, ref int deviceLedIndex)
		{
			// refreshLeds is set only on the last packet of the sequence.
			var sequence = new WheelbaseLedLightSequence
			{
				firstLedIndex = (byte)(i * ledCountPerPacket),
				refreshLeds = (byte)(i == packagesToBeSent - 1 ? 1 : 0)
			};
			// Slots are counted across all strips at maxStripLength each, not only over the
			// device's LEDs.
			for (var slot = i * ledCountPerPacket; slot < Math.Min(ledCountTotal, (i + 1) * ledCountPerPacket); slot++)
			{
				currentStripIndex = slot / maxStripLength;
				// With maxStripLength 10 and deviceStripLength 8, slots 8 and 9 of each strip are
				// black and slot 10 takes the next device colour; deviceLedIndex, passed by ref,
				// carries on across packets.
				var color = slot % maxStripLength < deviceStripLength && deviceLedIndex < colors.Count
					? colors[deviceLedIndex++]
					: System.Drawing.Color.Black;
				// Three bytes per LED, written at the packet's running LED count.
				sequence.colors[3 * sequence.ledCount] = color.R;
				sequence.colors[3 * sequence.ledCount + 1] = color.G;
				sequence.colors[3 * sequence.ledCount + 2] = color.B;
				sequence.ledCount++;
			}

			return sequence;
		}

		/// <summary>As <see cref="SetLedSequencePacket"/> with RGB555 colours, ledCountPerPacket16Bit a packet.</summary>
		private unsafe WheelbaseLedLightSequence16Bit SetLedSequencePacket16Bit(ushort[] colorsShifted, int ledCountTotal, int i,
			WheelbaseLed firstWheelbaseLed, int deviceStripLength, int packagesToBeSent, ref int currentStripIndex, ref int deviceLedIndex)
		{
			var sequence = new WheelbaseLedLightSequence16Bit
			{
				firstLedIndex = (byte)(i * ledCountPerPacket16Bit),
				refreshLeds = (byte)(i == packagesToBeSent - 1 ? 1 : 0)
			};
			for (var slot = i * ledCountPerPacket16Bit; slot < Math.Min(ledCountTotal, (i + 1) * ledCountPerPacket16Bit); slot++)
			{
				currentStripIndex = slot / maxStripLength;
				// One RGB555 word per LED, with 0 for a dark slot.
				sequence.colors[sequence.ledCount++] = slot % maxStripLength < deviceStripLength && deviceLedIndex < colorsShifted.Length
					? colorsShifted[deviceLedIndex++]
					: (ushort)0;
			}

			return sequence;
		}
	}
}
