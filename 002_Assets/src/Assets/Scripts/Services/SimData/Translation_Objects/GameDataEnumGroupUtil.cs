/*
 * Answers whether a GameDataIdentifier belongs to one of three fixed groups of sector values:
 * current, last and best, with fifteen identifiers each. Each static query reaches its list
 * through the singleton Instance, so it depends on that instance being available. The lists are
 * serialized, so once the component is loaded, the values saved on it decide membership rather
 * than these initializers.
 */
using System.Collections.Generic;
using System;
using MyBox;
using UnityEngine;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    public class GameDataEnumGroupUtil : global::ServicesAndManagers.SingletonMonoBehaviour<GameDataEnumGroupUtil>
    {
        /// <summary>
        /// Default members of the current-sector group. Because the field is serialized, Unity
        /// replaces these defaults with the list saved on the component, so Inspector edits can add
        /// or drop identifiers.
        /// </summary>
        [SerializeField] private List<GameDataIdentifier> groupSectorCurrent = new()
        {
            GameDataIdentifier.SectorCurrent1,
            GameDataIdentifier.SectorCurrent2,
            GameDataIdentifier.SectorCurrent3,
            GameDataIdentifier.SectorCurrent4,
            GameDataIdentifier.SectorCurrent5,
            GameDataIdentifier.SectorCurrent6,
            GameDataIdentifier.SectorCurrent7,
            GameDataIdentifier.SectorCurrent8,
            GameDataIdentifier.SectorCurrent9,
            GameDataIdentifier.SectorCurrent10,
            GameDataIdentifier.SectorCurrent11,
            GameDataIdentifier.SectorCurrent12,
            GameDataIdentifier.SectorCurrent13,
            GameDataIdentifier.SectorCurrent14,
            GameDataIdentifier.SectorCurrent15
        };

        /// <summary>
        /// SectorLast1 through SectorLast15, with the same Inspector override as the current-sector
        /// list.
        /// </summary>
        [SerializeField] private List<GameDataIdentifier> groupSectorLast = new()
        {
            GameDataIdentifier.SectorLast1,
            GameDataIdentifier.SectorLast2,
            GameDataIdentifier.SectorLast3,
            GameDataIdentifier.SectorLast4,
            GameDataIdentifier.SectorLast5,
            GameDataIdentifier.SectorLast6,
            GameDataIdentifier.SectorLast7,
            GameDataIdentifier.SectorLast8,
            GameDataIdentifier.SectorLast9,
            GameDataIdentifier.SectorLast10,
            GameDataIdentifier.SectorLast11,
            GameDataIdentifier.SectorLast12,
            GameDataIdentifier.SectorLast13,
            GameDataIdentifier.SectorLast14,
            GameDataIdentifier.SectorLast15,
        };

        /// <summary>
        /// SectorBest1 through SectorBest15; the three groups share no identifier, so at most one
        /// query is true for a given value.
        /// </summary>
        [SerializeField] private List<GameDataIdentifier> groupSectorBest = new()
        {
            GameDataIdentifier.SectorBest1,
            GameDataIdentifier.SectorBest2,
            GameDataIdentifier.SectorBest3,
            GameDataIdentifier.SectorBest4,
            GameDataIdentifier.SectorBest5,
            GameDataIdentifier.SectorBest6,
            GameDataIdentifier.SectorBest7,
            GameDataIdentifier.SectorBest8,
            GameDataIdentifier.SectorBest9,
            GameDataIdentifier.SectorBest10,
            GameDataIdentifier.SectorBest11,
            GameDataIdentifier.SectorBest12,
            GameDataIdentifier.SectorBest13,
            GameDataIdentifier.SectorBest14,
            GameDataIdentifier.SectorBest15
        };

        /// <summary>
        /// True only for members of the current-sector list, e.g. SectorCurrent3 gives true and
        /// SectorLast3 gives false.
        /// </summary>
        public static bool IsIdentifierSectorCurrent(GameDataIdentifier identifier) =>
            CheckListAgainstIdentifier(Instance.groupSectorCurrent, identifier);

        public static bool IsIdentifierSectorLast(GameDataIdentifier identifier) =>
            CheckListAgainstIdentifier(Instance.groupSectorLast, identifier);

        public static bool IsIdentifierSectorBest(GameDataIdentifier identifier) =>
            CheckListAgainstIdentifier(Instance.groupSectorBest, identifier);

        /// <summary>
        /// Linear search over the group that stops at the first match; an empty or null-free list
        /// with no match gives false.
        /// </summary>
        private static bool CheckListAgainstIdentifier(List<GameDataIdentifier> group, GameDataIdentifier identifier)
        {
            foreach (var dataIdentifier in group)
            {
                // Equals on an enum value compares the underlying values, so the result is the
                // same as List.Contains.
                if (identifier.Equals(dataIdentifier)) return true;
            }

            return false;
        }
    }
}
