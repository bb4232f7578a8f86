using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GameReaderCommon.Feedback;
using GameStandIn;
using LFSReader;
using Xunit;
using static Tests.LfsTests;

namespace Tests
{
    /// <summary>
    /// RBRNGPManager as the host polls it, fed by the game stand-in's shared memory and packets.
    /// </summary>
    public class RbrTests
    {
        static RBRNGPManager Manager(int port)
        {
            return new RBRNGPManager() { UDPPort = port };
        }

        [Fact]
        public void SharedMemoryValues()
        {
            var manager = Manager(40200);
            using (var game = new RbrGame(40200, V("rendering=1", "state=1", "car=Subaru", "track=Lyon", "config=Gerland", "racetime=12.5", "split1=5.2",
                "speed=95", "rpm=6000", "gear=3", "throttle=0.7", "brake=0.2", "clutch=0.1", "handbrake=0.3", "turbo=1.5", "water=88",
                "x=100", "y=50", "z=2", "pitch=1.5", "roll=2", "yaw=90", "groundspeed=10")))
            {
                Drive(manager, game, s => true);
                var v = Drive(manager, game, s => true).Values;
                // Pitch is kept while roll and yaw are negated (2, 90 → -2, -90); speed is already
                // km/h, and state 1 reads as in race and not paused.
                Assert.Equal(new object[] { 95.0, 6000.0, "3", 70.0, 1.5, 88.0, "Subaru", "Gerland", 1.5, -2.0, -90.0, true, false },
                    new[] { "SpeedKmh", "Rpms", "Gear", "Throttle", "Turbo", "WaterTemperature", "CarModel", "TrackName", "OrientationPitch", "OrientationRoll", "OrientationYaw", "IsGameInRace", "IsGamePaused" }.Select(k => v[k]));
                Assert.Equal(new[] { 20.0, 10, 30 }, new[] { "Brake", "Clutch", "Handbrake" }.Select(k => Math.Round((double)v[k], 3)));
                // With only split1 set the car is in sector 2, Sector1Time is 5.2 s and
                // Sector2Time stays null; racetime 12.5 becomes the current lap time.
                Assert.Equal(new object[] { TimeSpan.FromSeconds(12.5), 2, null }, new[] { "CurrentLapTime", "CurrentSectorIndex", "Sector2Time" }.Select(k => v[k]));
                Assert.Equal(5.2, ((TimeSpan)v["Sector1Time"]).TotalSeconds, 3);
                // x, y, z = 100, 50, 2 come out as 100, 2, -50: y and z swap and the new third
                // value is negated. Ground speed 10 m/s × 3.6 = 36.
                Assert.Equal(new double[] { 100, 2, -50 }, (double[])v["CarCoordinates"]);
                Assert.Equal(36, ((FeedbackData)v["FeedbackData"]).GroundSpeed, 3);
            }
            Assert.Null(manager.Poll());
            manager.Exit();
        }

        [Fact]
        public void StageTimesAreKeptPerCarAndStage()
        {
            var manager = Manager(40210);
            var values = V("state=1", "carid=1", "trackid=5", "racetime=10");
            using (var game = new RbrGame(40210, values))
            {
                // Finishes a stage for one car id and stage id: ended=1 until the lap counts with
                // the matching time, then ended=0 until CompletedLaps is back to 0, returning the
                // best time kept for that pair.
                Func<string, string, string, TimeSpan> after = (time, car, track) =>
                {
                    values.Set("carid=" + car);
                    values.Set("trackid=" + track);
                    values.Set("racetime=" + time);
                    values.Set("ended=1");
                    var v = Drive(manager, game, s => (int)s.Values["CompletedLaps"] == 1 && (TimeSpan)s.Values["LastLapTime"] == TimeSpan.FromSeconds(double.Parse(time))).Values;
                    values.Set("ended=0");
                    Drive(manager, game, s => (int)s.Values["CompletedLaps"] == 0);
                    return (TimeSpan)v["BestLapTime"];
                };
                Assert.Equal(TimeSpan.Zero, Drive(manager, game, s => true).Values["BestLapTime"]);
                // Per pair, 95 is beaten by 90 and 99 leaves 90; car 2 on the same stage starts
                // its own record at 120.
                Assert.Equal(TimeSpan.FromSeconds(95), after("95", "1", "5"));
                Assert.Equal(TimeSpan.FromSeconds(90), after("90", "1", "5"));
                Assert.Equal(TimeSpan.FromSeconds(90), after("99", "1", "5"));
                Assert.Equal(TimeSpan.FromSeconds(120), after("120", "2", "5"));
                // Car 1 on stage 23 and car 12 on stage 3 are two pairs, each with its own times.
                Assert.Equal(TimeSpan.FromSeconds(100), after("100", "1", "23"));
                values.Set("carid=12");
                values.Set("trackid=3");
                var other = Drive(manager, game, s => true).Values;
                Assert.Equal(new object[] { TimeSpan.Zero, TimeSpan.Zero }, new[] { "LastLapTime", "BestLapTime" }.Select(k => other[k]));
            }
            manager.Exit();
        }

        [Fact]
        public void ACarChangeRestartsTheSession()
        {
            var manager = Manager(40220);
            int restarts = 0;
            // Two polls with the same car must raise no SessionRestart, and switching the car name
            // exactly one.
            manager.SessionRestart += (sender, e) => restarts++;
            var values = V("state=1", "car=Subaru", "track=Gerland");
            using (var game = new RbrGame(40220, values))
            {
                Drive(manager, game, s => true);
                Drive(manager, game, s => true);
                Assert.Equal(0, restarts);
                values.Set("car=Peugeot");
                Drive(manager, game, s => (string)s.Values["CarModel"] == "Peugeot");
                Assert.Equal(1, restarts);
            }
            manager.Exit();
        }

        [Fact]
        public void TheRestartActionDrivesTheMenusInRace()
        {
            var manager = Manager(40230);
            var output = new StringWriter();
            var console = Console.Out;
            using (var game = new RbrGame(40230, V("rendering=1", "state=1")))
            {
                Drive(manager, game, s => true);
                Console.SetOut(output);
                try
                {
                    manager.GetGameActions().Single(a => a.Key == "RBR_RestartSession").Value();
                }
                finally
                {
                    Console.SetOut(console);
                }
            }
            manager.Exit();
            // The second word of each console line is the key sent; Enter is read as Return so
            // either name passes.
            Assert.Equal(new[] { "Escape", "Up", "Up", "Up", "Return", "Up", "Return" },
                output.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split(' ')[1].Replace("Enter", "Return")));
        }

        [Fact]
        public void NgpTelemetryAndForwardingOverAPortChange()
        {
            using (var target = new UdpClient(new IPEndPoint(IPAddress.Loopback, 40249)))
            {
                var manager = Manager(40240);
                manager.UDPForwardTargets = new System.Collections.Generic.List<IPEndPoint>() { new IPEndPoint(IPAddress.Loopback, 40249) };
                // The four-byte packet goes to the old port, so the only packet the target reads
                // must be a 664-byte one forwarded from the new port.
                manager.UDPPort = 40241;
                // Nothing listens on the old port now, so this packet is not forwarded.
                using (var sender = new UdpClient())
                    sender.Send(new byte[4], 4, new IPEndPoint(IPAddress.Loopback, 40240));
                using (var game = new RbrGame(40241, V("state=1", "sway=0.5", "heave=1", "surge=-0.25", "pressure=200000", "pressure3=100000",
                    "wear=0.25", "braketemp=300", "braketemp0=400", "piston=0.05", "piston2=-0.1", "location=2500", "toend=2512")))
                {
                    Drive(manager, game, s => true);
                var v = Drive(manager, game, s => true).Values;
                    // Accelerations in g are scaled by 9.80665 and negated: sway 0.5 → -4.9033,
                    // surge -0.25 → 2.4517.
                    Assert.Equal(new[] { -4.9033, -9.8067, 2.4517 }, new[] { "AccelerationSway", "AccelerationHeave", "AccelerationSurge" }.Select(k => Math.Round((double)((double?)v[k]), 4)));
                    // Pascals become psi: 200000 Pa → 29.0076, and the pressure keyed 3 lands on
                    // the rear right as 14.5038.
                    Assert.Equal(new[] { 29.0076, 29.0076, 29.0076, 14.5038 }, new[] { "FrontLeft", "FrontRight", "RearLeft", "RearRight" }.Select(k => Math.Round((double)v["TyrePressure" + k], 4)));
                    // Track length is location plus distance to the end: 2500 + 2512 = 5012.
                    Assert.Equal(new object[] { 0.25, 400.0, 300.0, 5012.0 }, new[] { "TyreWearRearRight", "BrakeTemperatureFrontLeft", "BrakeTemperatureRearRight", "TrackLength" }.Select(k => v[k]));
                    Assert.Equal(new[] { 0.05, 0.05, -0.1, 0.05 }, ((FeedbackData)v["FeedbackData"]).SuspensionVelocity.Select(s => Math.Round(s, 3)));
                    target.Client.ReceiveTimeout = 2000;
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    Assert.Equal(664, target.Receive(ref from).Length);
                }
                manager.Exit();
            }
        }

        [Fact]
        public void PausedAndNotInRaceStates()
        {
            var manager = Manager(40250);
            var values = V("state=0");
            using (var game = new RbrGame(40250, values))
            {
                // Each tuple is state, paused, in race: 0 and 2 paused in race, 1 running, 3
                // paused outside a race, 5 and 6 neither, 9 running in race.
                foreach (var (state, paused, inRace) in new[] { (0, true, true), (1, false, true), (2, true, true), (3, true, false), (5, false, false), (6, false, false), (9, false, true) })
                {
                    values.Set("state=" + state);
                    Drive(manager, game, s => (bool)s.Values["IsGamePaused"] == paused && (bool)s.Values["IsGameInRace"] == inRace);
                }
            }
            manager.Exit();
        }

        [Fact]
        public void SectorsTrackNameCoordinatesAndTrackLengthRules()
        {
            var manager = Manager(40260);
            var values = V("state=1", "track=Lyon", "location=1000", "toend=4012");
            using (var game = new RbrGame(40260, values))
            {
                Drive(manager, game, s => true);
                var v = Drive(manager, game, s => true).Values;
                // With no splits the sector is 1, coordinates are null without position values,
                // and length is 1000 + 4012 = 5012.
                Assert.Equal(new object[] { 1, "Lyon", null, 5012.0 }, new[] { "CurrentSectorIndex", "TrackName", "CarCoordinates", "TrackLength" }.Select(k => v[k]));
                values.Set("split1=20");
                values.Set("split2=40");
                values.Set("toend=4020");
                v = Drive(manager, game, s => (int)s.Values["CurrentSectorIndex"] == 3).Values;
                // With both splits set, a sum of 1000 + 4020 = 5020 leaves the length at 5012;
                // raising to-end to 4030 makes the drive wait for 5030.
                Assert.Equal(5012.0, v["TrackLength"]);
                values.Set("toend=4030");
                Drive(manager, game, s => (double)s.Values["TrackLength"] == 5030);
            }
            manager.Exit();
        }
    }
}
