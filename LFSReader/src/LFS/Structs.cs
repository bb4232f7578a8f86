/*
 * Describes the OutSim 2 telemetry packet as value types for marshalling from raw bytes.
 * OutSimPack2 nests the main motion block, the driver inputs, engine and distance fields, four
 * wheel records and two trailing floats, in that order. Vector and Vec come from InSimDotNet.
 */
using InSimDotNet;
using System.Runtime.InteropServices;

namespace LFSReader.LFS
{
    public struct OutSimMain
    {
        public Vector AngVel;
        public float Heading, Pitch, Roll;
        public Vector Accel;
        public Vector Vel;
        public Vec Pos;
    }
    public struct OutSimInputs
    {
        public float Throttle, Brake, InputSteer, Clutch, Handbrake;
    }

    /// <summary>
    /// An OutSim 2 packet with every field group (OutSim Opts 1ff), in the packet's order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct OutSimPack2
    {
        /// <summary>
        /// With CharSet.Ansi each of the four chars marshals as one byte.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public char[] Header;
        public int ID;
        public uint Time;
        public OutSimMain OSMain;
        public OutSimInputs OSInputs;
        public byte Gear, Sp1, Sp2, Sp3;
        public float EngineAngVel, MaxTorqueAtVel;
        public float CurrentLapDist, IndexedDistance;
        /// <summary>
        /// Always exactly four wheel records when marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public OutSimWheel[] OSWheels;
        public float SteerTorque, Spare;
    }

    public struct OutSimWheel
    {
        public float SuspDeflect, Steer, XForce, YForce, VerticalLoad, AngVel, LeanRelToRoad;
        /// <summary>
        /// These four bytes fill one four-byte slot, so the floats after them stay aligned without
        /// padding.
        /// </summary>
        public byte AirTemp, SlipFraction, Touching, Sp3;
        public float SlipRatio, TanSlipAngle;
    }
}
