using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace RBR
{
    /// <summary>
    /// The block the game shares; char fields are marshalled as UTF-16 because of CharSet.Unicode.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct rbr_t
    {
        public int isRendering;
        public int gameStateId;
        public int raceEnded;
        public float raceTime;
        public float split1Time;
        public float split2Time;
        public float speedKMH;
        public float engineRPM;
        public float turboPressureBar;
        public float waterTemperatureCelsius;
        public float throttle;
        public float brake;
        public float clutch;
        public float handbrake;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public char[] gear;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] carModel;
        public int carModelId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] track;
        public int trackId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] trackConfig;
        public float x;
        public float y;
        public float z;
        public float pitch;
        public float roll;
        public float yaw;
        public float groundSpeed;
    }

    /// <summary>
    /// Reads a sample of the game's shared memory on each call; the memory is opened for each read,
    /// so nothing is held between reads and a game that stops is seen at once.
    /// </summary>
    public class RBRReader : IDisposable
    {
        public const string SharedMemoryName = "RBRTelemetrySharedMemory";

        /// <summary>
        /// A new sample each call; IsRunning is false when the shared memory can't be opened.
        /// </summary>
        public RBRData Read()
        {
            int size = Marshal.SizeOf(typeof(rbr_t));
            byte[] buffer = new byte[size];
            try
            {
                using (var file = MemoryMappedFile.OpenExisting(SharedMemoryName, MemoryMappedFileRights.Read))
                using (var view = file.CreateViewAccessor(0, size, MemoryMappedFileAccess.Read))
                {
                    view.ReadArray(0, buffer, 0, size);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                return new RBRData();
            }
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            rbr_t s;
            try
            {
                s = (rbr_t)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(rbr_t));
            }
            finally
            {
                handle.Free();
            }
            string config = Text(s.trackConfig);
            return new RBRData()
            {
                IsRunning = true,
                IsRendering = s.isRendering != 0,
                GameStateId = s.gameStateId,
                RaceEnded = s.raceEnded != 0,
                RaceTime = s.raceTime,
                Split1Time = s.split1Time,
                Split2Time = s.split2Time,
                SpeedKMH = s.speedKMH,
                EngineRPM = s.engineRPM,
                TurboPressureBar = s.turboPressureBar,
                WaterTemperatureCelsius = s.waterTemperatureCelsius,
                Throttle = s.throttle,
                Brake = s.brake,
                Clutch = s.clutch,
                Handbrake = s.handbrake,
                Gear = Text(s.gear),
                CarModel = Text(s.carModel),
                CarModelId = s.carModelId,
                Track = Text(s.track),
                TrackId = s.trackId,
                TrackConfig = config.Length == 0 ? null : config,
                X = s.x,
                Y = s.y,
                Z = s.z,
                Pitch = s.pitch,
                Roll = s.roll,
                Yaw = s.yaw,
                GroundSpeed = s.groundSpeed
            };
        }

        private static string Text(char[] chars)
        {
            return new string(chars).TrimEnd('\0');
        }

        /// <summary>
        /// Nothing is held between reads, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
