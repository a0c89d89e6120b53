using System;
using System.Collections.Generic;

namespace Display.Profile
{
    /**
    * Contain all required data to identify certain settings inside a profile
    */
    [Serializable]
    public class DisplayLayoutElementProfile
    {
        /// <summary>
        /// Identifies the profile; the list holds the per-element settings saved for it.
        /// </summary>
        public Guid id;
        public List<DisplayLayoutElementIdentifierSerializables> Serializables =
            new List<DisplayLayoutElementIdentifierSerializables>();
    }
    
    
    /**
     * Hold display settings regarding one layout
     */
    [Serializable]
    public class DisplayLayoutIdentifier
    {
        public List<DisplayLayoutIdentifierSerializables> Serializables =
            new List<DisplayLayoutIdentifierSerializables>();
    }
    
    /**
    * Contain all required data to identify certain settings inside a profile
    */
    [Serializable]
    public class DisplayLayoutIdentifierSerializables
    {
        /// <summary>
        /// This type carries no fields, so any two entries are treated as equal.
        /// </summary>
        public bool Compare()
        {
            return true;
        }
    }
}
