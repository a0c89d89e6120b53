using Race_Hub_Scripts.Services.SimData;
using System.Collections.Generic;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    // Richard Burns Rally (RSF), shared memory of its plugin: waits while the game runs, as blueprint does
    public class RBR
    {
        Sim_ID simID = Sim_ID.RBR;

        public RBR(List<string> ProcessNames)
        {
            while (SimConnect.SimRunning(ProcessNames, simID)) // always checks processNames so that it can be interrupted
            {
                Thread.Sleep(10);
            }
            GlobalSimData.Clear(1);
        }
    }
}
