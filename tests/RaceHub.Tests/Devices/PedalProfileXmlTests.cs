/*
 * Writes pedal axis and response map data to XML and reads it back, then checks that validating a
 * bare pedal profile gives it an id, a manufacturer and default curves for the maps it lacks. A
 * map the profile already holds is kept as the same object.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using AwesomeCharts;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.MelteNo.XML.Pedals;
using Xunit;

namespace RaceHub.Tests.Devices
{
    public class PedalProfileXmlTests
    {
        /// <summary>
        /// Serializes to an in-memory string and deserializes it with the same serializer, so only
        /// what XmlSerializer writes and reads survives the trip.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            var serializer = new XmlSerializer(typeof(T));
            using var writer = new StringWriter();
            serializer.Serialize(writer, value);
            using var reader = new StringReader(writer.ToString());
            return (T)serializer.Deserialize(reader);
        }

        [Fact]
        public void PedalAxisAndMapWrittenToXmlReadBack()
        {
            var brake = new AnalogPin { DeadzoneMin = 4, DeadzoneMax = 7 };
            // Every value of the default response curve is halved; the assertions expect the last
            // default entry at position 1 with value 1, so it reads back as 0.5.
            var map = new PedalMapDataXML(AnalogPin.DefaultResponseCurveEntries.Select(e => new LineEntry(e.Position, e.Value / 2)).ToList());

            // The axis object takes its deadzoneMinimum and deadzoneMaximum from the pin's
            // DeadzoneMin and DeadzoneMax, 4 and 7 here.
            var axis = RoundTrip(new PedalAxisXML(brake));
            var mapRead = RoundTrip(map).GetLineEntries();

            Assert.Equal(4, axis.deadzoneMinimum);
            Assert.Equal(7, axis.deadzoneMaximum);
            Assert.Equal(AnalogPin.DefaultResponseCurveEntries.Count, mapRead.Count);
            Assert.Equal(0.5f, mapRead.Last().Value);
            Assert.Equal(1f, mapRead.Last().Position);
        }

        [Fact]
        public void ProfileWithoutIdOrMapsGetsANewIdAndTheDefaultCurvesKeepingItsOwn()
        {
            var ownThrottleMap = new PedalMapDataXML(AnalogPin.DefaultResponseCurveEntries.Select(e => new LineEntry(e.Position, e.Value / 2)).ToList());
            var profile = new RenroTorPedalProfileXML { throttleMapData = ownThrottleMap };

            // Only the throttle map is set; the id, the manufacturer and the other maps are filled
            // in by this call, which still returns true.
            Assert.True(profile.ValidateValues());

            Assert.NotEqual(System.Guid.Empty, profile.guid);
            Assert.Equal(SimDeviceManufacturer.Calvelin, profile.DeviceManufacturer);
            // Same, not Equal: validation keeps the given throttle map instead of swapping in the
            // default curve.
            Assert.Same(ownThrottleMap, profile.DictPedalMapData[PedalPin.Throttle]);
            Assert.Equal(AnalogPin.DefaultResponseCurveEntries.Select(e => (e.Position, e.Value)),
                profile.DictPedalMapData[PedalPin.Clutch].GetLineEntries().Select(e => (e.Position, e.Value)));
            // A second validation keeps the id given by the first.
            var guid = profile.guid;
            profile.ValidateValues();
            Assert.Equal(guid, profile.guid);
        }
    }
}
