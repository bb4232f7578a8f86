// Stand-in for the dashboard host program's feedback (motion and haptics) types.
namespace GameReaderCommon.Feedback
{
    public class FeedbackCapabilities
    {
        public bool Brake { get; set; }
        public bool Gear { get; set; }
        public bool GearGrinding { get; set; }
        public bool WheelsRPS { get; set; }
        public bool WheelsSpeed { get; set; }
        public bool RPM { get; set; }
        public bool WheelsRumble { get; set; }
        public bool Speed { get; set; }
        public bool SuspensionVelocity { get; set; }
        public bool WheelsSlip { get; set; }
        public bool YawPitchRoll { get; set; }
        public bool Coordinates { get; set; }
        public bool AngularVelocity { get; set; }
        public bool Sway { get; set; }
    }

    public class FeedbackData
    {
        public double AngularVelocityX { get; set; }
        public double AngularVelocityY { get; set; }
        public double AngularVelocityZ { get; set; }
        public double DefaultMaxSpeed { get; set; }
        public double GroundSpeed { get; set; }
        public double[] WheelSlip { get; } = new double[4];
        public double[] SuspensionVelocity { get; } = new double[4];
    }
}
