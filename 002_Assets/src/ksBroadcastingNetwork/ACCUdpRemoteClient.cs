/*
 * Connects a UDP socket to a broadcasting endpoint and sends a connection request through
 * BroadcastingNetworkProtocol. A receive loop, started by the constructor, then handles incoming
 * datagrams. Each datagram is stored in a double-buffered list for pickup through GetUdpData and
 * is also parsed at once by the message handler, which sends its own requests through this socket.
 * Clear resets buffers and handler state at most once every two seconds unless forced, and
 * shutdown sends a disconnect and closes the socket so that the loop ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ksBroadcastingNetwork
{
    public class ACCUdpRemoteClient : IDisposable
    {
        /// <summary>
        /// Static, so all client instances share this lock for buffer access.
        /// </summary>
        private static readonly object customLock = new object();
        public BroadcastingNetworkProtocol MessageHandler { get; }
        public string IpPort { get; }
        public string DisplayName { get; }
        public string ConnectionPassword { get; }
        public string CommandPassword { get; }
        public int MsRealtimeUpdateInterval { get; }
        public DateTime createdAt { get; private set; }
        public DateTime lastClearedAt
        {
            get;private set;
        }

        public DateTime lastReceivedData
        {
            get; private set;
        }

        private UdpClient _client;
        private Task _listenerTask;
        /// <summary>
        /// Incoming datagrams go to the slot at idx_2_write_Sim; GetUdpData hands that slot out and
        /// switches writing to the other one.
        /// </summary>
        List<byte[]>[] ReceiveBuffer_List_Array_Sim;
        private int idx_2_write_Sim;

        private bool isInitialized;

        public ACCUdpRemoteClient(string ip, int port, string displayName, string connectionPassword, string commandPassword, int msRealtimeUpdateInterval)
        {
            IpPort = $"{ip}:{port}";
            // The handler is given Send, so its requests go out over this connected socket.
            MessageHandler = new BroadcastingNetworkProtocol(IpPort, Send);
            _client = new UdpClient();
            _client.Connect(ip, port);

            DisplayName = displayName;
            ConnectionPassword = connectionPassword;
            CommandPassword = commandPassword;
            MsRealtimeUpdateInterval = msRealtimeUpdateInterval;
            createdAt = DateTime.Now;
            lastClearedAt = DateTime.MinValue;
            lastReceivedData = DateTime.MinValue;
            
            // The async method runs synchronously up to its first await, so the buffers exist and
            // the connection request has been sent when the constructor returns.
            _listenerTask = ConnectAndRun();
        }

        private void Send(byte[] payload)
        {
            _client.Send(payload, payload.Length);
        }

        public void Shutdown()
        {
            // Does not wait for the shutdown; the continuation reads any exception.
            ShutdownAsnyc().ContinueWith(t => { if (t.Exception?.InnerExceptions.Any() == true) { } });
        }

        public async Task ShutdownAsnyc()
        {
            // Acts only while the receive loop is still running.
            if (_listenerTask != null && !_listenerTask.IsCompleted)
            {
                // The disconnect is sent first because sending needs _client, which is closed and
                // set to null right after.
                MessageHandler.Disconnect();
                _client.Close();
                // Closing ends the pending receive, and the null _client also ends the loop
                // condition.
                _client = null;
                await _listenerTask;
            }
        }

        public void Clear(bool overrideOnReset = false)
        {
            if (!overrideOnReset)
            {
                // lastClearedAt starts at MinValue, so the first Clear always runs. A second call
                // 1.5 seconds later is ignored unless overrideOnReset is set.
                if ((DateTime.Now - lastClearedAt).TotalSeconds < 2)
                {
                    return;
                }
            }
            
            lock (customLock)
            {
                ReceiveBuffer_List_Array_Sim = new List<byte[]>[2];
                ReceiveBuffer_List_Array_Sim[0] = new List<byte[]>();
                ReceiveBuffer_List_Array_Sim[1] = new List<byte[]>();
                idx_2_write_Sim = 0;
                isInitialized = true;
                MessageHandler.Clear(overrideOnReset);
                lastClearedAt = DateTime.Now;
            }
        }

        public List<byte[]> GetUdpData()
        {
            List<byte[]> udpData = null;
            
            lock (customLock)
            {
                if (isInitialized)
                {
                    udpData = ReceiveBuffer_List_Array_Sim[idx_2_write_Sim];
                    // The slot gets a new empty list, so the receive loop never adds to the list
                    // the caller now holds.
                    ReceiveBuffer_List_Array_Sim[idx_2_write_Sim] = new List<byte[]>();
                    // Flipping the slot means each call returns what arrived since the previous
                    // call; before initialization the method returns null.
                    if (idx_2_write_Sim == 0)
                    {
                        idx_2_write_Sim = 1;
                    }
                    else
                    {
                        idx_2_write_Sim = 0;
                    }
                }
            }
            
            return udpData;
        }

        private async Task ConnectAndRun()
        {
            lock (customLock)
            {
                ReceiveBuffer_List_Array_Sim = new List<byte[]>[2];
                ReceiveBuffer_List_Array_Sim[0] = new List<byte[]>();
                ReceiveBuffer_List_Array_Sim[1] = new List<byte[]>();
                idx_2_write_Sim = 0;
                isInitialized = true;
            }
            MessageHandler.RequestConnection(DisplayName, ConnectionPassword, MsRealtimeUpdateInterval, CommandPassword);
            while (_client != null)
            {
                try
                {
                    UdpReceiveResult res = await _client.ReceiveAsync();
                    // Stamped for every datagram, before it is stored and parsed.
                    lastReceivedData = DateTime.Now;
                    lock (customLock)
                    {
                        ReceiveBuffer_List_Array_Sim[idx_2_write_Sim].Add(res.Buffer);
                    }
                    using (MemoryStream inputStream = new MemoryStream(res.Buffer)) using (BinaryReader binaryReader = new BinaryReader(inputStream))
                    {
                        // The bytes just stored are also parsed now, so buffered data and handler
                        // state come from the same datagrams.
                        MessageHandler.ProcessMessage(binaryReader);
                    }
                }
                catch (ObjectDisposedException)
                {
                    // A disposed socket ends the loop; any other exception is ignored and
                    // receiving continues.
                    break;
                }
                catch (Exception ex)
                {
                }
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated Dispose calls do nothing, and errors while closing the
            // socket are ignored.
            if (!disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        if (_client != null)
                        {
                            _client.Close();
                            _client.Dispose();
                            _client = null;
                        }
                    }
                    catch(Exception ex)
                    {
                        
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
