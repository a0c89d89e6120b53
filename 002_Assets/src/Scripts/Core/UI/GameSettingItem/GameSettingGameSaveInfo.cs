using UnityEngine;
using Race_Hub_Scripts.Services.SimData;
using System;

namespace UI.GameSettingItem
{
    /// <summary>
    /// Holds the saved name and installation path of a game.
    /// </summary>
    [Serializable]
    public class GameSettingGameSaveInfo
    {
        [SerializeField]
        public string gameName;

        /// <summary>
        /// Filled from the sim's installation path each time the handler builds its items.
        /// </summary>
        [SerializeField]
        public string gamePath;
    }
}
