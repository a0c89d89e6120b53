/*
 * Rebuilds newer-format telemetry packets in the 2018 packet layout and returns them as raw bytes.
 * Each packet-level method reads a stored source packet from static fields of the class. It
 * converts the header with To_Header_2018 and each of the twenty per-car entries with a matching
 * element converter. It then writes the results into a static 2018 packet field and serialises
 * that field with ByteCaster.GetBytes. Most values are copied field for field; the exceptions are
 * averaged tyre pressures, inputs rescaled from fractions to whole percentages, and car status
 * assembled from both a status packet and a damage packet.
 */
using Race_Hub_Scripts.Services.Helpers;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    using static F12018UDPFormat;
    public static partial class F12022LegacyCast
    {
        /// <summary>
        /// Produces the 2018 participants packet bytes. Entries are mapped slot by slot, source
        /// m_participantsN to target m_participantsN for N from 1 to 20, so each car keeps its
        /// index. m_numActiveCars is copied unchanged and still tells the reader how many of those
        /// twenty slots to treat as cars. The target packet field is updated in place, so it still
        /// holds this conversion after the call as well as being returned as bytes.
        /// </summary>
        static byte[] To_2018_PacketParticipantData()
        {
            // The header is converted by its own helper; none of the slot assignments below read
            // it.
            packetparticipantData_2018.m_header = To_Header_2018(packetparticipantData.m_header);
            packetparticipantData_2018.m_numActiveCars = packetparticipantData.m_numActiveCars;
            packetparticipantData_2018.m_participants1 = To_2018_ParticipantData(packetparticipantData.m_participants1);
            packetparticipantData_2018.m_participants2 = To_2018_ParticipantData(packetparticipantData.m_participants2);
            packetparticipantData_2018.m_participants3 = To_2018_ParticipantData(packetparticipantData.m_participants3);
            packetparticipantData_2018.m_participants4 = To_2018_ParticipantData(packetparticipantData.m_participants4);
            packetparticipantData_2018.m_participants5 = To_2018_ParticipantData(packetparticipantData.m_participants5);
            packetparticipantData_2018.m_participants6 = To_2018_ParticipantData(packetparticipantData.m_participants6);
            packetparticipantData_2018.m_participants7 = To_2018_ParticipantData(packetparticipantData.m_participants7);
            packetparticipantData_2018.m_participants8 = To_2018_ParticipantData(packetparticipantData.m_participants8);
            packetparticipantData_2018.m_participants9 = To_2018_ParticipantData(packetparticipantData.m_participants9);
            packetparticipantData_2018.m_participants10 = To_2018_ParticipantData(packetparticipantData.m_participants10);
            packetparticipantData_2018.m_participants11 = To_2018_ParticipantData(packetparticipantData.m_participants11);
            packetparticipantData_2018.m_participants12 = To_2018_ParticipantData(packetparticipantData.m_participants12);
            packetparticipantData_2018.m_participants13 = To_2018_ParticipantData(packetparticipantData.m_participants13);
            packetparticipantData_2018.m_participants14 = To_2018_ParticipantData(packetparticipantData.m_participants14);
            packetparticipantData_2018.m_participants15 = To_2018_ParticipantData(packetparticipantData.m_participants15);
            packetparticipantData_2018.m_participants16 = To_2018_ParticipantData(packetparticipantData.m_participants16);
            packetparticipantData_2018.m_participants17 = To_2018_ParticipantData(packetparticipantData.m_participants17);
            packetparticipantData_2018.m_participants18 = To_2018_ParticipantData(packetparticipantData.m_participants18);
            packetparticipantData_2018.m_participants19 = To_2018_ParticipantData(packetparticipantData.m_participants19);
            packetparticipantData_2018.m_participants20 = To_2018_ParticipantData(packetparticipantData.m_participants20);

            // Serialisation comes only after the header and all twenty slots are assigned; doing
            // it earlier would emit a packet mixing new and stale entries.
            return ByteCaster.GetBytes(packetparticipantData_2018);
        }
        /// <summary>
        /// Maps one car's setup to the 2018 shape. Most values are copied directly, but the 2018
        /// layout holds one pressure per axle rather than per tyre, so the four corner pressures
        /// are collapsed into front and rear averages. Fields are written onto the shared
        /// carSetupData_2018 instance, which is then returned, so each call overwrites every field
        /// listed here.
        /// </summary>
        static F12018UDPFormat.CarSetupData To_2018_CarSetupData(F12021UDPFormat.CarSetupData carSetupData)
        {

            carSetupData_2018.m_frontWing = carSetupData.m_frontWing;
            carSetupData_2018.m_rearWing = carSetupData.m_rearWing;
            carSetupData_2018.m_Differential_onThrottle = carSetupData.m_Differential_onThrottle;
            carSetupData_2018.m_Differential_offThrottle = carSetupData.m_Differential_offThrottle;
            carSetupData_2018.m_frontCamber = carSetupData.m_frontCamber;
            carSetupData_2018.m_rearCamber = carSetupData.m_rearCamber;
            carSetupData_2018.m_frontToe = carSetupData.m_frontToe;
            carSetupData_2018.m_rearToe = carSetupData.m_rearToe;
            carSetupData_2018.m_frontSuspension = carSetupData.m_frontSuspension;
            carSetupData_2018.m_rearSuspension = carSetupData.m_rearSuspension;
            carSetupData_2018.m_frontAntiRollBar = carSetupData.m_frontAntiRollBar;
            carSetupData_2018.m_rearAntiRollBar = carSetupData.m_rearAntiRollBar;
            carSetupData_2018.m_frontSuspensionHeight = carSetupData.m_frontSuspensionHeight;
            carSetupData_2018.m_rearSuspensionHeight = carSetupData.m_rearSuspensionHeight;
            carSetupData_2018.m_brakePressure = carSetupData.m_brakePressure;
            carSetupData_2018.m_brakeBias = carSetupData.m_brakeBias;
            // Dividing by 2.0 makes the arithmetic run in double before the cast back to float: FL
            // 23.0 and FR 23.6 give 46.6 / 2.0 = 23.3. Left and right detail is lost, so a car
            // with unequal sides reads as the mean.
            carSetupData_2018.m_frontTyrePressure = (float)((carSetupData.m_TyrePressure_FL + carSetupData.m_TyrePressure_FR) / 2.0); //Work out the average
            // Same rule for the rear axle: RL 21.5 and RR 22.5 give 44.0 / 2.0 = 22.0.
            carSetupData_2018.m_rearTyrePressure = (float)((carSetupData.m_TyrePressure_RL + carSetupData.m_TyrePressure_RR) / 2.0); //Work out the average
            carSetupData_2018.m_ballast = carSetupData.m_ballast;
            carSetupData_2018.m_fuelLoad = carSetupData.m_fuelLoad;

            return carSetupData_2018;
        }

        /// <summary>
        /// Produces the 2018 car setups packet from the stored setups packet, converting source
        /// slot N into target slot N for all twenty cars.
        /// </summary>
        static byte[] To_2018_PacketCarSetupData()
        {
            packetCarSetupData_2018.m_header = To_Header_2018(packetsetupsData.m_header);
            packetCarSetupData_2018.m_carSetups1 = To_2018_CarSetupData(packetsetupsData.m_carSetups1);
            packetCarSetupData_2018.m_carSetups2 = To_2018_CarSetupData(packetsetupsData.m_carSetups2);
            packetCarSetupData_2018.m_carSetups3 = To_2018_CarSetupData(packetsetupsData.m_carSetups3);
            packetCarSetupData_2018.m_carSetups4 = To_2018_CarSetupData(packetsetupsData.m_carSetups4);
            packetCarSetupData_2018.m_carSetups5 = To_2018_CarSetupData(packetsetupsData.m_carSetups5);
            packetCarSetupData_2018.m_carSetups6 = To_2018_CarSetupData(packetsetupsData.m_carSetups6);
            packetCarSetupData_2018.m_carSetups7 = To_2018_CarSetupData(packetsetupsData.m_carSetups7);
            packetCarSetupData_2018.m_carSetups8 = To_2018_CarSetupData(packetsetupsData.m_carSetups8);
            packetCarSetupData_2018.m_carSetups9 = To_2018_CarSetupData(packetsetupsData.m_carSetups9);
            packetCarSetupData_2018.m_carSetups10 = To_2018_CarSetupData(packetsetupsData.m_carSetups10);
            packetCarSetupData_2018.m_carSetups11 = To_2018_CarSetupData(packetsetupsData.m_carSetups11);
            packetCarSetupData_2018.m_carSetups12 = To_2018_CarSetupData(packetsetupsData.m_carSetups12);
            packetCarSetupData_2018.m_carSetups13 = To_2018_CarSetupData(packetsetupsData.m_carSetups13);
            packetCarSetupData_2018.m_carSetups14 = To_2018_CarSetupData(packetsetupsData.m_carSetups14);
            packetCarSetupData_2018.m_carSetups15 = To_2018_CarSetupData(packetsetupsData.m_carSetups15);
            packetCarSetupData_2018.m_carSetups16 = To_2018_CarSetupData(packetsetupsData.m_carSetups16);
            packetCarSetupData_2018.m_carSetups17 = To_2018_CarSetupData(packetsetupsData.m_carSetups17);
            packetCarSetupData_2018.m_carSetups18 = To_2018_CarSetupData(packetsetupsData.m_carSetups18);
            packetCarSetupData_2018.m_carSetups19 = To_2018_CarSetupData(packetsetupsData.m_carSetups19);
            packetCarSetupData_2018.m_carSetups20 = To_2018_CarSetupData(packetsetupsData.m_carSetups20);

            // As with the other packets, bytes are taken only once the header and every setup slot
            // have been written.
            return ByteCaster.GetBytes(packetCarSetupData_2018);
        }

        /// <summary>
        /// Maps one car's telemetry to the 2018 shape on the shared carTelemetryData_2018 instance.
        /// Speed, clutch, gear, RPM, DRS, rev lights, temperatures and tyre pressures are copied as
        /// they are. Only throttle, steer and brake are rescaled.
        /// </summary>
        static F12018UDPFormat.CarTelemetryData To_2018_CarTelemetryData(F12021UDPFormat.CarTelemetryData carTelemetryData)
        {

            carTelemetryData_2018.m_speed = carTelemetryData.m_speed;

            // Multiplying by 100d gives a double percentage, and Convert.ToByte rounds it to the
            // nearest whole number, with exact halves going to the even neighbour: 0.734 becomes
            // 73.4 and then 73, and 1.0 becomes 100. A value that scales outside 0–255, such as
            // any negative input, makes Convert.ToByte throw OverflowException instead of
            // clamping.
            carTelemetryData_2018.m_throttle =
                System.Convert.ToByte(carTelemetryData.m_throttle * 100d); //F12018 has byte marked as percentage, where f1202x marks it as float between 0 and 1.0.

            // Steering is signed, so it goes to sbyte via Convert.ToSByte: -1.0 becomes -100 and
            // 0.25 becomes 25. Inputs that scale beyond the -128 to 127 range throw
            // OverflowException.
            carTelemetryData_2018.m_steer = 
                System.Convert.ToSByte(carTelemetryData.m_steer * 100d); //F12018 has byte marked as percentage, where f1202x marks it as float between 0 and 1.0.

            // Brake follows the throttle rule: 0.5 becomes 50, and a negative or oversized value
            // throws rather than clamps.
            carTelemetryData_2018.m_brake = 
                System.Convert.ToByte(carTelemetryData.m_brake * 100d); //F12018 has byte marked as percentage, where f1202x marks it as float between 0 and 1.0.
            // Clutch is copied without rescaling, so it keeps whatever scale the source field
            // uses.
            carTelemetryData_2018.m_clutch = carTelemetryData.m_clutch;

            carTelemetryData_2018.m_gear = carTelemetryData.m_gear;
            carTelemetryData_2018.m_engineRPM = carTelemetryData.m_engineRPM;
            carTelemetryData_2018.m_drs = carTelemetryData.m_drs;
            carTelemetryData_2018.m_revLightsPercent = carTelemetryData.m_revLightsPercent;
            carTelemetryData_2018.m_brakesTemperatureRL = carTelemetryData.m_brakesTemperatureRL;
            carTelemetryData_2018.m_brakesTemperatureRR = carTelemetryData.m_brakesTemperatureRR;
            carTelemetryData_2018.m_brakesTemperatureFL = carTelemetryData.m_brakesTemperatureFL;
            carTelemetryData_2018.m_brakesTemperatureFR = carTelemetryData.m_brakesTemperatureFR;
            carTelemetryData_2018.m_tyresSurfaceTemperatureRL = carTelemetryData.m_tyresSurfaceTemperatureRL;
            carTelemetryData_2018.m_tyresSurfaceTemperatureRR = carTelemetryData.m_tyresSurfaceTemperatureRR;
            carTelemetryData_2018.m_tyresSurfaceTemperatureFL = carTelemetryData.m_tyresSurfaceTemperatureFL;
            carTelemetryData_2018.m_tyresSurfaceTemperatureFR = carTelemetryData.m_tyresSurfaceTemperatureFR;
            carTelemetryData_2018.m_tyresInnerTemperatureRL = carTelemetryData.m_tyresInnerTemperatureRL;
            carTelemetryData_2018.m_tyresInnerTemperatureRR = carTelemetryData.m_tyresInnerTemperatureRR;
            carTelemetryData_2018.m_tyresInnerTemperatureFL = carTelemetryData.m_tyresInnerTemperatureFL;
            carTelemetryData_2018.m_tyresInnerTemperatureFR = carTelemetryData.m_tyresInnerTemperatureFR;
            carTelemetryData_2018.m_engineTemperature = carTelemetryData.m_engineTemperature;
            carTelemetryData_2018.m_tyresPressureRL = carTelemetryData.m_tyresPressureRL;
            carTelemetryData_2018.m_tyresPressureRR = carTelemetryData.m_tyresPressureRR;
            carTelemetryData_2018.m_tyresPressureFL = carTelemetryData.m_tyresPressureFL;
            carTelemetryData_2018.m_tyresPressureFR = carTelemetryData.m_tyresPressureFR;

            return carTelemetryData_2018;
        }

        /// <summary>
        /// Produces the 2018 telemetry packet by converting the header and the twenty per-car
        /// telemetry entries of the stored telemetry packet, slot N to slot N. The telemetry
        /// converter can throw OverflowException on out-of-range pedal or steering values. In that
        /// case a single bad car entry aborts the whole call and no bytes are returned for that
        /// packet.
        /// </summary>
        static byte[] To_2018_PacketCarTelemetryData()
        {
            PacketCarTelemetryData_2018.m_header = To_Header_2018(packettelemetryData.m_header);
            PacketCarTelemetryData_2018.m_carTelemetryData1 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData1);
            PacketCarTelemetryData_2018.m_carTelemetryData2 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData2);
            PacketCarTelemetryData_2018.m_carTelemetryData3 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData3);
            PacketCarTelemetryData_2018.m_carTelemetryData4 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData4);
            PacketCarTelemetryData_2018.m_carTelemetryData5 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData5);
            PacketCarTelemetryData_2018.m_carTelemetryData6 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData6);
            PacketCarTelemetryData_2018.m_carTelemetryData7 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData7);
            PacketCarTelemetryData_2018.m_carTelemetryData8 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData8);
            PacketCarTelemetryData_2018.m_carTelemetryData9 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData9);
            PacketCarTelemetryData_2018.m_carTelemetryData10 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData10);
            PacketCarTelemetryData_2018.m_carTelemetryData11 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData11);
            PacketCarTelemetryData_2018.m_carTelemetryData12 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData12);
            PacketCarTelemetryData_2018.m_carTelemetryData13 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData13);
            PacketCarTelemetryData_2018.m_carTelemetryData14 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData14);
            PacketCarTelemetryData_2018.m_carTelemetryData15 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData15);
            PacketCarTelemetryData_2018.m_carTelemetryData16 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData16);
            PacketCarTelemetryData_2018.m_carTelemetryData17 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData17);
            PacketCarTelemetryData_2018.m_carTelemetryData18 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData18);
            PacketCarTelemetryData_2018.m_carTelemetryData19 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData19);
            PacketCarTelemetryData_2018.m_carTelemetryData20 = To_2018_CarTelemetryData(packettelemetryData.m_carTelemetryData20);

            // The whole 2018 telemetry packet, header plus all twenty entries, is serialised in
            // one go.
            return ByteCaster.GetBytes(PacketCarTelemetryData_2018);
        }

        /// <summary>
        /// Builds one car's 2018 status entry from two sources. Driver aids, fuel, engine limits,
        /// DRS, tyre compound, FIA flags and ERS values come from the status entry. Tyre wear, tyre
        /// damage and wing, engine and gearbox damage come from the separate damage entry. The
        /// compound is taken from m_actualTyreCompound. Nothing here checks that the two arguments
        /// describe the same car, so that pairing is up to the caller.
        /// </summary>
        static F12018UDPFormat.CarStatusData To_2018_CarStatusData(F12021UDPFormat.CarStatusData carStatusData, F12022UDPFormat.CarDamageData carDamageData)
        {

            carStatusData_2018.m_tractionControl = carStatusData.m_tractionControl;
            carStatusData_2018.m_antiLockBrakes = carStatusData.m_antiLockBrakes;
            carStatusData_2018.m_fuelMix = carStatusData.m_fuelMix;
            carStatusData_2018.m_frontBrakeBias = carStatusData.m_frontBrakeBias;
            carStatusData_2018.m_pitLimiterStatus = carStatusData.m_pitLimiterStatus;
            carStatusData_2018.m_fuelintank = carStatusData.m_fuelintank;
            carStatusData_2018.m_fuelCapacity = carStatusData.m_fuelCapacity;
            carStatusData_2018.m_maxRPM = carStatusData.m_maxRPM;
            carStatusData_2018.m_idleRPM = carStatusData.m_idleRPM;
            carStatusData_2018.m_maxGears = carStatusData.m_maxGears;
            carStatusData_2018.m_drsAllowed = carStatusData.m_drsAllowed;
            carStatusData_2018.m_tyreCompound = carStatusData.m_actualTyreCompound;


            // Tyre wear passes through Convert.ToByte. If the source value is fractional, it is
            // rounded to the nearest whole number with halves going to even, so 42.5 becomes 42. A
            // value outside 0–255 throws OverflowException. The tyre damage fields below are
            // assigned without conversion.
            carStatusData_2018.m_tyresWearRL = System.Convert.ToByte(carDamageData.m_tyresWearRL);
            carStatusData_2018.m_tyresWearRR = System.Convert.ToByte(carDamageData.m_tyresWearRR);
            carStatusData_2018.m_tyresWearFL = System.Convert.ToByte(carDamageData.m_tyresWearFL);
            carStatusData_2018.m_tyresWearFR = System.Convert.ToByte(carDamageData.m_tyresWearFR);
            carStatusData_2018.m_tyresDamageRL = carDamageData.m_tyresDamageRL;
            carStatusData_2018.m_tyresDamageRR = carDamageData.m_tyresDamageRR;
            carStatusData_2018.m_tyresDamageFL = carDamageData.m_tyresDamageFL;
            carStatusData_2018.m_tyresDamageFR = carDamageData.m_tyresDamageFR;
            // Wing, engine and gearbox damage are likewise drawn from the damage entry, not from
            // the status entry.
            carStatusData_2018.m_frontLeftWingDamage = carDamageData.m_frontLeftWingDamage;
            carStatusData_2018.m_frontRightWingDamage = carDamageData.m_frontRightWingDamage;
            carStatusData_2018.m_rearWingDamage = carDamageData.m_rearWingDamage;
            carStatusData_2018.m_engineDamage = carDamageData.m_engineDamage;
            carStatusData_2018.m_gearBoxDamage = carDamageData.m_gearBoxDamage;

              
            // From here the values come from the status entry again; ERS store energy, deploy mode
            // and the per-lap harvest and deployment figures are copied unchanged.
            carStatusData_2018.m_vehicleFiaFlags = carStatusData.m_vehicleFiaFlags;
            carStatusData_2018.m_ersStoreEnergy = carStatusData.m_ersStoreEnergy;
            carStatusData_2018.m_ersDeployMode = carStatusData.m_ersDeployMode;
            carStatusData_2018.m_ersHarvestedThisLapMGUK = carStatusData.m_ersHarvestedThisLapMGUK;
            carStatusData_2018.m_ersHarvestedThisLapMGUH = carStatusData.m_ersHarvestedThisLapMGUH;
            carStatusData_2018.m_ersDeployedThisLap = carStatusData.m_ersDeployedThisLap;

            return carStatusData_2018;
        }
        /// <summary>
        /// Produces the 2018 car status packet by merging the stored status packet with the stored
        /// damage packet. Status slot N is paired with damage slot N for N from 1 to 20. The two
        /// source packets must therefore list cars in the same order for one car's status and
        /// damage to land in a single entry. Whatever packetCarDamageData holds when this runs is
        /// what gets merged.
        /// </summary>
        static byte[] To_2018_PacketCarStatusData()
        {
            packetCarStatusData_2018.m_header = To_Header_2018(packetstatusData.m_header);
            packetCarStatusData_2018.m_carStatusData1 = To_2018_CarStatusData(packetstatusData.m_carStatusData1, packetCarDamageData.m_carDamageData_1);
            packetCarStatusData_2018.m_carStatusData2 = To_2018_CarStatusData(packetstatusData.m_carStatusData2, packetCarDamageData.m_carDamageData_2);
            packetCarStatusData_2018.m_carStatusData3 = To_2018_CarStatusData(packetstatusData.m_carStatusData3, packetCarDamageData.m_carDamageData_3);
            packetCarStatusData_2018.m_carStatusData4 = To_2018_CarStatusData(packetstatusData.m_carStatusData4, packetCarDamageData.m_carDamageData_4);
            packetCarStatusData_2018.m_carStatusData5 = To_2018_CarStatusData(packetstatusData.m_carStatusData5, packetCarDamageData.m_carDamageData_5);
            packetCarStatusData_2018.m_carStatusData6 = To_2018_CarStatusData(packetstatusData.m_carStatusData6, packetCarDamageData.m_carDamageData_6);
            packetCarStatusData_2018.m_carStatusData7 = To_2018_CarStatusData(packetstatusData.m_carStatusData7, packetCarDamageData.m_carDamageData_7);
            packetCarStatusData_2018.m_carStatusData8 = To_2018_CarStatusData(packetstatusData.m_carStatusData8, packetCarDamageData.m_carDamageData_8);
            packetCarStatusData_2018.m_carStatusData9 = To_2018_CarStatusData(packetstatusData.m_carStatusData9, packetCarDamageData.m_carDamageData_9);
            packetCarStatusData_2018.m_carStatusData10 = To_2018_CarStatusData(packetstatusData.m_carStatusData10, packetCarDamageData.m_carDamageData_10);
            packetCarStatusData_2018.m_carStatusData11 = To_2018_CarStatusData(packetstatusData.m_carStatusData11, packetCarDamageData.m_carDamageData_11);
            packetCarStatusData_2018.m_carStatusData12 = To_2018_CarStatusData(packetstatusData.m_carStatusData12, packetCarDamageData.m_carDamageData_12);
            packetCarStatusData_2018.m_carStatusData13 = To_2018_CarStatusData(packetstatusData.m_carStatusData13, packetCarDamageData.m_carDamageData_13);
            packetCarStatusData_2018.m_carStatusData14 = To_2018_CarStatusData(packetstatusData.m_carStatusData14, packetCarDamageData.m_carDamageData_14);
            packetCarStatusData_2018.m_carStatusData15 = To_2018_CarStatusData(packetstatusData.m_carStatusData15, packetCarDamageData.m_carDamageData_15);
            packetCarStatusData_2018.m_carStatusData16 = To_2018_CarStatusData(packetstatusData.m_carStatusData16, packetCarDamageData.m_carDamageData_16);
            packetCarStatusData_2018.m_carStatusData17 = To_2018_CarStatusData(packetstatusData.m_carStatusData17, packetCarDamageData.m_carDamageData_17);
            packetCarStatusData_2018.m_carStatusData18 = To_2018_CarStatusData(packetstatusData.m_carStatusData18, packetCarDamageData.m_carDamageData_18);
            packetCarStatusData_2018.m_carStatusData19 = To_2018_CarStatusData(packetstatusData.m_carStatusData19, packetCarDamageData.m_carDamageData_19);
            packetCarStatusData_2018.m_carStatusData20 = To_2018_CarStatusData(packetstatusData.m_carStatusData20, packetCarDamageData.m_carDamageData_20);

            // Serialised only after all twenty merged entries are in place.
            return ByteCaster.GetBytes(packetCarStatusData_2018);
        }

        /// <summary>
        /// Groups one car's best-lap and best-sector results. Sector times are whole milliseconds
        /// in ushort, so each holds at most 65535 ms, about 65.5 seconds. The lap time is a float,
        /// and lap numbers are single bytes holding laps 0 to 255.
        /// </summary>
        struct BestTimes
        {
            public float m_bestLapTime;
            public byte m_bestLapNum;
            public ushort m_bestLapSector1TimeInMS;
            public ushort m_bestLapSector2TimeInMS;
            public ushort m_bestLapSector3TimeInMS;
            /// <summary>
            /// Each overall-best sector time is followed by its own lap number, whereas the three
            /// best-lap sector times above share the single m_bestLapNum.
            /// </summary>
            public ushort m_bestOverallSector1TimeInMS;
            public byte m_bestOverallSector1LapNum;
            public ushort m_bestOverallSector2TimeInMS;
            public byte m_bestOverallSector2LapNum;
            public ushort m_bestOverallSector3TimeInMS;
            public byte m_bestOverallSector3LapNum;
        }
    }
}
