// Stand-in for the dashboard host program's UDP struct reader.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameReaderCommon.UDP
{
    /// <summary>
    /// Listens on a UDP port, marshals each datagram into T and forwards it raw.
    /// </summary>
    public class BinaryUDPReader<T> : IUDPForward, IDisposable where T : struct
    {
        private readonly UdpClient client;
        private readonly UDPFordarder forwarder = new UDPFordarder();
        private DateTime lastPacket = DateTime.MinValue;

        public BinaryUDPReader(int port)
        {
            client = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            new Thread(Receive) { IsBackground = true }.Start();
        }

        public List<IPEndPoint> UDPForwardTargets { get => forwarder.ForwardTargets; set => forwarder.ForwardTargets = value; }

        public T LatestData { get; private set; }

        /// <summary>
        /// True while a packet came in the last 3 seconds.
        /// </summary>
        public bool IsRunning => (DateTime.Now - lastPacket).TotalSeconds < 3;

        private void Receive()
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                while (true)
                {
                    byte[] packet = client.Receive(ref from);
                    byte[] buffer = new byte[Marshal.SizeOf(typeof(T))];
                    Array.Copy(packet, buffer, Math.Min(packet.Length, buffer.Length));
                    GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                    try
                    {
                        LatestData = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
                    }
                    finally
                    {
                        handle.Free();
                    }
                    lastPacket = DateTime.Now;
                    forwarder.Forward(packet);
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
