/*
 * Forwards each UDP frame received for the running sim to the endpoints configured for that sim,
 * either unchanged or converted by a per-sim legacy cast. The static constructor loads each sim's
 * endpoint list from config, and AddForwarding and RemoveForwarding keep that list and the config
 * in step. Start opens one socket per active endpoint of the running sim. Each socket that opens
 * raises isForwarding or isConvertedForwarding and starts the background worker. AddDataPackage
 * appends frames to one half of a double buffer under a lock; the worker swaps halves, drains the
 * other one, and first retries frames it could not send earlier, so frames go out in arrival
 * order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData.Tools;

namespace Race_Hub_Scripts.Services.SimData.UDP
{

    public static class Forward
    {
        /// <summary>
        /// Configured endpoints per sim, inactive ones included; only sims that had UDP info at
        /// static construction or were added later have a key.
        /// </summary>
        private static Dictionary<Sim_ID, List<EndPoint>> forwardDict;
        /// <summary>
        /// Open sockets for endpoints whose format equals the sim's receive format; Send_Packet
        /// writes frames to these unchanged.
        /// </summary>
        private static List<SockEndPoint> sockEPs;
        /// <summary>
        /// Open sockets for endpoints that need a different format; the legacy cast methods receive
        /// this list and send the converted data.
        /// </summary>
        private static List<SockEndPoint> convertingSockEPs;

        /// <summary>
        /// Double buffer: AddDataPackage writes to forwardBuffers[writeIdx] while the worker reads
        /// the other index after swapping.
        /// </summary>
        private static List<byte[]>[] forwardBuffers;
        /// <summary>
        /// Changed only inside forwardBufferLock, by the worker's swap.
        /// </summary>
        private static int writeIdx = 0;
        private static readonly object forwardBufferLock = new object();
        /// <summary>
        /// Frames that were not sent because the socket list was being changed; the worker retries
        /// them in order before it takes any new batch.
        /// </summary>
        private static List<byte[]> outStandingForwardBuffers;
        private static List<byte[]> outStandingConvertingBuffers;

        /// <summary>
        /// Mirrors whether sockEPs is non-empty (isConvertedForwarding does the same for
        /// convertingSockEPs); when both are false, AddDataPackage drops frames and the worker loop
        /// exits.
        /// </summary>
        private static bool isForwarding = false;
        private static bool isConvertedForwarding = false;
        /// <summary>
        /// Raised while a socket list is being changed; the send methods then return false, so the
        /// frame goes to the backlog instead of being sent.
        /// </summary>
        private static bool ModifySockEPs = false;
        private static bool ModifyConvertingSockEPs = false;

        private static BackgroundWorker bkgrdWorkerForward;
        /// <summary>
        /// While false, RunWorkerCompleted starts the worker again, so the worker keeps running
        /// across its own early returns.
        /// </summary>
        private static bool stopBkgdWorker = false;

        /// <summary>
        /// The first is ticked once per worker run, the second once per loop pass.
        /// </summary>
        private static SimTickUtil simTickUtil = new SimTickUtil();
        private static SimTickUtil simTickUtil2 = new SimTickUtil();

        /// <summary>
        /// Creates the worker and buffers, then fills forwardDict from config for each sim from AC
        /// to Last. A sim with no UDP info gets no key, so later ContainsKey checks fail for it.
        /// Endpoints whose format is not in the sim's forwardDataFormat are dropped. A sim with UDP
        /// info but no endpoints still gets a key with an empty list.
        /// </summary>
        static Forward()
        {
            bkgrdWorkerForward = new BackgroundWorker();
            bkgrdWorkerForward.WorkerSupportsCancellation = true;
            bkgrdWorkerForward.DoWork += new DoWorkEventHandler(bkgrdWorkerForward_DoWork);
            bkgrdWorkerForward.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bkgrdWorkerForward_RunWorkerCompleted);

            forwardBuffers = new List<byte[]>[2];
            forwardBuffers[0] = new List<byte[]>();
            forwardBuffers[1] = new List<byte[]>();
            outStandingForwardBuffers= new List<byte[]>();
            outStandingConvertingBuffers= new List<byte[]>();
        

            forwardDict = new Dictionary<Sim_ID, List<EndPoint>>();
            sockEPs = new List<SockEndPoint>();
            convertingSockEPs = new List<SockEndPoint>();

            for (Sim_ID simID = Sim_ID.AC; simID <= Sim_ID.Last; simID++)
            {
                var udpInfo = GlobalData.GetUDPinfo(simID);
                if(udpInfo == null)
                {
                    continue;
                }
                List<EndPoint> forwardEPs = UDPConfig.GetSimUDPForwardConfig(simID, udpInfo);
                if (forwardEPs.Count > 0)
                {
                    // Invalid entries are collected first and removed afterwards, because removing
                    // from a List inside its own foreach throws.
                    List<EndPoint> InvalidEPs = new List<EndPoint>();
                    foreach (var forwardEP in forwardEPs)
                    {
                        if (!udpInfo.forwardDataFormat.Contains(forwardEP.Format))
                        {
                            InvalidEPs.Add(forwardEP);
                        }
                    }
                    foreach (var invalidEP in InvalidEPs)
                    {
                        forwardEPs.Remove(invalidEP);
                    }
                }
                forwardDict[simID] = forwardEPs;
            }
        }       

        /// <summary>
        /// Only resets the buffers; no sockets are opened and the worker is not started.
        /// </summary>
        public static void Initialize()
        {
            ClearData();
        }

        /// <summary>
        /// Clears any old buffered frames, then closes all sockets and reopens them for whichever
        /// sim GlobalData reports as running.
        /// </summary>
        public static void Start()
        {
            ClearData();
            Create_Sockets(true);
        }

        /// <summary>
        /// stopBkgdWorker is set before CancelAsync so RunWorkerCompleted does not start the worker
        /// again. Closing the sockets sets both forwarding flags to false, so AddDataPackage stops
        /// buffering.
        /// </summary>
        public static void Stop()
        {
            stopBkgdWorker = true;
            bkgrdWorkerForward.CancelAsync();
            CloseAllSockets();
            ClearData();
        }

        /// <summary>
        /// Builds one UDPForwarding per stored endpoint, each marked AlreadySet; a sim without a
        /// key gives an empty list.
        /// </summary>
        public static List<UDPForwarding> GetUDPForwardingList(Sim_ID simID)
        {
            List<UDPForwarding> result = new List<UDPForwarding>();
            if (!forwardDict.ContainsKey(simID))
            {
                return result;
            }
            foreach (var item in forwardDict[simID])
            {
                var forwarding = new UDPForwarding();
                forwarding.IP_Str = item.IpEndPoint.Address.ToString();
                forwarding.port = item.IpEndPoint.Port;
                forwarding.format= item.Format;
                forwarding.active = item.Active;
                forwarding.result = PortResult.AlreadySet;
                result.Add(forwarding);
            }
            return result;
        }

        /// <summary>
        /// Checks in this order, and the first failure sets result and returns: null request (a new
        /// object with UnknownError), control number, UDP info, allowed format, valid IP, port
        /// range, clash with the local receive port, and an existing entry. On success the request
        /// is saved through UDPConfig and stored in forwardDict. The socket is opened at once only
        /// if this sim is running.
        /// </summary>
        public static UDPForwarding AddForwarding(int controlNum, Sim_ID simID, UDPForwarding forwarding)
        {
            if (forwarding == null)
            {
                forwarding = new UDPForwarding();
                forwarding.result = PortResult.UnknownError;
                return forwarding;
            }
            if (!GlobalData.CompareIdentifyer(controlNum))
            {
                forwarding.result = PortResult.AccessDenied;
                return forwarding;
            }
            UDPInfo udpInfo = GlobalData.GetUDPinfo(simID);
            if (udpInfo == null)
            {
                forwarding.result = PortResult.NotUsingUDP;
                return forwarding;
            }
            if (!udpInfo.forwardDataFormat.Contains(forwarding.format))
            {
                forwarding.result = PortResult.InvalidFormat;
                return forwarding;
            }
            // The key is created before the IP and port are checked, so a request that fails later
            // can still leave an empty list for the sim.
            if (!forwardDict.ContainsKey(simID))
            {
                forwardDict.Add(simID, new List<EndPoint>());
            }
            var ip = Network.GetValid_IP(forwarding.IP_Str);
            if (ip == null)
            {
                forwarding.result = PortResult.InvalidIP;
                return forwarding;
            }
            if (forwarding.port < Network.simPortRange.Min || forwarding.port > Network.simPortRange.Max)
            {
                forwarding.result = PortResult.OutOfRange;
                return forwarding;
            }
            if(ip.ToString() == Network.localIP_Str || ip.ToString() == "127.0.0.1")
            {
                if(udpInfo.UDP_Port == forwarding.port)
                {
                    forwarding.result = PortResult.UsedForReceiving;
                    return forwarding;
                }
            }
            // Every accepted forwarding is stored as active, whatever the request said.
            if(!forwarding.active)
            {
                forwarding.active = true;
            }
            if (!forwardDict.ContainsKey(simID))
            {
                forwardDict.Add(simID, new List<EndPoint>());
            }
            // Entries match on address and port only. A match with the same format and active
            // state gives AlreadySet; a match with a different format gives UsedForForwarding, so
            // changing the format means removing the entry and adding it again.
            foreach (var item in forwardDict[simID])
            {
                if (ip.ToString() == item.IpEndPoint.Address.ToString()
                    && forwarding.port == item.IpEndPoint.Port)
                {
                    if(forwarding.active == item.Active
                        && forwarding.format == item.Format)
                    {
                        forwarding.result = PortResult.AlreadySet;
                        return forwarding;
                    }
                    forwarding.result = PortResult.UsedForForwarding;
                    return forwarding;
                }
            }
            UDPConfig.AddSimUDPForward(controlNum, simID, forwarding);
            EndPoint endPoint= new EndPoint();
            endPoint.IpEndPoint = new IPEndPoint(ip, forwarding.port);
            endPoint.Format = forwarding.format;
            endPoint.Active = forwarding.active;
            forwardDict[simID].Add(endPoint);
            // Endpoints of sims that are not running get their sockets later, when Create_Sockets
            // runs for that sim.
            if (forwarding.active && GlobalData.SimRunning == simID)
            {
                Forward.Socket_Add(endPoint, udpInfo);
            }

            forwarding.result = PortResult.Success;
            return forwarding;
        }

        /// <summary>
        /// Checks run in the same order as AddForwarding but without the format and port checks,
        /// and entries match on address and port only. A matched entry that is active for the
        /// running sim has its socket closed: from the raw list if its format equals the receive
        /// format, otherwise from the converting list. Success means an entry was removed.
        /// AlreadySet means the sim has no key or no entry matched.
        /// </summary>
        public static UDPForwarding RemoveForwarding(int controlNum, Sim_ID simID, UDPForwarding forwarding)
        {
            if (forwarding == null)
            {
                forwarding = new UDPForwarding();
                forwarding.result = PortResult.UnknownError;
                return forwarding;
            }
            if (!GlobalData.CompareIdentifyer(controlNum))
            {
                forwarding.result = PortResult.AccessDenied;
                return forwarding;
            }
            UDPInfo udpInfo = GlobalData.GetUDPinfo(simID);
            if (udpInfo == null)
            {
                forwarding.result = PortResult.NotUsingUDP;
                return forwarding;
            }
            if (!forwardDict.ContainsKey(simID))
            {
                forwarding.result = PortResult.AlreadySet;
                return forwarding;
            }
            var ip = Network.GetValid_IP(forwarding.IP_Str);
            if (ip == null)
            {
                forwarding.result = PortResult.InvalidIP;
                return forwarding;
            }
            foreach (var item in forwardDict[simID])
            {
                if (ip.ToString() == item.IpEndPoint.Address.ToString()
                    && forwarding.port == item.IpEndPoint.Port)
                {
                    ErrorInformer.AddMessageWithTrace("Found Forwarding " + forwarding.IP_Str + ":" + forwarding.port, "Forward line 337");
                    if (item.Active && GlobalData.SimRunning == simID)
                    {
                        if(item.Format == udpInfo.receiveDataFormat)
                        {                          
                            Close_Sockets(item.IpEndPoint);
                        }
                        else
                        {
                            Close_Converting_Sockets(item.IpEndPoint);
                        }
                    }
                    // The method returns straight after Remove, so the foreach never advances over
                    // the changed list.
                    forwardDict[simID].Remove(item);
                    ErrorInformer.AddMessageWithTrace("Removed Endpoint " + item.IpEndPoint.Address?.ToString() + ":" + item.IpEndPoint.Port, "Forward line 360");
                    UDPConfig.RemoveSimUDPForward(controlNum, simID, forwarding);
                    forwarding.result = PortResult.Success;
                    return forwarding;
                }
            }
            forwarding.result = PortResult.AlreadySet;
            return forwarding;
        }

        /// <summary>
        /// Called once per received frame. The lock is the one the worker takes to swap writeIdx,
        /// so a frame cannot land in a buffer while it is being switched to reading. The array is
        /// stored by reference, not copied.
        /// </summary>
        public static void AddDataPackage(byte[] Frame)
        {
            if (isForwarding || isConvertedForwarding)
            {
                lock (forwardBufferLock)
                {
                    forwardBuffers[writeIdx].Add(Frame);
                }
            }
        }

        /// <summary>
        /// Replaces the lists with new instances instead of clearing them in place.
        /// </summary>
        private static void ClearData()
        {
            forwardBuffers[0] = new List<byte[]>();
            forwardBuffers[1] = new List<byte[]>();
            outStandingForwardBuffers = new List<byte[]>();
            outStandingConvertingBuffers = new List<byte[]>();
        }

        /// <summary>
        /// RunWorkerAsync is only called when the worker is idle, because BackgroundWorker throws
        /// InvalidOperationException if it is started while busy.
        /// </summary>
        private static void StartBkgdWorker()
        {
            stopBkgdWorker = false;
            if (!bkgrdWorkerForward.IsBusy)
            {
                bkgrdWorkerForward.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs only when the running sim has a key in forwardDict. The loop ends when cancellation
        /// is requested, when both forwarding flags are false, or when the running sim changes. In
        /// those cases stopBkgdWorker is set so the worker is not started again. Each pass retries
        /// the raw backlog, then the converted backlog, and swaps buffers only when both backlogs
        /// are empty. New frames therefore wait in the write buffer until older ones have gone out.
        /// </summary>
        private static void bkgrdWorkerForward_DoWork(object sender, DoWorkEventArgs e)
        {
            simTickUtil.NewTickSleep();
            Sim_ID runningSim = GlobalData.SimRunning;
            if(!forwardDict.ContainsKey(runningSim))
            {
                runningSim = Sim_ID.None;
            }
            if (runningSim == Sim_ID.None)
            {
                stopBkgdWorker = true;
                return;
            }
            stopBkgdWorker = false;
            while (!bkgrdWorkerForward.CancellationPending)
            {
                simTickUtil2.NewTickSleep();
                if (!isForwarding && !isConvertedForwarding)
                {
                    stopBkgdWorker = true;
                    return;
                }
                if(runningSim != GlobalData.SimRunning)
                {
                    stopBkgdWorker = true;
                    return;
                }
                if(outStandingForwardBuffers.Count > 0)
                {
                    // removeIndex counts the leading frames that were sent. For example, with 5
                    // frames where the third fails, removeIndex is 2: frames 0–1 are removed and
                    // frames 2–4 wait for the next pass.
                    int removeIndex = 0;
                    for (int i = 0; i < outStandingForwardBuffers.Count; i++)
                    {
                        if (!Send_Packet(outStandingForwardBuffers[i]))
                        {
                            break;
                        }
                        removeIndex = i + 1;
                    }
                    if (removeIndex < outStandingForwardBuffers.Count)
                    {
                        outStandingForwardBuffers.RemoveRange(0, removeIndex);
                    }
                    else
                    {
                        outStandingForwardBuffers.Clear();
                    }
                }
                if (outStandingConvertingBuffers.Count > 0)
                {
                    int removeIndex = 0;
                    for (int i = 0; i < outStandingConvertingBuffers.Count; i++)
                    {
                        if (!Send_Converted_Packet(outStandingConvertingBuffers[i], runningSim))
                        {
                            break;
                        }
                        removeIndex = i + 1;
                    }
                    if (removeIndex < outStandingConvertingBuffers.Count)
                    {
                        outStandingConvertingBuffers.RemoveRange(0, removeIndex);
                    }
                    else
                    {
                        outStandingConvertingBuffers.Clear();
                    }
                }
                if (outStandingForwardBuffers.Count <= 0
                    && outStandingConvertingBuffers.Count <= 0
                    && forwardBuffers[writeIdx].Count > 0)
                {
                    int readIdx;
                    // After the swap, AddDataPackage writes to the other buffer, so readIdx can be
                    // iterated outside the lock.
                    lock (forwardBufferLock)
                    {
                        readIdx = writeIdx;
                        if (writeIdx == 0)
                        {
                            writeIdx = 1;
                        }
                        else
                        {
                            writeIdx = 0;
                        }
                    }
                    // Once a send on a path fails, every later frame in this batch goes to that
                    // path's backlog without a try, so the order is kept; each path tracks this on
                    // its own.
                    var forwardPackageMissed = false;
                    var convertedPackageMissed = false;
                    for (int i = 0; i < forwardBuffers[readIdx].Count; i++)
                    {
                        var frame = forwardBuffers[readIdx][i];
                        if (frame == null)
                        {
                            Thread.Sleep(1);
                            frame = forwardBuffers[readIdx][i];
                        }
                        if (isForwarding)
                        {
                            if (forwardPackageMissed)
                            {
                                outStandingForwardBuffers.Add(frame);
                            }
                            else
                            {
                                if (!Send_Packet(frame))
                                {
                                    outStandingForwardBuffers.Add(frame);
                                    forwardPackageMissed = true;
                                }
                            }
                        }
                        if (isConvertedForwarding)
                        {
                            if (convertedPackageMissed)
                            {
                                outStandingConvertingBuffers.Add(frame);
                            }
                            else
                            {
                                if (!Send_Converted_Packet(frame, runningSim))
                                {
                                    outStandingConvertingBuffers.Add(frame);
                                    convertedPackageMissed = true;
                                }
                            }
                        }
                    }
                    // The buffer is cleared after reading so it can be used again as the write
                    // buffer after the next swap.
                    forwardBuffers[readIdx].Clear();
                }
            }
        }

        /// <summary>
        /// Started again after every run unless a stop was requested; in practice this makes the
        /// worker loop until Stop is called or there is nothing left to forward.
        /// </summary>
        private static void bkgrdWorkerForward_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!stopBkgdWorker)
            {
                bkgrdWorkerForward.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Returns false only while ModifySockEPs is raised. Errors from a single socket are caught
        /// so the other endpoints still get the frame, and the call still returns true.
        /// </summary>
        private static bool Send_Packet(byte[] data)
        {
            if (!ModifySockEPs)
            {
                foreach (var sockEP in sockEPs)
                {
                    try
                    {
                        sockEP.sock.SendTo(data, sockEP.IpEndPoint);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false only while ModifyConvertingSockEPs is raised. For F1_2022, F1_2021 and
        /// F1_2020 the matching cast converts the frame and sends it to convertingSockEPs; for
        /// other sims no call is made and the method returns true.
        /// </summary>
        private static bool Send_Converted_Packet(byte[] data, Sim_ID SimID)
        {          
            if (!ModifyConvertingSockEPs)
            {
                if (SimID == Sim_ID.F1_2022)
                {
                    F12022LegacyCast.F12022_to_Universal(data, convertingSockEPs);
                }
                else if (SimID == Sim_ID.F1_2021)
                {
                    F12021LegacyCast.F12021_to_Universal(data, convertingSockEPs);
                }
                else if (SimID == Sim_ID.F1_2020)
                {
                    F12020LegacyCast.F12020_to_Universal(data, convertingSockEPs);
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds one socket per stored endpoint of the running sim; Socket_Add skips inactive ones.
        /// If the running sim has no UDP info, no sockets are opened after the optional close.
        /// </summary>
        private static void Create_Sockets(bool Clear)
        {
            if (Clear)
            {
                Close_Sockets();
                Close_Converting_Sockets();
            }
            Sim_ID runningSim = GlobalData.SimRunning;
            UDPInfo udpInfoRecv = GlobalData.GetUDPinfo(runningSim);
            if(udpInfoRecv == null)
            {
                return;
            }
            if (forwardDict.ContainsKey(runningSim))
            {               
                    foreach (var item in forwardDict[runningSim])
                    {
                        Socket_Add(item, udpInfoRecv);
                    }               
            }         
        }

        /// <summary>
        /// Chooses the socket list. An endpoint whose format is set and differs from the receive
        /// format goes to the converting list if forwardDataFormat allows that format, and is
        /// refused otherwise. An endpoint with an empty or null format, or the receive format, goes
        /// to the raw list.
        /// </summary>
        private static bool Socket_Add(EndPoint EP, UDPInfo udpInfo)
        {
            bool result = false;
            if (!EP.Active)
            {
                return result;
            }
            if (udpInfo == null)
            {
                return result;
            }
            if (EP.Format != ""
                && EP.Format != null
                && udpInfo.forwardDataFormat != null
                && udpInfo.receiveDataFormat != null
                && EP.Format != udpInfo.receiveDataFormat)
            {
                if (udpInfo.forwardDataFormat.Contains(EP.Format))
                {
                    return Converted_Socket_Add(EP);
                }
                return result;
            }
            
            return Socket_Add(EP);
        }

        /// <summary>
        /// Refuses an address and port already in sockEPs and returns false. The socket's address
        /// family follows the endpoint, so IPv4 and IPv6 targets both work. ModifySockEPs is raised
        /// only after the duplicate check, so that early return leaves it false.
        /// </summary>
        private static bool Socket_Add(EndPoint EP)
        {
            bool result = false;
            IPEndPoint ep = EP.IpEndPoint;
                   
            try
            {
                foreach (var item in sockEPs)
                {
                    if (item.IpEndPoint.Port == ep.Port
                        && item.IpEndPoint.Address.ToString() == ep.Address.ToString())
                    {
                        return result;
                    }
                }
                    ModifySockEPs = true;
                    var sockEP = new SockEndPoint();
                    sockEP.sock = new Socket(ep.Address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                    sockEP.IpEndPoint = ep;
                    sockEP.Format = EP.Format;

                    sockEPs.Add(sockEP);
                    isForwarding = true;
                    StartBkgdWorker();
                    result = true;            
            }
            catch
            {
                result = false;
            }
            ModifySockEPs = false;
            return (result);
        }

        /// <summary>
        /// Checks both lists, so one address and port never receives both raw and converted data.
        /// </summary>
        private static bool Converted_Socket_Add(EndPoint EP)
        {
            bool result = false;
            var ep = EP.IpEndPoint;
            try
            {
                foreach (var item in convertingSockEPs)
                {
                    if (item.IpEndPoint.Port == ep.Port
                        && item.IpEndPoint.Address.ToString() == ep.Address.ToString())
                    {
                        return result;
                    }
                }
                foreach (var item in sockEPs)
                {
                    if (item.IpEndPoint.Port == ep.Port
                        && item.IpEndPoint.Address.ToString() == ep.Address.ToString())
                    {
                        return result;
                    }
                }              
                ModifyConvertingSockEPs = true;
                var sockEP = new SockEndPoint();
                sockEP.sock = new Socket(ep.Address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                sockEP.IpEndPoint = ep;
                sockEP.Format = EP.Format;

                convertingSockEPs.Add(sockEP);
                isConvertedForwarding = true;
                StartBkgdWorker();
                result = true;
            }
            catch
            {
                result = false;
            }
            ModifyConvertingSockEPs = false;
            return (result);
        }

        private static void CloseAllSockets()
        {
            Close_Sockets();
            Close_Converting_Sockets();
        }

        /// <summary>
        /// With no argument, closes every raw socket; with an endpoint, closes only the first
        /// match. A socket whose Close throws is not added to removeEPs and stays in the list.
        /// Entries are removed after the loop because the list cannot change during foreach.
        /// isForwarding is then recomputed from what remains.
        /// </summary>
        private static void Close_Sockets(IPEndPoint IpEP = null)
        {         
            ModifySockEPs = true;
            List<SockEndPoint> removeEPs = new List<SockEndPoint>();


            foreach (var item in sockEPs)
            {
                try
                {
                    if (IpEP != null)
                    {
                        if (item.IpEndPoint.Address.ToString() == IpEP.Address.ToString()
                            && item.IpEndPoint.Port == IpEP.Port)
                        {
                            item.sock.Close();
                            removeEPs.Add(item);
                            break;
                        }
                    }
                    else
                    {
                        item.sock.Close();
                        removeEPs.Add(item);
                    }
                }
                catch
                {
                }
            }
            foreach (var item in removeEPs)
            {
                sockEPs.Remove(item);
            }

            
            if (sockEPs.Count == 0)
            {
                isForwarding = false;
            }
            else
            {
                isForwarding = true;
            }
            ModifySockEPs = false;
        }

        /// <summary>
        /// Same rules as Close_Sockets, applied to convertingSockEPs and isConvertedForwarding.
        /// </summary>
        private static void Close_Converting_Sockets(IPEndPoint IpEP = null)
        {
            ModifyConvertingSockEPs = true;
            List<SockEndPoint> removeEPs = new List<SockEndPoint>();

            foreach (var item in convertingSockEPs)
            {
                try
                {
                    if (IpEP != null)
                    {
                        if (item.IpEndPoint.Address.ToString() == IpEP.Address.ToString()
                            && item.IpEndPoint.Port == IpEP.Port)
                        {
                            item.sock.Close();
                            removeEPs.Add(item);
                            break;
                        }
                    }
                    else
                    {
                        item.sock.Close();
                        removeEPs.Add(item);
                    }
                }
                catch
                {
                }
            }
            foreach (var item in removeEPs)
            {
                convertingSockEPs.Remove(item);
            }
            
            if (convertingSockEPs.Count == 0)
            {
                isConvertedForwarding = false;
            }
            else
            {
                isConvertedForwarding = true;
            }
            ModifyConvertingSockEPs = false;
        }
    }
}
