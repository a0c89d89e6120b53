/*
 * Rebuilds telemetry packets in the older 2020 layout from packets already decoded in the 2021
 * layout, plus 2022 damage data for car status, and serializes each result to a byte array. Each
 * packet method reads its decoded source from a static field of the class and fills a matching
 * static 2020 target field. It converts the header with To_Header_2020 and fills car slots 1 to 22
 * through a per-record helper, then returns ByteCaster.GetBytes of the target. Most records are
 * copied field by field, but car setups and name buffers are converted by serializing the source
 * and reading the bytes back as the 2020 type. Because targets are static fields reused on every
 * call, each call overwrites the previous result, and the source fields must already hold the
 * packet being converted.
 */
using System;
using Race_Hub_Scripts.Services.Helpers;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public static partial class F12022LegacyCast     // Legacy Dynamic Casts
    {

        // 2020

        private static byte[] To_2020_PacketLapData() // Converts data 2021=>2020
        {
            // The header goes through To_Header_2020, as in every packet method here except car
            // setups, which patch the format number after a raw byte copy instead.
            packetlapData_2020.m_header = To_Header_2020(packetlapData.packetLapData2021.m_header);
            // Each call gets the source record and its zero-based slot, so m_lapData1 goes with 0
            // and m_lapData22 with 21. When editing a line, keep the index one below the slot
            // number. The source is reached through the packetLapData2021 member of packetlapData,
            // not through packetlapData directly.
            packetlapData_2020.m_lapData1 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData1, 0);
            packetlapData_2020.m_lapData2 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData2, 1);
            packetlapData_2020.m_lapData3 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData3, 2);
            packetlapData_2020.m_lapData4 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData4, 3);
            packetlapData_2020.m_lapData5 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData5, 4);
            packetlapData_2020.m_lapData6 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData6, 5);
            packetlapData_2020.m_lapData7 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData7, 6);
            packetlapData_2020.m_lapData8 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData8, 7);
            packetlapData_2020.m_lapData9 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData9, 8);
            packetlapData_2020.m_lapData10 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData10, 9);
            packetlapData_2020.m_lapData11 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData11, 10);
            // Slots are written one by one rather than in a loop because each car is a separately
            // named member of the packet type, not an array element.
            packetlapData_2020.m_lapData12 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData12, 11);
            packetlapData_2020.m_lapData13 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData13, 12);
            packetlapData_2020.m_lapData14 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData14, 13);
            packetlapData_2020.m_lapData15 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData15, 14);
            packetlapData_2020.m_lapData16 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData16, 15);
            packetlapData_2020.m_lapData17 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData17, 16);
            packetlapData_2020.m_lapData18 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData18, 17);
            packetlapData_2020.m_lapData19 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData19, 18);
            packetlapData_2020.m_lapData20 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData20, 19);
            packetlapData_2020.m_lapData21 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData21, 20);
            packetlapData_2020.m_lapData22 = To_2020_LapData(packetlapData.packetLapData2021.m_lapData22, 21);
            // Serialization runs only after all 22 slots and the header are assigned. Any target
            // member not assigned above would go out with whatever the static packetlapData_2020
            // held from an earlier call.
            return ByteCaster.GetBytes(packetlapData_2020);
        }

        /// <summary>
        /// Event packets keep their body as it is: only the header is converted, and the string
        /// code and details are assigned straight across. For that to compile, the 2020 and 2021
        /// members must have the same or implicitly convertible types.
        /// </summary>
        private static byte[] To_2020_EventData() // Converts data 2021=>2020
        {
            eventData_2020.m_header = To_Header_2020(eventData.m_header);
            eventData_2020.m_eventStringCode = eventData.m_eventStringCode;
            // The details are taken as one member, so whatever form the event's payload has in the
            // source is passed on without being read or checked against the string code.
            eventData_2020.m_eventDetails = eventData.m_eventDetails;
            return ByteCaster.GetBytes(eventData_2020);
        }

        /// <summary>
        /// Per-car participant conversion, called once for each of the 22 slots by
        /// To_2020_PacketParticipantData. It writes into the shared static participantData_2020
        /// field and returns it, so after a packet conversion that field holds the last slot
        /// converted.
        /// </summary>
        private static F12020UDPFormat.ParticipantData To_2020_ParticipantData(F12021UDPFormat.ParticipantData participantData)
        {
            // Plain fields are assigned one at a time by matching name, so the 2020 record's field
            // order does not have to match the 2021 one for these.
            participantData_2020.m_aiControlled = participantData.m_aiControlled;
            participantData_2020.m_driverId = participantData.m_driverId;
            participantData_2020.m_teamId = participantData.m_teamId;
            participantData_2020.m_raceNumber = participantData.m_raceNumber;
            participantData_2020.m_nationality = participantData.m_nationality;
            // The name is not assigned directly but reinterpreted byte for byte by
            // To_2020_m_48Bytes, because the 2021 and 2020 name members are declared as different
            // types.
            participantData_2020.m_name_bytes = To_2020_m_48Bytes(participantData.m_name_bytes);
            participantData_2020.m_yourTelemetry = participantData.m_yourTelemetry;
            return participantData_2020;
        }

        /// <summary>
        /// The header, the active-car count and all 22 participant slots are filled, then
        /// serialized.
        /// </summary>
        private static byte[] To_2020_PacketParticipantData() // Converts data 2021=>2020
        {
            packetparticipantData_2020.m_header = To_Header_2020(packetparticipantData.m_header);
            // The count is copied unchanged and does not limit the slots below: all 22 are
            // converted whatever its value, so unused slots carry across whatever the source held
            // in them.
            packetparticipantData_2020.m_numActiveCars = packetparticipantData.m_numActiveCars;
            // Slot n of the source goes to slot n of the target, in ascending order. The helper's
            // shared static field is overwritten on each of these calls.
            packetparticipantData_2020.m_participants1 = To_2020_ParticipantData(packetparticipantData.m_participants1);
            packetparticipantData_2020.m_participants2 = To_2020_ParticipantData(packetparticipantData.m_participants2);
            packetparticipantData_2020.m_participants3 = To_2020_ParticipantData(packetparticipantData.m_participants3);
            packetparticipantData_2020.m_participants4 = To_2020_ParticipantData(packetparticipantData.m_participants4);
            packetparticipantData_2020.m_participants5 = To_2020_ParticipantData(packetparticipantData.m_participants5);
            packetparticipantData_2020.m_participants6 = To_2020_ParticipantData(packetparticipantData.m_participants6);
            packetparticipantData_2020.m_participants7 = To_2020_ParticipantData(packetparticipantData.m_participants7);
            packetparticipantData_2020.m_participants8 = To_2020_ParticipantData(packetparticipantData.m_participants8);
            packetparticipantData_2020.m_participants9 = To_2020_ParticipantData(packetparticipantData.m_participants9);
            packetparticipantData_2020.m_participants10 = To_2020_ParticipantData(packetparticipantData.m_participants10);
            packetparticipantData_2020.m_participants11 = To_2020_ParticipantData(packetparticipantData.m_participants11);
            packetparticipantData_2020.m_participants12 = To_2020_ParticipantData(packetparticipantData.m_participants12);
            packetparticipantData_2020.m_participants13 = To_2020_ParticipantData(packetparticipantData.m_participants13);
            packetparticipantData_2020.m_participants14 = To_2020_ParticipantData(packetparticipantData.m_participants14);
            packetparticipantData_2020.m_participants15 = To_2020_ParticipantData(packetparticipantData.m_participants15);
            packetparticipantData_2020.m_participants16 = To_2020_ParticipantData(packetparticipantData.m_participants16);
            packetparticipantData_2020.m_participants17 = To_2020_ParticipantData(packetparticipantData.m_participants17);
            packetparticipantData_2020.m_participants18 = To_2020_ParticipantData(packetparticipantData.m_participants18);
            packetparticipantData_2020.m_participants19 = To_2020_ParticipantData(packetparticipantData.m_participants19);
            packetparticipantData_2020.m_participants20 = To_2020_ParticipantData(packetparticipantData.m_participants20);
            packetparticipantData_2020.m_participants21 = To_2020_ParticipantData(packetparticipantData.m_participants21);
            packetparticipantData_2020.m_participants22 = To_2020_ParticipantData(packetparticipantData.m_participants22);
            return ByteCaster.GetBytes(packetparticipantData_2020);
        }

        /// <summary>
        /// Converts one car setup by serializing the 2021 record and reading those bytes back as
        /// the 2020 type. No field is renamed, rebuilt or scaled, so the result is right only while
        /// both types have the same field order, sizes and packing.
        /// </summary>
        private static F12020UDPFormat.CarSetupData To_2020_CarSetupData(F12021UDPFormat.CarSetupData carSetupData) => 
            ByteCaster.GetStructure<F12020UDPFormat.CarSetupData>(ByteCaster.GetBytes(carSetupData));

        /// <summary>
        /// Car setups take a different route from the other packets: the whole packet, header and
        /// every setup record, is reinterpreted in one step instead of car by car.
        /// </summary>
        private static byte[] To_2020_PacketCarSetupData() // Converts data 2021=>2020
        {
            // The 2021 packet bytes are read back as the 2020 packet type. This relies on the 2020
            // layout matching the 2021 one byte for byte over the part that GetStructure reads; a
            // field added or moved in either type would shift every later value.
            packetCarSetupData_2020 = ByteCaster.GetStructure<F12020UDPFormat.PacketCarSetupData>(ByteCaster.GetBytes(packetsetupsData));
            // A raw byte copy keeps the source header's format number, so it is overwritten with
            // 2020 here. Every other header field stays exactly as received, because
            // To_Header_2020 is not used on this path.
            packetCarSetupData_2020.m_header.m_packetFormat = 2020;

            return ByteCaster.GetBytes(packetCarSetupData_2020);
        }

        /// <summary>
        /// Per-car telemetry conversion for To_2020_PacketCarTelemetryData. Fields are matched by
        /// name, not by byte position, so layout differences between the two record types are
        /// absorbed here. The shared static carTelemetryData_2020 is overwritten on each call and
        /// returned.
        /// </summary>
        private static F12020UDPFormat.CarTelemetryData To_2020_CarTelemetryData(F12021UDPFormat.CarTelemetryData carTelemetryData)
        {
            // Every assignment in this method needs the source and target members to be of the
            // same type or implicitly convertible. Narrowing one of them would make the line fail
            // to compile instead of silently truncating.
            carTelemetryData_2020.m_speed = carTelemetryData.m_speed;
            carTelemetryData_2020.m_throttle = carTelemetryData.m_throttle;
            carTelemetryData_2020.m_steer = carTelemetryData.m_steer;
            carTelemetryData_2020.m_brake = carTelemetryData.m_brake;
            carTelemetryData_2020.m_clutch = carTelemetryData.m_clutch;
            carTelemetryData_2020.m_gear = carTelemetryData.m_gear;
            carTelemetryData_2020.m_engineRPM = carTelemetryData.m_engineRPM;
            carTelemetryData_2020.m_drs = carTelemetryData.m_drs;
            carTelemetryData_2020.m_revLightsPercent = carTelemetryData.m_revLightsPercent;
            // The four wheel groups run RL, RR, FL, FR on both sides. Each wheel is matched by its
            // suffix, so the order of these lines does not affect the result.
            carTelemetryData_2020.m_brakesTemperatureRL = carTelemetryData.m_brakesTemperatureRL;
            carTelemetryData_2020.m_brakesTemperatureRR = carTelemetryData.m_brakesTemperatureRR;
            carTelemetryData_2020.m_brakesTemperatureFL = carTelemetryData.m_brakesTemperatureFL;
            carTelemetryData_2020.m_brakesTemperatureFR = carTelemetryData.m_brakesTemperatureFR;
            carTelemetryData_2020.m_tyresSurfaceTemperatureRL = carTelemetryData.m_tyresSurfaceTemperatureRL;
            carTelemetryData_2020.m_tyresSurfaceTemperatureRR = carTelemetryData.m_tyresSurfaceTemperatureRR;
            carTelemetryData_2020.m_tyresSurfaceTemperatureFL = carTelemetryData.m_tyresSurfaceTemperatureFL;
            carTelemetryData_2020.m_tyresSurfaceTemperatureFR = carTelemetryData.m_tyresSurfaceTemperatureFR;
            carTelemetryData_2020.m_tyresInnerTemperatureRL = carTelemetryData.m_tyresInnerTemperatureRL;
            carTelemetryData_2020.m_tyresInnerTemperatureRR = carTelemetryData.m_tyresInnerTemperatureRR;
            carTelemetryData_2020.m_tyresInnerTemperatureFL = carTelemetryData.m_tyresInnerTemperatureFL;
            carTelemetryData_2020.m_tyresInnerTemperatureFR = carTelemetryData.m_tyresInnerTemperatureFR;
            // The engine temperature sits between the tyre temperature and tyre pressure groups,
            // but as a named assignment its position in this list has no effect on the output
            // layout.
            carTelemetryData_2020.m_engineTemperature = carTelemetryData.m_engineTemperature;
            carTelemetryData_2020.m_tyresPressureRL = carTelemetryData.m_tyresPressureRL;
            carTelemetryData_2020.m_tyresPressureRR = carTelemetryData.m_tyresPressureRR;
            carTelemetryData_2020.m_tyresPressureFL = carTelemetryData.m_tyresPressureFL;
            carTelemetryData_2020.m_tyresPressureFR = carTelemetryData.m_tyresPressureFR;
            // The four surface-type values are copied one to one per wheel position. The numbered
            // suffixes line up between the two types.
            carTelemetryData_2020.m_surfaceType1 = carTelemetryData.m_surfaceType1;
            carTelemetryData_2020.m_surfaceType2 = carTelemetryData.m_surfaceType2;
            carTelemetryData_2020.m_surfaceType3 = carTelemetryData.m_surfaceType3;
            carTelemetryData_2020.m_surfaceType4 = carTelemetryData.m_surfaceType4;
            return carTelemetryData_2020;
        }

        /// <summary>
        /// The header, the packet-level MFD and gear values, and then all 22 per-car telemetry
        /// records are filled before serialization.
        /// </summary>
        private static byte[] To_2020_PacketCarTelemetryData() // Converts data 2021=>2020
        {
            PacketCarTelemetryData_2020.m_header = To_Header_2020(packettelemetryData.m_header);
            // The MFD panel indices for both players and the suggested gear belong to the packet,
            // not to a car, so they are copied once here and not inside To_2020_CarTelemetryData.
            PacketCarTelemetryData_2020.m_mfdPanelIndex = packettelemetryData.m_mfdPanelIndex;
            PacketCarTelemetryData_2020.m_mfdPanelIndexSecondaryPlayer = packettelemetryData.m_mfdPanelIndexSecondaryPlayer;
            PacketCarTelemetryData_2020.m_suggestedGear = packettelemetryData.m_suggestedGear;
            // Source slot n goes to target slot n through the per-car helper, which overwrites its
            // shared static record on every call.
            PacketCarTelemetryData_2020.m_carTelemetryData1 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData1);
            PacketCarTelemetryData_2020.m_carTelemetryData2 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData2);
            PacketCarTelemetryData_2020.m_carTelemetryData3 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData3);
            PacketCarTelemetryData_2020.m_carTelemetryData4 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData4);
            PacketCarTelemetryData_2020.m_carTelemetryData5 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData5);
            PacketCarTelemetryData_2020.m_carTelemetryData6 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData6);
            PacketCarTelemetryData_2020.m_carTelemetryData7 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData7);
            PacketCarTelemetryData_2020.m_carTelemetryData8 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData8);
            PacketCarTelemetryData_2020.m_carTelemetryData9 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData9);
            PacketCarTelemetryData_2020.m_carTelemetryData10 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData10);
            PacketCarTelemetryData_2020.m_carTelemetryData11 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData11);
            PacketCarTelemetryData_2020.m_carTelemetryData12 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData12);
            PacketCarTelemetryData_2020.m_carTelemetryData13 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData13);
            PacketCarTelemetryData_2020.m_carTelemetryData14 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData14);
            PacketCarTelemetryData_2020.m_carTelemetryData15 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData15);
            PacketCarTelemetryData_2020.m_carTelemetryData16 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData16);
            PacketCarTelemetryData_2020.m_carTelemetryData17 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData17);
            PacketCarTelemetryData_2020.m_carTelemetryData18 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData18);
            PacketCarTelemetryData_2020.m_carTelemetryData19 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData19);
            PacketCarTelemetryData_2020.m_carTelemetryData20 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData20);
            PacketCarTelemetryData_2020.m_carTelemetryData21 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData21);
            PacketCarTelemetryData_2020.m_carTelemetryData22 = To_2020_CarTelemetryData(packettelemetryData.m_carTelemetryData22);
            return ByteCaster.GetBytes(PacketCarTelemetryData_2020);
        }

        /// <summary>
        /// Builds one 2020 status record from two sources for the same car. General status, fuel,
        /// tyre compound, flags and ERS values come from the 2021 status record. Tyre wear, tyre
        /// damage, wing, engine, gearbox and DRS fault values come from the 2022 damage record. The
        /// caller must pass records for the same slot.
        /// </summary>
        private static F12020UDPFormat.CarStatusData To_2020_CarStatusData(F12021UDPFormat.CarStatusData carStatusData, F12022UDPFormat.CarDamageData carDamageData)
        {
            // Each target field is read from one of the two parameters chosen by name. When adding
            // a field, check which parameter holds it.
            carStatusData_2020.m_tractionControl = carStatusData.m_tractionControl;
            carStatusData_2020.m_antiLockBrakes = carStatusData.m_antiLockBrakes;
            carStatusData_2020.m_fuelMix = carStatusData.m_fuelMix;
            carStatusData_2020.m_frontBrakeBias = carStatusData.m_frontBrakeBias;
            carStatusData_2020.m_pitLimiterStatus = carStatusData.m_pitLimiterStatus;
            carStatusData_2020.m_fuelintank = carStatusData.m_fuelintank;
            carStatusData_2020.m_fuelCapacity = carStatusData.m_fuelCapacity;
            carStatusData_2020.m_fuelRemainingLaps = carStatusData.m_fuelRemainingLaps;
            carStatusData_2020.m_maxRPM = carStatusData.m_maxRPM;
            carStatusData_2020.m_idleRPM = carStatusData.m_idleRPM;
            carStatusData_2020.m_maxGears = carStatusData.m_maxGears;
            carStatusData_2020.m_drsAllowed = carStatusData.m_drsAllowed;
            carStatusData_2020.m_drsActivationDistance = carStatusData.m_drsActivationDistance;
            carStatusData_2020.m_actualTyreCompound = carStatusData.m_actualTyreCompound;
            carStatusData_2020.m_tyreVisualCompound = carStatusData.m_tyreVisualCompound;
            carStatusData_2020.m_tyresAgeLaps = carStatusData.m_tyresAgeLaps;
            // Convert.ToByte throws OverflowException for a value below 0 or above 255. A
            // fractional value is rounded to the nearest whole number with ties to even, so 42.5
            // gives 42 and 43.5 gives 44.
            carStatusData_2020.m_tyresWearRL = Convert.ToByte(carDamageData.m_tyresWearRL);
            carStatusData_2020.m_tyresWearRR = Convert.ToByte(carDamageData.m_tyresWearRR);
            carStatusData_2020.m_tyresWearFL = Convert.ToByte(carDamageData.m_tyresWearFL);
            carStatusData_2020.m_tyresWearFR = Convert.ToByte(carDamageData.m_tyresWearFR);
            // Damage values are assigned without conversion, unlike the wear values above, so
            // these members must already be assignable between the 2022 damage type and the 2020
            // status type.
            carStatusData_2020.m_tyresDamageRL = carDamageData.m_tyresDamageRL;
            carStatusData_2020.m_tyresDamageRR = carDamageData.m_tyresDamageRR;
            carStatusData_2020.m_tyresDamageFL = carDamageData.m_tyresDamageFL;
            carStatusData_2020.m_tyresDamageFR = carDamageData.m_tyresDamageFR;
            carStatusData_2020.m_frontLeftWingDamage = carDamageData.m_frontLeftWingDamage;
            carStatusData_2020.m_frontRightWingDamage = carDamageData.m_frontRightWingDamage;
            carStatusData_2020.m_rearWingDamage = carDamageData.m_rearWingDamage;
            carStatusData_2020.m_engineDamage = carDamageData.m_engineDamage;
            carStatusData_2020.m_gearBoxDamage = carDamageData.m_gearBoxDamage;
            carStatusData_2020.m_drsFault = carDamageData.m_drsFault;
            // After the damage block, the remaining fields come from the status record again.
            carStatusData_2020.m_vehicleFiaFlags = carStatusData.m_vehicleFiaFlags;
            carStatusData_2020.m_ersStoreEnergy = carStatusData.m_ersStoreEnergy;
            carStatusData_2020.m_ersDeployMode = carStatusData.m_ersDeployMode;
            // The harvest and deploy figures are per-lap values copied as they stand; no unit or
            // scale change is applied.
            carStatusData_2020.m_ersHarvestedThisLapMGUK = carStatusData.m_ersHarvestedThisLapMGUK;
            carStatusData_2020.m_ersHarvestedThisLapMGUH = carStatusData.m_ersHarvestedThisLapMGUH;
            carStatusData_2020.m_ersDeployedThisLap = carStatusData.m_ersDeployedThisLap;
            return carStatusData_2020;
        }

        /// <summary>
        /// Reads both packetstatusData and packetCarDamageData, which must both have been updated
        /// before this call. The method does not check that the two belong together, so stale
        /// damage data would be merged into current status without any error.
        /// </summary>
        private static byte[] To_2020_PacketCarStatusData() // Converts data 2021=>2020
        {
            packetCarStatusData_2020.m_header = To_Header_2020(packetstatusData.m_header);
            // Status slot n is paired with damage slot n. For example, m_carStatusData1 goes with
            // m_carDamageData_1; note that the damage members put an underscore before the number.
            // A mismatched pair would give one car another car's damage.
            packetCarStatusData_2020.m_carStatusData1 = To_2020_CarStatusData(packetstatusData.m_carStatusData1, packetCarDamageData.m_carDamageData_1);
            packetCarStatusData_2020.m_carStatusData2 = To_2020_CarStatusData(packetstatusData.m_carStatusData2, packetCarDamageData.m_carDamageData_2);
            packetCarStatusData_2020.m_carStatusData3 = To_2020_CarStatusData(packetstatusData.m_carStatusData3, packetCarDamageData.m_carDamageData_3);
            packetCarStatusData_2020.m_carStatusData4 = To_2020_CarStatusData(packetstatusData.m_carStatusData4, packetCarDamageData.m_carDamageData_4);
            packetCarStatusData_2020.m_carStatusData5 = To_2020_CarStatusData(packetstatusData.m_carStatusData5, packetCarDamageData.m_carDamageData_5);
            packetCarStatusData_2020.m_carStatusData6 = To_2020_CarStatusData(packetstatusData.m_carStatusData6, packetCarDamageData.m_carDamageData_6);
            packetCarStatusData_2020.m_carStatusData7 = To_2020_CarStatusData(packetstatusData.m_carStatusData7, packetCarDamageData.m_carDamageData_7);
            packetCarStatusData_2020.m_carStatusData8 = To_2020_CarStatusData(packetstatusData.m_carStatusData8, packetCarDamageData.m_carDamageData_8);
            packetCarStatusData_2020.m_carStatusData9 = To_2020_CarStatusData(packetstatusData.m_carStatusData9, packetCarDamageData.m_carDamageData_9);
            packetCarStatusData_2020.m_carStatusData10 = To_2020_CarStatusData(packetstatusData.m_carStatusData10, packetCarDamageData.m_carDamageData_10);
            packetCarStatusData_2020.m_carStatusData11 = To_2020_CarStatusData(packetstatusData.m_carStatusData11, packetCarDamageData.m_carDamageData_11);
            packetCarStatusData_2020.m_carStatusData12 = To_2020_CarStatusData(packetstatusData.m_carStatusData12, packetCarDamageData.m_carDamageData_12);
            packetCarStatusData_2020.m_carStatusData13 = To_2020_CarStatusData(packetstatusData.m_carStatusData13, packetCarDamageData.m_carDamageData_13);
            packetCarStatusData_2020.m_carStatusData14 = To_2020_CarStatusData(packetstatusData.m_carStatusData14, packetCarDamageData.m_carDamageData_14);
            packetCarStatusData_2020.m_carStatusData15 = To_2020_CarStatusData(packetstatusData.m_carStatusData15, packetCarDamageData.m_carDamageData_15);
            packetCarStatusData_2020.m_carStatusData16 = To_2020_CarStatusData(packetstatusData.m_carStatusData16, packetCarDamageData.m_carDamageData_16);
            packetCarStatusData_2020.m_carStatusData17 = To_2020_CarStatusData(packetstatusData.m_carStatusData17, packetCarDamageData.m_carDamageData_17);
            packetCarStatusData_2020.m_carStatusData18 = To_2020_CarStatusData(packetstatusData.m_carStatusData18, packetCarDamageData.m_carDamageData_18);
            packetCarStatusData_2020.m_carStatusData19 = To_2020_CarStatusData(packetstatusData.m_carStatusData19, packetCarDamageData.m_carDamageData_19);
            packetCarStatusData_2020.m_carStatusData20 = To_2020_CarStatusData(packetstatusData.m_carStatusData20, packetCarDamageData.m_carDamageData_20);
            packetCarStatusData_2020.m_carStatusData21 = To_2020_CarStatusData(packetstatusData.m_carStatusData21, packetCarDamageData.m_carDamageData_21);
            packetCarStatusData_2020.m_carStatusData22 = To_2020_CarStatusData(packetstatusData.m_carStatusData22, packetCarDamageData.m_carDamageData_22);
            // The header comes from the status packet only; the damage packet contributes no
            // header data.
            return ByteCaster.GetBytes(packetCarStatusData_2020);
        }

        /// <summary>
        /// Per-car final classification conversion. It copies every field unchanged except the best
        /// lap, which changes unit and type. The shared static finalClassificationData_2020 is
        /// overwritten and returned on each call.
        /// </summary>
        private static F12020UDPFormat.FinalClassificationData To_2020_classificationData(F12021UDPFormat.FinalClassificationData classificationData)
        {
            finalClassificationData_2020.m_position = classificationData.m_position;
            finalClassificationData_2020.m_numLaps = classificationData.m_numLaps;
            finalClassificationData_2020.m_gridPosition = classificationData.m_gridPosition;
            finalClassificationData_2020.m_points = classificationData.m_points;
            finalClassificationData_2020.m_numPitStops = classificationData.m_numPitStops;
            finalClassificationData_2020.m_resultStatus = classificationData.m_resultStatus;
            // Milliseconds become seconds: 83456 ms divided by 1000.0 gives 83.456 as a double,
            // then the cast narrows it to float. A zero best lap stays 0.0. The 1000.0 literal
            // makes the division floating-point, so the fraction of a second is kept.
            finalClassificationData_2020.m_bestLapTime = (float)(classificationData.m_bestLapTimeInMS / 1000.0);
            // Total race time and penalty time are copied with no unit change, unlike the best lap
            // above.
            finalClassificationData_2020.m_totalRaceTime = classificationData.m_totalRaceTime;
            finalClassificationData_2020.m_penaltiesTime = classificationData.m_penaltiesTime;
            finalClassificationData_2020.m_numPenalties = classificationData.m_numPenalties;
            finalClassificationData_2020.m_numTyreStints = classificationData.m_numTyreStints;
            // All eight actual-compound stint slots and, below, all eight visual-compound slots
            // are copied whatever m_numTyreStints says. Slots past the stint count carry across
            // whatever the source held.
            finalClassificationData_2020.m_tyreStintsActual_1 = classificationData.m_tyreStintsActual_1;
            finalClassificationData_2020.m_tyreStintsActual_2 = classificationData.m_tyreStintsActual_2;
            finalClassificationData_2020.m_tyreStintsActual_3 = classificationData.m_tyreStintsActual_3;
            finalClassificationData_2020.m_tyreStintsActual_4 = classificationData.m_tyreStintsActual_4;
            finalClassificationData_2020.m_tyreStintsActual_5 = classificationData.m_tyreStintsActual_5;
            finalClassificationData_2020.m_tyreStintsActual_6 = classificationData.m_tyreStintsActual_6;
            finalClassificationData_2020.m_tyreStintsActual_7 = classificationData.m_tyreStintsActual_7;
            finalClassificationData_2020.m_tyreStintsActual_8 = classificationData.m_tyreStintsActual_8;
            finalClassificationData_2020.m_tyreStintsVisual_1 = classificationData.m_tyreStintsVisual_1;
            finalClassificationData_2020.m_tyreStintsVisual_2 = classificationData.m_tyreStintsVisual_2;
            finalClassificationData_2020.m_tyreStintsVisual_3 = classificationData.m_tyreStintsVisual_3;
            finalClassificationData_2020.m_tyreStintsVisual_4 = classificationData.m_tyreStintsVisual_4;
            finalClassificationData_2020.m_tyreStintsVisual_5 = classificationData.m_tyreStintsVisual_5;
            finalClassificationData_2020.m_tyreStintsVisual_6 = classificationData.m_tyreStintsVisual_6;
            finalClassificationData_2020.m_tyreStintsVisual_7 = classificationData.m_tyreStintsVisual_7;
            finalClassificationData_2020.m_tyreStintsVisual_8 = classificationData.m_tyreStintsVisual_8;
            return finalClassificationData_2020;
        }

        /// <summary>
        /// The header, the car count and all 22 classification slots are filled, then serialized.
        /// </summary>
        private static byte[] To_2020_PacketFinalClassificationData() // Converts data 2021=>2020
        {
            packetfinalClassificationData_2020.m_header = To_Header_2020(packetfinalClassificationData.m_header);
            // The count is copied as it stands and does not stop the conversion of the 22 slots
            // below.
            packetfinalClassificationData_2020.m_numCars = packetfinalClassificationData.m_numCars;
            // Each source element is read through its finalClassification2021 member, which gives
            // the 2021 record that To_2020_classificationData expects. Slot n again maps to slot
            // n.
            packetfinalClassificationData_2020.m_classificationData_1 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_1.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_2 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_2.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_3 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_3.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_4 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_4.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_5 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_5.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_6 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_6.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_7 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_7.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_8 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_8.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_9 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_9.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_10 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_10.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_11 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_11.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_12 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_12.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_13 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_13.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_14 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_14.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_15 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_15.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_16 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_16.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_17 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_17.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_18 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_18.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_19 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_19.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_20 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_20.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_21 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_21.finalClassification2021);
            packetfinalClassificationData_2020.m_classificationData_22 = To_2020_classificationData(packetfinalClassificationData.m_classificationData_22.finalClassification2021);
            return ByteCaster.GetBytes(packetfinalClassificationData_2020);
        }

        /// <summary>
        /// Converts a name buffer by serializing the 2021 type and reading the bytes back as the
        /// 2020 type. It is used for both participant names and lobby names.
        /// </summary>
        private static F12020UDPFormat.m_48Bytes To_2020_m_48Bytes(F12021UDPFormat.m_48Bytes name_bytes)
        {
            // The result is stored in the static m_48Bytes_2020 before being returned, so that
            // field is overwritten on every name converted. The conversion is byte-exact only
            // while both name types have the same size and layout.
            m_48Bytes_2020 = ByteCaster.GetStructure<F12020UDPFormat.m_48Bytes>(ByteCaster.GetBytes(name_bytes));
            return m_48Bytes_2020;
        }

        /// <summary>
        /// Per-player lobby conversion. It sets five members of the shared static
        /// lobbyInfoData_2020, and any other member of that field keeps whatever it held before the
        /// call.
        /// </summary>
        private static F12020UDPFormat.LobbyInfoData To_2020_LobbyInfoData(F12021UDPFormat.LobbyInfoData lobbyInfoData)
        {
            lobbyInfoData_2020.m_aiControlled = lobbyInfoData.m_aiControlled;
            lobbyInfoData_2020.m_teamId = lobbyInfoData.m_teamId;
            lobbyInfoData_2020.m_nationality = lobbyInfoData.m_nationality;
            // The name goes through the same byte reinterpretation as participant names. It is not
            // assigned directly, because the two name members are declared as different types.
            lobbyInfoData_2020.m_name = To_2020_m_48Bytes(lobbyInfoData.m_name);
            // The ready status is copied last; as with the other named assignments, its position
            // in this list has no effect on the layout of the returned record.
            lobbyInfoData_2020.m_readyStatus = lobbyInfoData.m_readyStatus;
            return lobbyInfoData_2020;
        }
    }
}
