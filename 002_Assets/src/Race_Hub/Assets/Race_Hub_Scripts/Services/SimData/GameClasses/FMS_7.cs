using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    // Forza Motorsport 7 "Data Out": Sled (232 bytes) followed by Car Dash (79 bytes), 311 bytes a packet
    public class FMS_7
    {
        private Sim_ID simID = Sim_ID.FMS_7;

        public FMS_7(List<string> ProcessNames)
        {
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                List<byte[]> allRecbytes = Receive.GetData();
                if (allRecbytes is null)
                {
                    Thread.Sleep(1);
                }
            }
            GlobalSimData.Clear(1);
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ForzaSledDataStruct
        {
            public int IsRaceOn;
            public uint TimestampMS;
            public float EngineMaxRpm;
            public float EngineIdleRpm;
            public float CurrentEngineRpm;
            public float AccelerationX, AccelerationY, AccelerationZ;
            public float VelocityX, VelocityY, VelocityZ;
            public float AngularVelocityX, AngularVelocityY, AngularVelocityZ;
            public float Yaw, Pitch, Roll;
            public float NormalizedSuspensionTravelFrontLeft, NormalizedSuspensionTravelFrontRight, NormalizedSuspensionTravelRearLeft, NormalizedSuspensionTravelRearRight;
            public float TireSlipRatioFrontLeft, TireSlipRatioFrontRight, TireSlipRatioRearLeft, TireSlipRatioRearRight;
            public float WheelRotationSpeedFrontLeft, WheelRotationSpeedFrontRight, WheelRotationSpeedRearLeft, WheelRotationSpeedRearRight;
            public int WheelOnRumbleStripFrontLeft, WheelOnRumbleStripFrontRight, WheelOnRumbleStripRearLeft, WheelOnRumbleStripRearRight;
            public float WheelInPuddleDepthFrontLeft, WheelInPuddleDepthFrontRight, WheelInPuddleDepthRearLeft, WheelInPuddleDepthRearRight;
            public float SurfaceRumbleFrontLeft, SurfaceRumbleFrontRight, SurfaceRumbleRearLeft, SurfaceRumbleRearRight;
            public float TireSlipAngleFrontLeft, TireSlipAngleFrontRight, TireSlipAngleRearLeft, TireSlipAngleRearRight;
            public float TireCombinedSlipFrontLeft, TireCombinedSlipFrontRight, TireCombinedSlipRearLeft, TireCombinedSlipRearRight;
            public float SuspensionTravelMetersFrontLeft, SuspensionTravelMetersFrontRight, SuspensionTravelMetersRearLeft, SuspensionTravelMetersRearRight;
            public int CarOrdinal;
            public int CarClass;
            public int CarPerformanceIndex;
            public int DrivetrainType;
            public int NumCylinders;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ForzaCarDashDataStruct
        {
            public float PositionX, PositionY, PositionZ;
            public float Speed;
            public float Power;
            public float Torque;
            public float TireTempFrontLeft, TireTempFrontRight, TireTempRearLeft, TireTempRearRight;
            public float Boost;
            public float Fuel;
            public float DistanceTraveled;
            public float BestLap;
            public float LastLap;
            public float CurrentLap;
            public float CurrentRaceTime;
            public ushort LapNumber;
            public byte RacePosition;
            public byte Accel;
            public byte Brake;
            public byte Clutch;
            public byte HandBrake;
            public byte Gear;
            public sbyte Steer;
            public sbyte NormalizedDrivingLine;
            public sbyte NormalizedAIBrakeDifference;
        }
    }
}
