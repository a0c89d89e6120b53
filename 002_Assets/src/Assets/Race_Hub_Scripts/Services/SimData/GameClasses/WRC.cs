using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using System.Collections.Generic;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    // EA SPORTS WRC, UDP: waits while the game runs, as blueprint does
    public class WRC
    {
        Sim_ID simID = Sim_ID.WRC;

        public WRC(List<string> ProcessNames)
        {
            while (SimConnect.SimRunning(ProcessNames, simID)) // always checks processNames so that it can be interrupted
            {
                List<byte[]> allRecbytes = Receive.GetData();
                if (allRecbytes is null)
                {
                    Thread.Sleep(1);
                }
            }
            GlobalSimData.Clear(1);
        }
    }
}
