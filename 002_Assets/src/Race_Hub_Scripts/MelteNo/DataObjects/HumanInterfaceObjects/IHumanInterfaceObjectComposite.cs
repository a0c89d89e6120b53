using System.Collections.Generic;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
	/// <summary>
	/// An element of a device made of other elements (a button with its HID button and LED, an encoder, a hat ...).
	/// </summary>
	public interface IHumanInterfaceObjectComposite : IHumanInterfaceObject
	{
		IHumanInterfaceObjectComposite ParentComposite { get; }

		/// <summary>LEDs linked to the composite.</summary>
		List<HIO_LED> HIO_LEDs { get; }

		/// <summary>Colour of the LEDs when the logic sets the composite to its default.</summary>
		Color ColorDefault { get; }

		void SetParentComposite(IHumanInterfaceObjectComposite parentComposite);

		/// <summary>Sets this composite as parent of all its children.</summary>
		void SetParentOnHIOs();
	}
}
