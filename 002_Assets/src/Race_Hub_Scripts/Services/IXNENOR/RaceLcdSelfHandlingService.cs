/*
 * Sets up the display device and the SD card index when constructed. First it resets the device
 * from EEPROM, clears the screen and lights the LEDs. Then, with the SD card service marked as
 * syncing, it validates the raw partition and loads layouts and settings from local per-card
 * folders. It scans the card's table of contents for fonts, background images and sim logos, adds
 * two fallback fonts, and passes the result to a new SimDataSending. Every early exit logs through
 * ErrorInformer and clears syncing first.
 */
using System;
using System.Collections.Generic;
using QuavaVex.Services.RaceLCD;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Drawing;
using UnityEngine;
using Race_Hub_Scripts.Services.IXNENOR;
using Race_Hub_Scripts.Services;
using System.Linq;
using MyBox;
using System.Numerics;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.IXNENOR;

namespace Race_Hub_Scripts.Services.IXNENOR
{
    public class RaceLcdSelfHandlingService
    {
        // First set default protocol version
        internal System.Version PartInfoProtokollversion = new System.Version(0, 2, 0);


        private Partition_Info PartInfo;
        /// <summary>
        /// Stays null if initialisation stops before a valid partition is found.
        /// </summary>
        private DataBaseSDCard dataBaseSDCard;

        private SDCardService sdCardService;

        /// <summary>
        /// Device commands are 64-byte packets starting with 0x02. Each send is retried without
        /// delay until SendDisplayData returns true, so these steps block until the device accepts
        /// them. A null service reference skips everything, including the device packets.
        /// </summary>
        public RaceLcdSelfHandlingService(SDCardService SDCardServiceReference, Race_Hub_Scripts.MelteNo.RaceLCDFeatureVersion raceLCDFeatVersion)
        {
            
            sdCardService = SDCardServiceReference;

            if (sdCardService == null) {
                ErrorInformer.AddMessageWithTrace("raceLcdService No Reference", "RaceLCDSelfHandlingService");
                return;
            }

            ErrorInformer.AddMessageWithTrace("Start initializing", "RaceLCDSelfHandlingService");

            RefreshFromEEPROM();
            CleanUp(true, false);

            sdCardService.SetSyncing(true);

            PartInfo = PartitionFunctions.Read_Raw_Partition_Info(sdCardService, PartInfoProtokollversion);
            // A Zip_Vers of 0, which includes a stored 255 mapped to 0 by the parser, aborts just
            // like a failed partition check.
            if (!PartInfo.OK || Convert.ToBoolean(PartInfo.Sect_1.Zip_Vers) == false)
            {
                ErrorInformer.AddMessageWithTrace("RaceLCD No valid Raw Partition found", "RaceLCDSelfHandlingService");
                sdCardService.SetSyncing(false);
                return;
            }

            // Valid Raw Partition found

            dataBaseSDCard = new DataBaseSDCard();

            dataBaseSDCard.isZipConverted = Convert.ToBoolean(PartInfo.Sect_1.Zip_Vers);

            // Paths use backslash separators. They have the form ApplicationData folder, then the
            // fixed folder name, then SDCard, then the GUID string, then a Layouts_v2-style
            // subfolder.
            dataBaseSDCard.IXNENOR_User_Folder = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\LorsaNix\\");
            dataBaseSDCard.SD_GUID_Folder = dataBaseSDCard.IXNENOR_User_Folder + "SDCard" + "\\" + "" + PartInfo.Sect_1.SD_Card_Guid.ToString() + "\\";
            dataBaseSDCard.V2_Folder_Layouts = dataBaseSDCard.SD_GUID_Folder + "Layouts_v2" + "\\";
            dataBaseSDCard.V2_Folder_BKGNDS = dataBaseSDCard.SD_GUID_Folder + "Backgrounds_v2" + "\\";
            dataBaseSDCard.V2_Folder_Images = dataBaseSDCard.SD_GUID_Folder + "Images_v2" + "\\";
            dataBaseSDCard.V2_Folder_Fonts = dataBaseSDCard.SD_GUID_Folder + "Fonts_v2" + "\\";
            dataBaseSDCard.V2_Folder_Mappings = dataBaseSDCard.SD_GUID_Folder + "Mappings_v2" + "\\";
            dataBaseSDCard.V2_Folder_Settings = dataBaseSDCard.SD_GUID_Folder + "Settings_v2" + "\\";



            ErrorInformer.AddMessageWithTrace("SD_Card_Guid: " + PartInfo.Sect_1.SD_Card_Guid.ToString(), "RaceLCDSelfHandlingService");

            // Layouts come from the local folder, not from the card. With none loaded, the TOC is
            // never read.
            dataBaseSDCard.layoutsDict = IXNENORHelper.LoadAllLayoutsInDir(dataBaseSDCard.V2_Folder_Layouts, true);
            if (dataBaseSDCard.layoutsDict.Count == 0)
            {
                ErrorInformer.AddMessageWithTrace("dataBaseSDCard.layoutsDict.Count == 0", "RaceLCDSelfHandlingService");
                sdCardService.SetSyncing(false);
                return;
            }

            // The list is rebuilt from the dictionary keys and sorted ascending. For example, keys
            // 7, 2 and 5 give [2, 5, 7].
            dataBaseSDCard.layoutIds = new List<int>();
            foreach (int key in dataBaseSDCard.layoutsDict.Keys)
            {
                dataBaseSDCard.layoutIds.Add(key);
            }
            dataBaseSDCard.layoutIds.Sort();

            dataBaseSDCard.allGameSettings = IXNENORHelper.LoadAllGameSettings(dataBaseSDCard.V2_Folder_Settings);

            ErrorInformer.AddMessageWithTrace("layoutsDict.Count = " + dataBaseSDCard.layoutsDict.Count, "RaceLCDSelfHandlingService");

            ErrorInformer.AddMessageWithTrace("layoutIds.Count = " + dataBaseSDCard.layoutIds.Count, "RaceLCDSelfHandlingService");

            // The TOC location and size come from the second section of the validated partition
            // table.
            dataBaseSDCard.TOC_List = RawFileFunctions.Read_TOC_new(sdCardService, PartInfo.Sect_2);

            // Only entries with the "gci" extension are classified by the tag parsed from their
            // name. An exception in one entry is logged and the loop moves on to the next.
            for (int i = 0; i < dataBaseSDCard.TOC_List.Count; i++)
            {
                try
                {
                    if (dataBaseSDCard.TOC_List[i] == null)
                    {
                        continue;
                    }

                    if (dataBaseSDCard.TOC_List[i].Extension != "gci")
                    {
                        continue;
                    }

                    var tag = FileNameHelpers.GetTag(dataBaseSDCard.TOC_List[i].Name, true);
                    if (tag.Item1 == "font")
                    {
                        // Numbers below 3 are refused because 1 and 2 are added after this loop as
                        // fallback fonts. Dictionary.Add would throw if either key already
                        // existed.
                        if (tag.Item2 < 3)
                        {
                            ErrorInformer.AddMessageWithTrace("ERROR Font num = 0 " + dataBaseSDCard.TOC_List[i].Name, "RaceLCDSelfHandlingService");
                            continue;
                        }
                        if (dataBaseSDCard.allFontsDict.ContainsKey(tag.Item2))
                        {
                            ErrorInformer.AddMessageWithTrace("ERROR Font Already Exists: " + tag.Item2.ToString() + dataBaseSDCard.TOC_List[i].Name, "RaceLCDSelfHandlingService");
                            continue;
                        }

                        // The font's data is the companion file named after the entry plus ".dat".
                        // For example, entry "x" reads "x.dat". A null result from the comparison
                        // logs the font and leaves it out.
                        byte[] uBuff = sdCardService.Fat_FileRead(dataBaseSDCard.TOC_List[i].Name + ".dat");
                        CFSpecs_2 specs = FontFunctions.Compare_Font_GCI_2_dat_Buffer(uBuff, dataBaseSDCard.TOC_List[i]);
                        if (specs == null)
                        {
                            ErrorInformer.AddMessageWithTrace("ERROR Font: " + dataBaseSDCard.TOC_List[i].Name, "RaceLCDSelfHandlingService");
                        }
                        else
                        {
                            customFont newFont = new customFont()
                            {
                                fileName = dataBaseSDCard.TOC_List[i].Name,
                                specs = specs
                            };
                            dataBaseSDCard.allFontsDict.Add(tag.Item2, newFont);
                        }
                    }
                    else if (tag.Item1 == "BGI")
                    {
                        // A background entry counts only if its number is positive, names a loaded
                        // layout, and is the first one for that layout. Its four date bytes, read
                        // as a uint, must also equal the layout's Timestamp.
                        if (tag.Item2 <= 0)
                        {
                            ErrorInformer.AddMessageWithTrace("ERROR BGI num <= 0 " + dataBaseSDCard.TOC_List[i].Name, "RaceLCDSelfHandlingService");
                            continue;
                        }
                        if (!dataBaseSDCard.layoutsDict.ContainsKey(tag.Item2))
                        {
                            continue;
                        }
                        if (dataBaseSDCard.bkGndImageDict.ContainsKey(tag.Item2))
                        {
                            ErrorInformer.AddMessageWithTrace("bkGndImageDict already contains BGI for Layout num " + tag.Item2.ToString() + " - " + dataBaseSDCard.TOC_List[i].Name, "RaceLCDSelfHandlingService");
                            continue;
                        }

                        if (dataBaseSDCard.layoutsDict[tag.Item2].Timestamp != BitConverter.ToUInt32(dataBaseSDCard.TOC_List[i].DateBytes_4, 0))
                        {
                            continue;
                        }
                        dataBaseSDCard.bkGndImageDict[tag.Item2] = i;
                    }
                    else
                    {
                        // Any other tag is tried as a sim name. The first entry for each sim wins,
                        // and later ones are skipped without a log.
                        Sim_ID simId = FileNameHelpers.GetID(tag.Item1);
                        if (simId != Sim_ID.None)
                        {
                            if (dataBaseSDCard.simLogoDict.ContainsKey(simId))
                            {
                                continue;
                            }

                            dataBaseSDCard.simLogoDict.Add(simId, i);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorInformer.AddMessageWithTrace("Exception = " + ex.Message, "RaceLCDSelfHandlingService");
                }
            }

            ErrorInformer.AddMessageWithTrace("Found Fonts Count: " + dataBaseSDCard.allFontsDict.Count.ToString(), "RaceLCDSelfHandlingService");
            ErrorInformer.AddMessageWithTrace("Found BGI Count: " + dataBaseSDCard.bkGndImageDict.Count.ToString(), "RaceLCDSelfHandlingService");
            ErrorInformer.AddMessageWithTrace("Found SimLogo Count: " + dataBaseSDCard.simLogoDict.Count.ToString(), "RaceLCDSelfHandlingService");

            // Fallback fonts 1 and 2 are given specs but no file name, so layouts can refer to
            // them even though no font file exists.
            customFont dummyFont = new customFont();
            dummyFont.fileName = "";
            dummyFont.specs = new CFSpecs_2();
            dummyFont.specs.Name = "Microsoft Sans Serif";
            dummyFont.specs.WinSize = 9;
            dummyFont.specs.BMPwidth = 8;
            dummyFont.specs.BMPheight = 12;
            dummyFont.specs.StyleFlags = 0;
            dummyFont.specs.TypeFlags = typeFlags.None;
            dataBaseSDCard.allFontsDict.Add(1, dummyFont);


            dummyFont = new customFont();
            dummyFont.fileName = "";
            dummyFont.specs = new CFSpecs_2();
            dummyFont.specs.Name = "Microsoft Sans Serif";
            dummyFont.specs.WinSize = 10;
            dummyFont.specs.BMPwidth = 12;
            dummyFont.specs.BMPheight = 16;
            dummyFont.specs.StyleFlags = 0;
            dummyFont.specs.TypeFlags = typeFlags.None;
            dataBaseSDCard.allFontsDict.Add(2, dummyFont);


            // Runs after the fallback fonts are added, so CheckFonts sees font numbers 1 and 2 as
            // well.
            foreach (var item in dataBaseSDCard.layoutsDict)
            {
                LayoutFunctions.CheckFonts(item.Value, dataBaseSDCard.allFontsDict);
            }

            sdCardService.SetSyncing(false);
            ErrorInformer.AddMessageWithTrace("Initialized RaceLCD", "RaceLCDSelfHandlingService");
            // Created only after syncing is switched off. The instance is not stored in a field of
            // this class.
            SimDataSending simDataSending = new SimDataSending(dataBaseSDCard, sdCardService, raceLCDFeatVersion);

        }

        

        /// <summary>
        /// Clears the screen, then sends command 0x37 with the rest of the packet filled with 255,
        /// and finally switches all LEDs on or off. The Dim argument is not read here.
        /// </summary>
        private void CleanUp(bool LEDs_On = true, bool Dim = false)
        {
            // Now clear the screen and set the LEDs
            this.ClearScreen();
            byte[] packet = new byte[64];
            for (int i = 0; i < 64; i++) packet[i] = 255;

            packet[0] = 0x02;

            packet[1] = 0x37; // #6-2

            while (!sdCardService.SendDisplayData(packet)) ;
            Toggle_ALL_LEDs(LEDs_On);
        }

        /// <summary>
        /// Unlike the other packets, the bytes after index 2 stay 0.
        /// </summary>
        private void RefreshFromEEPROM()
        {
            byte[] packet = new byte[64];
            packet[0] = 0x02;
            packet[1] = 0x20; //#3-3
            packet[2] = 0x01;

            while (!sdCardService.SendDisplayData(packet)) ;
        }

        private void ClearScreen()
        {
            byte[] packet = new byte[64];
            packet[0] = 0x02;
            packet[1] = 0x44; //clear screen #2-2

            // Bytes 2 to 63 are set to 255.
            for (int i = 2; i < 64; i++) packet[i] = 255;

            while (!sdCardService.SendDisplayData(packet)) ;
        }



        /// <summary>
        /// Toggles the all leds.
        /// </summary>
        /// <param name="On">if set to <c>true</c> [on].</param>
        private void Toggle_ALL_LEDs(bool On)
        {
            // The LED state is carried in bytes 2-6, all 255 for on and all 0 for off. The
            // remaining bytes stay 255.
            byte[] packet = new byte[64];
            for (int i = 0; i < 64; i++) packet[i] = 255;

            packet[0] = 0x02;

            packet[1] = 0x51; //#6-1

            if (On)
            {
                packet[2] = 255;
                packet[3] = 255;
                packet[4] = 255;
                packet[5] = 255;
                packet[6] = 255;
            }
            else
            {
                packet[2] = 0;
                packet[3] = 0;
                packet[4] = 0;
                packet[5] = 0;
                packet[6] = 0;
            }

            while (!sdCardService.SendDisplayData(packet)) ;
        }
    }
}
