/*
 * Mirrors the binary UDP telemetry packet with packed sequential structs, so field order and types
 * fix every byte offset. TelemetryData is the root: a step counter, then the stage, the controls
 * and the car. The car nests motion, the engine and four suspensions, each holding a damper and a
 * wheel with brake disk and tyre. Pack = 1 leaves no padding, so adding, removing or retyping a
 * field shifts every later offset.
 */
namespace LFSReader.RBRUdp
{
    using System.Runtime.InteropServices;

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
        /// <summary>
        /// RBRNGPManager copies this into SuspensionVelocity.
        /// </summary>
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
        /// <summary>
        /// RBRNGPManager negates these and multiplies them by standard gravity.
        /// </summary>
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
        /// <summary>
        /// RBRNGPManager adds this to distanceToEnd to get the track length.
        /// </summary>
        public float driveLineLocation;
        public float distanceToEnd;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TelemetryData
    {
        /// <summary>
        /// totalSteps is at offset 0 and stage starts at 4. Stage takes 20 bytes, so control starts
        /// at 24. Control takes 32 bytes, so car starts at 56.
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
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Control
    {
        public float steering;
        public float throttle;
        public float brake;
        public float handbrake;
        public float clutch;
        public int gear;
        public float footbrakePressure;
        public float handbrakePressure;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Car
    {
        public int index;
        public float speed;
        public float positionX;
        public float positionY;
        public float positionZ;
        public float roll;
        public float pitch;
        public float yaw;
        public Motion velocities;
        public Motion accelerations;
        public Engine engine;
        public Suspension suspensionLF;
        public Suspension suspensionRF;
        /// <summary>
        /// LB and RB are the rear corners; GetSuspensions and the manager keep the order LF, RF,
        /// LB, RB.
        /// </summary>
        public Suspension suspensionLB;
        public Suspension suspensionRB;

        /// <summary>
        /// The four suspensions in the order LF, RF, LB, RB.
        /// </summary>
        public Suspension[] GetSuspensions()
        {
            // The array holds copies, so writes to its elements leave these fields unchanged.
            return new Suspension[] { suspensionLF, suspensionRF, suspensionLB, suspensionRB };
        }
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Suspension
    {
        public float springDeflection;
        public float rollbarForce;
        public float springForce;
        public float damperForce;
        public float strutForce;
        public int helperSpringIsActive;
        public Damper damper;
        public Wheel wheel;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Tire
    {
        /// <summary>
        /// RBRNGPManager multiplies this by 0.000145038.
        /// </summary>
        public float pressure;
        public float temperature;
        public float carcassTemperature;
        public float treadTemperature;
        /// <summary>
        /// GetWear averages all eight segments regardless of this value.
        /// </summary>
        public int currentSegment;
        public TireSegment segment1;
        public TireSegment segment2;
        public TireSegment segment3;
        public TireSegment segment4;
        public TireSegment segment5;
        public TireSegment segment6;
        public TireSegment segment7;
        public TireSegment segment8;

        /// <summary>
        /// The mean wear of the eight segments.
        /// </summary>
        public double GetWear()
        {
            // The float sum is divided by 8.0. Seven segments at 0.1 and one at 0.9 give (0.7 +
            // 0.9) / 8 = 0.2.
            return (segment1.wear + segment2.wear + segment3.wear + segment4.wear
                + segment5.wear + segment6.wear + segment7.wear + segment8.wear) / 8.0;
        }
    }

}
