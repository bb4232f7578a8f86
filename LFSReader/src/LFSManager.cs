/*
 * Reads Live for Speed telemetry for SimHub from three sources: an OutGauge UDP reader for
 * dashboard values, a second UDP reader on the next port for OutSim2 packets, and an InSim
 * connection on localhost for lap, split, state and reset packets. The InSim handlers run when
 * packets arrive and only store the newest packet in fields and dictionaries. GetNewRawData copies
 * that state together with the latest UDP packets into one LFSData sample, and the GD_ methods
 * turn that sample into SimHub units. CheckGameRunning starts InSim connection attempts in the
 * background once OutGauge data is flowing and keeps the fallback lap clock. OutSim is only
 * created in the UDPPort setter, so Exit, GetNewRawData and UDPForwardTargets need that setter to
 * have run first.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Collections.Generic;
using System.Linq;
using InSimDotNet;
using InSimDotNet.Packets;
using System.Windows;
using GameReaderCommon.UDP;
using LFSReader.LFS;
using System.Net;
using System.Threading.Tasks;

namespace LFSReader
{
    /// <summary>
    /// Just a class to store the datetime along with the packet
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class IsInfos<T>
    {
        /// <summary>
        /// The InSim packet as it was handed to the bound handler.
        /// </summary>
        public T Packet { get; set; }

        /// <summary>
        /// Local clock time when the packet arrived. GD_CurrentLapTime subtracts it from the
        /// sample's PacketTime to get the time elapsed since the lap or split.
        /// </summary>
        public DateTime receivedAt;
    }

    [GameInstallManager(typeof(LFSManagerInstaller))]
    public class LFSManager : GameManagerBase<LFSData, OutGaugeDataReader>,  IUDPGame
    {
        #region SimHub interaction

        [NotAvailable]
        protected override double GD_Handbrake()
        {
            // Scales the OutSim input by 100, so a 0..1 handbrake value becomes 0..100.
            return NewData.Raw.OutSim2.OSInputs.Handbrake * 100.0;
        }

        protected override int GD_MaxGears()
        {
            return 0;
        }
        public override int GD_TurnIndicatorLeft()
        {
            // Counts a lit left signal or the hazard flag DL_SIGNAL_ANY, so with hazards on both
            // indicator methods return 1.
            if (NewData.Raw.ShowLights.HasFlag(InSimDotNet.Out.DashLightFlags.DL_SIGNAL_L)
    || NewData.Raw.ShowLights.HasFlag(InSimDotNet.Out.DashLightFlags.DL_SIGNAL_ANY))
                return 1;
            return 0;
        }

        public override int GD_TurnIndicatorRight()
        {
            // Mirrors the left indicator: the right signal or the hazard flag gives 1.
            if (NewData.Raw.ShowLights.HasFlag(InSimDotNet.Out.DashLightFlags.DL_SIGNAL_R)
    || NewData.Raw.ShowLights.HasFlag(InSimDotNet.Out.DashLightFlags.DL_SIGNAL_ANY))
                return 1;
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_ERSMax()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_ERSStored()
        {
            return 0;
        }

        protected override bool IsGameInMenus()
        {
            // Never reports being in menus, so every sample is treated as driving data.
            return false;
        }
        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        #endregion SimHub interaction


        #region InSim Stuff

        private TimeSpan? Sector1;
        private TimeSpan? Sector2;
        /// <summary>
        /// Keep the last lap packet received for each player.
        /// </summary>
        public Dictionary<int, IsInfos<IS_LAP>> LastIsLap { get; } = new Dictionary<int, IsInfos<IS_LAP>>();
        /// <summary>
        /// Keep the last spx packets received for each split. Erased when IS_LAP or IS_RST is received
        /// </summary>
        public Dictionary<int, IsInfos<IS_SPX>> LastIsSpx { get; } = new Dictionary<int, IsInfos<IS_SPX>>();

        /// <summary>
        /// InSim connection to the game's control port. Its handlers are bound in the constructor
        /// and it is connected later by CheckGameRunning.
        /// </summary>
        private InSim insim;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first 5 second throttle check in CheckGameRunning
        /// passes at once.
        /// </summary>
        private DateTime lastInsimAttempt;
        /// <summary>
        /// Background connection attempt. It is null or completed when no attempt is in progress.
        /// </summary>
        Task connectTask;
        public LFSManager()
        {
            // Handlers are bound here before any Initialize call, so packets sent in reply to the
            // first connection's requests already have a handler.
            insim = new InSim();
            // IS_LAP packets handling
            insim.Bind<IS_LAP>((insim, packet) =>
            {
                // Keyed by PLID. Each new lap overwrites the previous entry, so only the newest
                // lap of each player is kept.
                LastIsLap[packet.PLID] = new IsInfos<IS_LAP>()
                {
                    Packet = packet,
                    receivedAt = DateTime.Now,
                };
                // A lap from any player clears all stored splits, not only the viewed player's,
                // because the split table holds only the viewed player's current lap.
                lock (LastIsSpx) LastIsSpx.Clear(); // Cleanup the split times when a new lap is entered.
            });
            // IS_SPX packets handling
            insim.Bind<IS_SPX>((insim, packet) =>
            {
                // Only store the sector from the viewed player
                if (LastIsSta != null && packet.PLID == LastIsSta.ViewPLID)
                {
                    // Keyed by split index, so a later pass through the same split replaces the
                    // older entry. The lock matches the copy taken in GetNewRawData.
                    lock (LastIsSpx) LastIsSpx[packet.Split] = new IsInfos<IS_SPX>()
                    {
                        Packet = packet,
                        receivedAt = DateTime.Now
                    };
                }
            });

            // Storing the IS_STA packets
            insim.Bind<IS_STA>((insim, packet) =>
            {
                // Supplies ViewPLID, used to filter splits and pick the lap entry, and the track
                // code and race laps read through StatusData.
                LastIsSta = packet;
            });

            // Lap time reset
            insim.Bind<IS_FIN>((insim, packet) =>
            {
                // Restarts the fallback lap clock that GD_CurrentLapTime uses when neither lap nor
                // split data exists.
                lastconnectionTime = DateTime.Now;
            });

            // Race reset : delete previous lap and split times
            insim.Bind<IS_RST>((insim, packet) =>
            {
                // A reset clears all lap and split history and restarts the fallback clock, so the
                // lap timer counts from the restart.
                LastIsRst = packet;
                LastIsLap.Clear();
                lock (LastIsSpx) LastIsSpx.Clear();
                lastconnectionTime = DateTime.Now;
            });

            // Indexes the track table by code. ToDictionary throws ArgumentException if two
            // entries share a code.
            Tracks = LFSTrackInfo.GetTracks().ToDictionary(i => i.Code);

        }

        protected override double GD_TrackLength()
        {

            // The track code comes from the last IS_STA. An unknown code yields a null track and a
            // length of 0.
            LFSTrackInfo track = DictionnaryExtensions.GetValueOrDefault(Tracks, NewData.Raw.StatusData?.Track);
            return track?.Length ?? 0;
        }

        protected override double GD_TrackPositionPercent()
        {
            LFSTrackInfo track = DictionnaryExtensions.GetValueOrDefault(Tracks, NewData.Raw.StatusData?.Track);
            double trackLength = track?.Length ?? 0;

            if(trackLength > 0)
            {
                // Returns a 0..1 fraction, not a percentage: 1500 m of indexed distance on a 3000
                // m track gives 0.5. Without a known length the result is -1.
                return NewData.Raw.OutSim2.IndexedDistance / trackLength;
            }
            return -1;
        }

        /// <summary>
        /// Create a new datareader with given port (Recreate the udp client)
        /// </summary>
        public override int UDPPort
        {
            get => datareader.Port;
            set
            {
                // Save old forward targets
                List<IPEndPoint> old = new List<IPEndPoint>();
                // On the first assignment no reader exists yet, so the list of forward targets
                // starts empty.
                if (datareader != null)
                {
                    // The target list is read before Dispose, which sets outGauge to null.
                    old = datareader.outGauge.ForwardTargets;
                    datareader.Dispose();
                }

                // The OutSim reader is handled the same way, keeping its own forward list before
                // it is disposed.
                List<IPEndPoint> oldOs = new List<IPEndPoint>();
                if (OutSim != null)
                {
                    oldOs = OutSim.UDPForwardTargets;
                    OutSim.Dispose();
                }

                // OutGauge listens on the given port and OutSim on the next one, for example 30000
                // and 30001.
                datareader = new OutGaugeDataReader(value);
                OutSim = new BinaryUDPReader<OutSimPack2>(value + 1);

                // Putting the saved targets back keeps packet forwarding working after a port
                // change.
                datareader.outGauge.ForwardTargets = old;
                OutSim.UDPForwardTargets = oldOs;

            }
        }

        /// <summary>
        /// The getter reports only the OutGauge list. The setter gives both readers the same list
        /// object.
        /// </summary>
        public override List<IPEndPoint> UDPForwardTargets
        {
            get => datareader.outGauge.ForwardTargets;
            set
            {
                datareader.outGauge.ForwardTargets = value;
                OutSim.UDPForwardTargets = value;
            }
        }


        private BinaryUDPReader<OutSimPack2> OutSim { get; set; }

        /// <summary>
        /// Keep the last status packet
        /// </summary>
        public IS_STA LastIsSta { get; set; }

        public Dictionary<string, LFSTrackInfo> Tracks { get; }

        /// <summary>
        /// Set on the first running check, reset to now by IS_FIN and IS_RST, and cleared when the
        /// game stops. It serves as the lap start when no InSim timing exists.
        /// </summary>
        DateTime? lastconnectionTime;

        public IS_RST LastIsRst { get; private set; }




        #endregion InSim Stuff
        /// <summary>
        /// Disposes both UDP readers and then closes InSim. A null OutSim would make this throw.
        /// </summary>
        public override void Exit()
        {
            datareader.Dispose();
            OutSim.Dispose();
            insim.Disconnect();
        }

        public override LFSData GetDataSample()
        {
            // Builds an empty sample with four wheel entries so that code indexing OSWheels[0..3]
            // works on it.
            LFSData d = new LFSData();
            d.OutSim2 = new OutSimPack2()
            {
                OSMain = new OutSimMain(),
                OSInputs = new OutSimInputs(),
                OSWheels = new OutSimWheel[] { new OutSimWheel(), new OutSimWheel(), new OutSimWheel(), new OutSimWheel() }
            };
            return d;
        }

        /// <summary>
        /// Maps the raw gear to text: 0 is reverse, 1 is neutral and higher values shift down by
        /// one, so 3 becomes "2".
        /// </summary>
        public string GetGear(int gear)
        {
            if (gear == 0)
                return "R";
            else if (gear == 1)
                return "N";
            else
                return (gear - 1).ToString();
        }



        public override bool IsGameInRace()
        {
            // In race only while OutGauge has delivered data. Otherwise the stored IS_STA is
            // dropped so a stale viewed player is not reused.
            bool res = datareader.LatestData != null;
            if (!res)
                LastIsSta = null;
            return res;
        }

        protected override int GD_ABSActive()
        {
            // Reads ABS from DashLights, while the indicator and pit methods read ShowLights.
            if (NewData.Raw.DashLights.HasFlag(InSimDotNet.Out.DashLightFlags.DL_ABS))
                return 1;
            return 0;
        }
        [NotAvailable]
        protected override int GD_ABSLevel()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_AirTemperature()
        {
            return 0;
        }
        [NotAvailable]
        protected override TimeSpan GD_AllTimeBest()
        {
            return TimeSpan.Zero;
        }
        [NotAvailable]

        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpan.Zero;
        }

        protected override double GD_Brake()
        {
            // Scales the pedal value by 100, giving a percentage when the input is 0..1.
            return NewData.Raw.Brake * 100.0;
        }
        [NotAvailable]
        protected override double? GD_BrakeBias()
        {
            return null;
        }
        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontRight()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_BrakeTemperatureRearLeft()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_BrakeTemperatureRearRight()
        {
            return 0;
        }

        protected override double[] GD_CarCoordinates()
        {

            // Each position component is divided by 65536, so 131072 becomes 2.0. X and Z are
            // negated and Y moved to the third slot to match SimHub's axes, as described in
            // GD_OrientationYaw.
            return new double[] {(-NewData.Raw.Pos.X)/65536.0 , (-NewData.Raw.Pos.Z)/65536.0, (NewData.Raw.Pos.Y)/65536.0};
        }
        [NotAvailable]
        protected override double GD_CarDamage1()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_CarDamage2()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_CarDamage3()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_CarDamage4()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_CarDamage5()
        {
            return 0;
        }

        protected override string GD_CarModel()
        {
            return NewData.Raw.Car;
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.Clutch * 100;
        }
        [NotAvailable]
        protected override int GD_CompletedLaps()
        {
            // Laps done from the viewed player's last IS_LAP, or 0 before any lap arrives.
            return NewData.Raw.LapData?.LapsDone ?? 0;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // Picks a lap clock in order. After a lap packet at 10:00:00 and a sample at 10:00:42,
            // the result is 42 s. Otherwise it uses the newest split: received at 10:00:20 with
            // STime 25 s and sampled at 10:00:30, the result is 35 s. Otherwise it uses the time
            // since lastconnectionTime, measured with DateTime.Now rather than PacketTime.
            if (NewData.Raw.LapDataReceivedAt.HasValue)
                return NewData.Raw.PacketTime - NewData.Raw.LapDataReceivedAt.Value;
            else if (NewData.Raw.Spx.Any())
                return NewData.Raw.PacketTime - NewData.Raw.Spx.Last().Value.receivedAt
                    + NewData.Raw.Spx.Last().Value.Packet.STime;
            else if(NewData.Raw.LastConnTime.HasValue)
                return DateTime.Now - NewData.Raw.LastConnTime.Value;

            return TimeSpan.Zero;
        }
        [NotAvailable]
        protected override int GD_CurrentSectorIndex()
        {
            return 0;
        }
        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }
        [NotAvailable]
        protected override double? GD_DeltaToSessionBest()
        {
            return null;
        }
        [NotAvailable]
        protected override int GD_DRSAvailable()
        {
            return 0;
        }
        [NotAvailable]
        protected override int GD_DRSEnabled()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_EngineTorque()
        {
            return 0;
        }
        [NotAvailable]
        protected override int GD_Flag_Black()
        {
            return 0;
        }
        [NotAvailable]
        protected override int GD_Flag_Blue()
        {
            return 0;
        }
        [NotAvailable]
        protected override int GD_Flag_Checkered()
        {
            return 0;
        }
        [NotAvailable]
        protected override int GD_Flag_White()
        {
            return 0;
        }
        [NotAvailable]
        protected override int GD_Flag_Yellow()
        {
            return 0;
        }
        [NotAvailable]
        protected override int GD_Flag_Green()
        {
            return 0;
        }
        [NotAvailable]
        protected override TimeSpan? GD_Sector1Time()
        {
            return Sector1;
        }
        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
        {
            return Sector2;
        }

        protected override double GD_Fuel()
        {
            // Scales fuel by 100. With GD_MaxFuel fixed at 100, the fuel level reads as a
            // percentage of the tank.
            return NewData.Raw.Fuel * 100;
        }

        protected override string GD_Gear()
        {
            return GetGear(NewData.Raw.Gear);
        }

        protected override int GD_IsInPit()
        {
            // Pit status follows the pit speed limiter light. GD_IsInPitLane and GD_PitLimiterOn
            // report the same value.
            if (NewData.Raw.ShowLights.HasFlag(InSimDotNet.Out.DashLightFlags.DL_PITSPEED))
                return 1;
            else
                return 0;
        }

        protected override int GD_IsInPitLane()
        {
            if (NewData.Raw.ShowLights.HasFlag(InSimDotNet.Out.DashLightFlags.DL_PITSPEED))
                return 1;
            else
                return 0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            // Last lap time from the viewed player's IS_LAP, or zero when none exists.
            return NewData.Raw.LapData?.LTime ?? TimeSpan.Zero;
        }

        protected override double GD_MaxFuel()
        {
            return 100;
        }
        [NotAvailable]
        protected override double GD_MaxRpm()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        protected override double GD_OilPressure()
        {
            // Converts bar to psi: 4 bar gives about 58.0 psi.
            return NewData.Raw.OilPressure * 14.5038;
        }

        protected override double GD_OilTemperature()
        {
            return NewData.Raw.OilTemp;
        }

        protected override int GD_PitLimiterOn()
        {
            return GD_IsInPit();
        }
        [NotAvailable]
        protected override int GD_Position()
        {
            // Always reports first place.
            return 1;
        }
        [NotAvailable]
        protected override double GD_RoadTemperature()
        {
            return 0;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.RPM;
        }
        [NotAvailable]
        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpan.Zero;
        }
        [NotAvailable]
        protected override string GD_SessionTypeName()
        {
            return "";
        }

        protected override double GD_SpeedKmh()
        {
            // Converts m/s to km/h: 20 m/s gives 72 km/h.
            return NewData.Raw.Speed * 3.6;
        }

        protected override int GD_TCActive()
        {
            if (NewData.Raw.DashLights.HasFlag(InSimDotNet.Out.DashLightFlags.DL_TC))
                return 1;
            return 0;
        }
        [NotAvailable]
        protected override int GD_TCLevel()
        {
            return 0;
        }

        protected override double GD_Throttle()
        {
            return NewData.Raw.Throttle * 100.0;
        }

        protected override int GD_TotalLaps()
        {
            // Race laps come from the last IS_STA, or 0 when no state packet has been received.
            return NewData.Raw.StatusData?.RaceLaps ?? 0;
        }

        protected override string GD_TrackConfig()
        {
            LFSTrackInfo track = DictionnaryExtensions.GetValueOrDefault(Tracks, NewData.Raw.StatusData?.Track);
            // Null when the track code is unknown or no state packet exists.
            return track?.Config;
        }

        protected override string GD_TrackName()
        {
            LFSTrackInfo track = DictionnaryExtensions.GetValueOrDefault(Tracks, NewData.Raw.StatusData?.Track);
            return track?.Name;
        }

        protected override string GD_TrackId()
        {
            // The raw track code from IS_STA, returned even when the track table has no entry for
            // it.
            return NewData.Raw.StatusData?.Track;
        }

        protected override double GD_Turbo()
        {
            return NewData.Raw.Turbo;
        }
        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_TyreDirtFrontRight()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_TyreDirtRearLeft()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_TyreDirtRearRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeft()
        {
            // This code maps wheel index 2 to front left, 3 to front right, 0 to rear left and 1
            // to rear right, and reports each wheel's AirTemp as the tyre temperature.
            return NewData.Raw.OutSim2.OSWheels[2].AirTemp;
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRight()
        {
            return NewData.Raw.OutSim2.OSWheels[3].AirTemp;
        }

        protected override double GD_TyreTemperatureRearLeft()
        {
            return NewData.Raw.OutSim2.OSWheels[0].AirTemp;
        }

        protected override double GD_TyreTemperatureRearRight()
        {
            return NewData.Raw.OutSim2.OSWheels[1].AirTemp;
        }

        [NotAvailable]
        protected override double GD_TyrePressureFrontLeft()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_TyrePressureFrontRight()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_TyrePressureRearLeft()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_TyrePressureRearRight()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            // Each tyre has a single temperature, so inner, middle and outer all return the same
            // value.
            return GD_TyreTemperatureFrontLeft();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return GD_TyreTemperatureFrontLeft();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return GD_TyreTemperatureFrontLeft();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return GD_TyreTemperatureFrontRight();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return GD_TyreTemperatureFrontRight();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return GD_TyreTemperatureFrontRight();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return GD_TyreTemperatureRearLeft();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return GD_TyreTemperatureRearLeft();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return GD_TyreTemperatureRearLeft();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightInner()
        {
            return GD_TyreTemperatureRearRight();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return GD_TyreTemperatureRearRight();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return GD_TyreTemperatureRearRight();
        }
        [NotAvailable]
        protected override double GD_TyreWearFrontLeft()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_TyreWearFrontRight()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_TyreWearRearLeft()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_TyreWearRearRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_WaterTemperature()
        {
            // Reports engine temperature as water temperature.
            return NewData.Raw.EngTemp;
        }
        IsInfos<IS_LAP> GetPlayerIsLap()
        {
            // Null when no IS_STA has arrived or the viewed player has no lap yet.
            if (LastIsSta != null && LastIsLap.TryGetValue(LastIsSta.ViewPLID, out IsInfos<IS_LAP> playerLap))
                return playerLap;
            return null;
        }
        protected override LFSData GetNewRawData()
        {
            // Returns no sample until OutGauge has delivered a packet.
            if (datareader.LatestData == null)
                return null;

            // Looks up the viewed player's last lap before copying the split table.
            var playerLap = GetPlayerIsLap();

            // Spx is a copy taken under the lock, so split or lap packets arriving on the InSim
            // thread do not change what this sample sees.
            Dictionary<int, IsInfos<IS_SPX>> spx;
            lock (LastIsSpx)
                spx = new Dictionary<int, IsInfos<IS_SPX>>(LastIsSpx);
            // PacketTime is the local time the sample was built. The lap clock and the suspension
            // velocity both measure against it.
            return new LFSData(datareader.LatestData, OutSim.LatestData)
            {
                LapData = playerLap?.Packet,
                LapDataReceivedAt = playerLap?.receivedAt,
                StatusData = LastIsSta,
                LastConnTime = lastconnectionTime,
                Spx = spx,
                PacketTime = DateTime.Now
            };
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            // Declares which feedback channels GD_FeedbackData fills: angular velocity, wheel slip
            // and suspension velocity.
            return new FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                WheelsRPS = false,
                WheelsSpeed = false,
                RPM = true,
                WheelsRumble = false,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = true,
                YawPitchRoll = true,
                Coordinates = true,
                AngularVelocity = true,
                Sway = true
            };

        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Angular velocity is copied unchanged. DefaultMaxSpeed sets the feedback speed scale
            // to 150.
            FeedbackData feedbackData = new FeedbackData()
            {
                AngularVelocityX = NewData.Raw.AngVel.X,
                AngularVelocityY =  NewData.Raw.AngVel.Y,
                AngularVelocityZ = NewData.Raw.AngVel.Z,
                DefaultMaxSpeed = 150
            };
            // Wheel values need two samples, because suspension velocity is a difference between
            // them.
            if (data.HasOldAndNewData())
            {
                for (int i = 0; i < 4; i++)
                {
                    // (i + 2) % 4 maps feedback slots 0,1,2,3 to wheels 2,3,0,1, putting the front
                    // wheels first under this code's wheel order.
                    feedbackData.WheelSlip[i] = NewData.Raw.OutSim2.OSWheels[(i + 2) % 4].SlipRatio;
                    // Velocity is the change in deflection divided by the time between samples:
                    // 0.002 over 0.01 s gives 0.2 per second. Equal PacketTimes divide by zero and
                    // give infinity or NaN.
                    feedbackData.SuspensionVelocity[i] =
                        (NewData.Raw.OutSim2.OSWheels[(i + 2) % 4].SuspDeflect - OldData.Raw.OutSim2.OSWheels[(i + 2) % 4].SuspDeflect)
                        / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                }
            }

            return feedbackData;
        }

        protected override double? GD_AccelerationSway()
        {
            // Rotates the world-frame X/Y acceleration by the heading into the car's lateral axis
            // and negates it. At heading 0 the result is -Accel.X.
            return -(Math.Cos(NewData.Raw.Heading) * NewData.Raw.Accel.X + Math.Sin(NewData.Raw.Heading) * NewData.Raw.Accel.Y);
        }

        protected override double? GD_AccelerationHeave()
        {
            // Vertical acceleration scaled by the cosine of roll and negated. At zero roll it is
            // -Accel.Z.
            return -Math.Cos(NewData.Raw.Roll) * NewData.Raw.Accel.Z;
        }

        protected override double? GD_AccelerationSurge()
        {
            // Rotates the world-frame acceleration into the car's forward axis and negates it. At
            // heading 0 the result is -Accel.Y.
            return -(-Math.Sin(NewData.Raw.Heading) * NewData.Raw.Accel.X + Math.Cos(NewData.Raw.Heading) * NewData.Raw.Accel.Y);
        }
        protected override double GD_OrientationPitch()
        {
            // Converts radians to degrees: 0.1 rad gives about 5.73 degrees.
            return GeometryUtilities.RadianToDegree(NewData.Raw.Pitch);

        }

        protected override double GD_OrientationRoll()
        {

            return GeometryUtilities.RadianToDegree(NewData.Raw.Roll);
        }

        protected override double GD_OrientationYaw()
        {
            //SimHub's forwards is the x axis positive, z positive at right, y is upwards
            //LFS is X at left (-x at right), Z at front (-z at back) and y upwards
            return -GeometryUtilities.RadianToDegree(NewData.Raw.Heading);
        }

        protected override bool IsGamePaused()
        {
            // Never reports the game as paused.
            return false;
        }

        protected override bool IsGameRunning()
        {
            // Each running check also drives the InSim connection attempts and the fallback lap
            // clock.
            return CheckGameRunning();
        }

        protected override void PreParseData()
        {
            // Supplies four blank wheels when a sample lacks wheel data, so the tyre and feedback
            // methods can index 0..3.
            if (NewData.Raw.OutSim2.OSWheels == null)
            {
                NewData.Raw.OutSim2.OSWheels = new OutSimWheel[] { new OutSimWheel(), new OutSimWheel(), new OutSimWheel(), new OutSimWheel() };
            }
        }

        private bool CheckGameRunning()
        {
            // Running is judged only by the OutGauge reader. InSim is optional and only added when
            // possible.
            bool res = datareader.IsRunning;

            if (res && !insim.IsConnected)
            {
                // Tries again only after more than 5 seconds since the last attempt, and only when
                // no attempt is in progress.
                if ((DateTime.Now - lastInsimAttempt).TotalSeconds > 5 && (connectTask == null || connectTask.IsCompleted))
                {
                    lastInsimAttempt = DateTime.Now;
                    // Runs off the polling thread; while it runs no second attempt starts, and
                    // the 5 second gap limits retries when the control link is refused.
                    connectTask = Task.Run(() =>
                    {
                        // Any failure in the connection or send is caught and dropped. The next
                        // running check after the 5 second gap retries.
                        try
                        {
                            // Connects to InSim on the local machine at port 29999 with an empty
                            // admin password and the name SimHub.
                            insim.Initialize(new InSimSettings()
                            {
                                Host = "127.0.0.1",
                                Port = 29999,
                                Admin = string.Empty,
                                IName = "SimHub"

                            });
                            // Requests a reset packet and then a TINY_GTH reply, both with ReqI 1.
                            // A returned IS_RST goes through the bound handler and clears lap
                            // history.
                            insim.Send(new IS_TINY()
                            {
                                ReqI = 1,
                                SubT = TinyType.TINY_RST
                            });
                            insim.Send(new IS_TINY()
                            {
                                ReqI = 1,
                                SubT = TinyType.TINY_GTH

                            });
                        }
                        catch { }
                        finally
                        {
                            // Clears the task reference so that a later check can start a new
                            // attempt.
                            connectTask = null;
                        }
                    });

                }

            }
            if (res)
            {
                // The fallback clock starts when the game is first seen running and is dropped
                // when it stops, so the next session starts from a fresh value.
                if(!lastconnectionTime.HasValue)
                    lastconnectionTime = DateTime.Now;
            }
            else
                lastconnectionTime = null;
            return res;
        }

    }
}
