using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Utils;
// ReSharper disable UnusedMember.Local
// ReSharper disable UnusedMember.Global
#pragma warning disable 414

namespace Race_Hub_Scripts.Services.SimData.SimClasses.AC.Udp
{
    public class ACUdpHandler
    {
        private UdpClient _udpClient;
        private IPEndPoint _remoteEp;
        /// <summary>
        /// Created once per handler and never replaced. After StopListening cancels it, any thread
        /// started later leaves its loop at the first condition check.
        /// </summary>
        private CancellationTokenSource _cts = new();
        private CancellationToken _cancellationToken;
        
        public bool SetupComplete { get; private set; }
        public bool IsListening => _thread is { IsAlive: true };
        
        private Thread _thread;
        private ACUdpCarInfo _carInfo;

        public unsafe bool TrySetup()
        {
            // Returns early after a completed setup so that repeated calls do not open a second
            // client.
            if (SetupComplete) return true;
            
            try
            {
                _udpClient = new UdpClient();
                // Connect on a UdpClient only sets the default remote endpoint, so the later Send
                // calls need no address.
                _udpClient.Connect("127.0.0.1", 9996);
                ErrorInformer.AddMessage($"AC UDP client connected to 127.0.0.1:9996");

                var handshake = new ACUdpHandshaker() { Identifier = 1, Version = 1, OperationId = 0 };
                var handshakeBuffer = StructUtil.Serialize(handshake);

                // sizeof gives the unmanaged size of the struct, which is why the method is
                // unsafe; exactly that many serialized bytes are sent.
                _udpClient.Send(handshakeBuffer, sizeof(ACUdpHandshaker));
                ErrorInformer.AddMessage($"AC UDP sent handshaker");

                // Wait for a response and  deserialize it
                IPAddress groupAddress = IPAddress.Parse("127.0.0.1");
                _remoteEp = new IPEndPoint(groupAddress, 9996);
                // Receive blocks until a datagram arrives, and no receive timeout is set here, so
                // TrySetup waits until the response comes.
                var responseBuffer = _udpClient.Receive(ref _remoteEp);
                var responseData = StructUtil.Deserialize<ACUdpHandshakerResponse>(responseBuffer);
                ErrorInformer.AddMessage($"AC UDP received handshaker response: {responseData.Identifier}");

                // subscribe for car info updates by setting operationId to 1
                handshake.OperationId = 1;
                // Reuses the same struct for the second message, with OperationId 1 and the
                // identifier echoed from the response.
                handshake.Identifier = responseData.Identifier;
                handshakeBuffer = StructUtil.Serialize(handshake);
                _udpClient.Send(handshakeBuffer, sizeof(ACUdpHandshaker));
            }
            catch (Exception ex)
            {
                ErrorInformer.AddMessage($"AC UDP failed to subscribe to RT car info data | {ex.GetType()}");
                return false;
            }
            ErrorInformer.AddMessage($"AC UDP subscribed to RT car info data");
            // Set only after both sends succeed. After an exception it stays false, so the next
            // call retries with a new client.
            SetupComplete = true;
            return true;
        }

        public void StartListening()
        {
            _thread = new Thread(SetupForListening);
            _thread.Start();
        }

        private void SetupForListening()
        {
            try
            {
                if (_udpClient.Client is not null)
                {
                    if (!_udpClient.Client.Connected)
                    {
                        return;
                    }
                }
                
                _cancellationToken = _cts.Token;
                // The conditions are checked only after Receive returns. A Receive that is blocked
                // ends when StopListening disposes the client, and the resulting socket or
                // disposal exception is caught below.
                while (_udpClient.Client is { Connected: true } && !_cancellationToken.IsCancellationRequested && ServicesAndManagers.DebugManager.IsPlaying)
                {
                    IPEndPoint remoteEp = null;
                    var buffer = _udpClient.Receive(ref remoteEp);
                    ParseCarInfoBuffer(buffer);
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
                var _ = _cts.IsCancellationRequested;
            }
            catch (Exception ex)
            {
                GlobalSimData.AddException(ex);
            }
        }

        private void ParseCarInfoBuffer(byte[] buffer)
        {
            if (buffer == null) return;
            
            StructUtil.Deserialize(buffer, ref _carInfo);
            
            // Any datagram whose identifier is not 'a' is ignored after it has been deserialized
            // into _carInfo.
            if(_carInfo.Identifier != 'a') return;
            
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active,_carInfo.IsAbsInAction);
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active,_carInfo.IsTcInAction);
        }

        

        public unsafe void StopListening()
        {
            _cts.Cancel();
            if (_udpClient.Client.Connected)
            {
                if (IsListening)
                {
                    var handshakeUnsubscribe = new ACUdpHandshaker () { Identifier = 1, Version = 1, OperationId = 3 };
                    try
                    {
                        _udpClient.Send(StructUtil.Serialize(handshakeUnsubscribe), sizeof(ACUdpHandshaker));
                    }
                    catch (Exception ex)
                    {
                        GlobalSimData.AddException(ex);
                    }
                }
                _udpClient.Dispose();
            }

            if (!_thread.IsAlive) return;
            // Waits at most 1000 ms and only logs if the thread is still running; it does not
            // force the thread to end.
            if (!_thread.Join(1000))
            {
                ErrorInformer.AddMessage($"AC UDP thread did not stop in time");
            }
        }
    }
}
