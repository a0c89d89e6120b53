using Race_Hub_Scripts.Services.SoftwareUpdate;

namespace Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions
{
	/// <summary>
	/// Firmware or bootloader version of a device, by version number or by build date.
	/// </summary>
	public interface IFirmwareVersion
	{
		string FirmwareString { get; }
		string PresentableString { get; }
		UpdateState UpdateState { get; }
		bool Updateable { get; set; }
		bool IsDebugVersion { get; set; }
		UpdateState CompareAndSetUpdateState(IFirmwareVersion other);
		void SetUpdateState(UpdateState newState);
	}
}
