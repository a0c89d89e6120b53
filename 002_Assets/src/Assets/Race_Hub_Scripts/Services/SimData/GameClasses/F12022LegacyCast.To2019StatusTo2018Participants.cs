/*
 * Converts the newer-format packets held by this class into the older 2019 and 2018 packet
 * layouts, and serializes each result to a byte array. The packet-level methods take no arguments.
 * Each one reads a class-level source packet, rebuilds a class-level target packet slot by slot
 * through a per-car or per-zone helper, and passes the filled target to ByteCaster.GetBytes. So
 * the source packets (telemetry, status, damage, motion, session, lap, event) and bestTimesArray
 * must be filled before the matching method runs. The 2019 car status packet is the only output
 * built from two sources: it merges per-car status with per-car damage.
 */
using Race_Hub_Scripts.Services.Helpers;
using System;
using System.Text;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public static partial class F12022LegacyCast
    {
        /// <summary>
        /// Copies one car's telemetry into the class-level 2019 target, field by field and by name,
        /// and returns it. The same target is overwritten on every call, so any field of it not
        /// assigned here keeps whatever the previous call left in it.
        /// </summary>
        static F12019UDPFormat.CarTelemetryData To_2019_CarTelemetryData(F12021UDPFormat.CarTelemetryData carTelemetryData)
        {
            carTelemetryData_2019.m_speed = carTelemetryData.m_speed;
            carTelemetryData_2019.m_throttle = carTelemetryData.m_throttle;
            carTelemetryData_2019.m_steer = carTelemetryData.m_steer;
            carTelemetryData_2019.m_brake = carTelemetryData.m_brake;
            carTelemetryData_2019.m_clutch = carTelemetryData.m_clutch;
            carTelemetryData_2019.m_gear = carTelemetryData.m_gear;
            carTelemetryData_2019.m_engineRPM = carTelemetryData.m_engineRPM;
            carTelemetryData_2019.m_drs = carTelemetryData.m_drs;
            carTelemetryData_2019.m_revLightsPercent = carTelemetryData.m_revLightsPercent;
            carTelemetryData_2019.m_brakesTemperatureRL = carTelemetryData.m_brakesTemperatureRL;
            carTelemetryData_2019.m_brakesTemperatureRR = carTelemetryData.m_brakesTemperatureRR;
            carTelemetryData_2019.m_brakesTemperatureFL = carTelemetryData.m_brakesTemperatureFL;
            carTelemetryData_2019.m_brakesTemperatureFR = carTelemetryData.m_brakesTemperatureFR;
            carTelemetryData_2019.m_tyresSurfaceTemperatureRL = carTelemetryData.m_tyresSurfaceTemperatureRL;
            carTelemetryData_2019.m_tyresSurfaceTemperatureRR = carTelemetryData.m_tyresSurfaceTemperatureRR;
            carTelemetryData_2019.m_tyresSurfaceTemperatureFL = carTelemetryData.m_tyresSurfaceTemperatureFL;
            carTelemetryData_2019.m_tyresSurfaceTemperatureFR = carTelemetryData.m_tyresSurfaceTemperatureFR;
            carTelemetryData_2019.m_tyresInnerTemperatureRL = carTelemetryData.m_tyresInnerTemperatureRL;
            carTelemetryData_2019.m_tyresInnerTemperatureRR = carTelemetryData.m_tyresInnerTemperatureRR;
            carTelemetryData_2019.m_tyresInnerTemperatureFL = carTelemetryData.m_tyresInnerTemperatureFL;
            carTelemetryData_2019.m_tyresInnerTemperatureFR = carTelemetryData.m_tyresInnerTemperatureFR;
            carTelemetryData_2019.m_engineTemperature = carTelemetryData.m_engineTemperature;
            carTelemetryData_2019.m_tyresPressureRL = carTelemetryData.m_tyresPressureRL;
            carTelemetryData_2019.m_tyresPressureRR = carTelemetryData.m_tyresPressureRR;
            carTelemetryData_2019.m_tyresPressureFL = carTelemetryData.m_tyresPressureFL;
            carTelemetryData_2019.m_tyresPressureFR = carTelemetryData.m_tyresPressureFR;
            carTelemetryData_2019.m_surfaceType1 = carTelemetryData.m_surfaceType1;
            carTelemetryData_2019.m_surfaceType2 = carTelemetryData.m_surfaceType2;
            carTelemetryData_2019.m_surfaceType3 = carTelemetryData.m_surfaceType3;
            carTelemetryData_2019.m_surfaceType4 = carTelemetryData.m_surfaceType4;
            return carTelemetryData_2019;
        }

        /// <summary>
        /// Builds the 2019 car telemetry packet from packettelemetryData. The header goes through
        /// To_Header_2019. The 20 car slots are converted in order, with source slot N always
        /// feeding target slot N, so car order is unchanged.
        /// </summary>
        static byte[] To_2019_PacketCarTelemetryData()
        {
            PacketCarTelemetryData_2019.m_header = To_Header_2019(packettelemetryData.m_header);
            PacketCarTelemetryData_2019.m_carTelemetryData1 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData1);
            PacketCarTelemetryData_2019.m_carTelemetryData2 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData2);
            PacketCarTelemetryData_2019.m_carTelemetryData3 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData3);
            PacketCarTelemetryData_2019.m_carTelemetryData4 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData4);
            PacketCarTelemetryData_2019.m_carTelemetryData5 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData5);
            PacketCarTelemetryData_2019.m_carTelemetryData6 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData6);
            PacketCarTelemetryData_2019.m_carTelemetryData7 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData7);
            PacketCarTelemetryData_2019.m_carTelemetryData8 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData8);
            PacketCarTelemetryData_2019.m_carTelemetryData9 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData9);
            PacketCarTelemetryData_2019.m_carTelemetryData10 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData10);
            PacketCarTelemetryData_2019.m_carTelemetryData11 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData11);
            PacketCarTelemetryData_2019.m_carTelemetryData12 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData12);
            PacketCarTelemetryData_2019.m_carTelemetryData13 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData13);
            PacketCarTelemetryData_2019.m_carTelemetryData14 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData14);
            PacketCarTelemetryData_2019.m_carTelemetryData15 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData15);
            PacketCarTelemetryData_2019.m_carTelemetryData16 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData16);
            PacketCarTelemetryData_2019.m_carTelemetryData17 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData17);
            PacketCarTelemetryData_2019.m_carTelemetryData18 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData18);
            PacketCarTelemetryData_2019.m_carTelemetryData19 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData19);
            PacketCarTelemetryData_2019.m_carTelemetryData20 = To_2019_CarTelemetryData(packettelemetryData.m_carTelemetryData20);
            // Serializes the filled struct; the length and field order of the returned bytes
            // follow the F12019UDPFormat.PacketCarTelemetryData layout, not the source layout.
            return ByteCaster.GetBytes<F12019UDPFormat.PacketCarTelemetryData>(PacketCarTelemetryData_2019);
        }

        /// <summary>
        /// Merges one car's status and damage into a single 2019 status record. Assists, fuel, RPM,
        /// gears, DRS, compound, flags and ERS come from carStatusData. Tyre wear, tyre damage,
        /// wing, engine and gearbox damage come from carDamageData, so the two arguments must
        /// describe the same car.
        /// </summary>
        static F12019UDPFormat.CarStatusData To_2019_CarStatusData(F12021UDPFormat.CarStatusData carStatusData, F12022UDPFormat.CarDamageData carDamageData)
        {
            carStatusData_2019.m_tractionControl = carStatusData.m_tractionControl;
            carStatusData_2019.m_antiLockBrakes = carStatusData.m_antiLockBrakes;
            carStatusData_2019.m_fuelMix = carStatusData.m_fuelMix;
            carStatusData_2019.m_frontBrakeBias = carStatusData.m_frontBrakeBias;
            carStatusData_2019.m_pitLimiterStatus = carStatusData.m_pitLimiterStatus;
            carStatusData_2019.m_fuelintank = carStatusData.m_fuelintank;
            carStatusData_2019.m_fuelCapacity = carStatusData.m_fuelCapacity;
            carStatusData_2019.m_fuelRemainingLaps = carStatusData.m_fuelRemainingLaps;
            carStatusData_2019.m_maxRPM = carStatusData.m_maxRPM;
            carStatusData_2019.m_idleRPM = carStatusData.m_idleRPM;
            carStatusData_2019.m_maxGears = carStatusData.m_maxGears;
            carStatusData_2019.m_drsAllowed = carStatusData.m_drsAllowed;
            // Convert.ToByte narrows each wear value. A fractional value is rounded to the nearest
            // whole number with ties to even (42.5 gives 42, 43.5 gives 44). A value below 0 or
            // above 255 throws OverflowException, which aborts the whole packet conversion.
            carStatusData_2019.m_tyresWearRL = Convert.ToByte(carDamageData.m_tyresWearRL);
            carStatusData_2019.m_tyresWearRR = Convert.ToByte(carDamageData.m_tyresWearRR);
            carStatusData_2019.m_tyresWearFL = Convert.ToByte(carDamageData.m_tyresWearFL);
            carStatusData_2019.m_tyresWearFR = Convert.ToByte(carDamageData.m_tyresWearFR);
            // Tyre damage and the wing, engine and gearbox damage below are assigned with no
            // conversion, so each source value goes into the record as it is.
            carStatusData_2019.m_tyresDamageRL = carDamageData.m_tyresDamageRL;
            carStatusData_2019.m_tyresDamageRR = carDamageData.m_tyresDamageRR;
            carStatusData_2019.m_tyresDamageFL = carDamageData.m_tyresDamageFL;
            carStatusData_2019.m_tyresDamageFR = carDamageData.m_tyresDamageFR;
            carStatusData_2019.m_frontLeftWingDamage = carDamageData.m_frontLeftWingDamage;
            carStatusData_2019.m_frontRightWingDamage = carDamageData.m_frontRightWingDamage;
            carStatusData_2019.m_rearWingDamage = carDamageData.m_rearWingDamage;
            carStatusData_2019.m_engineDamage = carDamageData.m_engineDamage;
            carStatusData_2019.m_gearBoxDamage = carDamageData.m_gearBoxDamage;
            // The rest of the record comes from carStatusData again: compound, FIA flag and ERS
            // values are copied unchanged.
            carStatusData_2019.m_actualTyreCompound = carStatusData.m_actualTyreCompound;
            carStatusData_2019.m_tyreVisualCompound = carStatusData.m_tyreVisualCompound;
            carStatusData_2019.m_vehicleFiaFlags = carStatusData.m_vehicleFiaFlags;
            carStatusData_2019.m_ersStoreEnergy = carStatusData.m_ersStoreEnergy;
            carStatusData_2019.m_ersDeployMode = carStatusData.m_ersDeployMode;
            carStatusData_2019.m_ersHarvestedThisLapMGUK = carStatusData.m_ersHarvestedThisLapMGUK;
            carStatusData_2019.m_ersHarvestedThisLapMGUH = carStatusData.m_ersHarvestedThisLapMGUH;
            carStatusData_2019.m_ersDeployedThisLap = carStatusData.m_ersDeployedThisLap;
            return carStatusData_2019;
        }

        /// <summary>
        /// Builds the 2019 car status packet by pairing packetstatusData slot N with
        /// packetCarDamageData slot N for each of the 20 cars. Each car's damage values are
        /// whatever packetCarDamageData holds at call time, even if that packet was received at a
        /// different moment than the status packet.
        /// </summary>
        static byte[] To_2019_PacketCarStatusData()
        {
            packetCarStatusData_2019.m_header = To_Header_2019(packetstatusData.m_header);
            // Status slots are named like m_carStatusData1 and damage slots like
            // m_carDamageData_1; the numeric suffix is what must match within each call.
            packetCarStatusData_2019.m_carStatusData1 = To_2019_CarStatusData(packetstatusData.m_carStatusData1, packetCarDamageData.m_carDamageData_1);
            packetCarStatusData_2019.m_carStatusData2 = To_2019_CarStatusData(packetstatusData.m_carStatusData2, packetCarDamageData.m_carDamageData_2);
            packetCarStatusData_2019.m_carStatusData3 = To_2019_CarStatusData(packetstatusData.m_carStatusData3, packetCarDamageData.m_carDamageData_3);
            packetCarStatusData_2019.m_carStatusData4 = To_2019_CarStatusData(packetstatusData.m_carStatusData4, packetCarDamageData.m_carDamageData_4);
            packetCarStatusData_2019.m_carStatusData5 = To_2019_CarStatusData(packetstatusData.m_carStatusData5, packetCarDamageData.m_carDamageData_5);
            packetCarStatusData_2019.m_carStatusData6 = To_2019_CarStatusData(packetstatusData.m_carStatusData6, packetCarDamageData.m_carDamageData_6);
            packetCarStatusData_2019.m_carStatusData7 = To_2019_CarStatusData(packetstatusData.m_carStatusData7, packetCarDamageData.m_carDamageData_7);
            packetCarStatusData_2019.m_carStatusData8 = To_2019_CarStatusData(packetstatusData.m_carStatusData8, packetCarDamageData.m_carDamageData_8);
            packetCarStatusData_2019.m_carStatusData9 = To_2019_CarStatusData(packetstatusData.m_carStatusData9, packetCarDamageData.m_carDamageData_9);
            packetCarStatusData_2019.m_carStatusData10 = To_2019_CarStatusData(packetstatusData.m_carStatusData10, packetCarDamageData.m_carDamageData_10);
            packetCarStatusData_2019.m_carStatusData11 = To_2019_CarStatusData(packetstatusData.m_carStatusData11, packetCarDamageData.m_carDamageData_11);
            packetCarStatusData_2019.m_carStatusData12 = To_2019_CarStatusData(packetstatusData.m_carStatusData12, packetCarDamageData.m_carDamageData_12);
            packetCarStatusData_2019.m_carStatusData13 = To_2019_CarStatusData(packetstatusData.m_carStatusData13, packetCarDamageData.m_carDamageData_13);
            packetCarStatusData_2019.m_carStatusData14 = To_2019_CarStatusData(packetstatusData.m_carStatusData14, packetCarDamageData.m_carDamageData_14);
            packetCarStatusData_2019.m_carStatusData15 = To_2019_CarStatusData(packetstatusData.m_carStatusData15, packetCarDamageData.m_carDamageData_15);
            packetCarStatusData_2019.m_carStatusData16 = To_2019_CarStatusData(packetstatusData.m_carStatusData16, packetCarDamageData.m_carDamageData_16);
            packetCarStatusData_2019.m_carStatusData17 = To_2019_CarStatusData(packetstatusData.m_carStatusData17, packetCarDamageData.m_carDamageData_17);
            packetCarStatusData_2019.m_carStatusData18 = To_2019_CarStatusData(packetstatusData.m_carStatusData18, packetCarDamageData.m_carDamageData_18);
            packetCarStatusData_2019.m_carStatusData19 = To_2019_CarStatusData(packetstatusData.m_carStatusData19, packetCarDamageData.m_carDamageData_19);
            packetCarStatusData_2019.m_carStatusData20 = To_2019_CarStatusData(packetstatusData.m_carStatusData20, packetCarDamageData.m_carDamageData_20);
            // Serializes the merged status struct in the F12019UDPFormat.PacketCarStatusData
            // layout.
            return ByteCaster.GetBytes<F12019UDPFormat.PacketCarStatusData>(packetCarStatusData_2019);
        }

        /// <summary>
        /// Rewrites a newer header as a 2018 header, filling and returning the shared header_2018
        /// target. m_packetFormat is set to 2018 rather than copied, so the output always announces
        /// the 2018 layout whatever format value the source carries.
        /// </summary>
        static F12018UDPFormat.PacketHeader To_Header_2018(F12021UDPFormat.PacketHeader PacketHeader)
        {
            header_2018.m_packetFormat = 2018;
            header_2018.m_packetVersion = PacketHeader.m_packetVersion;
            // The explicit byte cast narrows the packet id to fit the target field. The id is
            // passed through numerically and is not remapped.
            header_2018.m_packetId = (byte)PacketHeader.m_packetId;
            // Session UID, session time, frame id and player index are copied unchanged, so all
            // 2018 packets built from one source frame carry identical values in these header
            // fields.
            header_2018.m_sessionUID = PacketHeader.m_sessionUID;
            header_2018.m_sessionTime = PacketHeader.m_sessionTime;
            header_2018.m_frameIdentifier = PacketHeader.m_frameIdentifier;
            header_2018.m_playerCarIndex = PacketHeader.m_playerCarIndex;
            return header_2018;
        }

        /// <summary>
        /// Converts one car's motion record by serializing the newer struct to bytes and reading
        /// those bytes back as the 2018 struct. Fields therefore map by byte offset, not by name.
        /// Any change to field order or size in either struct shifts every field after it.
        /// </summary>
        static F12018UDPFormat.CarMotionData To_2018_CarMotionData(F12021UDPFormat.CarMotionData CarMotionData)
        {
            // Two steps run per call: GetBytes produces the newer struct's bytes and GetStructure
            // reinterprets them as F12018UDPFormat.CarMotionData.
            return ByteCaster.GetStructure<F12018UDPFormat.CarMotionData>(ByteCaster.GetBytes<F12021UDPFormat.CarMotionData>(CarMotionData));
        }

        /// <summary>
        /// Builds the 2018 motion packet. The header goes through To_Header_2018 and the 20 car
        /// slots through the byte-level To_2018_CarMotionData. Then the packet-level suspension,
        /// wheel, local velocity, angular and front-wheel values are copied directly by name.
        /// </summary>
        static byte[] To_2018_PacketMotionData()
        {
            packetmotionData_2018.m_header = To_Header_2018(packetmotionData.m_header);
            // Every slot uses the same byte-level conversion, so any layout mismatch between the
            // two car motion structs affects all 20 cars in the same way.
            packetmotionData_2018.m_carMotionData1 = To_2018_CarMotionData(packetmotionData.m_carMotionData1);
            packetmotionData_2018.m_carMotionData2 = To_2018_CarMotionData(packetmotionData.m_carMotionData2);
            packetmotionData_2018.m_carMotionData3 = To_2018_CarMotionData(packetmotionData.m_carMotionData3);
            packetmotionData_2018.m_carMotionData4 = To_2018_CarMotionData(packetmotionData.m_carMotionData4);
            packetmotionData_2018.m_carMotionData5 = To_2018_CarMotionData(packetmotionData.m_carMotionData5);
            packetmotionData_2018.m_carMotionData6 = To_2018_CarMotionData(packetmotionData.m_carMotionData6);
            packetmotionData_2018.m_carMotionData7 = To_2018_CarMotionData(packetmotionData.m_carMotionData7);
            packetmotionData_2018.m_carMotionData8 = To_2018_CarMotionData(packetmotionData.m_carMotionData8);
            packetmotionData_2018.m_carMotionData9 = To_2018_CarMotionData(packetmotionData.m_carMotionData9);
            packetmotionData_2018.m_carMotionData10 = To_2018_CarMotionData(packetmotionData.m_carMotionData10);
            packetmotionData_2018.m_carMotionData11 = To_2018_CarMotionData(packetmotionData.m_carMotionData11);
            packetmotionData_2018.m_carMotionData12 = To_2018_CarMotionData(packetmotionData.m_carMotionData12);
            packetmotionData_2018.m_carMotionData13 = To_2018_CarMotionData(packetmotionData.m_carMotionData13);
            packetmotionData_2018.m_carMotionData14 = To_2018_CarMotionData(packetmotionData.m_carMotionData14);
            packetmotionData_2018.m_carMotionData15 = To_2018_CarMotionData(packetmotionData.m_carMotionData15);
            packetmotionData_2018.m_carMotionData16 = To_2018_CarMotionData(packetmotionData.m_carMotionData16);
            packetmotionData_2018.m_carMotionData17 = To_2018_CarMotionData(packetmotionData.m_carMotionData17);
            packetmotionData_2018.m_carMotionData18 = To_2018_CarMotionData(packetmotionData.m_carMotionData18);
            packetmotionData_2018.m_carMotionData19 = To_2018_CarMotionData(packetmotionData.m_carMotionData19);
            packetmotionData_2018.m_carMotionData20 = To_2018_CarMotionData(packetmotionData.m_carMotionData20);
            // Each RL, RR, FL, FR group keeps the same corner suffix on both sides; swapping a
            // suffix here would move data to the wrong wheel.
            packetmotionData_2018.m_suspensionPositionRL = packetmotionData.m_suspensionPositionRL;
            packetmotionData_2018.m_suspensionPositionRR = packetmotionData.m_suspensionPositionRR;
            packetmotionData_2018.m_suspensionPositionFL = packetmotionData.m_suspensionPositionFL;
            packetmotionData_2018.m_suspensionPositionFR = packetmotionData.m_suspensionPositionFR;
            packetmotionData_2018.m_suspensionVelocityRL = packetmotionData.m_suspensionVelocityRL;
            packetmotionData_2018.m_suspensionVelocityRR = packetmotionData.m_suspensionVelocityRR;
            packetmotionData_2018.m_suspensionVelocityFL = packetmotionData.m_suspensionVelocityFL;
            packetmotionData_2018.m_suspensionVelocityFR = packetmotionData.m_suspensionVelocityFR;
            packetmotionData_2018.m_suspensionAccelerationRL = packetmotionData.m_suspensionAccelerationRL;
            packetmotionData_2018.m_suspensionAccelerationRR = packetmotionData.m_suspensionAccelerationRR;
            packetmotionData_2018.m_suspensionAccelerationFL = packetmotionData.m_suspensionAccelerationFL;
            packetmotionData_2018.m_suspensionAccelerationFR = packetmotionData.m_suspensionAccelerationFR;
            packetmotionData_2018.m_wheelSpeedRL = packetmotionData.m_wheelSpeedRL;
            packetmotionData_2018.m_wheelSpeedRR = packetmotionData.m_wheelSpeedRR;
            packetmotionData_2018.m_wheelSpeedFL = packetmotionData.m_wheelSpeedFL;
            packetmotionData_2018.m_wheelSpeedFR = packetmotionData.m_wheelSpeedFR;
            packetmotionData_2018.m_wheelSlipRL = packetmotionData.m_wheelSlipRL;
            packetmotionData_2018.m_wheelSlipRR = packetmotionData.m_wheelSlipRR;
            packetmotionData_2018.m_wheelSlipFL = packetmotionData.m_wheelSlipFL;
            packetmotionData_2018.m_wheelSlipFR = packetmotionData.m_wheelSlipFR;
            // Local velocity, angular velocity and angular acceleration keep their X, Y, Z axis
            // suffix on both sides, so no axis is remapped.
            packetmotionData_2018.m_localVelocityX = packetmotionData.m_localVelocityX;
            packetmotionData_2018.m_localVelocityY = packetmotionData.m_localVelocityY;
            packetmotionData_2018.m_localVelocityZ = packetmotionData.m_localVelocityZ;
            packetmotionData_2018.m_angularVelocityX = packetmotionData.m_angularVelocityX;
            packetmotionData_2018.m_angularVelocityY = packetmotionData.m_angularVelocityY;
            packetmotionData_2018.m_angularVelocityZ = packetmotionData.m_angularVelocityZ;
            packetmotionData_2018.m_angularAccelerationX = packetmotionData.m_angularAccelerationX;
            packetmotionData_2018.m_angularAccelerationY = packetmotionData.m_angularAccelerationY;
            packetmotionData_2018.m_angularAccelerationZ = packetmotionData.m_angularAccelerationZ;
            packetmotionData_2018.m_frontWheelsAngle = packetmotionData.m_frontWheelsAngle;
            // Serializes the filled motion struct in the F12018UDPFormat.PacketMotionData layout.
            return ByteCaster.GetBytes<F12018UDPFormat.PacketMotionData>(packetmotionData_2018);
        }

        /// <summary>
        /// Copies one marshal zone's start and flag into the shared 2018 zone target and returns
        /// it. That target is reused for all 21 zones, so each call overwrites the previous zone's
        /// values.
        /// </summary>
        static F12018UDPFormat.MarshalZone To_2018_MarshalZone(F12021UDPFormat.MarshalZone marshalZone)
        {
            marshalZone_2018.m_zoneStart = marshalZone.m_zoneStart;
            marshalZone_2018.m_zoneFlag = marshalZone.m_zoneFlag;
            return marshalZone_2018;
        }

        /// <summary>
        /// Builds the 2018 session packet from sessionData.sessionData2021. Scalar fields are
        /// copied by name, except that the lap count is adjusted in the one-lap case and the
        /// session type is narrowed to a byte. The 21 marshal zone slots are then converted in
        /// order.
        /// </summary>
        static byte[] To_2018_SessionData()
        {
            sessionData_2018.m_header = To_Header_2018(sessionData.sessionData2021.m_header);
            sessionData_2018.m_weather = sessionData.sessionData2021.m_weather;
            sessionData_2018.m_trackTemperature = sessionData.sessionData2021.m_trackTemperature;
            sessionData_2018.m_airTemperature = sessionData.sessionData2021.m_airTemperature;
            // A source total of exactly 1 lap is written as 79. Every other value, including 0,
            // passes through unchanged: 1 becomes 79, 2 stays 2, and 58 stays 58.
            if (sessionData.sessionData2021.m_totalLaps == 1)//2018 minimum 2 laps
            {
                sessionData_2018.m_totalLaps = 79;
            }
            else
            {
                sessionData_2018.m_totalLaps = sessionData.sessionData2021.m_totalLaps;
            }
            sessionData_2018.m_trackLength = sessionData.sessionData2021.m_trackLength;
            // The byte cast narrows the session type to the target field. The value is carried
            // over numerically and is not translated between formats.
            sessionData_2018.m_sessionType = (byte)sessionData.sessionData2021.m_sessionType;
            sessionData_2018.m_trackId = sessionData.sessionData2021.m_trackId;
            sessionData_2018.m_formula = sessionData.sessionData2021.m_formula;
            sessionData_2018.m_sessionTimeLeft = sessionData.sessionData2021.m_sessionTimeLeft;
            sessionData_2018.m_sessionDuration = sessionData.sessionData2021.m_sessionDuration;
            sessionData_2018.m_pitSpeedLimit = sessionData.sessionData2021.m_pitSpeedLimit;
            sessionData_2018.m_gamePaused = sessionData.sessionData2021.m_gamePaused;
            sessionData_2018.m_isSpectating = sessionData.sessionData2021.m_isSpectating;
            sessionData_2018.m_spectatorCarIndex = sessionData.sessionData2021.m_spectatorCarIndex;
            sessionData_2018.m_sliProNativeSupport = sessionData.sessionData2021.m_sliProNativeSupport;
            // m_numMarshalZones is copied as reported, while all 21 zone slots below are always
            // filled. Slots beyond that count carry whatever the source held in them.
            sessionData_2018.m_numMarshalZones = sessionData.sessionData2021.m_numMarshalZones;

            // Source zone slot N feeds target zone slot N, so zone order and numbering are
            // unchanged.
            sessionData_2018.m_marshalZones1 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones1);
            sessionData_2018.m_marshalZones2 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones2);
            sessionData_2018.m_marshalZones3 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones3);
            sessionData_2018.m_marshalZones4 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones4);
            sessionData_2018.m_marshalZones5 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones5);
            sessionData_2018.m_marshalZones6 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones6);
            sessionData_2018.m_marshalZones7 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones7);
            sessionData_2018.m_marshalZones8 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones8);
            sessionData_2018.m_marshalZones9 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones9);
            sessionData_2018.m_marshalZones10 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones10);
            sessionData_2018.m_marshalZones11 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones11);
            sessionData_2018.m_marshalZones12 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones12);
            sessionData_2018.m_marshalZones13 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones13);
            sessionData_2018.m_marshalZones14 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones14);
            sessionData_2018.m_marshalZones15 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones15);
            sessionData_2018.m_marshalZones16 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones16);
            sessionData_2018.m_marshalZones17 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones17);
            sessionData_2018.m_marshalZones18 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones18);
            sessionData_2018.m_marshalZones19 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones19);
            sessionData_2018.m_marshalZones20 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones20);
            sessionData_2018.m_marshalZones21 = To_2018_MarshalZone(sessionData.sessionData2021.m_marshalZones21);

            // Safety car status and the network flag are copied unchanged. The byte position of
            // every field in the output is fixed by the 2018 struct, not by the order of these
            // assignments.
            sessionData_2018.m_safetyCarStatus = sessionData.sessionData2021.m_safetyCarStatus;
            sessionData_2018.m_networkGame = sessionData.sessionData2021.m_networkGame;
            // Serializes the filled session struct in the F12018UDPFormat.SessionData layout.
            return ByteCaster.GetBytes<F12018UDPFormat.SessionData>(sessionData_2018);
        }

        /// <summary>
        /// Converts one car's lap record to 2018, writing into the shared lapData_2018 target.
        /// Millisecond times become float seconds. The best lap time comes from bestTimesArray at
        /// driveridx rather than from LapData, so that array must be filled beforehand and hold at
        /// least driveridx + 1 entries, or indexing throws IndexOutOfRangeException.
        /// </summary>
        static F12018UDPFormat.LapData To_2018_LapData(F12021UDPFormat.LapData LapData, int driveridx)
        {
            // Dividing by 1000.0 makes the division floating-point so the fraction survives: 83456
            // ms gives 83.456 s, whereas integer division by 1000 would give 83. The double result
            // is then narrowed to float.
            lapData_2018.m_lastLapTime = (float)(LapData.m_lastLapTimeInMS / 1000.0);
            lapData_2018.m_currentLapTime = (float)(LapData.m_currentLapTimeInMS / 1000.0);
            lapData_2018.m_bestLapTime = bestTimesArray[driveridx].m_bestLapTime;
            // Sector times use the same conversion, for example 27105 ms becomes 27.105 s.
            lapData_2018.m_sector1Time = (float)(LapData.m_sector1TimeInMS / 1000.0);
            lapData_2018.m_sector2Time = (float)(LapData.m_sector2TimeInMS / 1000.0);
            // Distances, safety car delta, position, lap number, pit and sector status, penalties,
            // grid position and driver and result status are copied unchanged by name.
            lapData_2018.m_lapDistance = LapData.m_lapDistance;
            lapData_2018.m_totalDistance = LapData.m_totalDistance;
            lapData_2018.m_safetyCarDelta = LapData.m_safetyCarDelta;
            lapData_2018.m_carPosition = LapData.m_carPosition;
            lapData_2018.m_currentLapNum = LapData.m_currentLapNum;
            lapData_2018.m_pitStatus = LapData.m_pitStatus;
            lapData_2018.m_sector = LapData.m_sector;
            lapData_2018.m_currentLapInvalid = LapData.m_currentLapInvalid;
            lapData_2018.m_penalties = LapData.m_penalties;
            lapData_2018.m_gridPosition = LapData.m_gridPosition;
            lapData_2018.m_driverStatus = LapData.m_driverStatus;
            lapData_2018.m_resultStatus = LapData.m_resultStatus;
            return lapData_2018;
        }

        /// <summary>
        /// Builds the 2018 lap packet. Each of the 20 slots passes its zero-based position as
        /// driveridx, so m_lapData1 reads bestTimesArray[0] and m_lapData20 reads
        /// bestTimesArray[19]. This explicit index is the only thing tying a car's best lap to its
        /// slot.
        /// </summary>
        static byte[] To_2018_PacketLapData()
        {

            // Lap data, like session data, is reached through a wrapper: the actual source packet
            // sits under packetlapData.packetLapData2021.
            packetlapData_2018.m_header = To_Header_2018(packetlapData.packetLapData2021.m_header);
            packetlapData_2018.m_lapData1 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData1, 0);
            packetlapData_2018.m_lapData2 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData2, 1);
            packetlapData_2018.m_lapData3 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData3, 2);
            packetlapData_2018.m_lapData4 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData4, 3);
            packetlapData_2018.m_lapData5 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData5, 4);
            packetlapData_2018.m_lapData6 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData6, 5);
            packetlapData_2018.m_lapData7 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData7, 6);
            packetlapData_2018.m_lapData8 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData8, 7);
            packetlapData_2018.m_lapData9 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData9, 8);
            packetlapData_2018.m_lapData10 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData10, 9);
            packetlapData_2018.m_lapData11 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData11, 10);
            packetlapData_2018.m_lapData12 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData12, 11);
            packetlapData_2018.m_lapData13 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData13, 12);
            packetlapData_2018.m_lapData14 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData14, 13);
            packetlapData_2018.m_lapData15 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData15, 14);
            packetlapData_2018.m_lapData16 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData16, 15);
            packetlapData_2018.m_lapData17 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData17, 16);
            packetlapData_2018.m_lapData18 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData18, 17);
            packetlapData_2018.m_lapData19 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData19, 18);
            packetlapData_2018.m_lapData20 = To_2018_LapData(packetlapData.packetLapData2021.m_lapData20, 19);
            // Serializes the filled lap struct in the F12018UDPFormat.PacketLapData layout.
            return ByteCaster.GetBytes<F12018UDPFormat.PacketLapData>(packetlapData_2018);
        }

        /// <summary>
        /// Builds the 2018 event packet from eventData. The header goes through To_Header_2018, the
        /// event string code is assigned as is, and only the first three detail elements are
        /// transferred.
        /// </summary>
        static byte[] To_2018_EventData()
        {
            eventData_2018.m_header = To_Header_2018(eventData.m_header);
            eventData_2018.m_eventStringCode = eventData.m_eventStringCode;
            // These assignments write into existing elements of eventData_2018.m_eventDetails.
            // Both detail arrays must already exist with at least three elements: a null array
            // throws NullReferenceException and a shorter one throws IndexOutOfRangeException. Any
            // elements past index 2 keep their previous values.
            eventData_2018.m_eventDetails[0] = eventData.m_eventDetails[0];
            eventData_2018.m_eventDetails[1] = eventData.m_eventDetails[1];
            eventData_2018.m_eventDetails[2] = eventData.m_eventDetails[2];
            // Serializes the event struct in the F12018UDPFormat.EventData layout, including
            // whatever the detail elements hold.
            return ByteCaster.GetBytes<F12018UDPFormat.EventData>(eventData_2018);
        }

        /// <summary>
        /// Converts a name block by serializing the newer struct and reading the bytes back as the
        /// 2018 type, storing the result in the shared m_48Bytes_2018. The name bytes map by
        /// position with no text decoding or re-encoding.
        /// </summary>
        static F12018UDPFormat.m_48Bytes To_2018_m_48Bytes(F12021UDPFormat.m_48Bytes name_bytes)
        {
            m_48Bytes_2018 = ByteCaster.GetStructure<F12018UDPFormat.m_48Bytes>(ByteCaster.GetBytes<F12021UDPFormat.m_48Bytes>(name_bytes));
            return m_48Bytes_2018;
        }

        /// <summary>
        /// Copies one participant's AI flag, driver id, team id, race number and nationality by
        /// name into the shared 2018 participant target. The name goes through To_2018_m_48Bytes,
        /// so it stays raw bytes.
        /// </summary>
        static F12018UDPFormat.ParticipantData To_2018_ParticipantData(F12021UDPFormat.ParticipantData participantData)
        {
            participantData_2018.m_aiControlled = participantData.m_aiControlled;
            participantData_2018.m_driverId = participantData.m_driverId;
            participantData_2018.m_teamId = participantData.m_teamId;
            participantData_2018.m_raceNumber = participantData.m_raceNumber;
            participantData_2018.m_nationality = participantData.m_nationality;
            // The name block is converted last, after the scalar fields. Its result is first
            // stored in m_48Bytes_2018 and then placed into this participant record.
            participantData_2018.m_name_bytes = To_2018_m_48Bytes(participantData.m_name_bytes);
            return participantData_2018;
        }
    }
}
