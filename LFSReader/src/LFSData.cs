using System;
using System.Collections.Generic;
using InSimDotNet;
using InSimDotNet.Out;
using InSimDotNet.Packets;
using LFSReader.LFS;

namespace LFSReader
{
    /// <summary>
    /// One sample of the game: the gauge values, the motion packet and the session packets.
    /// </summary>
    public class LFSData : OutGaugeEventArgsEx<OutSimPack2>
    {
        public LFSData()
        {
        }

        public LFSData(OutGaugeEventArgs source, OutSimPack2 outSim2) : base(source)
        {
            OutSim2 = outSim2;
        }

        /// <summary>
        /// A field, not a property, so PreParseData can assign into the struct.
        /// </summary>
        public OutSimPack2 OutSim2;

        public Vector AngVel => OutSim2.OSMain.AngVel;

        public float Heading => OutSim2.OSMain.Heading;

        public float Pitch => OutSim2.OSMain.Pitch;

        public float Roll => OutSim2.OSMain.Roll;

        public Vector Accel => OutSim2.OSMain.Accel;

        public Vec Pos => OutSim2.OSMain.Pos;

        public IS_LAP LapData { get; set; }

        public DateTime? LapDataReceivedAt { get; set; }

        public IS_STA StatusData { get; set; }

        public DateTime? LastConnTime { get; set; }

        public Dictionary<int, IsInfos<IS_SPX>> Spx { get; set; }

        public DateTime PacketTime { get; set; }
    }
}
