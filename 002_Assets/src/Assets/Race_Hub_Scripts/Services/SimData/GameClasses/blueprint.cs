using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public class blueprint
    {
        Sim_ID simID;

        /// <summary>
        /// Blocks the calling thread for as long as SimRunning returns true; the loop body is
        /// empty.
        /// </summary>
        public blueprint(List<string> ProcessNames)
        {
            while (SimConnect.SimRunning(ProcessNames, simID)) // always checks processNames so that it can be interrupted
            {
            }

        }
    }
}
