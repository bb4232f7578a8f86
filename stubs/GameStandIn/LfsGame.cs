// Stand-in for the LFS game: OutGauge and OutSim 2 packets over UDP and an InSim host on TCP
// 127.0.0.1:29999, built from the values given. Packet layouts: shared/protocols.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using InSimDotNet;
using LFSReader.LFS;

namespace GameStandIn
{
    public class LfsGame : IGame
    {
        public const int InSimPort = 29999;
        readonly UdpClient udp = new UdpClient();
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, InSimPort);
        readonly List<NetworkStream> clients = new List<NetworkStream>();
        readonly Values values;
        readonly int port;
        readonly DateTime start = DateTime.Now;
        int lapsDone;

        public LfsGame(int port, Values values)
        {
            this.port = port;
            this.values = values;
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            values.Changed += key => SendSession(key);
        }

        public void Send()
        {
            uint time = (uint)(DateTime.Now - start).TotalMilliseconds;
            byte[] og = OutGauge(values, time);
            udp.Send(og, og.Length, new IPEndPoint(IPAddress.Loopback, port));
            byte[] os = OutSim(values, time);
            // The OutSim packet always goes to the port after the OutGauge one, whereas the game
            // sends each packet to the port set for it in its cfg.txt.
            udp.Send(os, os.Length, new IPEndPoint(IPAddress.Loopback, port + 1));
        }

        /// <summary>
        /// An OutGauge packet without the ID (92 bytes, "OutGauge ID 0").
        /// </summary>
        public static byte[] OutGauge(Values v, uint time)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(time);
            w.Write(Chars(v.Text("car"), 4));
            w.Write((ushort)v["flags"]);
            w.Write((byte)v["gear"]);
            // The player ID is fixed at 1 here, whereas the game writes the ID of the player being
            // viewed.
            w.Write((byte)1);
            foreach (string key in new[] { "speed", "rpm", "turbo", "engtemp", "fuel", "oilpressure", "oiltemp" })
                w.Write(v[key]);
            w.Write((uint)v["dashlights"]);
            w.Write((uint)v["showlights"]);
            foreach (string key in new[] { "throttle", "brake", "clutch" })
                w.Write(v[key]);
            w.Write(Chars(v.Text("display1"), 16));
            w.Write(Chars(v.Text("display2"), 16));
            return stream.ToArray();
        }

        /// <summary>
        /// An OutSim 2 packet with every field group (Opts 1ff); positions are given in metres.
        /// </summary>
        public static byte[] OutSim(Values v, uint time)
        {
            var p = new OutSimPack2()
            {
                Header = "LFST".ToCharArray(),
                Time = time,
                OSMain = new OutSimMain()
                {
                    AngVel = new Vector() { X = v["angvelx"], Y = v["angvely"], Z = v["angvelz"] },
                    Heading = v["heading"],
                    Pitch = v["pitch"],
                    Roll = v["roll"],
                    Accel = new Vector() { X = v["accelx"], Y = v["accely"], Z = v["accelz"] },
                    Pos = new Vec() { X = (int)(v["x"] * 65536), Y = (int)(v["y"] * 65536), Z = (int)(v["z"] * 65536) }
                },
                OSInputs = new OutSimInputs() { Throttle = v["throttle"], Brake = v["brake"], Clutch = v["clutch"], Handbrake = v["handbrake"] },
                Gear = (byte)v["gear"],
                IndexedDistance = v["distance"],
                OSWheels = Enumerable.Range(0, 4).Select(i => new OutSimWheel()
                {
                    SuspDeflect = v["deflect", i],
                    AirTemp = (byte)v["airtemp", i],
                    SlipRatio = v["slip", i]
                }).ToArray()
            };
            return Bytes(p);
        }

        public static byte[] Bytes(object value)
        {
            byte[] buffer = new byte[Marshal.SizeOf(value)];
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            handle.Free();
            return buffer;
        }

        static byte[] Chars(string text, int length)
        {
            byte[] b = new byte[length];
            Encoding.ASCII.GetBytes(text, 0, Math.Min(text.Length, length - 1), b, 0);
            return b;
        }

        /// <summary>
        /// The InSim packets this stand-in sends, in the wire format of shared/protocols.md.
        /// </summary>
        public static byte[] Packet(byte type, params object[] data)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write((byte)0);
            w.Write(type);
            w.Write((byte)0);
            foreach (object d in data)
            {
                if (d is byte b) w.Write(b);
                else if (d is ushort s) w.Write(s);
                else if (d is uint u) w.Write(u);
                else if (d is float f) w.Write(f);
                else w.Write(Chars((string)d, 6));
            }
            while (stream.Length % 4 != 0)
                w.Write((byte)0);
            byte[] packet = stream.ToArray();
            packet[0] = (byte)packet.Length;
            return packet;
        }

        /// <summary>
        /// Every field except race laps and track is fixed: replay speed 1, player 1 viewed, one
        /// player and one connection, race in progress. The game fills all of these from its state.
        /// </summary>
        public static byte[] Sta(Values v) => Packet(5, (byte)0, 1f, (ushort)0, (byte)0, (byte)1, (byte)1, (byte)1, (byte)0, (byte)1, (byte)0, (byte)v["laps"], (byte)0, (byte)0, v.Text("track"), (byte)0, (byte)0);

        /// <summary>
        /// The elapsed time is written as 0 and the split number as 1, whereas the game gives the
        /// total race time and the split actually crossed.
        /// </summary>
        public static byte[] Spx(Values v) => Packet(25, (byte)1, (uint)(v["split"] * 1000), 0u, (byte)1, (byte)0, (byte)0, (byte)0);

        public static byte[] Lap(Values v, int lapsDone) => Packet(24, (byte)1, (uint)(v["lap"] * 1000), 0u, (ushort)lapsDone, (ushort)0, (byte)0, (byte)0, (byte)0, (byte)0);

        void Accept()
        {
            try
            {
                while (true)
                {
                    NetworkStream stream = listener.AcceptTcpClient().GetStream();
                    new Thread(() => Serve(stream)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// No TINY_NONE keep-alive is ever sent to clients here, unlike the game, which sends them
        /// at intervals.
        /// </summary>
        void Serve(NetworkStream stream)
        {
            try
            {
                byte[] head = new byte[4];
                while (stream.Read(head, 0, 4) == 4)
                {
                    byte[] rest = new byte[Math.Max(0, head[0] - 4)];
                    for (int read = 0; read < rest.Length;)
                        read += stream.Read(rest, read, rest.Length - read);
                    // No IS_VER answers IS_ISI here, though the game sends one when ReqI is
                    // nonzero; the state, split and lap are sent instead.
                    if (head[1] == 1)
                    {
                        lock (clients)
                            clients.Add(stream);
                        Write(stream, Sta(values));
                        Task.Delay(1000).ContinueWith(t =>
                        {
                            SendSession("split");
                            SendSession("lap");
                        });
                    }
                    else if (head[1] == 3 && head[3] == 19)
                        Write(stream, Packet(17, new byte[25].Cast<object>().ToArray()));
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Sends the session packet that a typed value changes.
        /// </summary>
        void SendSession(string key)
        {
            byte[] packet = null;
            if (key == "track" || key == "laps")
                packet = Sta(values);
            else if (key == "split" && values.Has("split"))
                packet = Spx(values);
            else if (key == "lap" && values.Has("lap"))
                packet = Lap(values, Interlocked.Increment(ref lapsDone));
            if (packet == null)
                return;
            lock (clients)
                foreach (var client in clients)
                    Write(client, packet);
        }

        static void Write(NetworkStream stream, byte[] packet)
        {
            try
            {
                lock (stream)
                    stream.Write(packet, 0, packet.Length);
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients)
                foreach (var client in clients)
                    client.Close();
            udp.Close();
        }
    }
}
