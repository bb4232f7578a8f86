// Replacement for the InSimDotNet library's InSim connection (not served by NuGet here): a TCP
// link to the game that sends IS_ISI, hands the received packets to the bound handlers and
// answers the game's keep-alive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using InSimDotNet.Packets;

namespace InSimDotNet
{
    public class InSimSettings
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public string Admin { get; set; }

        public string IName { get; set; }
    }

    public class InSim
    {
        private readonly Dictionary<Type, List<Action<InSim, object>>> handlers = new Dictionary<Type, List<Action<InSim, object>>>();
        private TcpClient client;
        private NetworkStream stream;

        public bool IsConnected { get; private set; }

        public void Bind<T>(Action<InSim, T> handler)
        {
            if (!handlers.TryGetValue(typeof(T), out var list))
                handlers[typeof(T)] = list = new List<Action<InSim, object>>();
            list.Add((insim, packet) => handler(insim, (T)packet));
        }

        /// <summary>
        /// Connects and sends IS_ISI; throws when the game refuses the connection.
        /// </summary>
        public void Initialize(InSimSettings settings)
        {
            client = new TcpClient(settings.Host, settings.Port);
            stream = client.GetStream();
            byte[] isi = new byte[44];
            isi[0] = 44;
            isi[1] = (byte)PacketType.ISP_ISI;
            isi[2] = 1;
            isi[8] = 9; // InSimVer
            Encoding.ASCII.GetBytes(settings.Admin ?? "", 0, Math.Min(15, (settings.Admin ?? "").Length), isi, 12);
            Encoding.ASCII.GetBytes(settings.IName ?? "", 0, Math.Min(15, (settings.IName ?? "").Length), isi, 28);
            Write(isi);
            IsConnected = true;
            NetworkStream own = stream;
            new Thread(() => Receive(own)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Closes the link; the receive thread ends with it.
        /// </summary>
        public void Disconnect()
        {
            IsConnected = false;
            client?.Close();
        }

        /// <summary>
        /// Only IS_TINY can be sent through this stub, whereas the library's Send accepts any
        /// sendable packet.
        /// </summary>
        public void Send(IS_TINY packet)
        {
            Write(packet.GetBuffer());
        }

        private void Write(byte[] buffer)
        {
            lock (this)
                stream.Write(buffer, 0, buffer.Length);
        }

        private void Receive(NetworkStream own)
        {
            try
            {
                while (true)
                {
                    int size = own.ReadByte();
                    if (size <= 0)
                        break;
                    byte[] packet = new byte[size];
                    packet[0] = (byte)size;
                    for (int read = 1; read < size;)
                    {
                        int n = own.Read(packet, read, size - read);
                        if (n == 0)
                            throw new EndOfStreamException();
                        read += n;
                    }
                    Dispatch(packet);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            if (own == stream)
                IsConnected = false;
        }

        private void Dispatch(byte[] b)
        {
            object packet = null;
            switch ((PacketType)b[1])
            {
                case PacketType.ISP_TINY:
                    if (b[3] == (byte)TinyType.TINY_NONE)
                        Send(new IS_TINY() { SubT = TinyType.TINY_NONE });
                    return;
                case PacketType.ISP_STA: packet = new IS_STA(b); break;
                case PacketType.ISP_LAP: packet = new IS_LAP(b); break;
                case PacketType.ISP_SPX: packet = new IS_SPX(b); break;
                // IS_RST and IS_FIN are raised with no fields read, and every other packet type is
                // dropped, whereas the library parses them.
                case PacketType.ISP_RST: packet = new IS_RST(); break;
                case PacketType.ISP_FIN: packet = new IS_FIN(); break;
                default: return;
            }
            if (handlers.TryGetValue(packet.GetType(), out var list))
            {
                foreach (var handler in list)
                    handler(this, packet);
            }
        }
    }
}
