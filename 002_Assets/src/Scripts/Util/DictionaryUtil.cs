/*
 * Converts between uint bitfields and dictionaries keyed by every member of an enum, fills
 * dictionaries with defaults for enum keys, and builds dictionaries from lists of serializable
 * pairs. The bitfield methods loop over Enum.GetValues and leave each member's bit position to
 * ConverterUtil. A dictionary written by SetStatusHoldersForDict or
 * ConvertBitfieldToBooleansForDict can therefore be turned back into a bitfield by the matching
 * Convert method. The list builders return an empty dictionary, or do nothing, on a null list, and
 * they differ in how they treat duplicate keys.
 */
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.MelteNo.DataObjects.StatusHolders;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.Utils;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Race_Hub_Scripts.Utils
{
    public static class DictionaryUtil
    {
        /// <summary>
        /// Adds or replaces one entry per enum member; the update lambda does not change the
        /// existing holder but returns a newly built StatusHolderBool, so the old instance keeps
        /// its old status.
        /// </summary>
        public static void SetStatusHoldersForDict<T>(ConcurrentDictionary<T, StatusHolderBool> dict, uint bitField) where T : Enum
        {
            bool status;
            foreach (T flag in Enum.GetValues(typeof(T)))
            {
                status = ConverterUtil.BitShiftAndConvertToBool(bitField, flag);
                dict.AddOrUpdate(flag, new StatusHolderBool(status), (T key, StatusHolderBool exsistingStatusHolder) =>
                {
                    exsistingStatusHolder = new StatusHolderBool(status);
                    return exsistingStatusHolder;
                });
            }
        }

        /// <summary>
        /// Every enum member must be a key in dict or the indexer throws KeyNotFoundException; bits
        /// that belong to no member stay 0 because the field starts at 0.
        /// </summary>
        public static uint ConvertStatusHolderDictToBitfield<T>(ConcurrentDictionary<T, StatusHolderBool> dict) where T : Enum
        {
            uint bitfield = 0;

            foreach (T flag in Enum.GetValues(typeof(T)))
            {
                bitfield = ConverterUtil.SetBitInFieldFromEnum(dict[flag].Status, flag, bitfield);
            }
            return bitfield;
        }

        /// <summary>
        /// Same as SetStatusHoldersForDict but stores plain booleans, overwriting any existing
        /// value.
        /// </summary>
        public static void ConvertBitfieldToBooleansForDict<T>(ConcurrentDictionary<T, bool> dict, uint bitField) where T : Enum
        {
            bool status;
            foreach (T flag in Enum.GetValues(typeof(T)))
            {
                status = ConverterUtil.BitShiftAndConvertToBool(bitField, flag);
                dict.AddOrUpdate(flag, status, (T key, bool exsistingStatusHolder) =>
                {
                    exsistingStatusHolder = status;
                    return exsistingStatusHolder;
                });
            }
        }

        /// <summary>
        /// As with the status-holder version, dict must contain every enum member or the indexer
        /// throws.
        /// </summary>
        public static uint ConvertBooleanDictToBitfield<T>(ConcurrentDictionary<T, bool> dict) where T : Enum
        {
            uint bitfield = 0;
            foreach (T flag in Enum.GetValues(typeof(T)))
            {
                bitfield = ConverterUtil.SetBitInFieldFromEnum(dict[flag], flag, bitfield);
            }
            return bitfield;
        }

        /// <summary>
        /// Stores a separately constructed K for each enum member through the indexer, so an enum
        /// with aliased values ends up with one entry per distinct value.
        /// </summary>
        public static Z PopulateNewWithDefault<Z, T, K>() where Z : System.Collections.Generic.IDictionary<T, K>, new()
                                                          where T : Enum where K : new()
        {
            Z z = new Z();
            foreach (T key in Enum.GetValues(typeof(T)))
            {
                z[key] = new K();
            }

            return z;
        }

        /// <summary>
        /// Fills only missing members and keeps existing values; unlike PopulateNewWithDefault it
        /// stores default(K), which is null for reference types. A null dictionary is ignored.
        /// </summary>
        public static void PopulateMissingEnumEntriesWithDefault<T, K>(this System.Collections.Generic.IDictionary<T, K> dictionary) where T : Enum
        {
            if (dictionary == null)
            { return; }

            foreach (T key in Enum.GetValues(typeof(T)))
            {
                dictionary.TryAdd(key, default(K));
            }
        }

        #region Build Dictionary Pair From List
        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated key, so the list must have
        /// distinct keys.
        /// </summary>
        public static Dictionary<T, K> FromSerializableKeyValueList<T, K>(List<SerializableKeyValuePair<T, K>> list)
        {
            Dictionary<T, K> dict = new Dictionary<T, K>();

            if (list == null)
            { return dict; }

            foreach (var item in list)
            { dict.Add(item.Key, item.Value); }

            return dict;
        }

        /// <summary>
        /// TryAdd keeps the first value for a repeated key and drops later ones without error.
        /// </summary>
        public static ConcurrentDictionary<T, K> ConcurrentDictionaryFromSerializableKeyValueList<T, K>(List<SerializableKeyValuePair<T, K>> list)
        {
            ConcurrentDictionary<T, K> dict = new ConcurrentDictionary<T, K>();

            if (list == null)
            { return dict; }

            foreach (var item in list)
            { dict.TryAdd(item.Key, item.Value); }

            return dict;
        }

        /// <summary>
        /// enum1 becomes the key and enum2 the value; a repeated enum1 throws.
        /// </summary>
        public static Dictionary<TKey, TVal> FromSerializableEnumPairList<TKey, TVal>(List<SerializableEnumPair<TKey, TVal>> list)
            where TKey : Enum where TVal : Enum
        {
            Dictionary<TKey, TVal> dict = new Dictionary<TKey, TVal>();

            if (list == null)
            { return dict; }

            foreach (var item in list)
            { dict.Add(item.enum1, item.enum2); }

            return dict;
        }

        /// <summary>
        /// Values are stored boxed as Enum; Add throws if a key is already in the dictionary or
        /// repeats in the list.
        /// </summary>
        public static void AddSerializableKeyValueListToDict<T, K>(List<SerializableKeyValuePair<T, K>> list, Dictionary<T, Enum> dictionary) where K : Enum
        {
            if (dictionary == null || list == null)
            { return; }

            foreach (var item in list)
            {
                dictionary.Add(item.Key, item.Value);
            }
        }

        public static void AddSerializableKeyValueListToDict<T, K>(List<SerializableKeyValuePair<T, K>> list, Dictionary<T, K> dictionary)
        {
            if (dictionary == null || list == null)
            { return; }

            foreach (var item in list)
            {
                dictionary.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Key and value swap places: each Value becomes a key, so two items with the same Value
        /// throw.
        /// </summary>
        public static void AddSerializableKeyValueListToDictReverseKeyAndValue<T, K>(List<SerializableKeyValuePair<T, K>> list, Dictionary<Enum, T> dictionary)
            where K : Enum
        {
            if (dictionary == null || list == null)
            { return; }

            foreach (var item in list)
            {
                dictionary.Add(item.Value, item.Key);
            }
        }

        public static void AddSerializableEnumPairListToDict<T, K>(List<SerializableEnumPair<T, K>> list, Dictionary<T, Enum> dictionary)
            where T : Enum where K : Enum
        {
            if (dictionary == null || list == null)
            { return; }

            foreach (var item in list)
            {
                dictionary.Add(item.enum1, item.enum2);
            }
        }

        /// <summary>
        /// enum2 becomes the key and enum1 the value; a repeated enum2 throws.
        /// </summary>
        public static void AddSerializableEnumPairListToDictReversePair<T, K>(List<SerializableEnumPair<T, K>> list, Dictionary<Enum, T> dictionary)
            where T : Enum where K : Enum
        {
            if (dictionary == null || list == null)
            { return; }

            foreach (var item in list)
            {
                dictionary.Add(item.enum2, item.enum1);
            }
        }
        #endregion Build Dictionary Pair From List
    }
}
