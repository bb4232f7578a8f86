namespace LFSReader.RBRUdp
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Pack = 1 with sequential layout makes these structs match the byte layout of the packet, so
    /// field order and types must not change.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BrakeDisk
    {
        public float layerTemperature;
        public float temperature;
        public float wear;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Damper
    {
        public float damage;
        public float pistonVelocity;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Engine
    {
        public float rpm;
        public float radiatorCoolantTemperature;
        public float engineCoolantTemperature;
        public float engineTemperature;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Motion
    {
        public float surge;
        public float sway;
        public float heave;
        public float roll;
        public float pitch;
        public float yaw;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Stage
    {
        public int index;
        public float progress;
        public float raceTime;
        public float driveLineLocation;
        public float distanceToEnd;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TelemetryData
    {
        /// <summary>
        /// Field order follows the packet: step counter, stage, control, then car.
        /// </summary>
        public uint totalSteps;
        public Stage stage;
        public Control control;
        public Car car;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TireSegment
    {
        public float temperature;
        public float wear;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Wheel
    {
        public BrakeDisk brakeDisk;
        public Tire tire;
    }

}
