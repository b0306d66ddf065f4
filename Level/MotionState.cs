/*
 * Decodes a motion-status payload of fixed header fields, then either 8-bit or 16-bit 128-sample
 * axis arrays and an optional 33-entry histogram. Precision and sampling rate read in Parse decide
 * which sample arrays exist and how NewValue scales them into the Xg/Yg/Zg values behind the
 * formatted strings. Magnitude arrays and spectra are computed lazily on first access and cached
 * in fields, so they reflect whatever samples were parsed before that first read.
 */
using Solvario;
using System;

namespace Level {
public class MotionState: Payload.Rx {
public uint runSince;
public Status.M3D m3d;
public Status.M3D max;
public Status.M3D raw;
public bool highG;
public bool highG2;

public P prec;
public R rate;
public short ax, ay, az;
public ushort sample;
public sbyte[] sx, sy, sz; // 128 count
public short[] bx, by, bz; // 128 count
public uint[] histG; // 33 count
/// <summary>
/// Lazy cache for GetGs; stays null when no 8-bit samples were parsed.
/// </summary>
public byte[] sg;
/// <summary>
/// Lazy cache for GetBigGs; stays null when no 16-bit samples were parsed.
/// </summary>
public ushort[] bg;
public byte[] fftX; // 64 count
public byte[] fftY; // 64 count
public byte[] fftZ; // 64 count
public byte[] fftG; // 64 count
public ushort[] bigFftX;
public ushort[] bigFftY;
public ushort[] bigFftZ;
public ushort[] bigFftG;

/// <summary>
/// Any value other than G2_8 makes Parse read 16-bit samples and selects a divisor in NewValue.
/// </summary>
public enum P { G2_8, G4_12, G8_12, G16_12, G2_16, G4_16, G8_16, G16_16 }

public enum R { S50, R100, S100, S12, S200, S400, S800, S1600, S1344 }

public override SERVICE SERVICE { get { return SERVICE.motionState; } }

public uint RunSince { get { return runSince; } }
public byte G { get { return m3d.mg; } }
public sbyte X { get { return m3d.mx; } }
public sbyte Y { get { return m3d.my; } }
public sbyte Z { get { return m3d.mz; } }
public byte MaxG { get { return max.mg; } }
public sbyte MaxX { get { return max.mx; } }
public sbyte MaxY { get { return max.my; } }
public sbyte MaxZ { get { return max.mz; } }
public byte RawG { get { return raw.mg; } }
public sbyte RawX { get { return raw.mx; } }
public sbyte RawY { get { return raw.my; } }
public sbyte RawZ { get { return raw.mz; } }

public bool HighG { get { return highG; } }
public bool HighG2 { get { return highG2; } }

public P Precision { get { return prec; } }
public R SamplingRate { get { return rate; } }
/// <summary>
/// Selects the 16-bit arrays bx/by/bz in Parse; G2_8 uses the 8-bit sx/sy/sz.
/// </summary>
public bool BiggerSamples { get { return prec != P.G2_8; } }
public bool ReducedSampling { get { return rate == R.R100; } }
/// <summary>
/// P declares eight values (0..7), so this is true only for a declared member; R declares nine
/// (0..8).
/// </summary>
public bool KnownPrecision { get { return (int)prec <= 7; } }
public bool KnownSampling { get { return (int)rate <= 8; } }

/// <summary>
/// Integer division truncates toward zero, e.g. ax = -300 gives -1.
/// </summary>
public sbyte AvgX { get { return (sbyte)(ax / 256); } }
public sbyte AvgY { get { return (sbyte)(ay / 256); } }
public sbyte AvgZ { get { return (sbyte)(az / 256); } }

/// <summary>
/// Halved under R100, then masked to 0..127 to index a 128-entry array, e.g. sample 300 gives 22
/// under R100 and 44 otherwise.
/// </summary>
public sbyte SampleIndex { get { return (sbyte)((ReducedSampling? sample >> 1: sample) & 0b01111111); } }

public sbyte[] SampleX { get { return sx; } }
public sbyte[] SampleY { get { return sy; } }
public sbyte[] SampleZ { get { return sz; } }
public short[] BiggerX { get { return bx; } }
public short[] BiggerY { get { return by; } }
public short[] BiggerZ { get { return bz; } }
public uint[] HistG { get { return histG; } }

/// <summary>
/// Falls back to old / 50 when the 16-bit array is absent or precision is G2_8 or undeclared;
/// otherwise divides the current sample, e.g. G8_12 with arr value 512 gives 2.0.
/// </summary>
float NewValue(sbyte old, short[] arr) {
  if (arr == null) return old / 50.0F;
  switch (prec) {
  default: return old / 50.0F;
  case P.G4_12: return arr[SampleIndex] / 512.0F;
  case P.G8_12: return arr[SampleIndex] / 256.0F;
  case P.G16_12: return arr[SampleIndex] / 128.0F;
  case P.G2_16: return arr[SampleIndex] / 16384.0F;
  case P.G4_16: return arr[SampleIndex] / 8192.0F;
  case P.G8_16: return arr[SampleIndex] / 4096.0F;
  case P.G16_16: return arr[SampleIndex] / 2048.0F;
  }
}

public float Xg { get { return NewValue(m3d.mx, bx); } }
public float Yg { get { return NewValue(m3d.my, by); } }
public float Zg { get { return NewValue(m3d.mz, bz); } }
/// <summary>
/// Euclidean norm of the three scaled axis values.
/// </summary>
public float Gg { get { return (float)Math.Sqrt(Pow2(Xg) + Pow2(Yg) + Pow2(Zg)); } }

float Pow2(float x) { return x * x; }

/// <summary>
/// Sign column is ' ' for zero, '+' for positive and '-' for negative, followed by the magnitude
/// and the angle converted from radians to degrees.
/// </summary>
static string Axis(float v, float a) { return Lang.lfmt(" {0}{1,4:F3} [{2:F2}°]", v >= 0? v == 0? ' ': '+': '-', Math.Abs(v), a * (180 / Math.PI)); }

public string GStr { get { return m3d.GStr + Lang.lfmt("  {0,4:F3}", Gg); } }
public string XStr { get { return m3d.XStr + Axis(Xg, (float)Math.Atan2(-Yg, -Zg)); } }

public string YStr {
  get {
    var x = Xg;
    var y = Yg;
    var z = Zg;
    // The angle from -y and -z is used to combine y and z into the denominator of the second
    // atan2.
    double tan = Math.Atan2(-y, -z);
    return m3d.YStr + Axis(y, (float)Math.Atan2(x, -z * Math.Cos(tan) - y * Math.Sin(tan)));
  }
}

public string ZStr { get { return m3d.ZStr + Axis(Zg, (float)Math.Atan2(-Yg, Xg)); } }

/// <summary>
/// Fields are read strictly in this order; any reordering misaligns every later field.
/// </summary>
public override void Parse(byte[] data) {
  var arr = new ArrayLE(data, 0);
  runSince = arr.Uint();
  m3d.mg = arr.Byte();
  m3d.mx = arr.Sbyte();
  m3d.my = arr.Sbyte();
  m3d.mz = arr.Sbyte();
  max.mg = arr.Byte();
  max.mx = arr.Sbyte();
  max.my = arr.Sbyte();
  max.mz = arr.Sbyte();
  raw.mg = arr.Byte();
  raw.mx = arr.Sbyte();
  raw.my = arr.Sbyte();
  raw.mz = arr.Sbyte();
  highG = arr.Byte() != 0;
  highG2 = arr.Byte() != 0;
  prec = (P)arr.Byte();
  rate = (R)arr.Byte();
  ax = arr.Short();
  ay = arr.Short();
  az = arr.Short();
  // Undeclared precision or rate stops parsing before the sample block, leaving the sample arrays
  // untouched.
  if (!KnownPrecision || !KnownSampling) return;
  sample = arr.Ushort();
  if (BiggerSamples) {
    bx = new short[128];
    by = new short[128];
    bz = new short[128];
    for (int i = 0; i < 128; ++i) bx[i] = arr.Short();
    for (int i = 0; i < 128; ++i) by[i] = arr.Short();
    for (int i = 0; i < 128; ++i) bz[i] = arr.Short();
  }
  else {
    sx = new sbyte[128];
    sy = new sbyte[128];
    sz = new sbyte[128];
    for (int i = 0; i < 128; ++i) sx[i] = arr.Sbyte();
    for (int i = 0; i < 128; ++i) sy[i] = arr.Sbyte();
    for (int i = 0; i < 128; ++i) sz[i] = arr.Sbyte();
  }
  // The histogram is optional and read only when bytes remain after the samples.
  if (arr.Eof) return;
  histG = new uint[33];
  for (int i = 0; i < 33; ++i) histG[i] = arr.Uint();
}

public byte[] SamplesG { get { return sg ?? GetGs(); } }

public byte[] GetGs() {
  if (sg != null) return sg;
  // Returns null when only 16-bit samples exist.
  if (sx == null) return sg;
  sg = new byte[128];
  // Clamped to 255, e.g. all three axes at 127 give sqrt(48387) ≈ 219.97, stored as 219.
  for (int i = 0; i < 128; ++i) sg[i] = (byte)Math.Min(255, Math.Sqrt(sx[i] * sx[i] + sy[i] * sy[i] + sz[i] * sz[i]));
  return sg;
}

public ushort[] BiggerG { get { return bg ?? GetBigGs(); } }

public ushort[] GetBigGs() {
  if (bg != null) return bg;
  if (bx == null) return bg;
  bg = new ushort[128];
  // Clamped to 65535 because three large 16-bit components can exceed the ushort range.
  for (int i = 0; i < 128; ++i) bg[i] = (ushort)Math.Min(65535, Math.Sqrt(bx[i] * bx[i] + by[i] * by[i] + bz[i] * bz[i]));
  return bg;
}

//------------

public byte[] FftX { get { return fftX ?? (fftX = GetFft(sx)); } }
public byte[] FftY { get { return fftY ?? (fftY = GetFft(sy)); } }
public byte[] FftZ { get { return fftZ ?? (fftZ = GetFft(sz)); } }
/// <summary>
/// SamplesG is byte[], so the byte overload of GetFft is chosen.
/// </summary>
public byte[] FftG { get { return fftG ?? (fftG = GetFft(SamplesG)); } }

/// <summary>
/// Direct discrete Fourier transform magnitude for the first N/2 bins, scaled by 2/N; fk * n equals
/// 2πkn/N. It takes O(N²) time and needs a non-null array. Bin 0 is twice the mean, e.g. 128
/// samples of 10 give 20.
/// </summary>
public byte[] GetFft(sbyte[] s) {
  var a = new byte[s.Length / 2];
  double f = 2.0 / s.Length;
  double F = f * Math.PI;
  for (int k = 0; k < a.Length; ++k) {
    double fk = F * k;
    double xr = 0;
    double xi = 0;
    for (int n = 0; n < s.Length; ++n) {
      xr += s[n] * Math.Cos(fk * n);
      xi -= s[n] * Math.Sin(fk * n);
    }
    a[k] = (byte)Math.Min(255, f * Math.Sqrt(xr * xr + xi * xi));
  }
  return a;
}

/// <summary>
/// Same transform as the sbyte overload, applied to the magnitude samples.
/// </summary>
public byte[] GetFft(byte[] s) {
  var a = new byte[s.Length / 2];
  double f = 2.0 / s.Length;
  double F = f * Math.PI;
  for (int k = 0; k < a.Length; ++k) {
    double fk = F * k;
    double xr = 0;
    double xi = 0;
    for (int n = 0; n < s.Length; ++n) {
      xr += s[n] * Math.Cos(fk * n);
      xi -= s[n] * Math.Sin(fk * n);
    }
    a[k] = (byte)Math.Min(255, f * Math.Sqrt(xr * xr + xi * xi));
  }
  return a;
}

public ushort[] BigFftX { get { return bigFftX ?? (bigFftX = GetBigFft(bx)); } }
public ushort[] BigFftY { get { return bigFftY ?? (bigFftY = GetBigFft(by)); } }
public ushort[] BigFftZ { get { return bigFftZ ?? (bigFftZ = GetBigFft(bz)); } }
public ushort[] BigFftG { get { return bigFftG ?? (bigFftG = GetBigFft(BiggerG)); } }

/// <summary>
/// Same transform as GetFft, but with ushort output clamped at 65535 so 16-bit samples keep their
/// range.
/// </summary>
public ushort[] GetBigFft(short[] s) {
  var a = new ushort[s.Length / 2];
  double f = 2.0 / s.Length;
  double F = f * Math.PI;
  for (int k = 0; k < a.Length; ++k) {
    double fk = F * k;
    double xr = 0;
    double xi = 0;
    for (int n = 0; n < s.Length; ++n) {
      xr += s[n] * Math.Cos(fk * n);
      xi -= s[n] * Math.Sin(fk * n);
    }
    a[k] = (ushort)Math.Min(65535, f * Math.Sqrt(xr * xr + xi * xi));
  }
  return a;
}

public ushort[] GetBigFft(ushort[] s) {
  var a = new ushort[s.Length / 2];
  double f = 2.0 / s.Length;
  double F = f * Math.PI;
  for (int k = 0; k < a.Length; ++k) {
    double fk = F * k;
    double xr = 0;
    double xi = 0;
    for (int n = 0; n < s.Length; ++n) {
      xr += s[n] * Math.Cos(fk * n);
      xi -= s[n] * Math.Sin(fk * n);
    }
    a[k] = (ushort)Math.Min(65535, f * Math.Sqrt(xr * xr + xi * xi));
  }
  return a;
}
}
}
