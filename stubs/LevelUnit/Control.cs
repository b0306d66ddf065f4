// LevelUnit stand-in: unit control. The internal configuration (read as file 0xFFFFFFFF, written by the
// IntCfgWrite special command), sleep and wake, reset, and the 3D acceleration sensor whose values the
// unit reports in its CAN state: they come from how the stand-in lies (roll, pitch), how it is driven
// (a horizontal acceleration along a heading), its sensor's own offset and gain, corrected by the
// calibration and the mounting angles of the internal configuration it holds, as the unit does.
// Started as a program, it takes lines on its standard input: flat, turn, tilt ROLL PITCH, drive HEADING
// [COUNTS], stop.
using System;
using System.IO;
using Level;
using Solvario;

namespace LevelUnit
{
	public partial class Unit
	{
		const uint ICFG_WRITE = 0xF5CFB24C;
		/// <summary>The internal configuration held (a factory one at the start).</summary>
		public IntCfg7 icfg = new IntCfg7();
		/// <summary>Sleep mode and the resets made.</summary>
		public bool sleeping; public int resets;
		/// <summary>How it lies (degrees; roll 180 is upside down) and its acceleration when driven (counts of 0.02 g along heading degrees).</summary>
		public double roll, pitch, heading, accel;
		/// <summary>The sensor itself: offset per axis (counts) and gain.</summary>
		public readonly double[] bias = { 3, -2, 4 }; public double gain = 1.1;

		/// <summary>Answers the internal configuration, sleep and reset services.</summary>
		Packet Control(Packet rx, byte[] d)
		{
			var ms = new MemoryStream();
			switch (rx.Service)
			{
				case SERVICE.gfOne: // a file by id: only the internal configuration (0xFFFFFFFF), 256 bytes
				{
					uint id = ARR.bigu(d, 0), at = ARR.bigu(d, 4), len = ARR.bigu(d, 8);
					if (id != uint.MaxValue) return Reply(rx, PacketCode.False);
					if (icfg == null) return Reply(rx, PacketCode.False);
					var img = icfg.Packed; at = Math.Min(at, (uint)img.Length); len = Math.Min(len, (uint)img.Length - at);
					ms.bigu(id).bigu(at).Write(img, (int)at, (int)len);
					return Reply(rx, ms);
				}
				case SERVICE.specCmd: // only the internal configuration write: its header, the flash code, then the 256 bytes
				{
					if (d.Length < 24 + 256 || ARR.bigu(d, 0) != ICFG_WRITE) return Reply(rx, PacketCode.Unsupported);
					var c = new IntCfg7();
					try { c.Packed = ARR.SubArray(d, 24, 256); } catch (Exception) { return Reply(rx, PacketCode.InvalidParam); }
					icfg = c;
					return Reply(rx, PacketCode.OK);
				}
				case SERVICE.sleep: sleeping = d.Length > 0 && d[0] != 0; return Reply(rx, PacketCode.OK);
				case SERVICE.reset: // it starts again: awake, outputs off
					resets++; sleeping = false; io = 0;
					return Reply(rx, PacketCode.OK);
			}
			return Reply(rx, PacketCode.Unsupported);
		}

		/// <summary>The sleep flags of its status (Status.slp).</summary>
		public byte Slp { get { return sleeping ? Status.Sleeping : (byte)0; } }

		/// <summary>The sensor values the unit reports: gravity and acceleration in its own frame, read by the
		/// sensor (gain, offset), corrected by the held offsets and scale, then turned back by the held mounting angles.</summary>
		public Status.M3D M3d
		{
			get
			{
				double r = roll * Math.PI / 180, p = pitch * Math.PI / 180, h = heading * Math.PI / 180;
				double[] v = { 50 * Math.Sin(p) - accel * Math.Cos(h), -50 * Math.Cos(p) * Math.Sin(r) + accel * Math.Sin(h), -50 * Math.Cos(p) * Math.Cos(r) };
				var c = icfg ?? new IntCfg7();
				double s = c.M3Scale == 0 ? 1 : c.M3Scale; sbyte[] off = { c.M3Xc, c.M3Yc, c.M3Zc };
				for (int i = 0; i < 3; i++) v[i] = (Math.Round(v[i] * gain + bias[i]) + off[i]) * s;
				// mounting angles: roll about X, pitch about Y, yaw about Z taken out
				double a = c.M3Roll * Math.PI / 180, b = c.M3Pitch * Math.PI / 180, y = c.M3Yaw * Math.PI / 180;
				double y1 = v[1] * Math.Cos(a) - v[2] * Math.Sin(a), z1 = v[1] * Math.Sin(a) + v[2] * Math.Cos(a);
				double x2 = v[0] * Math.Cos(b) + z1 * Math.Sin(b), z2 = -v[0] * Math.Sin(b) + z1 * Math.Cos(b);
				double x3 = x2 * Math.Cos(y) - y1 * Math.Sin(y), y3 = x2 * Math.Sin(y) + y1 * Math.Cos(y);
				return new Status.M3D { mg = B(Math.Sqrt(x3 * x3 + y3 * y3 + z2 * z2), 0, 255), mx = (sbyte)B(x3, -128, 127), my = (sbyte)B(y3, -128, 127), mz = (sbyte)B(z2, -128, 127) };
			}
		}
		static byte B(double v, int min, int max) { return unchecked((byte)(int)Math.Max(min, Math.Min(max, Math.Round(v)))); }

		/// <summary>Puts the sensor values into a CAN state body (CanState reads them at 47..50).</summary>
		void SensorTo(MemoryStream ms)
		{
			var m = M3d; var b = ms.GetBuffer();
			if (ms.Length < 51) return;
			b[47] = m.mg; b[48] = (byte)m.mx; b[49] = (byte)m.my; b[50] = (byte)m.mz;
		}

		/// <summary>Motion state body (layout of MotionState.Parse), seconds since the start, then the sensor values as it
		/// lies and is driven now (also as the peak and the raw values), no high g, 8-bit samples at 50 Hz: the
		/// averages (x256), the sample index and 128 samples per axis.</summary>
		void MotionTo(MemoryStream ms)
		{
			var m = M3d; sbyte[] v = { m.mx, m.my, m.mz };
			ms.writeu((uint)(DateTime.UtcNow - started).TotalSeconds);
			for (int i = 0; i < 3; i++) ms.b(m.mg).b((byte)m.mx).b((byte)m.my).b((byte)m.mz);
			ms.b((byte)0).b((byte)0).b((byte)MotionState.P.G2_8).b((byte)MotionState.R.S50);
			foreach (var a in v) ms.writew((ushort)(a * 256));
			ms.writew(0);
			foreach (var a in v) for (int i = 0; i < 128; i++) ms.b((byte)a);
		}

		/// <summary>Lines of its standard input move it: flat, turn (over), tilt ROLL PITCH, drive HEADING [COUNTS], stop; each line prints its state.</summary>
		void Stdin()
		{
			string line;
			while ((line = System.Console.ReadLine()) != null)
			{
				var w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (w.Length == 0) continue;
				Func<int, double> n = i => i < w.Length ? double.Parse(w[i], System.Globalization.CultureInfo.InvariantCulture) : 0;
				lock (this)
					try
					{
						switch (w[0])
						{
							case "flat": roll = pitch = accel = 0; break;
							case "turn": roll = roll == 180 ? 0 : 180; accel = 0; break;
							case "tilt": roll = n(1); pitch = n(2); break;
							case "drive": heading = n(1); accel = w.Length > 2 ? n(2) : 15; break;
							case "stop": accel = 0; break;
						}
						var m = M3d;
						System.Console.WriteLine("roll {0} pitch {1} accel {2}@{3}; sensor {4} {5} {6}; {7}, resets {8}; fw {9}.{10:D2}", roll, pitch, accel, heading, m.mx, m.my, m.mz, sleeping ? "sleeping" : "awake", resets, fwmajor, fwminor);
					}
					catch (FormatException) { System.Console.WriteLine("?"); }
			}
		}
	}
}
