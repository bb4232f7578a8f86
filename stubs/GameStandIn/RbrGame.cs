// Stand-in for the RBR game: the shared memory that RBRReader reads and NGP telemetry packets over
// UDP, built from the values given. Packet layout: shared/protocols.md.
using System.IO.MemoryMappedFiles;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using LFSReader.RBRUdp;
using RBR;

namespace GameStandIn
{
    public class RbrGame : IGame
    {
        readonly UdpClient udp = new UdpClient();
        readonly MemoryMappedFile memory;
        readonly Values values;
        readonly int port;
        uint steps;

        public RbrGame(int port, Values values)
        {
            this.port = port;
            this.values = values;
            memory = MemoryMappedFile.CreateNew(RBRReader.SharedMemoryName, Marshal.SizeOf(typeof(rbr_t)));
        }

        public void Send()
        {
            byte[] shared = LfsGame.Bytes(Shared(values));
            using (var view = memory.CreateViewAccessor())
                view.WriteArray(0, shared, 0, shared.Length);
            byte[] packet = LfsGame.Bytes(Telemetry(values, ++steps));
            udp.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        public static rbr_t Shared(Values v)
        {
            return new rbr_t()
            {
                isRendering = (int)v["rendering"],
                gameStateId = (int)v["state"],
                raceEnded = (int)v["ended"],
                raceTime = v["racetime"],
                split1Time = v["split1"],
                split2Time = v["split2"],
                speedKMH = v["speed"],
                engineRPM = v["rpm"],
                turboPressureBar = v["turbo"],
                waterTemperatureCelsius = v["water"],
                throttle = v["throttle"],
                brake = v["brake"],
                clutch = v["clutch"],
                handbrake = v["handbrake"],
                gear = Chars(v.Text("gear"), 4),
                carModel = Chars(v.Text("car"), 64),
                carModelId = (int)v["carid"],
                track = Chars(v.Text("track"), 64),
                trackId = (int)v["trackid"],
                trackConfig = Chars(v.Text("config"), 64),
                x = v["x"],
                y = v["y"],
                z = v["z"],
                pitch = v["pitch"],
                roll = v["roll"],
                yaw = v["yaw"],
                groundSpeed = v["groundspeed"]
            };
        }

        /// <summary>
        /// One TelemetryData packet; wheel i runs LF, RF, LB, RB.
        /// </summary>
        public static TelemetryData Telemetry(Values v, uint steps)
        {
            // Only the accelerations and the four suspensions are filled; every other telemetry
            // field stays 0, whereas the game reports real values.
            var car = new Car()
            {
                accelerations = new Motion() { sway = v["sway"], heave = v["heave"], surge = v["surge"] },
                suspensionLF = Suspension(v, 0),
                suspensionRF = Suspension(v, 1),
                suspensionLB = Suspension(v, 2),
                suspensionRB = Suspension(v, 3)
            };
            return new TelemetryData()
            {
                totalSteps = steps,
                stage = new Stage() { driveLineLocation = v["location"], distanceToEnd = v["toend"] },
                car = car
            };
        }

        static Suspension Suspension(Values v, int i)
        {
            // One wear value is copied to all eight tire segments, whereas the game reports each
            // segment on its own.
            var segment = new TireSegment() { wear = v["wear", i] };
            return new Suspension()
            {
                damper = new Damper() { pistonVelocity = v["piston", i] },
                wheel = new Wheel()
                {
                    brakeDisk = new BrakeDisk() { temperature = v["braketemp", i] },
                    tire = new Tire()
                    {
                        pressure = v["pressure", i],
                        segment1 = segment, segment2 = segment, segment3 = segment, segment4 = segment,
                        segment5 = segment, segment6 = segment, segment7 = segment, segment8 = segment
                    }
                }
            };
        }

        static char[] Chars(string text, int length)
        {
            char[] chars = new char[length];
            text.CopyTo(0, chars, 0, System.Math.Min(text.Length, length - 1));
            return chars;
        }

        public void Dispose()
        {
            memory.Dispose();
            udp.Close();
        }
    }
}
