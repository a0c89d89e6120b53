using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.Services.IXNENOR;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using Xunit;

namespace RaceHub.Tests.Services
{
    [Collection("Engine")]
    public class RaceLcdJobTests
    {
        [Fact]
        public void RaceLcd_ReadsTheLayoutsFontsAndLogosOfItsCardAndDrawsABar()
        {
            using var usb = new RaceLcdOnUsb();
            string previousConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(usb.Folder, "config")).FullName); // the user's application data
            try
            {
                var lcd = usb.StandIn;
                var card = Guid.NewGuid();
                lcd.FormatRawPartition(card, new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc));
                uint address = lcd.AddRawFile("font3", "gci", new byte[1024], 16, 24) * 512;
                lcd.Files["font3.dat"] = Encoding.ASCII.GetBytes($"\"Arial|12_16x24_0+1_A|{address & 0xFFFF:X4} {address >> 16:X4}\t0000 0000");
                lcd.AddRawFile("AC_1", "gci", new byte[100], 480, 272);
                var arial = new CFSpecs_2 { Name = "Arial", WinSize = 12, BMPwidth = 16, BMPheight = 24, TypeFlags = typeFlags.Monospaced };
                // the layouts the user made for this card, in its folder of the application data
                string layouts = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\LorsaNix\\SDCard\\" + card + "\\Layouts_v2\\";
                Directory.CreateDirectory(layouts);
                using (var stream = File.Create(Path.Combine(layouts, "Layout_1.xml")))
                    new XmlSerializer(typeof(Layout)).Serialize(stream, new Layout { ID = 1, Widgets = { new Widget { Xpos = 10, Ypos = 10, W_Multiplier = 1, Digits = 3, Font = 9, Info_Font = arial } } });

                Assert.Equal(lcd.FirmwareString, usb.Device.sdCardService.GetFirmwareVersion());
                // what RaceLCD.Initialize starts once its version is known (here without the device manager, whose type listing needs
                // System.Formats.Nrbf beside the program)
                var service = new RaceLcdSelfHandlingService(usb.Device.sdCardService, RaceLCDFeatureVersion.fv2_3);

                // what it found on the card and in the card's folder (the error log, which tells it too, keeps only its first 100 lines)
                var found = (DataBaseSDCard)typeof(RaceLcdSelfHandlingService).GetField("dataBaseSDCard", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
                customFont font = found.allFontsDict[3];
                Assert.Equal(("font3", "Arial", 16, 24), (font.fileName, font.specs.Name, font.specs.BMPwidth, font.specs.BMPheight));
                Assert.Equal(new[] { Sim_ID.AC }, found.simLogoDict.Keys);
                Assert.Equal(3, found.layoutsDict[1].Widgets.Single().Font); // the layout's font is the card's font 3
                Assert.Contains(lcd.DisplayPackets, p => p[1] == 0x44); // screen cleared

                lcd.DisplayPackets.Clear();
                var back = new Col16Bit(0, 0);
                new BarDrawingFunctions(usb.Device.sdCardService).Send_Bar_Item_NEW(new bar(KeyShort.None, 10, 10, 100, 20, Bar_Orientation.Horizontal,
                    Bar_Direction.Forward, Bar_Style.Frame_1, 0, Tick_Style.None, new Col16Bit(0xF8, 0x00), back, new Col16Bit(0xFF, 0xFF)), 0.5);

                // two frames of one pixel, then half the filling in the fore colour and the rest in the back colour
                Assert.Equal(new[] { (3, 10, 10, 110, 30, 0xFFFF), (3, 11, 11, 109, 29, 0xFFFF), (4, 12, 12, 60, 28, 0xF800), (4, 60, 12, 108, 28, 0) },
                    RaceLcdBarRulesTests.Rectangles(lcd, 4));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previousConfig);
            }
        }

        [Fact]
        public void RaceLcd_WhoseCardFolderHoldsNoLayouts_IsLeftFreeToShowThePagesSent()
        {
            using var usb = new RaceLcdOnUsb();
            string previousConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(usb.Folder, "config")).FullName); // the user's application data
            try
            {
                var card = Guid.NewGuid();
                usb.StandIn.FormatRawPartition(card, new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc));
                // the card's folder of the application data, with no layout in it
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\LorsaNix\\SDCard\\" + card + "\\Layouts_v2\\");

                new RaceLcdSelfHandlingService(usb.Device.sdCardService, RaceLCDFeatureVersion.fv2_3);

                Assert.False(usb.Device.DeviceCommunicator.isSyncing);
                Assert.True(usb.Device.sdCardService.SendDisplayData(new byte[64]));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previousConfig);
            }
        }
    }
}
