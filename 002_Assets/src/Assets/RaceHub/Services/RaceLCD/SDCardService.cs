using System;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Utils;
using System.Threading;
using System.Text;


namespace QuavaVex.Services.RaceLCD
{
    /// <summary>
    /// Commands go out as 64-byte packets starting with 0x02. Every SD read pauses pad data first
    /// and resumes it on every exit path, because pad reports interfere with sector reads.
    /// </summary>
    public class SDCardService : ISDCardService
    {

        private readonly DeviceUsbCommunicatorHidV2 DAO; //communicator class
        public bool IsPadDataEnabled = true; //Reading pad data causes issues with reading SD Card (cant read while is sector at same time)
        private List<byte> refNumsInUse = new List<byte>(); //Keep track to map usage correctly. PSM wants for .dat/.gci to load to reference numbers starting hard 3
        private byte Ref_Num_Font = 3; //Keep track to map usage correctly. Starting at hard 3 (PSM limitation)


        public SDCardService(DeviceUsbCommunicatorHidV2 DAO)
        {
            this.DAO = DAO;
        }

        /// <summary>
        /// Gets analog mode.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <returns></returns>
        public int GetAnalogMode(int pinNum)
        {
            int res = -1;

            //create command package
            byte[] packet = AnalogUtilPIC.CreateGetAnalogmodeDataPackage(pinNum);

            //read data
            byte[] result = DAO.SendDataWithReturn(packet);

            // A reply whose first byte is not 0x02 leaves the result at -1.
            if (result[0] == 0x02)
            {
                res = result[2];
            }

            return res;
        }

        public int GetCalibrationMax(int pinNum)
        {
            int res = -1;

            //create command package
            byte[] packet = AnalogUtilPIC.CreateGetCalibrationMaxDataPackage(pinNum);

            //read data
            byte[] result = DAO.SendDataWithReturn(packet);

            if (result[0] == 0x02)
            {
                // Big-endian value from bytes 3 and 4: 0x01, 0x2C gives 300.
                res = result[3] << 8 | (result[4] & 0xff);
            }

            return res;
        }

        /// <summary>
        /// Sets analog mode.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        public bool SetAnalogMode(int pinNum, int mode)
        {
            return DAO.SendDataNoRead(AnalogUtilPIC.CreateSetAnalogDataPackage(pinNum, mode));
        }

        /// <summary>
        /// Sets the calibration minimum.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <param name="Value">The value.</param>
        /// <returns></returns>
        public bool SetCalibrationMin(int pinNum, ushort Value)
        {
            //create command package
            byte[] packet = AnalogUtilPIC.CreateSetCalibrationMinDataPackage(pinNum, Value);


            //send data
            return DAO.SendDataNoRead(packet);
        }

        /// <summary>
        /// Sets the calibration maximum.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <param name="Value">The value.</param>
        /// <returns></returns>
        public bool SetCalibrationMax(int pinNum, ushort Value)
        {
            
            //create command package
            byte[] packet = AnalogUtilPIC.CreateSetCalibrationMaxDataPackage(pinNum, Value);


            //send data
            return DAO.SendDataNoRead(packet);
        }

        /// <summary>
        /// Disables the pad data.
        /// </summary>
        public void DisablePadData()
        {
            byte[] setMode = new byte[64];
            setMode[0] = 0x02;//Start
            setMode[1] = 0xA0;//Set Mode

            // The flag only changes when the send succeeds, so it follows the last command the
            // device accepted.
            if (DAO.SendDataNoRead(setMode))
            {
                IsPadDataEnabled = false;
            }

        }

        /// <summary>
        /// Enables the pad data.
        /// </summary>
        public void EnablePadData()
        {
            byte[] setMode = new byte[64];
            setMode[0] = 0x02;//Start
            setMode[1] = 0xA1;//Set Mode

            if (DAO.SendDataNoRead(setMode))
            {
                IsPadDataEnabled = true;
            }
        }

        
        /// <summary>
        /// Get firmware version.
        /// </summary>
        /// <returns>Firmware version.</returns>        
        public string GetFirmwareVersion()
        {
            string version = "Unknown";
            // Pad data is paused around the request and resumed whatever the reply. The version
            // text is the 19 bytes after the two status bytes, decoded with the platform default
            // encoding.
            DisablePadData();


            byte[] verData = new byte[64];
            verData[0] = 0x02;//Start
            verData[1] = 0x98;

            byte[] verResult = DAO.SendDataWithReturn(verData);

            if (verResult[0] == 0x02 && verResult[1] == 0x02)
            {
                version = System.Text.Encoding.Default.GetString(verResult, 2, 19);
            }

            EnablePadData();

            return version;
        }

        /// <summary>
        /// Sets the wheel to Boot Loader mode.
        /// </summary>
        /// <returns>Success / Failure of operation.</returns>        
        public bool SetBootLoaderMode()
        {
            bool success = false;

            byte[] enterBLdata = new byte[64];
			enterBLdata[0] = 0x2; //Start
			enterBLdata[1] = 0xE4; //Enter BL

            // Both commands reuse the same packet with only byte 1 changed. The waits give the
            // device time to act before the next step and before returning.
            if (DAO.SendDataNoRead(enterBLdata, 0))
            {
                Thread.Sleep(1000);
                enterBLdata[1] = 0x92; //Set BL Flag
                if (DAO.SendDataNoRead(enterBLdata, 0))
                {
                    success = true;
                    Thread.Sleep(3000);
                }
            }
            return success;
        }

        /// <summary>
        /// Send display packet
        /// </summary>
        /// 
        public bool SendDisplayData(byte[] packet)
        {
            // Refuses instead of waiting when anything else is queued, sending or syncing. The
            // direct-send flag is held only for this one send.
            if ((DAO.QueueCount() > 0) || DAO.isSendingFromQueue || DAO.isSendingDirect || DAO.isSyncing)
                return false;

            DAO.isSendingDirect = true;
            var result = DAO.SendDataNoRead(packet);
            DAO.isSendingDirect = false;
            return result;
        }
        public bool SetSyncing(bool on)
        {
            return DAO.SetSyncing(on);
        }
        /// <summary>
        /// Returns null when not syncing or when more than 13 reference numbers are already in use.
        /// The map holds only entries the device confirmed; keys below 3 and null or empty names
        /// are skipped.
        /// </summary>
        public Dictionary<int, byte> LoadFont(Dictionary<int, String> fontsToLoadDict)
        {
            if (!DAO.isSyncing)
                return null;
            //Check if potential to open to many files on PSM
            if (refNumsInUse.Count > 13)
                return null;

            //Create mapping to return
            Dictionary<int, byte> referenceNumberMapping = new Dictionary<int, byte>();

            foreach (int indexInMap in fontsToLoadDict.Keys)
            {
                if ((indexInMap < 3) || (fontsToLoadDict[indexInMap] == null) || (fontsToLoadDict[indexInMap] == ""))
                    continue;

                // Stops early and returns the partial map once more than 13 numbers are in use.
                if (refNumsInUse.Count > 13)
                {
                    return referenceNumberMapping;
                }
                //Update next free reference number
                while (refNumsInUse.Contains(Ref_Num_Font))
                {
                    Ref_Num_Font++;
                    if (Ref_Num_Font > 17)
                        Ref_Num_Font = 3;
                }

                //Build packet to write        
                byte[] packet = new byte[64];

                //fill it
                for (int i = 0; i < 64; i++)
                {
                    // Bytes not set below stay 0xFF.
                    packet[i] = 255;
                }
                packet[0] = 0x0002;
                packet[1] = 0x0046;
                packet[2] = Ref_Num_Font;

                //Add filename with prepended 0x0
                byte[] asciiFilename = Encoding.ASCII.GetBytes(fontsToLoadDict[indexInMap] + ".dat");
                // Names are right-aligned in a 12-byte field and zero-padded on the left. "AB.dat"
                // (6 bytes) puts zeros in packet[3..8] and the name in packet[9..14].
                int remainder = 12 - asciiFilename.Length;
                for (int i = 2; i < 2 + 12; i++)
                {
                    if (i - 2 >= remainder)
                    {
                        packet[i + 1] = asciiFilename[i - remainder - 2];
                    }
                    else
                    {
                        packet[i + 1] = 0x0;
                    }
                }

                //Repeat for .gci
                asciiFilename = Encoding.ASCII.GetBytes(fontsToLoadDict[indexInMap] + ".gci");
                remainder = 12 - asciiFilename.Length;
                // The .gci name uses the same layout in packet[15..26].
                for (int i = 14; i < 14 + 12; i++)
                {
                    if (i - 14 >= remainder)
                    {
                        packet[i + 1] = asciiFilename[i - remainder - 14];
                    }
                    else
                    {
                        packet[i + 1] = 0x0;
                    }
                }

                //Send to PSM
                Thread.Sleep(1); //Try to guarantee correct packet timing. Might need to slow down even more if prep time between those two very short
                var result = DAO.SendDataWithReturn(packet);

                //Check if return package says file was found
                if ((result[2] == 0x4F) && //O
                    (result[3] == 0x4E) && //N
                    (result[4] == 0x45) && //E
                    (result[5] == 0x46) && //F
                    (result[6] == 0x4F) && //O
                    (result[7] == 0x4E) && //N
                    (result[8] == 0x54) && //T
                    (result[9] == 0x00) && //
                    (result[0] == 0x2))
                {
                    // Only a confirmed load claims the reference number; after a failed load the
                    // number stays free for the next name.
                    referenceNumberMapping[indexInMap] = Ref_Num_Font;
                    refNumsInUse.Add(Ref_Num_Font);
                }
            }

            return referenceNumberMapping;
        }
        /// <summary>
        /// Unloads all fonts.
        /// </summary>
        /// <returns>Reference numbers that could not be unloaded</returns>
        public List<byte> Unload_ALLFonts()
        {
            // Returns null when not syncing. Otherwise it returns the numbers the device refused,
            // and those stay in refNumsInUse.
            if (!DAO.isSyncing)
                return null;

            List<byte> fontsWithErrors = new List<byte>();
            List<byte> fontsToUnloadFromRefNumsInUseList = new List<byte>();
            foreach (byte refNumberToUnload in refNumsInUse)
            {
                //Build packet to write        
                byte[] packet = new byte[64];
                //fill it
                for (int i = 0; i < 64; i++)
                {
                    packet[i] = 255;
                }
                packet[0] = 0x0002;
                packet[1] = 0x0042;
                packet[2] = refNumberToUnload;
                //Send to PSM
                Thread.Sleep(1); //Try to guarantee correct packet timing. Might need to slow down even more if prep time between those two very short
                var result = DAO.SendDataWithReturn(packet);

                //Check for any failure
                if (result[0] == 0x02)
                {
                    // Successes are removed after the loop, because removing from refNumsInUse
                    // while enumerating it would throw.
                    fontsToUnloadFromRefNumsInUseList.Add(refNumberToUnload);

                    continue;
                }
                else
                {
                    ErrorInformer.AddMessageWithTrace("Error Unload Font: " + refNumberToUnload, "SDCardService");
                    fontsWithErrors.Add(refNumberToUnload);
                }
            }
            foreach (byte success in fontsToUnloadFromRefNumsInUseList)
            {
                refNumsInUse.Remove(success);
            }

            return fontsWithErrors;
        }

        /// <summary>
        /// Returns an empty array when not syncing, when the device answers 0x06, or after 20
        /// failed replies in a row.
        /// </summary>
        public byte[] Direct_Read_Raw(UInt32 Sect_Offset, UInt32 Size_in_Bytes, string ProgressMSG = "", Boolean Offset_is_in_Bytes = false)
        {
            if (!DAO.isSyncing)
                return new byte[] { };

            int attempts = 20;

            int timesFailed = 0;
            byte[] returnBytes = new byte[Size_in_Bytes];
            //Build packet to write        
            byte[] packet = new byte[64];

            byte[] received_bytes;
            UInt32 offset_in_bytes = Sect_Offset;
            // Sector offsets are scaled by 512, so sector 4 starts at byte 2048.
            if (!Offset_is_in_Bytes)
                offset_in_bytes = Sect_Offset * 512;
            UInt32 offset = 0;

            DisablePadData();

            while (offset < Size_in_Bytes)
            {
                // At most 62 payload bytes per request; the last request asks only for the rest.
                byte amount_to_read = 62;
                if (Size_in_Bytes - offset < amount_to_read)
                {
                    amount_to_read = Convert.ToByte(Size_in_Bytes - offset);
                }

                // BitConverter follows host byte order, so on a little-endian host bytes 2 to 5
                // carry the offset most significant byte first.
                byte[] offsetArray = BitConverter.GetBytes((offset_in_bytes + offset));


                //load with data
                packet[0] = 0x0002;
                packet[1] = 0x0034;
                packet[2] = offsetArray[3];//Get the rest of the page offset and opcodes
                packet[3] = offsetArray[2];
                packet[4] = offsetArray[1];
                packet[5] = offsetArray[0];
                packet[6] = amount_to_read;

                received_bytes = DAO.SendDataWithReturn(packet);
                // 0x06 in the first byte ends the read at once, without retries.
                if (received_bytes[0] == 0x06)
                {
                    EnablePadData();
                    return new byte[] { };
                }
                if ((received_bytes[0] == 0x02) && (received_bytes[1] == 0x02) && (received_bytes[2] == 0x00))
                {
                    // A good reply resets the failure count, so the limit means 20 consecutive
                    // failures, each followed by 200 ms.
                    timesFailed = 0;
                    for (int i = 0; i < amount_to_read; i++)
                    {
                        if (i + 2 < amount_to_read)
                        {
                            // A 0xFF followed by 0x00 in the payload ends this chunk after keeping
                            // the 0xFF. The next request resumes at the advanced offset.
                            if ((received_bytes[i + 3] == 0xFF) && (received_bytes[i + 4] == 0x00))
                            {
                                returnBytes[offset] = received_bytes[i + 3];
                                offset++;
                                break;
                            }
                            else
                            {
                                returnBytes[offset] = received_bytes[i + 3];
                                offset++;
                            }
                        }
                        else
                        {
                            returnBytes[offset] = received_bytes[i + 3];
                            offset++;
                        }
                    }

                }
                else
                {
                    timesFailed++;
                    if (timesFailed >= attempts)
                    {
                        EnablePadData();
                        return new byte[] { };
                    }
                    Thread.Sleep(200);
                }
            }

            EnablePadData();
            return returnBytes;
        }
        /// <summary>
        /// A length of 0, or one reaching past the end, reads to end of file. A 100-byte file with
        /// start 30 gives 70 bytes, or 50 with length 50. Returns empty for an unknown or zero-size
        /// file, a start past the end, not syncing, a 0x06 reply or 20 consecutive failures.
        /// </summary>
        public byte[] Fat_FileRead(String FileName, UInt32 start = 0, UInt32 length = 0, string ProgressMSG = "")
        {

            if (!DAO.isSyncing)
                return new byte[] { };

            int attempts = 20;

            int timesFailed = 0;


            // Fat_FileSize pauses and resumes pad data itself, before this method pauses it again
            // for the read.
            int fileSize = Fat_FileSize(FileName);
            if (fileSize <= 0)
                return new byte[] { };
            UInt32 fileSizeInBytes = Convert.ToUInt32(fileSize);

            if (start >= fileSizeInBytes)
                return new byte[] { };


            UInt32 amountOfBytesToRead = fileSizeInBytes - start;

            if ((length > 0) && (length < amountOfBytesToRead))
            {
                //Limit to only read to fileSize or length, which ever is more applicable
                amountOfBytesToRead = length;
            }

            byte[] returnBytes = new byte[amountOfBytesToRead]; //return data

            //Build packet to write        
            byte[] packet = new byte[64];

            byte[] received_bytes;
            UInt32 offset = 0;

            //Convert string to valid ascii bytes
            byte[] asciiFilename = Encoding.ASCII.GetBytes(FileName);

            //load 'generic' data
            packet[0] = 0x0002;
            packet[1] = 0x0031;
            // Same right-aligned 12-byte name field, here in packet[2..13]. "A.DAT" puts zeros in
            // 2..8 and the name in 9..13.
            int remainder = 12 - asciiFilename.Length;
            for (int i = 1; i < 1 + 12; i++)
            {
                if (i > remainder)
                {
                    packet[i + 1] = asciiFilename[i - remainder - 1];
                }
                else
                {
                    packet[i + 1] = 0x0;
                }
            }
            DisablePadData();

            while (offset < amountOfBytesToRead)
            {
                // Up to 60 bytes per request. A good reply echoes the count in byte 4 and carries
                // the data from byte 5.
                byte amount_to_read = 60; //default buffer size restriction
                if (amountOfBytesToRead - offset < amount_to_read)
                {
                    amount_to_read = Convert.ToByte(amountOfBytesToRead - offset);
                }


                //load with specific data
                byte[] offsetArray = BitConverter.GetBytes(start + offset);
                // The offset into the file goes in bytes 14 to 17, most significant first on a
                // little-endian host.
                packet[14] = offsetArray[3];
                packet[15] = offsetArray[2];
                packet[16] = offsetArray[1];
                packet[17] = offsetArray[0];

                packet[18] = amount_to_read;


                received_bytes = DAO.SendDataWithReturn(packet);
                if ((received_bytes[2] == 0x06) && (received_bytes[4] == amount_to_read) && (received_bytes[0] == 0x02))
                {
                    timesFailed = 0;
                    Array.Copy(received_bytes, 5, returnBytes, offset, amount_to_read);
                    offset += amount_to_read;
                }
                else
                {
                    if (received_bytes[0] == 0x06)
                    {
                        EnablePadData();
                        return new byte[] { };
                    }

                    timesFailed++;
                    if (timesFailed >= attempts)
                    {
                        EnablePadData();

                        return new byte[] { };
                    }
                    Thread.Sleep(200);
                }

            }

            EnablePadData();
            return returnBytes;
        }
        /// <summary>
        /// Gets File Size
        /// </summary>
        /// <returns>Filesize.</returns>
        /// /// <returns> -1 on error </returns>
        /// /// <returns> -2 on not syncing </returns>
        public int Fat_FileSize(String FileName)
        {
            if (!DAO.isSyncing)
                return -2;

            int fileSize = -1;

            int retries = 20;

            //Create packet to request size
            byte[] packet = new byte[64];

            byte[] asciiFilename = Encoding.ASCII.GetBytes(FileName);

            //fill packet
            packet[0] = 0x0002;
            packet[1] = 0x0038;
            int remainder = 12 - asciiFilename.Length;
            for (int i = 1; i < 1 + 12; i++)
            {
                if (i > remainder)
                {
                    packet[i + 1] = asciiFilename[i - remainder - 1];
                }
                else
                {
                    packet[i + 1] = 0x0;
                }

            }
            DisablePadData();

            //Start reading
            bool anyValidResult = false;
            while (!anyValidResult && retries > 0)
            {
                byte[] result = DAO.SendDataWithReturn(packet);
                if ((result[0] == 0x02) && (result[1] == 0x02))
                {

                    anyValidResult = true;
                    // The size is big-endian in bytes 2 to 5.
                    uint resultLength = Convert.ToUInt32((result[2] << 24) + (result[3] << 16) + (result[4] << 8) + (result[5]));

                    fileSize = (int)(resultLength);
                    break;
                }
                else if (result[0] == 0x06)
                {
                    break;
                }
                //Failed: Decrement reties and sleep
                retries--;
                Thread.Sleep(200);
            }

            EnablePadData();
            return fileSize;
        }
    }
}
