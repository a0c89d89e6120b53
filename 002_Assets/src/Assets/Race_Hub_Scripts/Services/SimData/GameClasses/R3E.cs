using Race_Hub_Scripts.Services.SimData;
using System.Collections.Generic;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    // RaceRoom Racing Experience, shared memory $R3E: waits while the game runs, as blueprint does
    public class R3E
    {
        Sim_ID simID = Sim_ID.R3E;

        public R3E(List<string> ProcessNames)
        {
            while (SimConnect.SimRunning(ProcessNames, simID)) // always checks processNames so that it can be interrupted
            {
                Thread.Sleep(10);
            }
            GlobalSimData.Clear(1);
        }
    }
}
