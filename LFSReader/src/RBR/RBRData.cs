using LFSReader.RBRUdp;

namespace RBR
{
    /// <summary>
    /// One sample of the game's shared memory, plus the latest NGP telemetry packet.
    /// </summary>
    public class RBRData
    {
        public bool IsRunning { get; set; }
        public bool IsRendering { get; set; }
        public int GameStateId { get; set; }
        public bool RaceEnded { get; set; }

        /// <summary>
        /// Times are in seconds; a split of 0 is not reached yet.
        /// </summary>
        public float RaceTime { get; set; }
        public float Split1Time { get; set; }
        public float Split2Time { get; set; }
        public float SpeedKMH { get; set; }
        public float EngineRPM { get; set; }
        public float TurboPressureBar { get; set; }
        public float WaterTemperatureCelsius { get; set; }

        /// <summary>
        /// Pedals and handbrake run from 0 to 1.
        /// </summary>
        public float Throttle { get; set; }
        public float Brake { get; set; }
        public float Clutch { get; set; }
        public float Handbrake { get; set; }
        public string Gear { get; set; }
        public string CarModel { get; set; }
        public int CarModelId { get; set; }
        public string Track { get; set; }
        public int TrackId { get; set; }

        /// <summary>
        /// Null when the game gives no config name.
        /// </summary>
        public string TrackConfig { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float Pitch { get; set; }
        public float Roll { get; set; }
        public float Yaw { get; set; }

        /// <summary>
        /// In m/s.
        /// </summary>
        public float GroundSpeed { get; set; }
        public TelemetryData NGPTelemetry { get; set; }
    }
}
