/*
 * Extends RBRManager with telemetry from a UDP stream of TelemetryData packets. IsGameRunning
 * succeeds only while both the base reader and the UDP reader run, and then it attaches the latest
 * packet to lastData. The overrides for accelerations, tyres, brakes, suspension velocity and
 * track length read that packet. The UDPPort setter creates the UDP reader, and it must run before
 * anything that uses udpreader.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GameReaderCommon.UDP;
using LFSReader.RBRUdp;
using RBR;
using System.Net;
using TelemetryData = LFSReader.RBRUdp.TelemetryData;

namespace LFSReader
{
	public class RBRNGPManager : RBRManager, IUDPGame, IGameManager, ICarManager, IUDPForward
	{
		/// <summary>
		/// Created and replaced only by the UDPPort setter.
		/// </summary>
		private BinaryUDPReader<TelemetryData> udpreader;
		/// <summary>
		/// The last accepted track length; it is reset to 0 whenever the game is not running.
		/// </summary>
		private double lasttrackLength;
		private int _UDPPort;

		public override void Start()
        {
			base.Start();
		}
        protected override double? GD_AccelerationSway()
        {
			// The value is negated and multiplied by standard gravity, so 0.5 becomes about -4.90.
			return -NewData.Raw.NGPTelemetry.car.accelerations.sway * 9.806650161743164;
        }
        protected override double? GD_AccelerationHeave()
        {
			return -NewData.Raw.NGPTelemetry.car.accelerations.heave * 9.806650161743164;
        }
        protected override double? GD_AccelerationSurge()
        {
			return -NewData.Raw.NGPTelemetry.car.accelerations.surge * 9.806650161743164;
        }
        public override void Exit()
		{
			udpreader.Dispose();
			base.Exit();
		}
		public override FeedbackCapabilities GetFeedbackCapabilities()
		{
			// Adds sway and suspension velocity to the base capabilities.
			FeedbackCapabilities cap = base.GetFeedbackCapabilities();
			cap.Sway = true;
			cap.SuspensionVelocity = true;
			return cap;
		}
		protected override FeedbackData GD_FeedbackData()
		{
			FeedbackData feedbackData = base.GD_FeedbackData();
			if (data.OldData != null && data.NewData != null)
			{
				// The array order LF, RF, LB, RB sets the order of SuspensionVelocity indices 0 to
				// 3.
				var susps = NewData.Raw.NGPTelemetry.car.GetSuspensions();
				for (int i = 0; i < 4; i++)
				{
					// Only the current piston velocity is used.
					feedbackData.SuspensionVelocity[i] = susps[i].damper.pistonVelocity;
				}
			}
			return feedbackData;
		}
		protected override RBRData GetNewRawData()
		{
			return base.GetNewRawData();
		}
		public override RBRData GetDataSample()
		{
			// The struct is boxed so the ref object parameter can receive the filled value, and
			// the cast unboxes it.
			object ts = new TelemetryData();
			SharedMemoryHelper.FillSharedMemory(ref ts);
			return new RBRData()
			{
				NGPTelemetry = (TelemetryData)ts
			};
		}
		protected override bool IsGameRunning()
		{
			if (base.IsGameRunning() && udpreader.IsRunning)
			{
				lastData.NGPTelemetry = udpreader.LatestData;
				return true;
			}
			// A stopped game clears the stored length, so the next stage starts fresh.
			lasttrackLength = 0d;
			return false;
		}
		public override bool IsGameInRace()
		{
			return base.IsGameInRace() && udpreader.IsRunning;
		}
		protected override string GD_TrackName()
		{
			return base.GD_TrackName();
		}
		protected override double GD_TyrePressureFrontLeft()
		{
			// 0.000145038 is the factor from pascals to psi, so 200000 becomes about 29.0.
			return NewData.Raw.NGPTelemetry.car.suspensionLF.wheel.tire.pressure * 0.000145038;
		}
		protected override double GD_TyrePressureFrontRight()
		{
			return NewData.Raw.NGPTelemetry.car.suspensionRF.wheel.tire.pressure * 0.000145038;
		}
		protected override double GD_TyrePressureRearLeft()
		{
			return NewData.Raw.NGPTelemetry.car.suspensionLB.wheel.tire.pressure * 0.000145038;
		}
		protected override double GD_TyrePressureRearRight()
		{
			return NewData.Raw.NGPTelemetry.car.suspensionRB.wheel.tire.pressure * 0.000145038;
		}
		protected override double GD_TyreWearFrontLeft()
		{
			return NewData.Raw.NGPTelemetry.car.suspensionLF.wheel.tire.GetWear();
		}
		protected override double GD_TyreWearFrontRight()
		{
			return NewData.Raw.NGPTelemetry.car.suspensionRF.wheel.tire.GetWear();

		}
		protected override double GD_TyreWearRearLeft()
		{
			return NewData.Raw.NGPTelemetry.car.suspensionLB.wheel.tire.GetWear();
		}
		protected override double GD_TyreWearRearRight()
		{
			return NewData.Raw.NGPTelemetry.car.suspensionRB.wheel.tire.GetWear();
		}
		protected override double GD_BrakeTemperatureFrontLeft()
		{
			return NewData.Raw.NGPTelemetry.car.suspensionLF.wheel.brakeDisk.temperature;
		}
		protected override double GD_BrakeTemperatureFrontRight()
		{
			return NewData.Raw.NGPTelemetry.car.suspensionRF.wheel.brakeDisk.temperature;
		}
		protected override double GD_BrakeTemperatureRearLeft()
		{
			return NewData.Raw.NGPTelemetry.car.suspensionLB.wheel.brakeDisk.temperature;
		}
		protected override double GD_BrakeTemperatureRearRight()
		{
			return NewData.Raw.NGPTelemetry.car.suspensionRB.wheel.brakeDisk.temperature;
		}
		protected override double GD_TrackLength()
		{
			// Length is the distance already driven plus the distance to the end, rounded. The
			// stored value changes only when the new one differs by more than 10: with 5000
			// stored, 5008 keeps 5000, but 5020 replaces it.
			double trackLength = Math.Round(NewData.Raw.NGPTelemetry.stage.driveLineLocation + NewData.Raw.NGPTelemetry.stage.distanceToEnd);
			if (Math.Abs(trackLength - lasttrackLength) > 10)
			{
				lasttrackLength = trackLength;
			}
			return lasttrackLength;
		}
		[NotAvailable]
		protected override double GD_TrackPositionPercent()
		{
			// Returns driveLineLocation as a fraction of base.GD_TrackLength, or 0 when that
			// length is not positive.
			double trackLength = base.GD_TrackLength();
			if (trackLength > 0)
			{
				return NewData.Raw.NGPTelemetry.stage.driveLineLocation / trackLength;
			}
			return 0d;
		}
		public IDisposable GetNewReader(int port)
		{
			return new BinaryUDPReader<TelemetryData>(port);
		}
		public override int UDPPort
		{
			get
			{
				return _UDPPort;
			}
			set
			{
				// The targets default to an empty list when there is no old reader or it does not
				// forward.
				var targets = new List<IPEndPoint>();
				if (udpreader is IUDPForward forwardin)
				{
					targets = forwardin.UDPForwardTargets;
				}
				// This pauses an attached debugger only when an existing reader is being replaced.
				if (_UDPPort != 0 && udpreader != null && Debugger.IsAttached)
				{
					Debugger.Break();
				}
				// The old reader is disposed before the new one opens, and its forward targets
				// carry over to the new reader.
				udpreader?.Dispose();
				var newreader = GetNewReader(value);
				if (newreader is IUDPForward forwardout)
				{
					forwardout.UDPForwardTargets = targets;
				}
				udpreader = (BinaryUDPReader<TelemetryData>)newreader;
				_UDPPort = value;
			}
		}
		public override List<IPEndPoint> UDPForwardTargets
		{
			get
			{
				// Both accessors need udpreader, so UDPPort must have been set first.
				return udpreader.UDPForwardTargets;
			}
			set
			{
				udpreader.UDPForwardTargets = value;
			}
		}
	}
}
