using ServicesAndManagers.ProfileManagers;
using UnityEngine;
using static RaceHub.Start.RaceHubStart;

namespace RaceHub.Start
{
    /// <summary>
    /// The main scene's shifter page beside its master (which the start places): the shifter's profile manager, importing the
    /// shifter profiles from their folder at the start. The default profiles are scene data the commit does not hold: none, as
    /// for the pedals and the handbrake. The page that the main menu opens holds nothing the master reads (its settings
    /// sub-panel, which no master holds, is left out): an empty page, handed back for the menu.
    /// </summary>
    public static class ShifterPageScene
    {
        public static GameObject Build()
        {
            On<ShifterProfileManager>(m =>
            {
                EngineHost.SetField(m, "_autoImport", true);
                EngineHost.SetField(m, "_defaultProfiles", new ShifterDefaultProfileXmlContainer[0]);
            });
            return new GameObject("ShifterPage");
        }
    }
}
