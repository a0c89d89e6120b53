using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
	/// <summary>
	/// An input or visual element of a device (button, axis, LED, display ...), or the device itself, in the tree of its human interface objects.
	/// </summary>
	public interface IHumanInterfaceObject
	{
		/// <summary>Orientation of the object on the device, to show it.</summary>
		float Orientation { get; }

		/// <summary>Position of the object on the device, to show it.</summary>
		Vector3 Position { get; }

		/// <summary>Object this one is part of (a composite, or the device).</summary>
		IHumanInterfaceObject Parent { get; }

		void SetParent(IHumanInterfaceObject parent);
	}
}
