using UnityEngine;
using Race_Hub_Scripts.Services.SimData;
using System;

namespace UI.GameSettingItem
{
    /// <summary>
    /// This class is the data store for a game, holding its name, id, setting type, guide path and save info.
    /// </summary>
    [Serializable]
    public class GameSettingGame
    {
        [SerializeField]
        public string gameName;

        [SerializeField]
        public Sim_ID simID;

        [SerializeField]
        public GameSettingType gameSettingType;

        [SerializeField]
        public string gameGuidePath;
        
        [SerializeField]
        public bool guideOnPluginInstall;

        [SerializeField]
        public bool userSelectableFolder;

        [SerializeField]
        public bool overrideGuideState;
            
        public GameSettingGameSaveInfo GameSaveInfo
        {
            get => gameSaveInfo;
            set => gameSaveInfo = value;
        }

        /// <summary>
        /// Created with the instance so GameSaveInfo is never null on a new game; the handler
        /// writes gameName and gamePath straight into it without allocating one.
        /// </summary>
        [SerializeField]
        GameSettingGameSaveInfo gameSaveInfo = new GameSettingGameSaveInfo();
    }
}
