/*
 * Builds a fresh display profile by copying the list and single serializables of the current
 * display profile into it.
 */
using System.Collections.Generic;
using Display.Profile;
using ProfileManagement;

namespace ServicesAndManagers
{
	public class DisplayLayoutService : SingletonMonoBehaviour<DisplayLayoutService>, IProfileBuilder<DisplayLayoutIdentifier, DefaultDisplaySerializables>
	{
		public ProfileManagerProfile<DisplayLayoutIdentifier, DefaultDisplaySerializables> BuildProfileFromCurrentSetup()
		{
			// current may be null. The ?. and ?? below then give an empty identifier list and a
			// new DefaultDisplaySerializables instead of throwing.
			var current = ProfileManagerHandler.Display.GetCurrentProfile();
			var newProfile = new ProfileManagerProfile<DisplayLayoutIdentifier, DefaultDisplaySerializables>();
			newProfile.ReplaceSerializables(current?.GetSerializables() ?? new List<DisplayLayoutIdentifier>());
			newProfile.ReplaceSerializablesSingle(current?.GetSerializablesSingle() ?? new DefaultDisplaySerializables());
			return newProfile;
		}
	}
}
