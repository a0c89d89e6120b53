namespace Race_Hub_Scripts.MelteNo.XML.Pedals
{
	/// <summary>
	/// How a pedal map was drawn in its graph editor: point by point, or from a preset shape.
	/// </summary>
	public enum PedalMapGraphEditorType
	{
		Points = 0,
		Preset = 1
	}
}
