// Replacement for the InSimDotNet library's packets (not served by NuGet here): the packets and
// fields the plug-in uses, read from and written to the InSim wire format.
using System;

namespace InSimDotNet.Packets
{
    public enum PacketType : byte
    {
        ISP_ISI = 1,
        ISP_VER = 2,
        ISP_TINY = 3,
        ISP_STA = 5,
        ISP_RST = 17,
        ISP_LAP = 24,
        ISP_SPX = 25,
        ISP_FIN = 34
    }

    public enum TinyType : byte
    {
        TINY_NONE = 0,
        TINY_GTH = 8,
        TINY_RST = 19
    }

    /// <summary>
    /// Game state: the viewed player, the race laps and the track code.
    /// </summary>
    public class IS_STA
    {
        public IS_STA(byte[] b)
        {
            ViewPLID = b[11];
            RaceLaps = b[17];
            Track = System.Text.Encoding.ASCII.GetString(b, 20, 6).TrimEnd('\0');
        }

        public byte ViewPLID { get; }

        public byte RaceLaps { get; }

        public string Track { get; }
    }

    /// <summary>
    /// A player's lap time.
    /// </summary>
    public class IS_LAP
    {
        public IS_LAP(byte[] b)
        {
            PLID = b[3];
            LTime = TimeSpan.FromMilliseconds(BitConverter.ToUInt32(b, 4));
            LapsDone = BitConverter.ToUInt16(b, 12);
        }

        public byte PLID { get; }

        public TimeSpan LTime { get; }

        public ushort LapsDone { get; }
    }

    /// <summary>
    /// A player's split time.
    /// </summary>
    public class IS_SPX
    {
        public IS_SPX(byte[] b)
        {
            PLID = b[3];
            STime = TimeSpan.FromMilliseconds(BitConverter.ToUInt32(b, 4));
            Split = b[12];
        }

        public byte PLID { get; }

        public byte Split { get; }

        public TimeSpan STime { get; }
    }

    /// <summary>
    /// Race start.
    /// </summary>
    public class IS_RST
    {
    }

    /// <summary>
    /// A player finished.
    /// </summary>
    public class IS_FIN
    {
    }

    public class IS_TINY
    {
        public byte ReqI { get; set; }

        public TinyType SubT { get; set; }

        public byte[] GetBuffer()
        {
            return new byte[] { 4, (byte)PacketType.ISP_TINY, ReqI, (byte)SubT };
        }
    }
}
