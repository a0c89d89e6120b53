namespace Race_Hub_Scripts.MelteNo.DataObjects.Pedals
{
	/// <summary>
	/// A valve of the ABS module of a pedal set: its state, and the pulse it is driven with.
	/// </summary>
	public class AbsValve
	{
		public AbsValveStateType State;
		public byte Frequency;
		public byte DutyCycle;
		public byte Offset;
	}
}
