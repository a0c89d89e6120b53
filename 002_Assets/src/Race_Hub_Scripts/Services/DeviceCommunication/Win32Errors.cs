namespace Race_Hub_Scripts.Services.DeviceCommunication
{
	/// <summary>
	/// Windows error codes that device reads and writes report.
	/// </summary>
	public enum Win32Errors : uint
	{
		NO_ERROR = 0,
		ERROR_FILE_NOT_FOUND = 2,
		ERROR_ACCESS_DENIED = 5,
		ERROR_INVALID_HANDLE = 6,
		ERROR_GEN_FAILURE = 31,
		ERROR_INVALID_PARAMETER = 87,
		ERROR_DEVICE_NOT_CONNECTED = 1167,
		ERROR_NO_SUCH_DEVICE = 433,
		ERROR_OPERATION_ABORTED = 995
	}
}
