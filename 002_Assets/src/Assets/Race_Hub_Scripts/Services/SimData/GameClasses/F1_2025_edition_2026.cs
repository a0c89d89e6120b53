using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using System.Collections.Generic;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    // F1 25, UDP (packet format 2025): waits while the game runs, as blueprint does
    public class F1_2025_edition_2026
    {
        Sim_ID simID = Sim_ID.F1_2025;

        public F1_2025_edition_2026(List<string> ProcessNames)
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
