using System.IO;
using System.Linq;
using System.Xml.Serialization;
using AwesomeCharts;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.XML.Pedals;
using Xunit;

namespace RaceHub.Tests.Devices
{
    public class PedalProfileXmlTests
    {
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
            var map = new PedalMapDataXML(AnalogPin.DefaultResponseCurveEntries.Select(e => new LineEntry(e.Position, e.Value / 2)).ToList());

            var axis = RoundTrip(new PedalAxisXML(brake));
            var mapRead = RoundTrip(map).GetLineEntries();

            Assert.Equal(4, axis.deadzoneMinimum);
            Assert.Equal(7, axis.deadzoneMaximum);
            Assert.Equal(AnalogPin.ResponseCurvePointCount, mapRead.Count);
            Assert.Equal(50f, mapRead.Last().Value);
            Assert.Equal(100f, mapRead.Last().Position);
        }
    }
}
