// ACC broadcasting protocol (the SDK Kunos ships with Assetto Corsa Competizione), written from its readers in ACC
using System;
using System.IO;
using System.Text;

namespace ksBroadcastingNetwork
{
    /// <summary>
    /// The client's side of the connection: registers as a broadcasting application, keeps the connection id the
    /// game answers and asks for the entry list and the track data; the data itself is read by
    /// BroadcastingNetworkProtocolProcessing from the buffers the client keeps.
    /// </summary>
    public class BroadcastingNetworkProtocol
    {
        /// <summary>
        /// Sent as a single byte after the registration command byte, so only values up to 255
        /// survive the cast in RequestConnection.
        /// </summary>
        public const int BROADCASTING_PROTOCOL_VERSION = 4;
        public const byte REGISTER_COMMAND_APPLICATION = 1;
        public const byte UNREGISTER_COMMAND_APPLICATION = 9;
        public const byte REQUEST_ENTRY_LIST = 10;
        public const byte REQUEST_TRACK_DATA = 11;
        /// <summary>
        /// Shares the value 1 with REGISTER_COMMAND_APPLICATION, but it is the first byte of an
        /// incoming message and is checked only by ProcessMessage.
        /// </summary>
        public const byte REGISTRATION_RESULT = 1;

        private readonly string connectionIdentifier;
        private readonly Action<byte[]> send;
        /// <summary>
        /// Stays -1 until a registration result is read, so a request sent before that carries -1
        /// as its id.
        /// </summary>
        public int ConnectionId { get; private set; } = -1;
        /// <summary>
        /// Counts entry list requests since the last Clear, including the one ProcessMessage sends
        /// after a successful registration.
        /// </summary>
        public int countEntrylistRequest;

        public BroadcastingNetworkProtocol(string connectionIdentifier, Action<byte[]> sendMessageDelegate)
        {
            this.connectionIdentifier = connectionIdentifier;
            send = sendMessageDelegate;
        }

        /// <summary>
        /// Any message whose first byte is not a registration result is left unread. The id is
        /// stored even when the game refuses the connection, and only on success are the entry list
        /// and then the track data requested.
        /// </summary>
        public void ProcessMessage(BinaryReader br)
        {
            if (br.ReadByte() != REGISTRATION_RESULT) return;
            ConnectionId = br.ReadInt32();
            bool connectionSuccess = br.ReadByte() > 0;
            if (!connectionSuccess) return;
            RequestEntryList();
            RequestTrackData();
        }

        /// <summary>
        /// Layout: command byte, version byte, name and password strings, the update interval as a
        /// 4-byte int, then the command password string.
        /// </summary>
        public void RequestConnection(string displayName, string connectionPassword, int msRealtimeUpdateInterval, string commandPassword)
        {
            using (var ms = new MemoryStream())
            using (var br = new BinaryWriter(ms))
            {
                br.Write(REGISTER_COMMAND_APPLICATION);
                br.Write((byte)BROADCASTING_PROTOCOL_VERSION);
                WriteString(br, displayName);
                WriteString(br, connectionPassword);
                br.Write(msRealtimeUpdateInterval);
                WriteString(br, commandPassword);
                send(ms.ToArray());
            }
        }

        public void Disconnect()
        {
            SendWithConnectionId(UNREGISTER_COMMAND_APPLICATION);
        }

        public void RequestEntryList()
        {
            countEntrylistRequest++;
            SendWithConnectionId(REQUEST_ENTRY_LIST);
        }

        public void RequestTrackData()
        {
            SendWithConnectionId(REQUEST_TRACK_DATA);
        }

        public void Clear(bool overrideOnReset = false)
        {
            countEntrylistRequest = 0;
        }

        /// <summary>
        /// Each message is five bytes: the type, then ConnectionId as a little-endian int32, as
        /// BinaryWriter writes it.
        /// </summary>
        private void SendWithConnectionId(byte messageType)
        {
            using (var ms = new MemoryStream())
            using (var br = new BinaryWriter(ms))
            {
                br.Write(messageType);
                br.Write(ConnectionId);
                send(ms.ToArray());
            }
        }

        /// <summary>
        /// The ushort prefix counts UTF-8 bytes, not characters: "é" writes 2 as its length. A null
        /// string is written as length 0.
        /// </summary>
        internal static void WriteString(BinaryWriter bw, string s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s ?? "");
            bw.Write((ushort)bytes.Length);
            bw.Write(bytes);
        }

        /// <summary>
        /// ReadBytes returns fewer bytes instead of throwing when the buffer ends early, so a short
        /// buffer yields a shortened string.
        /// </summary>
        internal static string ReadString(BinaryReader br)
        {
            ushort length = br.ReadUInt16();
            return Encoding.UTF8.GetString(br.ReadBytes(length));
        }
    }
}
