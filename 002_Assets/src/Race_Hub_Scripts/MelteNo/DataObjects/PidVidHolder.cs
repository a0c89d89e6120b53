namespace Race_Hub_Scripts.MelteNo.DataObjects
{
	/// <summary>
	/// USB vendor and product id of a device, with how long the program waits for the device after a restart.
	/// </summary>
	public class PidVidHolder
	{
		public int Vid { get; set; }
		public int Pid { get; set; }
		public uint MaxWaitTimeMs { get; set; }

		public PidVidHolder()
		{
		}

		public PidVidHolder(int vid, int pid, uint maxWaitTimeMs)
		{
			Vid = vid;
			Pid = pid;
			MaxWaitTimeMs = maxWaitTimeMs;
		}

		public override string ToString()
		{
			return $"VID {Vid:X4} PID {Pid:X4}";
		}
	}
}
