/*
 * Scene singleton that owns two profile managers, one for LED effects and one for display layouts,
 * and exposes them through static properties. Awake initializes each manager with the builder
 * assigned in the inspector. Update calls Refresh on both every frame so that their pending change
 * actions get scheduled.
 */
using Display.Profile;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using UnityEngine;

namespace ProfileManagement
{
	public class ProfileManagerHandler : SingletonMonoBehaviour<ProfileManagerHandler>
	{
		[SerializeField]
		private ProfileManager<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> _LED = new ProfileManager<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables>();
		[SerializeField]
		private ProfileManager<DisplayLayoutIdentifier, DefaultDisplaySerializables> _display = new ProfileManager<DisplayLayoutIdentifier, DefaultDisplaySerializables>();
		
		[SerializeField]
		private LEDHandling.LEDEffectService _profileBuilderLED;
		[SerializeField]
		private DisplayLayoutService _profileBuilderDisplay;
		
		/// <summary>
		/// These static accessors go through Instance, so they need the singleton to exist.
		/// </summary>
		public static ProfileManager<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> LED => Instance._LED;
		public static ProfileManager<DisplayLayoutIdentifier, DefaultDisplaySerializables> Display => Instance._display;

		public static IProfileBuilder<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> ProfileBuilderLED => Instance._profileBuilderLED;
		public static IProfileBuilder<DisplayLayoutIdentifier, DefaultDisplaySerializables> ProfileBuilderDisplay => Instance._profileBuilderDisplay;

		private void Awake()
		{
			// Init may ask the builder for a snapshot right away, so both builders must be
			// assigned before Awake.
			_LED.Init(_profileBuilderLED);
			_display.Init(_profileBuilderDisplay);
		}

		private void Update()
		{
			_LED.Refresh();
			_display.Refresh();
		}
	}
}
