using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GameStandIn;
using InSimDotNet.Packets;
using LFSReader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// LFSManager as the host polls it, fed by the game stand-in; InSim's fixed port means these
    /// run one at a time.
    /// </summary>
    public class LfsTests
    {
        internal static Values V(params string[] pairs)
        {
            var values = new Values();
            foreach (string pair in pairs)
                values.Set(pair);
            return values;
        }

        /// <summary>
        /// Sends the stand-in's packets and polls until the condition holds.
        /// </summary>
        internal static StatusData<TData> Drive<TData, TReader>(GameManagerBase<TData, TReader> manager, IGame game, Func<StatusData<TData>, bool> done)
        {
            // Up to 100 rounds of 50 ms, roughly five seconds, before the TimeoutException; a null
            // status never satisfies the condition, and a null game only polls.
            for (int i = 0; i < 100; i++)
            {
                game?.Send();
                Thread.Sleep(50);
                var status = manager.Poll();
                if (status != null && done(status))
                    return status;
            }
            throw new TimeoutException("the condition never held");
        }

        static LFSManager Manager(int port)
        {
            return new LFSManager() { UDPPort = port };
        }

        [Fact]
        public void Gauges()
        {
            var manager = Manager(40100);
            using (var game = new LfsGame(40100, V("car=XRT", "speed=20", "rpm=5000", "gear=0", "throttle=0.8", "brake=0.5", "clutch=0.25", "fuel=0.45",
                "turbo=0.7", "oilpressure=2", "oiltemp=90", "engtemp=85", "dashlights=1040", "showlights=40")))
            {
                var v = Drive(manager, game, s => true).Values;
                // speed=20 is metres per second: 20 × 3.6 = 72 km/h. Fractions become percentages
                // (throttle 0.8 → 80), and oilpressure=2 bar becomes 2 × 14.5038 = 29.0076 psi.
                Assert.Equal(72, (double)v["SpeedKmh"], 3);
                Assert.Equal(5000.0, v["Rpms"]);
                Assert.Equal("R", v["Gear"]);
                Assert.Equal(new[] { 80.0, 50, 25, 45 }, new[] { "Throttle", "Brake", "Clutch", "Fuel" }.Select(k => Math.Round((double)v[k], 3)));
                Assert.Equal(29.0076, (double)v["OilPressure"], 3);
                Assert.Equal(new object[] { 90.0, 85.0, "XRT", 1, 1, 1, 1, 0 },
                    new[] { "OilTemperature", "WaterTemperature", "CarModel", "ABSActive", "TCActive", "IsInPit", "TurnIndicatorLeft", "TurnIndicatorRight" }.Select(k => v[k]));
                Assert.Equal(0.7, (double)v["Turbo"], 3);
                Assert.Equal(true, v["IsGameInRace"]);
            }
            manager.Exit();
        }

        [Fact]
        public void Motion()
        {
            var manager = Manager(40110);
            var values = V("rpm=1000", "heading=0.5", "pitch=0.1", "roll=-0.2", "accelx=1", "accely=2", "accelz=9.8", "x=1", "y=2", "z=3",
                "handbrake=0.5", "airtemp=70", "airtemp2=60", "airtemp3=80", "slip0=0.3", "deflect=0.01");
            using (var game = new LfsGame(40110, values))
            {
                var v = Drive(manager, game, s => true).Values;
                // Angles come out in degrees: pitch 0.1 rad → 5.7296, roll -0.2 → -11.4592, and
                // yaw is the negated heading, -0.5 rad → -28.6479.
                Assert.Equal(new[] { 5.7296, -11.4592, -28.6479 }, new[] { "OrientationPitch", "OrientationRoll", "OrientationYaw" }.Select(k => Math.Round((double)v[k], 4)));
                // Accelerations are rotated by the heading and negated: with cos 0.5 ≈ 0.8776 and
                // sin 0.5 ≈ 0.4794, sway is -(0.8776 + 0.9589) ≈ -1.8365, and heave is -cos(-0.2)
                // × 9.8 ≈ -9.605.
                Assert.Equal(-(Math.Cos(0.5) + Math.Sin(0.5) * 2), (double)v["AccelerationSway"], 4);
                Assert.Equal(-Math.Cos(-0.2) * 9.8, (double)v["AccelerationHeave"], 4);
                Assert.Equal(-(-Math.Sin(0.5) + Math.Cos(0.5) * 2), (double)v["AccelerationSurge"], 4);
                // World x, y, z of 1, 2, 3 become -1, -3, 2: x is negated, y and z swap and the
                // new second value is negated.
                Assert.Equal(new[] { -1.0, -3, 2 }, (double[])v["CarCoordinates"]);
                // Game wheels are rear left, rear right, front left, front right.
                Assert.Equal(new object[] { 60.0, 80.0, 70.0, 70.0, 50.0 }, new[] { "TyreTemperatureFrontLeft", "TyreTemperatureFrontRight", "TyreTemperatureRearLeft", "TyreTemperatureRearRight", "Handbrake" }.Select(k => v[k]));
                // Raising the deflection from 0.01 to 0.03 must show as a suspension velocity
                // above 0.02 on all four slots; the drive waits until the first slot turns
                // positive.
                values.Set("deflect=0.03");
                var feedback = (FeedbackData)Drive(manager, game, s => ((FeedbackData)s.Values["FeedbackData"]).SuspensionVelocity[0] > 0).Values["FeedbackData"];
                // Output slots 0..3 read game wheels 2, 3, 0, 1.
                Assert.Equal(new[] { 0, 0, 0.3, 0 }, feedback.WheelSlip.Select(s => Math.Round(s, 3)));
                Assert.All(feedback.SuspensionVelocity, s => Assert.True(s > 0.02));
            }
            manager.Exit();
        }

        [Fact]
        public void SessionOverInSim()
        {
            var manager = Manager(40120);
            var values = V("rpm=1000", "track=BL1", "laps=5", "split=30", "distance=1648.5");
            using (var game = new LfsGame(40120, values))
            {
                // Waits for the InSim track id and a stored split. BL1 is 3297 m, so distance
                // 1648.5 gives 1648.5 / 3297 = 0.5, and split=30 starts the current lap timer near
                // 30 s.
                var v = Drive(manager, game, s => s.Values["TrackId"] != null && manager.LastIsSpx.Any()).Values;
                Assert.Equal(new object[] { "BL1", "Blackwood", "GP Track", 3297.0, 5, 0.5 },
                    new[] { "TrackId", "TrackName", "TrackConfig", "TrackLength", "TotalLaps", "TrackPositionPercent" }.Select(k => v[k]));
                Assert.InRange(((TimeSpan)v["CurrentLapTime"]).TotalSeconds, 30, 31);
                values.Set("lap=65.25");
                // A 65.25 s lap raises CompletedLaps to 1, sets LastLapTime, restarts the current
                // lap timer near zero and clears the stored splits.
                v = Drive(manager, game, s => (int)s.Values["CompletedLaps"] == 1).Values;
                Assert.Equal(TimeSpan.FromSeconds(65.25), v["LastLapTime"]);
                Assert.InRange(((TimeSpan)v["CurrentLapTime"]).TotalSeconds, 0, 1);
                Assert.Empty(manager.LastIsSpx);
            }
            manager.Exit();
        }

        [Fact]
        public void ForwardingKeepsItsTargetsOverAPortChange()
        {
            using (var target = new UdpClient(new IPEndPoint(IPAddress.Loopback, 40139)))
            {
                var manager = Manager(40130);
                manager.UDPForwardTargets = new List<IPEndPoint>() { new IPEndPoint(IPAddress.Loopback, 40139) };
                manager.UDPPort = 40132;
                var values = V("rpm=1000", "car=FZR");
                using (var game = new LfsGame(40132, values))
                {
                    Drive(manager, game, s => true);
                    target.Client.ReceiveTimeout = 2000;
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var sizes = new HashSet<int>();
                    while (sizes.Count < 2)
                    {
                        byte[] packet = target.Receive(ref from);
                        sizes.Add(packet.Length);
                        Assert.Equal(packet.Length == 92 ? LfsGame.OutGauge(values, 0).Skip(4) : LfsGame.OutSim(values, 0).Skip(12), packet.Skip(packet.Length == 92 ? 4 : 12));
                    }
                }
                Assert.Equal(40132, manager.UDPPort);
                manager.Exit();
            }
        }

        [Fact]
        public void TheDataSampleHasFourWheels()
        {
            Assert.Equal(4, new LFSManager().GetDataSample().OutSim2.OSWheels.Length);
        }

        [Fact]
        public void AStoppedEngineIsDroppedAndOldDataMeansNotInRace()
        {
            var manager = Manager(40140);
            var values = V("rpm=3000", "engtemp=80");
            using (var game = new LfsGame(40140, values))
            {
                Drive(manager, game, s => true);
                // A frame with rpm 0 is dropped whole, so Rpms still reads 3000. After a 3.1 s gap
                // with no kept frame, the game counts as not in race and Poll returns null.
                values.Set("rpm=0");
                values.Set("engtemp=0");
                var v = Drive(manager, game, s => true).Values;
                Assert.Equal(3000.0, v["Rpms"]);
                Thread.Sleep(3100);
                game.Send();
                Assert.False(manager.IsGameInRace());
                Assert.Null(manager.Poll());
            }
            manager.Exit();
        }

        [Fact]
        public void UnknownOrMissingTrackGivesNoLengthAndNoPosition()
        {
            var manager = Manager(40150);
            using (var game = new LfsGame(40150, V("rpm=1000", "distance=100", "track=XX9")))
            {
                var v = Drive(manager, game, s => true).Values;
                // Before InSim names a track, length is 0 and position -1; an id the track table
                // lacks keeps those values and a null name.
                Assert.Equal(new object[] { 0.0, -1.0 }, new[] { "TrackLength", "TrackPositionPercent" }.Select(k => v[k]));
                v = Drive(manager, game, s => s.Values["TrackId"] != null).Values;
                Assert.Equal(new object[] { "XX9", null, 0.0, -1.0 }, new[] { "TrackId", "TrackName", "TrackLength", "TrackPositionPercent" }.Select(k => v[k]));
            }
            manager.Exit();
        }

        [Fact]
        public void GearZeroIsReverseOneNeutral()
        {
            var manager = new LFSManager();
            // The game's gear 0 shows as R, 1 as N and 3 as 2.
            Assert.Equal(new[] { "R", "N", "2" }, new[] { 0, 1, 3 }.Select(manager.GetGear));
        }

        [Fact]
        public void RaceStartClearsTheLapsAndSplits()
        {
            var manager = Manager(40160);
            var old = new IsInfos<IS_LAP>();
            // Stale lap and split entries are seeded under key 1 before the game starts; the
            // race-start packet must empty both dictionaries.
            manager.LastIsLap[1] = old;
            manager.LastIsSpx[1] = new IsInfos<IS_SPX>() { Packet = new IS_SPX(new byte[16]), receivedAt = DateTime.Now };
            using (var game = new LfsGame(40160, V("rpm=1000", "track=BL1")))
            {
                Drive(manager, game, s => manager.LastIsRst != null);
                Assert.Empty(manager.LastIsLap);
                Assert.Empty(manager.LastIsSpx);
            }
            manager.Exit();
        }
    }
}
