using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Race_Hub_Scripts.Services.SimData;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// BeamNG.drive over the extended OutGauge UDP of the maker's mod ("racehub_udp" 1.1): with BeamNG the sim that runs,
    /// the receiver listens on the port the program's setting names and the BeamNG reader reads the mod's packets on
    /// 127.0.0.1, finding each corner's values by the wheel's name; packets of another version are not read.
    /// </summary>
    [Collection("GlobalSimData")]
    public class BeamNGReaderTests
    {
        // The reader's own packet struct (private to it), laid out as the mod sends it.
        private static byte[] Packet(byte versionMinor, sbyte gear)
        {
            // The packet struct is private to the reader, so it is reached by reflection. The
            // field names below must match its fields.
            Type type = typeof(BeamNG).GetNestedType("BeamExtented", BindingFlags.NonPublic);
            object data = Activator.CreateInstance(type);
            // GetField without binding flags finds only public instance fields. A renamed field
            // gives null and fails on SetValue.
            void Set(string field, object value) => type.GetField(field).SetValue(data, value);
            Set("appname", "racehub_udp");
            Set("versionMajor", (byte)1);
            Set("versionMinor", versionMinor);
            Set("gear", gear);
            Set("gearString", gear.ToString());
            Set("gearCount", 8);
            Set("rpm", 3000f);
            Set("ospRPM", 6000);
            Set("maxRPM", 7000);
            Set("engineRunning", 1);
            Set("ignitionLevel", 2);
            Set("wheelCount", 4);
            // The wheels are deliberately out of the usual order, so the reader must find each
            // corner by its name, not by its position.
            string[] names = { "RR", "FL", "FR", "RL" };
            var wheelNames = new BeamNG.WheelName[12];
            for (int i = 0; i < names.Length; i++) wheelNames[i].Value = "wheel" + names[i];
            Set("wheelName", wheelNames);
            Set("brakeType", new BeamNG.BrakeType[12]);
            var temps = new float[12];
            // The temperatures follow the name order: RR 400, FL 100, FR 200, RL 300, which are
            // the values asserted below.
            temps[0] = 400; temps[1] = 100; temps[2] = 200; temps[3] = 300;
            Set("brakeSurfaceTemp", temps);
            // Every remaining array is filled with zeros, so no array field is null when
            // marshalled.
            foreach (string f in new[] { "wheelSpeed", "brakeCoreTemp", "brakingTorque", "wheelPressure" }) Set(f, new float[12]);

            // The unmanaged size of the struct is exactly the packet the mod sends; the buffer is
            // freed even if marshalling throws.
            var bytes = new byte[Marshal.SizeOf(type)];
            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                // False, because the fresh buffer holds no earlier struct to clean up.
                Marshal.StructureToPtr(data, ptr, false);
                Marshal.Copy(ptr, bytes, 0, bytes.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return bytes;
        }

        [Fact]
        public void TheReaderReadsTheModsPacketsAndFindsTheCornersByWheelName()
        {
            byte[] packet = Packet(1, 2);
            // Minor version 0 with gear 5 must be ignored, so gear 2 must survive it.
            byte[] otherVersion = Packet(0, 5);

            using var game = UdpGame.Start(Sim_ID.BeamNG, 20900, names => new BeamNG(names));
            game.SendUntil(() => GlobalSimData.GetGear() == 2, packet, otherVersion);
            Thread.Sleep(100); // the packet of the other version, sent last, has been received by now

            Assert.Equal(2, GlobalSimData.GetGear());
            Assert.Equal(3000, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.RPM)).val);
            Assert.Equal(100, ((CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.FLBrakeTemp)).val);
            Assert.Equal(200, ((CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.FRBrakeTemp)).val);
            Assert.Equal(300, ((CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.RLBrakeTemp)).val);
            Assert.Equal(400, ((CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.RRBrakeTemp)).val);
        }
    }
}
