using IniParser;
using IniParser.Model;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData.UDP;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Race_Hub_Scripts.Services.SimData.Tools
{
    public static class UDPConfig
    {
        /// <summary>
        /// get udp port binding configuration from ini file
        /// register in dictionary is sim id gets a wrong port number (addon simdata is allowed to use ports behind range so they don't interfere with other sim games)
        /// </summary>
        /// <returns></returns>
        public static Dictionary<Sim_ID, int> GetUDPReceiveConfig(int controlNum)
        {
            Dictionary<Sim_ID, int> protocollPorts = new Dictionary<Sim_ID, int>();
            if (!GlobalData.CompareIdentifyer(controlNum, true)) return protocollPorts;
            string path = SoftwareUpdateService.GetWinUserDataPath() + @"UDP_Config\" + "UDP_Receive.ini";
            if (!File.Exists(path)) return protocollPorts;
            FileIniDataParser parser = new FileIniDataParser();
            IniData iniData;
            try
            {
                iniData = parser.ReadFile(path);
            }
            catch
            {
                //ini file could not be read - delete it
                File.Delete(path);
                return protocollPorts;
            }
            Sim_ID id;
            int port;

            foreach (SectionData section in iniData.Sections)
            {
                
                //filter errors 
                if (!Enum.TryParse(section.SectionName, out id)) continue;
                // Only ids strictly between ACU_Custom1 and F1 are accepted; both bounds
                // themselves are rejected.
                if (id <= Sim_ID.ACU_Custom1 || id >= Sim_ID.F1) continue;
                if (!section.Keys.ContainsKey("port")) continue;
                if (!int.TryParse(section.Keys["port"], out port)) continue;
                // The range check is inclusive on both ends.
                if (port < Network.simPortRange.Min || port > Network.simPortRange.Max) continue;
                //add port to dictionary
                protocollPorts.Add(id, port);
            }

            return protocollPorts;
        }

        /// <summary>
        /// set udp port bind configuration in ini file
        /// </summary>
        /// <param name="controlNum"></param>
        /// <param name="id"></param>
        /// <param name="portNew"></param>
        /// <returns></returns>
        public static PortResult SetUDPReceivePort(int controlNum, Sim_ID id, int portNew)
        {
            if (!GlobalData.CompareIdentifyer(controlNum, false)) return PortResult.AccessDenied;
            if (GlobalData.SimRunning == id) return PortResult.SimIsRunning;
            UDPInfo simUdpInfo = GlobalData.GetUDPinfo(id);
            if (simUdpInfo == null) return PortResult.NotUsingUDP;
            if (portNew < Network.simPortRange.Min || portNew > Network.simPortRange.Max) return PortResult.OutOfRange;
            foreach (UDPForwarding udpFW in Forward.GetUDPForwardingList(id))
            {
                ErrorInformer.AddMessageWithTrace("forwarding: " + udpFW.IP_Str + ":" + udpFW.port+ " format" + udpFW.format + " act" + udpFW.active.ToString(),"UDPConfig"); 
                // Only local forwarding destinations can clash with the receive port. A forward to
                // another host may reuse the same number.
                if (udpFW.IP_Str == Network.localIP_Str || udpFW.IP_Str == "127.0.0.1")
                {
                    if (udpFW.port == portNew)
                    {
                        return PortResult.UsedForForwarding;
                    }
                }
            }
            string path = SoftwareUpdateService.GetWinUserDataPath() + @"UDP_Config\";                           //create sub folder in app data path for UDP configuration
            string pathINI = path + "UDP_Receive.ini";

            FileIniDataParser parser = new FileIniDataParser();
            IniData iniData;
            if (File.Exists(pathINI)) iniData = parser.ReadFile(pathINI);               //create new ini auto form and load it if it exists
            else
            {
                iniData = new IniData();                                                // create empty new ini data if file has not been created jet or it has been deleted
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            }

            // The section name is the enum's ToString, which is the form GetUDPReceiveConfig
            // parses back with Enum.TryParse.
            if (!iniData.Sections.ContainsSection(id.ToString())) iniData.Sections.AddSection(id.ToString());    //create section data for requested sim
            if (!iniData[id.ToString()].ContainsKey("port"))                                                    //check for sim port key and if not set key with new port number
            {
                iniData[id.ToString()].AddKey("port", portNew.ToString());
                parser.WriteFile(pathINI, iniData);
                return PortResult.Success;
            }
            int portOld;
            try { portOld = Convert.ToInt32(iniData[id.ToString()]["port"]); } catch { portOld = 0; }       //read old port number - if error set old port number to 0 to make it different from the new port number in the next step
            if (portOld != portNew)
            {
                iniData[id.ToString()]["port"] = portNew.ToString();
                parser.WriteFile(pathINI, iniData);
                return PortResult.Success;
            }
            else
            {
                if(simUdpInfo.UDP_Port != portNew) return PortResult.Success;                          //requested port is the right one but it seems that it should have been written but did not get selected - this means we need to restart!
                else return PortResult.AlreadySet;                                                     //port has been set and selected but requested again
            }
        }

        /// <summary>
        /// return a list of UDP forwarding destinations (endpoints)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="udpInfo">Optional: if udpinfo is set, filter out unnecessary endpoints (e.g. forwarding endpoint is the same than receive endpoint)</param>
        /// <returns></returns>
        public static List<EndPoint> GetSimUDPForwardConfig(Sim_ID id, UDPInfo udpInfo)
        {
            List<UDP.EndPoint> ep_List = new List<UDP.EndPoint>();
            if (id <= Sim_ID.ACU_Custom1 || id >= Sim_ID.F1) return ep_List;                                //filter error for wrong sim_id
            if(udpInfo == null) return ep_List;

            string path = SoftwareUpdateService.GetWinUserDataPath() + @"UDP_Config\" + id.ToString() + ".ini";
            if (!File.Exists(path)) return ep_List;                                                         //no file present? return empty

            FileIniDataParser parser = new FileIniDataParser();
            IniData iniData = parser.ReadFile(path);

            // Names are collected and removed after the loop, because removing sections while
            // enumerating them would change the collection being iterated.
            List<string> sectionsToRemove = new List<string>();

            //create endpoint 
            foreach (SectionData section in iniData.Sections)
            {
                UDP.EndPoint? ret = GetEndPointFromSection(section);
                if (ret == null)
                {
                    sectionsToRemove.Add(section.SectionName);
                    continue;
                }
                UDP.EndPoint ep = (EndPoint)ret;
                if (ep.IpEndPoint.Address.ToString() == "127.0.0.1" && ep.IpEndPoint.Port == udpInfo.UDP_Port) continue;                   //no endpoint for forwarding same as receiving port at local ip - forwarding to its self is nonsense
                bool endPointExists = false;
                foreach (EndPoint ep_check in ep_List)
                {
                    // Duplicates compare address strings and port. The first section wins, so a
                    // later duplicate with a different Active or Format is dropped.
                    if (ep_check.IpEndPoint.Port == ep.IpEndPoint.Port && ep_check.IpEndPoint.Address.ToString() == ep.IpEndPoint.Address.ToString())     //do no add duplicate entry
                    {
                        endPointExists = true;
                        break;
                    }
                }
                if (endPointExists) continue;

                ep_List.Add(ep);
            }
            //remove invalid section in config file - e.g. no IP or port set
            if (sectionsToRemove.Count > 0)
            {
                foreach (string section in sectionsToRemove) iniData.Sections.RemoveSection(section);
                parser.WriteFile(path, iniData);
            }

            return ep_List;
        }
        /// <summary>
        /// add UDP forward configuration
        /// </summary>
        /// <param name="sim_Id"></param>
        /// <param name="udpForwarding"></param>
        /// <returns></returns>
        public static void AddSimUDPForward(int controlNum, Sim_ID sim_Id, UDPForwarding forwarding)
        {
            if (!GlobalData.CompareIdentifyer(controlNum, false)) return;
            if (sim_Id <= Sim_ID.ACU_Custom1 || sim_Id >= Sim_ID.F1) return;
            if (forwarding == null) return;
            System.Net.IPAddress ip = Network.GetValid_IP(forwarding.IP_Str);                   //check ip
            if (ip == null) return;                                                               //invalid ip  

            UDP.EndPoint udpEndpointNew = new UDP.EndPoint();
            try                                                                                 //exceptions should not be possible because values before have been checked but in fact set by a struct
            {
                // IPEndPoint throws for ports outside 0 to 65535, which the catch turns into a
                // silent return.
                udpEndpointNew.IpEndPoint = new System.Net.IPEndPoint(ip, Convert.ToInt32(forwarding.port));
                udpEndpointNew.Active = forwarding.active;
                udpEndpointNew.Format = forwarding.format;
            }
            catch
            {
                return;
            }

            string path = SoftwareUpdateService.GetWinUserDataPath() + @"UDP_Config\";                           //create sub folder in app data path for UDP configuration
            string pathINI = path + sim_Id.ToString() + ".ini";

            FileIniDataParser parser = new FileIniDataParser();
            IniData iniData;
            if (File.Exists(pathINI)) iniData = parser.ReadFile(pathINI);               //create new ini auto form and load it if it exists
            else
            {
                iniData = new IniData();                                                // create empty new ini data if file has not been created jet or it has been deleted
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            }

            //check for duplicate ip:port pair - if a session does not recognize all udpPackages - it's no problem to receive duplicates so we prevent them
            foreach (SectionData section in iniData.Sections)
            {
                UDP.EndPoint? ret = GetEndPointFromSection(section);
                if (ret == null) continue;                                                          //invalid section data - are not used
                UDP.EndPoint ep = (EndPoint)ret;
                if (ep.IpEndPoint.Port == udpEndpointNew.IpEndPoint.Port && ep.IpEndPoint.Address.ToString() == udpEndpointNew.IpEndPoint.Address.ToString()) return; //ip:port new destination pair has already been added - no duplicates allowed
            }
            //obtain unused section name
            string newSectionName = "";
            // Takes the first free name, so gaps are reused. With FW_0 and FW_2 present, the new
            // section is FW_1.
            for (int i = 0; i < 50; i++)                                                            // i = 0 -> 50 max 50 endpoints more than that does not make any sense...
            {
                if (!iniData.Sections.ContainsSection("FW_" + i.ToString()))
                {
                    newSectionName = "FW_" + i.ToString();
                    break;
                }
            }
            if (newSectionName == "") return;                                                        //all section names are taken - should not be possible because this service should not be called if there is no free section unless something was manipulated wrong in ini file

            //add new data section
            SectionData sectionData = new SectionData(newSectionName);                // add new section
            // These four keys are exactly those GetEndPointFromSection requires. Active is written
            // as "True"/"False", which Convert.ToBoolean reads back.
            sectionData.Keys.AddKey("IP", udpEndpointNew.IpEndPoint.Address.ToString());
            sectionData.Keys.AddKey("port", udpEndpointNew.IpEndPoint.Port.ToString());
            sectionData.Keys.AddKey("active", udpEndpointNew.Active.ToString());
            sectionData.Keys.AddKey("Format", udpEndpointNew.Format.ToString());
            iniData.Sections.Add(sectionData);
            parser.WriteFile(pathINI, iniData);                                                 //write ini file

        }
        /// <summary>
        /// remove UDP forward configuration
        /// </summary>
        /// <param name="controlNum"></param>
        /// <param name="sim_Id"></param>
        /// <param name="forwarding"></param>
        public static void RemoveSimUDPForward(int controlNum, Sim_ID sim_Id, UDPForwarding forwarding)
        {
            if (!GlobalData.CompareIdentifyer(controlNum, false)) return;
            if (forwarding == null) return;

            string path = SoftwareUpdateService.GetWinUserDataPath() + @"UDP_Config\" + sim_Id.ToString() + ".ini";              //create path to simulation specific config file
            if (!File.Exists(path)) return;                                                                 //no config file - exit

            System.Net.IPAddress ip = Network.GetValid_IP(forwarding.IP_Str);                   //check ip
            if (ip == null) return;                                                               //invalid ip  

            FileIniDataParser parser = new FileIniDataParser();
            IniData iniData = parser.ReadFile(path);                                                        //load ini file
            List<string> sectionToRemove = new List<string>();

            foreach (SectionData section in iniData.Sections)                                               //search for forward endpoint to delete
            {
                UDP.EndPoint? ret = GetEndPointFromSection(section);
                if (ret == null)
                {
                    sectionToRemove.Add(section.SectionName);
                    continue;
                }
                UDP.EndPoint ep = (EndPoint)ret;
                // The address is normalized through IPAddress.ToString on both sides, so
                // differently written forms of the same IP still match.
                if (ep.IpEndPoint.Port == forwarding.port && ep.IpEndPoint.Address.ToString() == ip.ToString())
                {
                    sectionToRemove.Add(section.SectionName);
                    ErrorInformer.AddMessageWithTrace("Removed Forwarding from ini" + ep.IpEndPoint.Address?.ToString() + ":" + ep.IpEndPoint.Port.ToString(),"UDP Config line 577");
                }
            }

            if (sectionToRemove.Count > 0)                                                                  //found section that fits to delete
            {
                foreach (string section in sectionToRemove) iniData.Sections.RemoveSection(section);        //remove found section
                parser.WriteFile(path, iniData);                                                            //write to ini file
            }

        }


        #region Utils
        /// <summary>
        ///  create endpoint data from section in ini file
        ///  returns null if required data are missing
        ///  IP is required and should be valid also
        ///  port is optional and can be 0 (application picks a free port) 
        /// </summary>
        /// <param name="sect"></param>
        /// <returns></returns>
        static UDP.EndPoint? GetEndPointFromSection(SectionData sect)
        {
            if (!sect.Keys.ContainsKey("IP") || !sect.Keys.ContainsKey("port") || !sect.Keys.ContainsKey("active") || !sect.Keys.ContainsKey("Format")) return null; //one or more keys are missing - invalid entry
            if (sect.Keys["Format"] == "") return null;                                         //missing protocol selection
            System.Net.IPAddress ip = Network.GetValid_IP(sect.Keys["IP"]);
            if (ip == null) return null;                                                        //no valid ip address
            try
            {
                return new UDP.EndPoint()
                {
                    IpEndPoint = new System.Net.IPEndPoint(ip, Convert.ToInt32(sect.Keys["port"])),
                    Active = Convert.ToBoolean(sect.Keys["active"]),
                    Format = sect.Keys["Format"],
                };
            }
            catch
            {
                // For a nullable struct, default is null, so parse failures look the same to
                // callers as missing keys.
                return default;
            }
        }
        #endregion

    }

}
