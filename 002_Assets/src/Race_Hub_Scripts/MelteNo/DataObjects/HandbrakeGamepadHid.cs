using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects
{
	/// <summary>
	/// Gamepad report of a handbrake: its axis and, in button mode, its button.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct HandbrakeGamepadHid
	{
		public byte id;
		public ushort x;
		public byte buttons;
	}
}
