using System;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Utils;

namespace Race_Hub_Scripts.Services.Analog
{
	/// <summary>
	/// Calibration, deadzones and response curve of the analog pins of a device, read from and written to it with the
	/// analog commands of the general collection (<see cref="AnalogUtilPIC"/>). A reply echoes the command's first
	/// bytes (collection, group, command, pin) and carries the values after them, high byte first.
	/// </summary>
	public abstract class AnalogService
	{
		private const int ReplyValuesIndex = 5;
		private const int ResponseCurveChunkSize = 11;

		public readonly DeviceUsbCommunicatorHidV2 DAO;
		protected readonly AnalogSettings analogSettings;

		protected AnalogService(DeviceUsbCommunicatorHidV2 DAO, AnalogSettings analogSettings)
		{
			this.DAO = DAO;
			this.analogSettings = analogSettings;
		}

		public void AddDummyCommandToQueue(Action action)
		{
			DAO.AddToQueue(action);
		}

		public void GetCalibrationsAndDeadzonesWithAction(int pinNum)
		{
			DAO.AddToQueue(() =>
			{
				var command = AnalogUtilPIC.CreateGetCalibrationsAndDeadzonesDataPackage(pinNum);
				var reply = SendAndCheck(command);
				if (reply == null) return;
				var pin = analogSettings.AnalogPins[pinNum];
				pin.CalibrationMax = ReadUShort(reply, ReplyValuesIndex);
				pin.CalibrationMin = ReadUShort(reply, ReplyValuesIndex + 2);
				pin.DeadzoneMax = ReadUShort(reply, ReplyValuesIndex + 4);
				pin.DeadzoneMin = ReadUShort(reply, ReplyValuesIndex + 6);
				pin.ResponseCurveActive = reply[ReplyValuesIndex + 8] != 0;
			});
		}

		public void SetCalibrationMax(int pinNum, ushort value)
		{
			DAO.AddToQueue(() =>
			{
				if (SendAndCheck(AnalogUtilPIC.CreateSetCalibrationMaxDataPackage(pinNum, value)) != null)
					analogSettings.AnalogPins[pinNum].CalibrationMax = value;
			});
		}

		public void SetCalibrationMin(int pinNum, ushort value)
		{
			DAO.AddToQueue(() =>
			{
				if (SendAndCheck(AnalogUtilPIC.CreateSetCalibrationMinDataPackage(pinNum, value)) != null)
					analogSettings.AnalogPins[pinNum].CalibrationMin = value;
			});
		}

		public void SetDeadzoneMax(int pinNum, ushort value)
		{
			DAO.AddToQueue(() =>
			{
				if (SendAndCheck(AnalogUtilPIC.CreateSetDeadzoneMaxDataPackage(pinNum, value)) != null)
					analogSettings.AnalogPins[pinNum].DeadzoneMax = value;
			});
		}

		public void SetDeadzoneMin(int pinNum, ushort value)
		{
			DAO.AddToQueue(() =>
			{
				if (SendAndCheck(AnalogUtilPIC.CreateSetDeadzoneMinDataPackage(pinNum, value)) != null)
					analogSettings.AnalogPins[pinNum].DeadzoneMin = value;
			});
		}

		public void SetResponseCurveActiveState(int pinNum, bool active)
		{
			DAO.AddToQueue(() =>
			{
				if (SendAndCheck(AnalogUtilPIC.CreateSetResponseCurveActiveStateDataPackage(pinNum, active)) != null)
					analogSettings.AnalogPins[pinNum].ResponseCurveActive = active;
			});
		}

		/// <summary>Writes every point of a response curve (0..65535 a point, as the page's map gives it) as the device keeps
		/// it, output percent a point, and holds what the device then has. The page's maps pass <paramref name="fromPage"/>
		/// true, which their code gives no other meaning: the maps' toggle, not a curve written, turns the curve on and off.</summary>
		public void SetFullResponseCurveWithAction(int pinNum, ushort[] curve, bool fromPage = false)
		{
			DAO.AddToQueue(() =>
			{
				var pin = analogSettings.AnalogPins[pinNum];
				for (var i = 0; i < curve.Length && i < pin.ResponseCurve.Length; i++)
				{
					var percent = (int)Math.Round(curve[i] * 100.0 / ushort.MaxValue);
					if (SendAndCheck(AnalogUtilPIC.CreateSetResponseCurveValueDataPackage(pinNum, i, percent)) == null) return;
					pin.ResponseCurve[i] = FromPercent(percent);
				}
			});
		}

		/// <summary>Reads the response curve of a pin (one byte of output percent a point), on the page's map's scale.</summary>
		public void GetResponseCurveWithAction(int pinNum)
		{
			DAO.AddToQueue(() =>
			{
				var pin = analogSettings.AnalogPins[pinNum];
				for (var start = 0; start < pin.ResponseCurve.Length; start += ResponseCurveChunkSize)
				{
					var size = Math.Min(ResponseCurveChunkSize, pin.ResponseCurve.Length - start);
					var reply = SendAndCheck(AnalogUtilPIC.CreateGetResponseCurveChunkValuesDataPackage(pinNum, start, size));
					if (reply == null) return;
					for (var i = 0; i < size; i++) pin.ResponseCurve[start + i] = FromPercent(reply[ReplyValuesIndex + 2 + i]);
				}
			});
		}

		/// <summary>Sends an analog command and gives the reply when it echoes the command; null otherwise.</summary>
		private byte[] SendAndCheck(byte[] command)
		{
			if (command == null) return null;
			var reply = DAO.SendDataWithReturn(command, FuncUtil.CreateUsbValidationFunc(command[0], command[1], command[2], command[3]));
			if (reply == null || reply[0] != (byte)CommunicationResult.Success)
			{
				ErrorInformer.AddErrorMessage($"Analog command {command[1]:X2} {command[2]:X2} for pin {command[3]} got no reply");
				return null;
			}

			return reply;
		}

		/// <summary>A point of a curve from its output percent, as the page's map turns a point of its 0..1 curve into 0..65535.</summary>
		private static ushort FromPercent(int percent)
		{
			return (ushort)(percent / 100f * 65535 + 0.5f);
		}

		private static ushort ReadUShort(byte[] data, int index)
		{
			return (ushort)((data[index] << 8) | data[index + 1]);
		}
	}
}
