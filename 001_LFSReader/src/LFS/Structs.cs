using InSimDotNet;

namespace LFSReader.LFS
{
    /// <summary>
    /// Field order follows the simulator's OutSim packet layout.
    /// </summary>
    public struct OutSimMain
    {
        public Vector AngVel;
        public float Heading, Pitch, Roll;
        public Vector Accel;
        public Vector Vel;
        public Vec Pos;
    }
    public struct OutSimInputs
    {
        public float Throttle, Brake, InputSteer, Clutch, Handbrake;
    }
}
