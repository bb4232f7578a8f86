// Replacement for the InSimDotNet library's OutGauge receiver (not served by NuGet here): binds a
// UDP port, parses each OutGauge packet and raises PacketReceived.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace InSimDotNet.Out
{
    [Flags]
    public enum DashLightFlags : uint
    {
        DL_SHIFT = 1,
        DL_FULLBEAM = 2,
        DL_HANDBRAKE = 4,
        DL_PITSPEED = 8,
        DL_TC = 16,
        DL_SIGNAL_L = 32,
        DL_SIGNAL_R = 64,
        DL_SIGNAL_ANY = 128,
        DL_OILWARN = 256,
        DL_BATTERY = 512,
        DL_ABS = 1024
    }

    [Flags]
    public enum OutGaugeFlags : ushort
    {
        OG_SHIFT = 1,
        OG_CTRL = 2,
        OG_TURBO = 8192,
        OG_KM = 16384,
        OG_BAR = 32768
    }

    /// <summary>
    /// One OutGauge packet.
    /// </summary>
    public class OutGaugeEventArgs : EventArgs
    {
        public OutGaugeEventArgs(byte[] b)
        {
            Time = TimeSpan.FromMilliseconds(BitConverter.ToUInt32(b, 0));
            Car = Encoding.ASCII.GetString(b, 4, 4).TrimEnd('\0');
            Flags = (OutGaugeFlags)BitConverter.ToUInt16(b, 8);
            Gear = b[10];
            PLID = b[11];
            Speed = BitConverter.ToSingle(b, 12);
            RPM = BitConverter.ToSingle(b, 16);
            Turbo = BitConverter.ToSingle(b, 20);
            EngTemp = BitConverter.ToSingle(b, 24);
            Fuel = BitConverter.ToSingle(b, 28);
            OilPressure = BitConverter.ToSingle(b, 32);
            OilTemp = BitConverter.ToSingle(b, 36);
            DashLights = (DashLightFlags)BitConverter.ToUInt32(b, 40);
            ShowLights = (DashLightFlags)BitConverter.ToUInt32(b, 44);
            Throttle = BitConverter.ToSingle(b, 48);
            Brake = BitConverter.ToSingle(b, 52);
            Clutch = BitConverter.ToSingle(b, 56);
            Display1 = Encoding.ASCII.GetString(b, 60, 16).TrimEnd('\0');
            Display2 = Encoding.ASCII.GetString(b, 76, 16).TrimEnd('\0');
            if (b.Length >= 96)
                ID = BitConverter.ToInt32(b, 92);
        }

        public TimeSpan Time { get; }
        public string Car { get; }
        public OutGaugeFlags Flags { get; }
        public byte Gear { get; }
        public byte PLID { get; }
        public float Speed { get; }
        public float RPM { get; }
        public float Turbo { get; }
        public float EngTemp { get; }
        public float Fuel { get; }
        public float OilPressure { get; }
        public float OilTemp { get; }
        public DashLightFlags DashLights { get; }
        public DashLightFlags ShowLights { get; }
        public float Throttle { get; }
        public float Brake { get; }
        public float Clutch { get; }
        public string Display1 { get; }
        public string Display2 { get; }
        public int ID { get; }
    }

    public class OutGauge : IDisposable
    {
        private UdpClient client;

        public event EventHandler<OutGaugeEventArgs> PacketReceived;

        /// <summary>
        /// Raised when no packet came for a few seconds.
        /// </summary>
        public event EventHandler TimedOut;

        public bool IsConnected { get; private set; }

        public void Connect(string host, int port)
        {
            client = new UdpClient(new IPEndPoint(IPAddress.Parse(host), port));
            client.Client.ReceiveTimeout = 3000;
            IsConnected = true;
            UdpClient own = client;
            new Thread(() => Receive(own)) { IsBackground = true }.Start();
        }

        private void Receive(UdpClient own)
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            while (own == client)
            {
                try
                {
                    byte[] buffer = own.Receive(ref from);
                    if (buffer.Length >= 92)
                        HandlePacket(buffer);
                }
                catch (SocketException) when (own == client)
                {
                    TimedOut?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception)
                {
                    break;
                }
            }
        }

        protected virtual void HandlePacket(byte[] buffer)
        {
            PacketReceived?.Invoke(this, new OutGaugeEventArgs(buffer));
        }

        public void Dispose()
        {
            IsConnected = false;
            UdpClient own = client;
            client = null;
            own?.Close();
        }
    }
}
