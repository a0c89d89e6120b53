/*
 * Holds two enum values of separate types, each shown as a searchable dropdown when serialized.
 */
using System;
using MyBox;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    [Serializable]
    public class SerializableEnumPair<T, K> where T : Enum where K : Enum { 
    
        [SearchableEnum]
        public T enum1;
        
        [SearchableEnum] 
        public K enum2;
    }
}
