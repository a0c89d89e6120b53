namespace Race_Hub_Scripts.MelteNo.DataObjects
{
	/// <summary>
	/// Latest input of a handbrake: that of a pedal, and its button state.
	/// </summary>
	public class HandbrakeInputHolder : PedalInputHolder
	{
		/// <summary>1 while the handbrake in button mode is pulled.</summary>
		public byte button;
	}
}
