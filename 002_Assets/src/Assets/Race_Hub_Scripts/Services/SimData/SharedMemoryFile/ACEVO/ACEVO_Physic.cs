/*
 * Describes the byte layout of the physics shared-memory page and reads it into a managed struct,
 * following the same pattern as the graphics reader. SPageFilePhysics lists floats, ints,
 * four-element per-wheel arrays and 12-byte coordinate triples back to back under Pack = 1, so
 * field order alone fixes the offsets. ACEVO_SMF_Physic opens its own GenericSMFwithSequence on a
 * fixed name, reads Marshal.SizeOf bytes, and ByteCaster turns them into data. SMEvoCoordinates is
 * also used by the graphics page for car_coordinates.
 */
using Race_Hub_Scripts.Services.Helpers;
using System;
using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile.ACEVO
{
    public class ACEVO_Physic
    {
        /// <summary>
        /// Three floats, 12 bytes, with no padding. A layout change here also moves every field
        /// after car_coordinates in the graphics struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SMEvoCoordinates
        {
            public float one_X;
            public float two_Y;
            public float three_Z;
        }


        /// <summary>
        /// With Pack = 1 and no padding fields, each field starts exactly where the previous one
        /// ends. Inserting, removing or resizing one shifts every later value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SPageFilePhysics
        {
            public int packetId;
            public float gas;
            public float brake;
            public float fuel;
            public int gear;
            public int rpms;
            public float steerAngle;
            public float speedKmh;
            public SMEvoCoordinates velocity_x3;
            public SMEvoCoordinates accG_x3;

            /// <summary>
            /// Each _x4 array is four floats, 16 bytes, inline in the page. Indices 0 to 3 match
            /// the WheelOrder range.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] wheelSlip_x4;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] wheelLoad_x4;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] wheelsPressure_x4;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] wheelAngularSpeed_x4;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] tyreWear_x4;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] tyreDirtyLevel_x4;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] tyreCoreTemperature_x4;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] camberRAD_x4;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] suspensionTravel_x4;

            public float drs;
            public float tc;
            public float heading;
            public float pitch;
            public float roll;
            public float cgHeight;

            /// <summary>
            /// Five floats, 20 bytes, unlike the four-element per-wheel arrays around it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public float[] carDamage_x5;

            /// <summary>
            /// These flags are 4-byte ints, unlike the byte flags of the graphics page. Changing
            /// one to byte or bool would shift every later field.
            /// </summary>
            public int numberOfTyresOut;
            public int pitLimiterOn;
            public float abs;
            public float kersCharge;
            public float kersInput;
            public int autoShifterOn;
            public float rideHeight_1;
            public float rideHeight_2;
            public float turboBoost;
            public float ballast;
            public float airDensity;
            public float airTemp;
            public float roadTemp;
            public SMEvoCoordinates localAngularVel;
            public float finalFF;
            public float performanceMeter;
            public int engineBrake;
            public int ersRecoveryLevel;
            public int ersPowerLevel;
            public int ersHeatCharging;
            public int ersIsCharging;
            public float kersCurrentKJ;
            public int drsAvailable;
            public int drsEnabled;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] brakeTemp;

            public float Clutch;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] TireTemp_Inside;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] TireTemp_Center;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] TireTemp_Outside;

            public int isAicontrolled;

            /// <summary>
            /// Each of the three contact-point arrays holds four 12-byte triples, 48 bytes each.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public SMEvoCoordinates[] TirecontactPoint;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public SMEvoCoordinates[] TirecontactPoint_Normal;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public SMEvoCoordinates[] TirecontactPoint_Heading;

            public float BrakeBias;
            public SMEvoCoordinates loaclVelocity;
            public int P2P_Activation;
            public int P2P_Status;
            public int currentMaxRpm;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] mz;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] fx;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] fy;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] slipRatio;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] slipAngle;
            public int tc_inAction;
            public int ABS_inAction;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] suspensionDamage;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] TireTemp_2;
            public float waterTemp;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] brakePressure;
            public int frontBrakeCompound;
            public int rearBrakeCompound;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] padLife;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] discLife;
            public int ignitionOn;
            public int starterEngineOn;
            public int isEngineRunning;
            public float kerbVibration;
            public float slipVibrations;
            public float gVibrations;
            public float absVibrations;
        }



        /// <summary>
        /// Same contract as ACEVO_SMF_Grafic, without the sized GetBuffer overload.
        /// </summary>
        public class ACEVO_SMF_Physic
        {
            private string smName = @"Local\acevo_pmf_physics";
            private byte[] buffer;
            /// <summary>
            /// Default struct with null arrays until the first successful CastData. After that it
            /// is replaced whole each time.
            /// </summary>
            public SPageFilePhysics data;
            
            int sizeOfStruct;
            GenericSMFwithSequence genericSMFwithSequence;



            /// <summary>
            /// The shared-memory name and the struct size are fixed here, so every later read asks
            /// for the same byte count.
            /// </summary>
            public ACEVO_SMF_Physic()
            {
                genericSMFwithSequence = new(smName, 0, 1);
                sizeOfStruct = Marshal.SizeOf(typeof(SPageFilePhysics));

                sizeOfStruct = Marshal.SizeOf<SPageFilePhysics>();
                data = new();
            }

            public bool IsOpen()
            {
                return genericSMFwithSequence.isOpen();
            }

            public byte[] GetBuffer()
            {
                return genericSMFwithSequence.ReadFile_2_Buffer(sizeOfStruct);
            }

            /// <summary>
            /// Returns false and leaves data untouched when the read yields null or the cast
            /// throws. It returns true only after data has been replaced.
            /// </summary>
            public bool CastData()
            {
                buffer = genericSMFwithSequence.ReadFile_2_Buffer(sizeOfStruct);

                if (buffer == null) return false;

                try
                {
                    data = ByteCaster.GetStructure<SPageFilePhysics>(buffer);
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }


            /// <summary>
            /// Disposes the reader used by IsOpen, GetBuffer and CastData. The null-conditional
            /// call does nothing when the reader is null.
            /// </summary>
            public void Close()
            {
                genericSMFwithSequence?.Dispose();
            }

        }

    }

}
