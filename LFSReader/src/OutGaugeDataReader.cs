/*
 * Receives Live for Speed's OutGauge telemetry on a local UDP port and keeps the latest usable
 * packet for polling. OutGaugeDataReader subscribes to the packet and timeout events of an
 * OutGaugeEx. OutGaugeEx lets its base class handle each raw packet and then passes the same bytes
 * to a UDPFordarder. LatestData returns the stored packet only while data has arrived within the
 * last three seconds. OutGaugeEventArgsEx<T> is a settable copy of a packet's fields with an extra
 * AdditionalData slot.
 */
using GameReaderCommon;
using SimHub.Logging;
using InSimDotNet.Out;
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;

namespace LFSReader
{
    public class OutGaugeDataReader : IUDPForward, IDisposable
    {
        /// <summary>
        /// This passes straight through to outGauge, so it throws once Dispose has set outGauge to
        /// null.
        /// </summary>
        public List<IPEndPoint> UDPForwardTargets { get => outGauge.ForwardTargets; set { outGauge.ForwardTargets = value; } }

        public OutGaugeEx outGauge = new OutGaugeEx();
        private OutGaugeEventArgs latestData = null;
        private bool disposedValue;

        /// <summary>
        /// Setup errors are logged, not thrown, so a port that is already in use leaves the reader
        /// built but never receiving data, and IsRunning stays false.
        /// </summary>
        public OutGaugeDataReader(int port = 63392)
        {
            try
            {
                Port = port;
                outGauge.PacketReceived += packetReceived;
                outGauge.TimedOut += OutGauge_TimedOut;
                // Ties disposal to the WinForms application exit, so the UDP connection is closed
                // even if Dispose is never called directly.
                Application.ApplicationExit += Application_ApplicationExit;
                outGauge.Connect("127.0.0.1", Port);
            }
            catch (Exception err)
            {
                Current.Error(err.ToString());
            }
        }

        private void OutGauge_TimedOut(object sender, EventArgs e)
        {
            IsRunning = false;
        }

        private DateTime latestDataReceived;

        private void packetReceived(object sender, OutGaugeEventArgs e)
        {
            // A packet with both EngTemp and RPM at zero is dropped. It neither replaces
            // latestData nor refreshes the timestamp, so a stream of such packets makes LatestData
            // return null after three seconds.
            if (e.EngTemp == 0 && e.RPM == 0)
            {
                return;
            }
            latestData = e;
            IsRunning = true;
            latestDataReceived = DateTime.Now;
        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            Dispose();
        }

        public bool IsRunning { get; private set; }

        public OutGaugeEventArgs LatestData
        {
            get
            {
                // Before any packet arrives, latestDataReceived is DateTime.MinValue, so this test
                // is true and null is returned. Likewise, a packet received at 12:00:00 and read
                // at 12:00:04 is 4 s old and also gives null.
                if ((DateTime.Now - latestDataReceived).TotalSeconds > 3)
                {
                    IsRunning = false;
                }

                // The getter also reconnects whenever the socket is down, so each poll retries
                // opening the port.
                if (!outGauge.IsConnected)
                {
                    outGauge.Connect("127.0.0.1", Port);
                }

                if (!IsRunning)
                {
                    return null;
                }

                return latestData;
            }
            // This sets only the packet; IsRunning and the timestamp are unchanged, so the getter
            // returns the value only while earlier data is still fresh.
            set
            {
                latestData = value;
            }
        }

        public int Port { get; private set; }

        /// <summary>
        /// Runs once: disposedValue stops a second call (for example, from the exit handler after
        /// an explicit Dispose) from touching outGauge again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing && outGauge != null)
                {
                    outGauge.Dispose();
                    outGauge = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }

    /// <summary>
    /// Copies each packet field into settable properties so a snapshot can be changed or extended.
    /// The parameterless constructor leaves every property at its default, and AdditionalData is
    /// never filled from the source.
    /// </summary>
    public class OutGaugeEventArgsEx<T>
    {
        public OutGaugeEventArgsEx(OutGaugeEventArgs source)
        {
            Display1 = source.Display1;
            Clutch = source.Clutch;
            Brake = source.Brake;
            Throttle = source.Throttle;
            ShowLights = source.ShowLights;
            DashLights = source.DashLights;
            OilTemp = source.OilTemp;
            OilPressure = source.OilPressure;
            Display2 = source.Display2;
            Fuel = source.Fuel;
            Turbo = source.Turbo;
            RPM = source.RPM;
            Speed = source.Speed;
            PLID = source.PLID;
            Gear = source.Gear;
            Flags = source.Flags;
            Car = source.Car;
            Time = source.Time;
            EngTemp = source.EngTemp;
            ID = source.ID;
        }

        public OutGaugeEventArgsEx()
        {
        }

        public T AdditionalData { get; set; }

        public float Brake { get; set; }

        public string Car { get; set; }

        public float Clutch { get; set; }

        public DashLightFlags DashLights { get; set; }

        public string Display1 { get; set; }

        public string Display2 { get; set; }

        public float EngTemp { get; set; }

        public OutGaugeFlags Flags { get; set; }

        public float Fuel { get; set; }

        public byte Gear { get; set; }

        public int ID { get; set; }

        public float OilPressure { get; set; }

        public float OilTemp { get; set; }

        public byte PLID { get; set; }

        public float RPM { get; set; }

        public DashLightFlags ShowLights { get; set; }

        public float Speed { get; set; }

        public float Throttle { get; set; }

        public TimeSpan Time { get; set; }

        public float Turbo { get; set; }
    }

    public class OutGaugeEx : OutGauge
    {
        public List<IPEndPoint> ForwardTargets { get => forwarder.ForwardTargets; set { forwarder.ForwardTargets = value; } }

        /// <summary>
        /// The base class processes the packet first, and the same unmodified bytes are forwarded
        /// afterwards; if the base call throws, nothing is forwarded.
        /// </summary>
        protected override void HandlePacket(byte[] buffer)
        {
            base.HandlePacket(buffer);
            forwarder.Forward(buffer);
        }

        UDPFordarder forwarder = new UDPFordarder();
    }
}
