using System;
using MyBox;
using Race_Hub_Scripts.Services.SimData.Objects.RenroTor;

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
