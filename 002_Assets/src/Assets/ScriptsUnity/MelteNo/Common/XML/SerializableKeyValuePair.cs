/*
 * Makes key-value pairs storable by XmlSerializer, which cannot write dictionaries directly. A
 * dictionary is turned into a list of these pairs, each written as Key and Value elements, and the
 * comparer below treats two pairs as equal by key alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine.Serialization;

namespace Race_Hub_Scripts.MelteNo.XML
{
    [Serializable]
    public class SerializableKeyValuePair<Tkey, Tval>
    {
        [XmlElement("Key")]
        public Tkey Key;
        /// <summary>
        /// FormerlySerializedAs only affects Unity's own serializer, so data Unity stored under the
        /// name Val loads here; XML still uses the Value element.
        /// </summary>
        [XmlElement("Value"), FormerlySerializedAs("Val")]
        public Tval Value;

        public SerializableKeyValuePair()
        {
            
        }
        
        public SerializableKeyValuePair(KeyValuePair<Tkey, Tval> kvp)
        {
            Key = kvp.Key;
            Value = kvp.Value;
        }
        
        public SerializableKeyValuePair(Tkey key, Tval value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Capacity is preset to the dictionary's count, and the pairs follow the dictionary's
        /// enumeration order.
        /// </summary>
        public static List<SerializableKeyValuePair<Tkey, Tval>> ListFromDictionary(IDictionary<Tkey, Tval> dictionary) {
            List<SerializableKeyValuePair<Tkey, Tval>> retList = new List<SerializableKeyValuePair<Tkey, Tval>>(dictionary.Count);
            retList.AddRange(dictionary.Select(kvp => new SerializableKeyValuePair<Tkey, Tval>(kvp)));
            return retList;
        }
    }

    public class SerializableKeyValuePairKeyComparer<TKey, TVal> : IEqualityComparer<SerializableKeyValuePair<TKey, TVal>>
    {
        public bool Equals(SerializableKeyValuePair<TKey, TVal> x, SerializableKeyValuePair<TKey, TVal> y)
        {
            if (x == null)
                return false;
            if (y == null)
                return false;
            return x.GetType() == y.GetType() && Equals(x.Key, y.Key);
        }

        /// <summary>
        /// Hashes only the key, matching Equals, so pairs with equal keys share a bucket whatever
        /// their values.
        /// </summary>
        public int GetHashCode(SerializableKeyValuePair<TKey, TVal> obj)
        {
            return HashCode.Combine(obj.Key);
        }
    }
}
