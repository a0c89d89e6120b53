using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Text;
using static Assets.Race_Hub_Scripts.Services.SimData.GameClasses.F12021UDPFormat;
using static Assets.Race_Hub_Scripts.Services.SimData.GameClasses.F12023UDPFormat;
using static Assets.Race_Hub_Scripts.Services.SimData.SimClasses.F12024UDPFormat;
using Race_Hub_Scripts.Services.Helpers;

namespace Race_Hub_Scripts.Services.SimData.UDP
{
    /// <summary>
    /// Receives simulator UDP packets on a background worker into a two-list buffer that GetData
    /// drains.
    /// </summary>
    public static class Receive
    {
        #region Members

        //0->2 because we can't have 3 BackerGroundworkes running at the same time,
        //it will be a mess, but this is a way to receive multiple streams
        private static List<byte[]>[] receiveBuffers;

        /// <summary>
        /// Always 0 or 1, the slot being filled; the other slot is the one last handed out.
        /// </summary>
        private static int writeIdx; // BkgrDWorker writes here

        private static readonly object bufferLock = new object();

        // The background worker for receiving data
        private static BackgroundWorker bkgrdWorkerReceive;

        private static bool stopBkgdWorker;

        #endregion

        #region Methods

        /// <summary>
        /// Static constructor, is called once before the first instance is made, or before a static member is called
        /// </summary>
        static Receive()
        {
            #region bkgrd worker receive
            //make and setup background receive worker
            bkgrdWorkerReceive = new BackgroundWorker();
            bkgrdWorkerReceive.WorkerSupportsCancellation = true;

            bkgrdWorkerReceive.DoWork += bkgrdWorkerReceive_DoWork;
            bkgrdWorkerReceive.RunWorkerCompleted += bkgrdWorkerReceive_RunWorkerCompleted;
            #endregion

            #region receive buffer

            //receiver
            receiveBuffers = new List<byte[]>[2];
            receiveBuffers[0] = new List<byte[]>();
            receiveBuffers[1] = new List<byte[]>();

            #endregion
        }

        public static void Initialize()
        {
            ClearData();
        }

        private static void ClearData()
        {
            // writeIdx is left as is; both slots simply start empty.
            receiveBuffers[0] = new List<byte[]>();
            receiveBuffers[1] = new List<byte[]>();
        }

        /// <summary>
        /// Starts the background worker when it is not busy already
        /// </summary>
        public static void Start()
        {
            ClearData();

            stopBkgdWorker = false;

            // If the worker is still finishing after Stop, it is not started here. The cleared
            // flag instead makes RunWorkerCompleted restart it.
            if (!bkgrdWorkerReceive.IsBusy)
            {
                bkgrdWorkerReceive.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Stop the background worker
        /// </summary>
        public static void Stop()
        {
            stopBkgdWorker = true;
            bkgrdWorkerReceive.CancelAsync();
        }

        /// <summary>
        /// When data is available outside of this class it can retrieve the data through this method
        /// </summary>
        /// <returns>The data retrieved from the game</returns>
        public static List<byte[]> GetData()
        {
            // Double buffering: the worker keeps appending to one list while the caller takes the
            // other. Swapping under the same lock used by AddData and the receive loop means no
            // packet lands in a list after it is handed out. The caller owns the returned list,
            // because its slot is replaced with a fresh one. It returns null, not an empty list,
            // when nothing is waiting.
            lock (bufferLock)
            {
            //first check if there is available data
            if (receiveBuffers[writeIdx].Count > 0)
            {
                //to let other methods know which buffer we have read
                int readIdx = writeIdx;

                //TOGGLE R/W to the buffers, so that we do not waste time
                if (writeIdx == 0)
                {
                    writeIdx = 1;
                }
                else
                {
                    writeIdx = 0;
                }

                //save the receive data
                List<byte[]> returnData = receiveBuffers[readIdx];

                //make an empty list for the new readbuffer and thus emptying the block of data stored
                receiveBuffers[readIdx] = new List<byte[]>();

                return returnData;
            }
            else
            {
                return null;
            }
            }
        }

        public static int GetReceiveCount()
        {
            // Counts only packets in the current write buffer, not ones already returned by
            // GetData.
            return receiveBuffers[writeIdx].Count;
        }

        public static void AddData(byte[] data)
        {
               // Takes the same lock as the receive loop, so injected packets interleave with
               // received ones in arrival order.
               lock (bufferLock) receiveBuffers[writeIdx].Add(data);
        }


        /// <summary>
        /// The actual worker to receive the data, being run on its own thread
        /// </summary>
        /// <param name="sender">UNUSED</param>
        /// <param name="e">UNUSED</param>
        private static void bkgrdWorkerReceive_DoWork(object sender, DoWorkEventArgs e)
        {
            // Returning with the flag set stops the worker instead of respawning it.
            UDPInfo udpInfo = GlobalData.GetUDPinfo(GlobalData.SimRunning); 
            
            //if it is an unknown/unhandled game, end this stuff
            if (udpInfo == null)
            {
                stopBkgdWorker = true;
                return;
            }
        
            // PMR is exempt from the simulator port range check.
            if (GlobalData.SimRunning != Sim_ID.PMR)
            {
                //if the UDP port is a value out of the simulator range, we return early
                if (udpInfo.UDP_Port < Network.simPortRange.Min || udpInfo.UDP_Port > Network.simPortRange.Max)
                {
                    GlobalData.SetConnectionState(ConnectionState.PortOutOfRange);
                    stopBkgdWorker = true;
                    return;
                }
            }

            //We are now initializing , this takes a few seconds
            GlobalData.SetConnectionState(ConnectionState.Initializing);

            //reset this so we can make a connection
            stopBkgdWorker = false;
            
            //create connection with the game
            UdpClient udpClient;
            IPEndPoint ip;

            try
            {
                if (GlobalData.SimRunning == Sim_ID.PMR)
                {
                    udpClient = new UdpClient(AddressFamily.InterNetwork);
                    // ReuseAddress must be set before Bind so other sockets can bind the same
                    // multicast port.
                    udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, udpInfo.UDP_Port));
                    // The PMR socket joins this multicast group on the sim port instead of
                    // listening on loopback.
                    IPAddress multiCastAddress = IPAddress.Parse("224.0.0.150");
                    udpClient.JoinMulticastGroup(multiCastAddress);
                    ip = new IPEndPoint(IPAddress.Any, udpInfo.UDP_Port);
                }
                else
                {
                    udpClient = new UdpClient(udpInfo.UDP_Port);
                    // Receive waits at most 200 ms before throwing a timeout SocketException.
                    udpClient.Client.ReceiveTimeout = 200;
                    ip = new IPEndPoint(IPAddress.Parse("127.0.0.1"), udpInfo.UDP_Port);
                }
            }
            catch (SocketException e1)
            {
                // 10048 is the Winsock "address already in use" code.
                if (e1.ErrorCode == 10048)//Address already in use
                {
                    GlobalData.SetConnectionState(ConnectionState.PortUnavailable);
                    ErrorInformer.AddMessageWithTrace("udpInfo: PortUnavailable", udpInfo.UDP_Port.ToString());
                }
                else
                {
                    GlobalData.SetConnectionState(ConnectionState.UnknownError);
                    ErrorInformer.AddMessageWithTrace("udpInfo: UnknownError | " + udpInfo.UDP_Port.ToString());
                }
                
                ErrorInformer.AddException(e1);
                stopBkgdWorker = true;
                return;
            }
            catch (Exception e2)
            {
                GlobalData.SetConnectionState(ConnectionState.UnknownError);
                ErrorInformer.AddMessageWithTrace("udpInfo: UnknownError | " + udpInfo.UDP_Port.ToString());
                ErrorInformer.AddException(e2);
                stopBkgdWorker = true;
                return;
            }

            DateTime successTimeStamp = System.DateTime.Now;
            DateTime errorTimeStamp = System.DateTime.Now;

            bool connectionEstablished = false;
            bool unhandledError = false;

            while (!bkgrdWorkerReceive.CancellationPending)
            {
                try
                {
                    // Receive is only called when bytes are waiting, so the loop never blocks and
                    // CancellationPending is checked about every 2 ms.
                    if (udpClient.Available > 0)
                    {
                        byte[] data = udpClient.Receive(ref ip);

                        Forward.AddDataPackage(data);

                        #region When connection is in paused state

                        //this goes before connectionEstablished setting so to catch next packages
                        if (GlobalData.ConnectionInfo == ConnectionState.Paused)
                        {

                            /*Handle Event - Skip logic */
                            if ( GlobalData.SimRunning == Sim_ID.F1_2025 ||
                                GlobalData.SimRunning == Sim_ID.F1_2024 || 
                                GlobalData.SimRunning == Sim_ID.F1_2023 )
                            {
                                EventData23 eventData;
                                PacketHeader24 curPacketHeader = ByteCaster.GetStructure<PacketHeader24>(data);
                                // An F1 2023, 2024 or 2025 session accepts packet formats 2023 to
                                // 2026, all read with the 2024 header layout.
                                if (curPacketHeader.m_packetFormat == 2026 ||
                                    curPacketHeader.m_packetFormat == 2025 ||
                                    curPacketHeader.m_packetFormat == 2024 ||
                                    curPacketHeader.m_packetFormat == 2023)
                                {
                                    if (curPacketHeader.m_packetId == PacketType24.Event)
                                    {
                                        eventData = ByteCaster.GetStructure<EventData23>(data);
                                        if (Encoding.UTF8.GetString(eventData.m_eventStringCode) == "BUTN")
                                        {
                                            // Button events received while Paused are dropped
                                            // before the buffer add and the success timestamp, so
                                            // they never bring the state out of Paused. They have
                                            // already been passed to Forward above.
                                            continue;
                                        }
                                    }
                                }
                            }
                            else if (GlobalData.SimRunning == Sim_ID.F1_2022 ||
                                     GlobalData.SimRunning == Sim_ID.F1_2021)
                            {
                                EventData eventData;
                                PacketHeader curPacketHeader = ByteCaster.GetStructure<PacketHeader>(data);
                                if (curPacketHeader.m_packetFormat == 2022 ||
                                    curPacketHeader.m_packetFormat == 2021)
                                {
                                    if (curPacketHeader.m_packetId == PacketType.Event)
                                    {
                                        eventData = ByteCaster.GetStructure<EventData>(data);
                                        if (Encoding.UTF8.GetString(eventData.m_eventStringCode) == "BUTN")
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        /*********add package*************/
                        lock (bufferLock) receiveBuffers[writeIdx].Add(data);

                        //Always note as successful data retrieval, either from main or extra PORT
                        successTimeStamp = System.DateTime.Now;

                        // For WF_2 and PMR, a stored packet does not set Connected here.
                        if(GlobalData.SimRunning != Sim_ID.WF_2 && GlobalData.SimRunning != Sim_ID.PMR)
                        {
                            GlobalData.SetConnectionState(ConnectionState.Connected);
                        }

                        if (!connectionEstablished)
                        {
                            connectionEstablished = true;
                        }
                    }
                    else
                    {
                        Thread.Sleep(2);
                        // Refreshed on every idle pass, so errorTimeOut only expires after that
                        // long of unbroken exceptions.
                        errorTimeStamp = System.DateTime.Now;
                        //Check for Paused state
                        if (connectionEstablished)
                        {
                            if (GlobalData.ConnectionInfo != ConnectionState.Paused)
                            {
                                // Paused is only set once at least one packet has arrived, and
                                // only after pauseTimeOut has passed since the last stored packet.
                                if (DateTime.Now - successTimeStamp > GlobalData.pauseTimeOut)
                                {
                                    GlobalData.SetConnectionState(ConnectionState.Paused);
                                }
                            }
                        }
                    }
                }
                catch (SocketException e3)
                {
                    // 10060 is the Winsock timeout code from the 200 ms ReceiveTimeout. It counts
                    // as idle, not as an error, and only checks for Paused.
                    if (e3.ErrorCode == 10060) //Received no data after waiting
                    {
                        Thread.Sleep(15);
                        errorTimeStamp = System.DateTime.Now;
                        //Check for Paused state
                        if (connectionEstablished)
                        {
                            if (GlobalData.ConnectionInfo != ConnectionState.Paused)
                            {
                                if (DateTime.Now - successTimeStamp > GlobalData.pauseTimeOut)
                                {
                                    GlobalData.SetConnectionState(ConnectionState.Paused);
                                }
                            }
                        }
                    }
                    else
                    {
                        //Check for an error timeout
                        if (DateTime.Now - errorTimeStamp > GlobalData.errorTimeOut)
                        {
                            unhandledError = true;
                            break;
                        }
                    }
                }
                catch
                {
                    //Check for an error timeout
                    if (DateTime.Now - errorTimeStamp > GlobalData.errorTimeOut)
                    {
                        unhandledError = true;
                        break;
                    }
                }
            }

            if (udpClient != null)
            {
                udpClient.Close();
            }
            
            // Stop sets the flag, so a cancelled loop ends as Off. A loop left through the error
            // timeout reports UnknownError and sets the flag so it is not respawned.
            if (stopBkgdWorker)
            {
                GlobalData.SetConnectionState(ConnectionState.Off);
            }
            else
            {
                GlobalData.SetConnectionState(ConnectionState.UnknownError);
                if(unhandledError)
                {
                    stopBkgdWorker = true;
                }
            }
        }

        /// <summary>
        /// When the background worker has completed (it does not complete, since it always is running) 
        /// When an error is encountered the workers stops instead of end.
        /// For now we simply respawn when this method is called.
        /// </summary>
        /// <param name="sender">UNUSED</param>
        /// <param name="e">UNUSED</param>
        private static void bkgrdWorkerReceive_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after DoWork returns, including its early returns. The worker restarts unless a
            // stop was flagged, by Stop, an unknown sim, a port out of range, a socket setup
            // failure or the error timeout.
            if (!stopBkgdWorker)
            {
                bkgrdWorkerReceive.RunWorkerAsync();
            }
        }

        #endregion Methods
    }

}
