// Stand-in for the dashboard host program's game manager base classes: the members the plug-in
// overrides or calls, and the host's poll (Poll) that the example program drives.
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using GameReaderCommon.Feedback;

namespace GameReaderCommon
{
    /// <summary>
    /// One polled sample: the raw game data and every GD_ value read from it, by name.
    /// </summary>
    public class StatusData<TData>
    {
        public StatusData(TData raw)
        {
            Raw = raw;
        }

        public TData Raw { get; }

        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public string CarModel => Values.TryGetValue("CarModel", out object v) ? v as string : null;

        public string TrackName => Values.TryGetValue("TrackName", out object v) ? v as string : null;
    }

    public class GameData<TData>
    {
        public TData OldData { get; set; }

        public TData NewData { get; set; }

        public StatusData<TData> GameOldData { get; set; }

        public StatusData<TData> GameNewData { get; set; }

        public bool HasOldAndNewData()
        {
            return OldData != null && NewData != null;
        }
    }

    public abstract class SimpleGameManagerBase<TData, TReader> : GameManagerBase<TData, TReader>
    {
    }

    public abstract class GameManagerBase<TData, TReader> : IGameManager
    {
        protected TReader datareader;
        protected GameData<TData> data = new GameData<TData>();

        /// <summary>
        /// Raised when the plug-in reports a new session (the host resets its session values).
        /// </summary>
        public event EventHandler SessionRestart;

        protected StatusData<TData> NewData => data.GameNewData;

        protected StatusData<TData> OldData => data.GameOldData;

        /// <summary>
        /// The host's poll: reads a new sample when the game runs, moves the last one to the old
        /// side and reads every GD_ value into the new status object.
        /// </summary>
        public StatusData<TData> Poll()
        {
            if (!IsGameRunning())
                return null;
            TData raw = GetNewRawData();
            if (raw == null)
                return null;
            data.OldData = data.NewData;
            data.GameOldData = data.GameNewData;
            data.NewData = raw;
            data.GameNewData = new StatusData<TData>(raw);
            PreParseData();
            var values = data.GameNewData.Values;
            foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.Name.StartsWith("GD_") && m.GetParameters().Length == 0)
                {
                    try
                    {
                        values[m.Name.Substring(3)] = m.Invoke(this, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
            values["IsGameInRace"] = IsGameInRace();
            values["IsGamePaused"] = IsGamePaused();
            values["IsGameInMenus"] = IsGameInMenus();
            values["FeedbackCapabilities"] = GetFeedbackCapabilities();
            CheckSessionRestart();
            return data.GameNewData;
        }

        public virtual int UDPPort { get; set; }

        public virtual List<IPEndPoint> UDPForwardTargets { get; set; }

        public virtual void Start()
        {
        }

        public virtual void Exit()
        {
        }

        public abstract TData GetDataSample();

        public abstract bool IsGameInRace();

        protected abstract TData GetNewRawData();

        protected abstract bool IsGameRunning();

        protected virtual bool IsGamePaused() => false;

        protected virtual bool IsGameInMenus() => false;

        protected virtual void PreParseData()
        {
        }

        protected virtual void CheckSessionRestart()
        {
        }

        public virtual IEnumerable<KeyValuePair<string, Action>> GetGameActions()
        {
            yield break;
        }

        public virtual FeedbackCapabilities GetFeedbackCapabilities()
        {
            return GD_GetFeedbackCapabilities();
        }

        protected void SecureDo(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                SimHub.Logging.Current.Error(e.ToString());
            }
        }

        protected void RaiseSessionRestart()
        {
            SessionRestart?.Invoke(this, EventArgs.Empty);
        }

        public virtual int GD_TurnIndicatorLeft() => 0;
        public virtual int GD_TurnIndicatorRight() => 0;
        protected virtual FeedbackCapabilities GD_GetFeedbackCapabilities() => new FeedbackCapabilities();
        protected virtual FeedbackData GD_FeedbackData() => new FeedbackData();
        protected virtual TimeSpan GD_AllTimeBest() => TimeSpan.Zero;
        protected virtual TimeSpan GD_BestLapTime() => TimeSpan.Zero;
        protected virtual TimeSpan GD_CurrentLapTime() => TimeSpan.Zero;
        protected virtual TimeSpan GD_LastLapTime() => TimeSpan.Zero;
        protected virtual TimeSpan GD_SessionTimeLeft() => TimeSpan.Zero;
        protected virtual TimeSpan? GD_Sector1Time() => null;
        protected virtual TimeSpan? GD_Sector2Time() => null;
        protected virtual bool GD_MapAllowed() => false;
        protected virtual double GD_AirTemperature() => 0;
        protected virtual double GD_Brake() => 0;
        protected virtual double GD_BrakeTemperatureFrontLeft() => 0;
        protected virtual double GD_BrakeTemperatureFrontRight() => 0;
        protected virtual double GD_BrakeTemperatureRearLeft() => 0;
        protected virtual double GD_BrakeTemperatureRearRight() => 0;
        protected virtual double GD_CarDamage1() => 0;
        protected virtual double GD_CarDamage2() => 0;
        protected virtual double GD_CarDamage3() => 0;
        protected virtual double GD_CarDamage4() => 0;
        protected virtual double GD_CarDamage5() => 0;
        protected virtual double GD_Clutch() => 0;
        protected virtual double GD_ERSMax() => 0;
        protected virtual double GD_ERSStored() => 0;
        protected virtual double GD_EngineTorque() => 0;
        protected virtual double GD_Fuel() => 0;
        protected virtual double GD_Handbrake() => 0;
        protected virtual double GD_MaxFuel() => 0;
        protected virtual double GD_MaxRpm() => 0;
        protected virtual double GD_MaxTurbo() => 0;
        protected virtual double GD_OilPressure() => 0;
        protected virtual double GD_OilTemperature() => 0;
        protected virtual double GD_OrientationPitch() => 0;
        protected virtual double GD_OrientationRoll() => 0;
        protected virtual double GD_OrientationYaw() => 0;
        protected virtual double GD_RoadTemperature() => 0;
        protected virtual double GD_Rpms() => 0;
        protected virtual double GD_SpeedKmh() => 0;
        protected virtual double GD_Throttle() => 0;
        protected virtual double GD_TrackLength() => 0;
        protected virtual double GD_TrackPositionPercent() => 0;
        protected virtual double GD_Turbo() => 0;
        protected virtual double GD_TyreDirtFrontLeft() => 0;
        protected virtual double GD_TyreDirtFrontRight() => 0;
        protected virtual double GD_TyreDirtRearLeft() => 0;
        protected virtual double GD_TyreDirtRearRight() => 0;
        protected virtual double GD_TyrePressureFrontLeft() => 0;
        protected virtual double GD_TyrePressureFrontRight() => 0;
        protected virtual double GD_TyrePressureRearLeft() => 0;
        protected virtual double GD_TyrePressureRearRight() => 0;
        protected virtual double GD_TyreTemperatureFrontLeft() => 0;
        protected virtual double GD_TyreTemperatureFrontLeftInner() => 0;
        protected virtual double GD_TyreTemperatureFrontLeftMiddle() => 0;
        protected virtual double GD_TyreTemperatureFrontLeftOuter() => 0;
        protected virtual double GD_TyreTemperatureFrontRight() => 0;
        protected virtual double GD_TyreTemperatureFrontRightInner() => 0;
        protected virtual double GD_TyreTemperatureFrontRightMiddle() => 0;
        protected virtual double GD_TyreTemperatureFrontRightOuter() => 0;
        protected virtual double GD_TyreTemperatureRearLeft() => 0;
        protected virtual double GD_TyreTemperatureRearLeftInner() => 0;
        protected virtual double GD_TyreTemperatureRearLeftMiddle() => 0;
        protected virtual double GD_TyreTemperatureRearLeftOuter() => 0;
        protected virtual double GD_TyreTemperatureRearRight() => 0;
        protected virtual double GD_TyreTemperatureRearRightInner() => 0;
        protected virtual double GD_TyreTemperatureRearRightMiddle() => 0;
        protected virtual double GD_TyreTemperatureRearRightOuter() => 0;
        protected virtual double GD_TyreWearFrontLeft() => 0;
        protected virtual double GD_TyreWearFrontRight() => 0;
        protected virtual double GD_TyreWearRearLeft() => 0;
        protected virtual double GD_TyreWearRearRight() => 0;
        protected virtual double GD_WaterTemperature() => 0;
        protected virtual double? GD_AccelerationHeave() => null;
        protected virtual double? GD_AccelerationSurge() => null;
        protected virtual double? GD_AccelerationSway() => null;
        protected virtual double? GD_BrakeBias() => null;
        protected virtual double? GD_DeltaToAllTimeBest() => null;
        protected virtual double? GD_DeltaToSessionBest() => null;
        protected virtual double[] GD_CarCoordinates() => null;
        protected virtual int GD_ABSActive() => 0;
        protected virtual int GD_ABSLevel() => 0;
        protected virtual int GD_CompletedLaps() => 0;
        protected virtual int GD_CurrentSectorIndex() => 0;
        protected virtual int GD_DRSAvailable() => 0;
        protected virtual int GD_DRSEnabled() => 0;
        protected virtual int GD_Flag_Black() => 0;
        protected virtual int GD_Flag_Blue() => 0;
        protected virtual int GD_Flag_Checkered() => 0;
        protected virtual int GD_Flag_Green() => 0;
        protected virtual int GD_Flag_Orange() => 0;
        protected virtual int GD_Flag_White() => 0;
        protected virtual int GD_Flag_Yellow() => 0;
        protected virtual int GD_IsInPit() => 0;
        protected virtual int GD_IsInPitLane() => 0;
        protected virtual int GD_MaxGears() => 0;
        protected virtual int GD_PitLimiterOn() => 0;
        protected virtual int GD_Position() => 0;
        protected virtual int GD_TCActive() => 0;
        protected virtual int GD_TCLevel() => 0;
        protected virtual int GD_TotalLaps() => 0;
        protected virtual int? GD_EngineMap() => null;
        protected virtual string GD_CarModel() => null;
        protected virtual string GD_Gear() => "";
        protected virtual string GD_SessionTypeName() => "";
        protected virtual string GD_TrackConfig() => null;
        protected virtual string GD_TrackId() => null;
        protected virtual string GD_TrackName() => null;
    }
}
