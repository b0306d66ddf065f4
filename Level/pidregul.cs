/*
 * Defines a PID controller device that holds its factors, limits and sample period, stores them in
 * a flag-driven binary record, and offers a modal editor that simulates the loop so the factors
 * can be tuned. Prepare rebuilds the flag bits from the current values and sizes the record, and
 * Write then emits exactly the floats those bits select; Read decodes the same layout back into
 * the fields. In the editor, Data runs a Regulator that computes the formula in the Factors help
 * text against a Feedback plant model over a fixed set-point schedule, and View plots the stored
 * history. Accepting the dialog copies the simulator's values back into the device.
 */
using System;
using Solvario;

namespace Level
{
    public partial class C7
    {
        public partial class PidRegul : Device
        {
                /// <summary>
                /// Stored in tenths of a second, as the Period getter's 0.1 factor shows: the
                /// default 600 reads as 60 s.
                /// </summary>
                protected ushort period = 600;
                protected float kp = .7F;
                protected float ki = .1F;
                protected float kd = .5F;
                /// <summary>
                /// NaN means no difference limit: Prepare then sets no DiffMax bit and no float is
                /// stored for it.
                /// </summary>
                protected float max = float.NaN;
                protected float min = float.NaN;
                /// <summary>
                /// NaN means no accumulator limit, handled the same way through the AccuMax bit.
                /// </summary>
                protected float amax = float.NaN;
                protected float amin = float.NaN;

                public PidRegul()
                {
                        // The output starts unbounded; the simulator does no output clamping
                        // against infinite bounds, and the View falls back to a 0..100 scale.
                        output = new Analog(this) { from = float.NegativeInfinity, to = float.PositiveInfinity };
                        setp = new C7.Monitor.AnalogRef(this, "SetPoint");
                        feed = new C7.Monitor.AnalogRef(this, "Feed");
                }
                public override System.Collections.Generic.IEnumerator<Analog> GetEnumerator()
                {
                        yield return output;
                }

/// <deutsch>Ausgang</deutsch>
[Solvario.XmlE("output"), Solvario.Display("Regulation Output", "Výstup regulace")]
[global::System.ComponentModel.ReadOnly(true), global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
public C7.Analog Output { get { return output; } }

/// <deutsch>Rückgeführte Größe</deutsch>
[Solvario.XmlNo, Solvario.Default(null), Solvario.Display("Input/Feedback", "Vstup / Zpětná vazba")]
public C7.Analog Feed
{
get { return feed; }
set { feed.Set(value); }
}

/// <deutsch>Rückgeführte Größe</deutsch>
[Solvario.XmlA("feed"), Solvario.Default(""), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never), global::System.ComponentModel.Browsable(false)]
public string FeedName
{
// The set point and feed are serialized only by name (XmlA here), while the Feed and SetPoint
// properties themselves are marked XmlNo.
get { return feed.Name; }
set { feed.Name = value; }
}

/// <deutsch>Sollwert</deutsch>
[Solvario.XmlNo, Solvario.Default(null), Solvario.Display("Set Point (Desired Input)", "Nastavení (Žádaný vstup)")]
public C7.Analog SetPoint
{
get { return setp; }
set { setp.Set(value); }
}

/// <deutsch>Sollwert</deutsch>
[Solvario.XmlA("setp"), Solvario.Default(""), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never), global::System.ComponentModel.Browsable(false)]
public string SetPointName
{
get { return setp.Name; }
set { setp.Name = value; }
}

/// <deutsch>Intervall (s)</deutsch>
[Solvario.XmlA("period"), Solvario.Display("Period [s]", "Perioda [s]")]
public double Period
{
get { return period * .1; }
// 6553.5 s is 65535 tenths, the largest value the ushort field can hold.
set { Set("Period", ref period, (ushort)FireMath.u(value, 10, 0, 6553.5)); }
}

/// <deutsch>Proportionalfaktor</deutsch>
[Solvario.XmlNo, global::System.ComponentModel.Browsable(false)]
public float Kp
{
get { return kp; }
// Kp, Ki and Kd all report a change of "Factors", because that string is the serialized form of
// all three.
set { Set("Factors", ref kp, value); }
}

/// <deutsch>Integralfaktor</deutsch>
[Solvario.XmlNo, global::System.ComponentModel.Browsable(false)]
public float Ki
{
get { return ki; }
set { Set("Factors", ref ki, value); }
}

/// <deutsch>Differentialfaktor</deutsch>
[Solvario.XmlNo, global::System.ComponentModel.Browsable(false)]
public float Kd
{
get { return kd; }
set { Set("Factors", ref kd, value); }
}

/// <deutsch>Faktoren (Multiplikatoren)</deutsch>
[Solvario.XmlA("factors"), Solvario.Display("Factors (multiplicators)", "Faktory (multiplikátory)"), Solvario.Help("out = feed + P*(err=setp-feed) + (A += I*err - D*Δfeed)", "výstup = vstup + P*(chyba=nastav-vstup) + (A += I*chyba - D*Δvstup)")]
[global::System.ComponentModel.Editor(typeof(Editor), typeof(global::System.Drawing.Design.UITypeEditor))]
public string Factors
{
get { return Lang.lfmt("{0:G6} {1:G6} {2:G6}", kp, ki, kd); }
set
{
if (value == null) return;
var opts = STR.SplitByWhite(value);
if (opts.Length == 0) return;
float v0 = 0, v1 = 0, v2 = 0;
// The first token must parse or nothing changes; a missing or unparsable later token leaves 0,
// since TryParse yields 0 on failure. For example, "0.7 x" gives kp 0.7, ki 0, kd 0.
if (!float.TryParse(opts[0], out v0)) return;
if (opts.Length > 1) float.TryParse(opts[1], out v1);
if (opts.Length > 2) float.TryParse(opts[2], out v2);
kp = v0;
ki = v1;
kd = v2;
OnPropertyChanged("Factors");
}
}

/// <deutsch>Maximaler Differenz</deutsch>
[Solvario.XmlNo, global::System.ComponentModel.Browsable(false)]
public float DiffMax
{
get { return max; }
set { Set("DiffLimits", ref max, value); }
}

/// <deutsch>Minimaler Differenz</deutsch>
[Solvario.XmlNo, global::System.ComponentModel.Browsable(false)]
public float DiffMin
{
get { return min; }
set { Set("DiffLimits", ref min, value); }
}

/// <deutsch>Differenz (min max)</deutsch>
[Solvario.XmlA("diff"), Solvario.Display("Max Difference (+, -)", "Max. rozdíl (+, -)")]
public string DiffLimits
{
get
{
// The one-number form is used when the limits are symmetric or unset: max 30 with min -30 gives
// "30", while max 30 with min -10 gives "30 -10".
if (!float.IsNaN(max) && min != -max)
return STR.Invariant("{0} {1}", FltConverter.Convert(max), FltConverter.Convert(min));
return FltConverter.Convert(max);
}
set
{
if (value == null) return;
var opts = STR.SplitByWhite(value);
if (opts.Length == 0) return;
float v0, v1;
if (!FltConverter.Convert(opts[0], out v0)) return;
// The lower limit defaults to the mirror of the upper. A bad second token falls back to the mirror
// as well, because the failed conversion may already have overwritten v1.
v1 = -v0;
if (opts.Length > 1 && !FltConverter.Convert(opts[1], out v1)) v1 = -v0;
max = v0;
min = v1;
OnPropertyChanged("DiffLimits");
}
}

/// <deutsch>Max. Akkumulator</deutsch>
[Solvario.XmlNo, global::System.ComponentModel.Browsable(false)]
public float AccuMax
{
get { return amax; }
set { Set("AccuLimits", ref amax, value); }
}

/// <deutsch>Min. Akkumulator</deutsch>
[Solvario.XmlNo, global::System.ComponentModel.Browsable(false)]
public float AccuMin
{
get { return amin; }
set { Set("AccuLimits", ref amin, value); }
}

/// <deutsch>Akkumulator (min max)</deutsch>
[Solvario.XmlA("accu"), Solvario.Display("Max Accumulator (+, -)", "Max. akumulátor (+, -)")]
public string AccuLimits
{
get
{
// Same one-number or two-number rule as DiffLimits.
if (!float.IsNaN(amax) && amin != -amax)
return STR.Invariant("{0} {1}", FltConverter.Convert(amax), FltConverter.Convert(amin));
return FltConverter.Convert(amax);
}
set
{
if (value == null) return;
var opts = STR.SplitByWhite(value);
if (opts.Length == 0) return;
float v0, v1;
if (!FltConverter.Convert(opts[0], out v0)) return;
v1 = -v0;
if (opts.Length > 1 && !FltConverter.Convert(opts[1], out v1)) v1 = -v0;
amax = v0;
amin = v1;
OnPropertyChanged("AccuLimits");
}
}

/// <summary>
/// Read binary data from stream
/// </summary>
public override void Read(global::System.IO.Stream s)
{
// Header: the name, one skipped byte, the period in tenths and one skipped uint. Its order must
// match Write.
Name = ARR.str(s, 8); ARR.b(s); period = ARR.w(s); ARR.u(s);
feed.Read(s); setp.Read(s);
flags = (C7.PidRegul.F)ARR.w(s);
output.Read(s);
// Each factor is present only if its flag bit is set; an absent factor reads as 0.
if ((flags & C7.PidRegul.F.P) != 0) kp = ARR.f(s);
else kp = 0;
if ((flags & C7.PidRegul.F.I) != 0) { ki = ARR.f(s); ARR.f(s); }
else kd = ki = 0;
if ((flags & C7.PidRegul.F.D) != 0) { kd = ARR.f(s); ARR.f(s); }
else kd = 0;
// The minimum becomes -max unless the DiffMin bit says it was stored separately.
if ((flags & C7.PidRegul.F.DiffMax) != 0) { max = ARR.f(s); min = -max; if ((flags & C7.PidRegul.F.DiffMin) != 0) min = ARR.f(s); }
// Accumulator limits are read only together with I, matching Prepare, which sets AccuMax only
// inside the ki branch.
if ((flags & (C7.PidRegul.F.I | C7.PidRegul.F.AccuMax)) == (C7.PidRegul.F.I | C7.PidRegul.F.AccuMax))
{
amax = ARR.f(s);
amin = -amax;
if ((flags & C7.PidRegul.F.AccuMin) != 0) amin = ARR.f(s);
}
}

/// <summary>
/// Prepare device and evaluate target buffer length
/// </summary>
public override void Prepare(ref int off)
{
// Clears the low seven bits so the feature bits can be rebuilt from the current values; the upper
// bits are kept.
flags &= (C7.PidRegul.F)0xFF80;
// Zero and NaN both count as an absent term.
if (kp != 0 && !float.IsNaN(kp)) flags |= C7.PidRegul.F.P;
if (ki != 0 && !float.IsNaN(ki))
{
flags |= C7.PidRegul.F.I;
if (!float.IsNaN(amax))
{
flags |= C7.PidRegul.F.AccuMax;
// Symmetric limits store a single float, and Read restores the minimum as -max.
if (!float.IsNaN(amin) && amin != -amax)
flags |= C7.PidRegul.F.AccuMin;
}
}
if (kd != 0 && !float.IsNaN(kd)) flags |= C7.PidRegul.F.D;
if (!float.IsNaN(max)) { flags |= C7.PidRegul.F.DiffMax; if (!float.IsNaN(min) && min != -max) flags |= C7.PidRegul.F.DiffMin; }
// The size is 20 fixed bytes plus output's own share, then 4 bytes per enabled float. Example: kp
// 0.7, ki 0.1, kd 0.5, max 30, min -30 and amax NaN set P, I, D and DiffMax, adding 4+8+8+4 = 24
// bytes.
off += 20; output.Prepare(ref off);
if ((flags & C7.PidRegul.F.P) != 0) off += 4;
if ((flags & C7.PidRegul.F.I) != 0) off += 8;
if ((flags & C7.PidRegul.F.D) != 0) off += 8;
if ((flags & C7.PidRegul.F.DiffMax) != 0) { off += 4; if ((flags & C7.PidRegul.F.DiffMin) != 0) off += 4; }
if ((flags & C7.PidRegul.F.AccuMax) != 0) { off += 4; if ((flags & C7.PidRegul.F.AccuMin) != 0) off += 4; }
}
/// <summary>
/// Write binary data to stream
/// </summary>
public override void Write(global::System.IO.Stream s)
{
// Writes the type byte, the name in 9 bytes, the period and a zero uint. The flags written next
// come from Prepare, so Prepare must run first.
ARR.u(ARR.w(ARR.str(ARR.b(s, OID.PIDREG), name, 9), period), 0u);
feed.Write(s); setp.Write(s);
ARR.w(s, flags); output.Write(s);
// The float order P, I, D, diff, accu must stay in step with Read and with the sizes counted in
// Prepare.
if ((flags & C7.PidRegul.F.P) != 0) ARR.f(s, kp);
if ((flags & C7.PidRegul.F.I) != 0) { ARR.f(s, ki); ARR.f(s, 0); }
if ((flags & C7.PidRegul.F.D) != 0) { ARR.f(s, kd); ARR.f(s, 0); }
if ((flags & C7.PidRegul.F.DiffMax) != 0) { ARR.f(s, max); if ((flags & C7.PidRegul.F.DiffMin) != 0) ARR.f(s, min); }
if ((flags & C7.PidRegul.F.AccuMax) != 0) { ARR.f(s, amax); if ((flags & C7.PidRegul.F.AccuMin) != 0) ARR.f(s, amin); }
}
/// <summary>
/// Set node index for internal reference (nods size as network object or 0)
/// </summary>
protected override void SetNodeIndex()
{
SetNodeIndex(6);
}
public override string ToString()
{
// One of four formulas is chosen by whether ki and kd are nonzero. With ki 0.1 and kd 0, the text
// reads "60s: <output> += 0.7*(E = <setp> - <feed>) + (A += 0.1*E)".
return Lang.lfmt(
(ki != 0) ? (kd != 0)
? "{0:G5}s: {1} += {2:G6}*(E = {3} - {4}) + (A += {5:G6}*E - {6:G6}*∆{4})"
: "{0:G5}s: {1} += {2:G6}*(E = {3} - {4}) + (A += {5:G6}*E)"
: (kd != 0)
? "{0:G5}s: {1} += {2:G6}*({3} - {4}) - {6:G6}*∆{4}"
: "{0:G5}s: {1} += {2:G6}*({3} - {4})"
, Period, output.Name, kp, SetPointName, FeedName, ki, kd
);
}

/// <deutsch>Kontroleditor</deutsch>
public partial class Editor : global::System.Drawing.Design.UITypeEditor
{
public override global::System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(global::System.ComponentModel.ITypeDescriptorContext context)
{
return global::System.Drawing.Design.UITypeEditorEditStyle.Modal;
}

public override object EditValue(global::System.ComponentModel.ITypeDescriptorContext context, global::System.IServiceProvider provider, object value)
{
// If the context, the PidRegul instance or the editor service is missing, the value is returned
// unchanged.
if (context == null) return value;
PidRegul item = context.Instance as PidRegul;
if (item == null) return value;
var srv = (global::System.Windows.Forms.Design.IWindowsFormsEditorService)provider.GetService(typeof(global::System.Windows.Forms.Design.IWindowsFormsEditorService));
if (srv == null) return value;
var pform = new Dialog(item);
if (srv.ShowDialog(pform) == global::System.Windows.Forms.DialogResult.OK)
{
// The dialog works on its own simulator copy, so the device changes only on OK. The Factors string
// is returned because this editor is attached to that property.
var sim = pform.view.data.sim;
item.Kp = sim.Kp;
item.Ki = sim.Ki;
item.Kd = sim.Kd;
item.DiffMax = sim.dmax;
item.DiffMin = sim.dmin;
item.AccuMax = sim.amax;
item.AccuMin = sim.amin;
value = item.Factors;
}
return value;
}

#region simulator of the regulator
/// <summary>
/// A discrete PID step matching the Factors help formula. NaN limits leave a value unclamped,
/// because every comparison with NaN is false.
/// </summary>
public class Regulator
{
public float Kp, Ki, Kd, omax, omin, dmax, dmin, amax, amin;
public float accu, prev;
public C7.PidRegul pid;

/// <summary>
/// Reset(true) loads the factors and limits from the device, or uses built-in defaults when no
/// device is given.
/// </summary>
public Regulator() { pid = null; Reset(true); }
public Regulator(C7.PidRegul pid) { this.pid = pid; Reset(true); }
public Regulator(float p, float i, float d)
{
pid = null;
Kp = p; Ki = i; Kd = d;
omax = float.PositiveInfinity;
omin = float.NegativeInfinity;
dmax = float.PositiveInfinity;
dmin = float.NegativeInfinity;
// NaN accumulator limits mean the accumulator is never clamped.
amax = float.NaN;
amin = float.NaN;
Reset();
}

/// <summary>
/// prev takes the current feed value, so the first Step's derivative uses a real difference.
/// Without a device, prev is NaN and the first step skips the derivative.
/// </summary>
public void Reset() { accu = 0; var feed = (pid == null) ? null : pid.Feed; prev = (feed == null) ? float.NaN : feed.value; }

public void Reset(bool full)
{
if (full)
{
if (pid != null)
{
Kp = pid.Kp; Ki = pid.Ki; Kd = pid.Kd;
    omax = pid.output.to; omin = pid.output.from;
dmax = pid.DiffMax; dmin = pid.DiffMin;
amax = pid.AccuMax; amin = pid.AccuMin;
// A missing lower limit mirrors the upper one. If the upper limit is also NaN, both stay NaN and
// no clamping happens.
if (float.IsNaN(dmin)) dmin = -dmax;
if (float.IsNaN(amin)) amin = -amax;
}
else
{
// Defaults for use without a device: output 0..100, difference ±30, accumulator ±10.
Kp = 0.7F; Ki = 0.1F; Kd = 0.5F;
omax = 100F; omin = 0;
dmin = -(dmax = 30F);
amin = -(amax = 10F);
}
}
Reset();
}

/// <summary>
/// Example with the defaults, setp 70, feed 50 and prev 48: err is 20, accu becomes 0 + 2 - 0.5*2 =
/// 1, diff is 0.7*20 + 1 = 15, and the output is 65.
/// </summary>
public float Step(float setp, float feed)
{
float err = setp - feed;
accu += Ki * err;
if (!float.IsNaN(prev)) accu -= Kd * (feed - prev);
prev = feed;
if (accu > amax) accu = amax;
if (accu < amin) accu = amin;

float diff = Kp * err + accu;
if (diff > dmax) diff = dmax;
if (diff < dmin) diff = dmin;

float outp = feed + diff;
if (outp > omax) outp = omax;
if (outp < omin) outp = omin;
// The derivative term has already entered this step's diff through accu before accu is cleared.
if (Ki == 0) accu = 0; // non integrating system has no accu
return outp;
}
}

/// <summary>
/// Plant model: a proportional-only Regulator takes the smoothed, delayed control as its set point
/// and takes the last value, decayed by mul and shifted by add, as its feed.
/// </summary>
public class Feedback
{
public C7.PidRegul pid;
public Regulator sys;
public float add;
public int bits;
public float value;
float[] prevControl;
int prevIndex;
int filter;
/// <summary>
/// Range and From fall back to 100 and 0 when the output bounds are not finite.
/// </summary>
public float Range { get { var v = sys.omax - sys.omin; return (float.IsNaN(v) || float.IsInfinity(v)) ? 100 : v; } }
public float From { get { var v = sys.omin; return (float.IsNaN(v) || float.IsInfinity(v)) ? 0 : v; } }
public float mul = 0.97F;

public Feedback(C7.PidRegul pid)
{
this.pid = pid;
sys = new Regulator(0.8f, 0, 0);
if (pid != null) { sys.omax = pid.output.to; sys.omin = pid.output.from; }
// The initial buffer of 5 entries means filter 2 plus delay 3.
prevControl = new float[(filter = 2) + 3];
}

/// <summary>
/// Changing the filter keeps the delay but reallocates the buffer, which discards its history.
/// Filter 1 with no delay drops the buffer, so the control passes through unchanged.
/// </summary>
public int Filter { get { return filter; } set { if (value < 1) value = 1; if (value > 100) value = 100; if (value == filter) return; var keep = (prevControl == null) ? 0 : Math.Max(0, prevControl.Length - filter); filter = value; if (filter <= 1 && keep == 0) { prevControl = null; return; } prevControl = new float[filter + keep]; } }
/// <summary>
/// The delay is the buffer length beyond the filter, and it follows the same reallocation rule.
/// </summary>
public int Delay { get { return (prevControl == null) ? 0 : Math.Max(0, prevControl.Length - filter); } set { if (value < 0) value = 0; if (value > 100) value = 100; var cur = Delay; if (value == cur) return; if (filter <= 1 && value == 0) { prevControl = null; return; } prevControl = new float[filter + value]; } }

public void Reset()
{
value = 0;
// sys has no device, so its prev becomes NaN.
sys.Reset();
if (prevControl != null) for (int i = 0; i < prevControl.Length; i++) prevControl[i] = 0;
prevIndex = 0;
}

public float Step(float ctl)
{
if (prevControl != null)
{
// Ring buffer: after the write, prevIndex points at the oldest entry. Averaging filter entries
// from there covers inputs from delay+filter-1 down to delay steps ago; with filter 2 and delay 3,
// those are the inputs 4 and 3 steps back.
prevControl[prevIndex] = ctl;
if (++prevIndex == prevControl.Length) prevIndex = 0;
ctl = 0;
int p = prevIndex;
for (int i = filter; i > 0; i--)
{
ctl += prevControl[p++];
if (p == prevControl.Length) p = 0;
}
ctl /= filter;
}
// Example with gain 0.8, mul 0.97 and add 0: value 50 becomes a feed of 48.5, and control 70 gives
// 48.5 + 0.8*21.5 = 65.7.
value = sys.Step(ctl, value * mul + add);
if (bits > 0)
{
// Rounds to steps of Range/2^bits above From; 8 bits over a range of 100 gives steps of about
// 0.39.
float m = (1 << bits) / Range;
float f = From;
value = (float)Math.Round((value - f) * m) / m + f;
}
return value;
}
}
#endregion
#region view of internal data
/// <summary>
/// Keeps N-sample histories of the set point, reference, control, plant value and accumulator;
/// Reset reruns the whole simulation.
/// </summary>
public class Data
{
public float setp = 70;
public SetPair[] pts;
public float[] SET, RSP, CTL, VAL, ACC;
public int idx, time;
public C7.PidRegul pid;
public Regulator sim, set; public Feedback sys;
public float rsp;
public Data(C7.PidRegul pid, int N, SetPair[] pts)
{
this.pts = pts;
sim = new Regulator(this.pid = pid);
// set is null here, so RSP is not allocated and the reference equals the set point.
set = null; sys = new Feedback(pid);
SET = new float[N]; RSP = null; CTL = new float[N]; VAL = new float[N]; ACC = new float[N];
Reset();
}
public void Reset() {
sim.Reset();
if (set != null) set.Reset();
sys.Reset();
float d = sim.omax - sim.omin;
// The set point starts at 70% of the output range above omin, e.g. 70 for 0..100; a schedule entry
// at time 0 overrides it.
setp = float.IsNaN(d) ? 70 : 0.7F * d + sim.omin;
rsp = 0;
if (pts != null && pts.Length != 0 && pts[0].time == 0) setp = pts[0].value;
SET[0] = setp;
if (set != null) { set.Reset(); RSP[0] = set.Step(setp, 0); }
ACC[0] = 0;
// Starting at index 1 and stepping until idx wraps fills indices 1..N-1, so one Reset produces the
// full trace in time order.
time = idx = 1;
while (idx != 0) Step();
}

public float Step()
{
// The set point switches when the step counter reaches a scheduled time.
if (pts != null)
    for (int i = 0; i < pts.Length; i++)
    if (pts[i].time == time) setp = pts[i].value;

SET[idx] = setp;
if (set == null) rsp = setp;
else RSP[idx] = rsp = set.Step(setp, rsp);

// The simulator turns the reference and the current plant value into a control signal, which the
// plant then consumes.
VAL[idx] = sys.Step(CTL[idx] = sim.Step(rsp, sys.value));
ACC[idx] = sim.accu;
if (++idx == SET.Length) idx = 0;
time++;
return sys.value;
}
}

/// <deutsch>Kontrollstand</deutsch>
public class View : global::System.Windows.Forms.Control
{
public C7.PidRegul.Editor.Data data;
public float add;

/// <summary>
/// Each setter does nothing on an equal value; otherwise it reruns the whole simulation and
/// repaints.
/// </summary>
public float Kp { get { return data.sim.Kp; } set { if (this.Kp == value) return; data.sim.Kp = value; data.Reset(); Refresh(); } }
public float Ki { get { return data.sim.Ki; } set { if (this.Ki == value) return; data.sim.Ki = value; data.Reset(); Refresh(); } }
public float Kd { get { return data.sim.Kd; } set { if (this.Kd == value) return; data.sim.Kd = value; data.Reset(); Refresh(); } }
/// <summary>
/// Effi is the plant's gain and Fade its per-step decay factor.
/// </summary>
public float Effi { get { return data.sys.sys.Kp; } set { if (this.Effi == value) return; data.sys.sys.Kp = value; data.Reset(); Refresh(); } }
public float Fade { get { return data.sys.mul; } set { if (Fade == value) return; data.sys.mul = value; data.Reset(); Refresh(); } }
public int Filter { get { return data.sys.Filter; } set { if (this.Filter == value) return; data.sys.Filter = value; data.Reset(); Refresh(); } }
public int Delay { get { return data.sys.Delay; } set { if (this.Delay == value) return; data.sys.Delay = value; data.Reset(); Refresh(); } }
/// <summary>
/// Bits is clamped to 0..32.
/// </summary>
public int Bits { get { return data.sys.bits; } set { if (this.Bits == value) return; data.sys.bits = Math.Max(0, Math.Min(32, value)); data.Reset(); Refresh(); } }
public float Range { get { return data.sys.Range; } }
public float Shift { get { return data.sys.add; } set { if (this.Shift == value) return; data.sys.add = value; data.Reset(); Refresh(); } }
public bool AccuSym { get { return (AccuMin == -AccuMax || float.IsNaN(AccuMin)); } }
public float AccuMax
{
get { return data.sim.amax; }
set
{
// This check is needed because NaN == NaN is false, so the equality test above cannot catch two
// NaNs.
if (AccuMax == value) return;
if (float.IsNaN(value) && float.IsNaN(AccuMax)) return;
bool sym = (AccuMin == -AccuMax || float.IsNaN(AccuMin));
data.sim.amax = value;
// Symmetric limits stay symmetric: with amax 10 and amin -10, setting 20 makes amin -20. A
// negative or NaN value makes amin NaN.
if (sym) data.sim.amin = (value >= 0) ? -value : float.NaN;
data.Reset(); Refresh();
}
}
public float AccuMin
{
get { return data.sim.amin; }
set
{
if (AccuMin == value) return;
if (float.IsNaN(value) && float.IsNaN(AccuMin)) return;
data.sim.amin = value;
data.Reset(); Refresh();
}
}

/// <summary>
/// Only the factors and the accumulator limits are restored; the difference and output limits keep
/// their simulator values.
/// </summary>
public void Reload() { data.sim.Kp = data.pid.Kp; data.sim.Ki = data.pid.Ki; data.sim.Kd = data.pid.Kd; data.sim.amax = data.pid.amax; data.sim.amin = data.pid.amin; data.Reset(); Refresh(); }

public System.Drawing.Color cset = System.Drawing.Color.Lime;
public System.Drawing.Color crsp = System.Drawing.Color.Yellow;
public System.Drawing.Color cctl = System.Drawing.Color.Blue;
public System.Drawing.Color cval = System.Drawing.Color.White;
public System.Drawing.Color cacc = System.Drawing.Color.Red;

public float mul = 0.01F;
public float acc = 50F;

public View(C7.PidRegul pid)
{
DoubleBuffered = true;
BackColor = System.Drawing.Color.Black;
SetStyle(global::System.Windows.Forms.ControlStyles.ResizeRedraw, true);
// Example: for an output of 0..100, add is 0, max 100, mul 0.01 and acc 50; for -50..50, add is
// 50.
var max = pid.output.to;
max += (add = -pid.output.from);
if (float.IsNaN(add) || float.IsInfinity(add)) add = 0;
if (float.IsNaN(max) || float.IsInfinity(max)) max = 100;
mul = 1 / max;
acc = 0.5F * max;
// 400 samples, with the set point moving to 70%, 30%, 40%, 60% and 20% of the range at the listed
// steps.
data = new Data(pid, 400, new SetPair[]{
new SetPair(){ time = 000, value = 0.7F * max - add },
new SetPair(){ time = 120, value = 0.3F * max - add },
new SetPair(){ time = 200, value = 0.4F * max - add },
new SetPair(){ time = 240, value = 0.6F * max - add },
new SetPair(){ time = 280, value = 0.2F * max - add }});
}

protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
{
base.OnPaint(e);

var g = e.Graphics;
using (var p = new System.Drawing.Pen(System.Drawing.Color.FromArgb(32, 32, 32)))
for (int i = 1; i < 10; i++)
{
var y = Height * i / 10;
e.Graphics.DrawLine(p, 0, y, Width, y);
}

if (data == null) return;

// The accumulator is drawn offset by half the range so that zero sits mid-height, and only when Ki
// is nonzero.
if (data.sim.Ki != 0) paint(acc, data.ACC, cacc, g);
paint(add, data.SET, cset, g);
if (data.RSP != null) paint(add, data.RSP, crsp, g);
paint(add, data.CTL, cctl, g);
paint(add, data.VAL, cval, g);

var font = Font;
var height = (float)Math.Ceiling(font.GetHeight(g)) + 4;
var rect = new System.Drawing.RectangleF(4, 4, Width - 12, height);
// The legend lists four traces; the reference trace has no entry.
Solvario.Draw.DrawString(g, Lang.cz ? "Regulovaná hodnota" : "Regulated Value", font, cval, rect, Solvario.Draw.sfRight);
rect.Y += height;
Solvario.Draw.DrawString(g, Lang.cz ? "Žádaná hodnota" : "Wanted Value", font, cset, rect, Solvario.Draw.sfRight);
rect.Y += height;
Solvario.Draw.DrawString(g, Lang.cz ? "Řídící signál" : "Control Signal", font, cctl, rect, Solvario.Draw.sfRight);
rect.Y += height;
Solvario.Draw.DrawString(g, Lang.cz ? "Stav akumulátoru" : "Accumulator State", font, cacc, rect, Solvario.Draw.sfRight);
}

void paint(float add, float[] data, System.Drawing.Color c, System.Drawing.Graphics g)
{
// Colors that would be invisible are skipped.
if (c.IsEmpty || c == System.Drawing.Color.Transparent || c == BackColor) return;
if (float.IsNaN(data[0]) || float.IsInfinity(data[0])) return;
int i = 0;
int width = Width - 2;
int height = Height - 2;
int x = 2;
// Maps range bottom to bottom and top to top; with a height of 202, value 70, add 0 and mul 0.01,
// y is 0.3*200 + 2 = 62.
int y = (int)((1 - (data[i] + add) * mul) * height) + 2;
using (var p = new System.Drawing.Pen(c))
while (x <= width)
{
// Drawing stops at the end of the data or at the first non-finite sample.
if (++i == data.Length) return;
if (float.IsNaN(data[i]) || float.IsInfinity(data[i])) return;
int nx = 2 + i * width / data.Length, ny = (int)((1 - (data[i] + add) * mul) * height) + 2;
// Clamping keeps far off-scale values from producing extreme pixel coordinates.
if (ny < -1000) ny = -1000;
if (ny > 10000) ny = 10000;
g.DrawLine(p, nx, ny, x, y);
x = nx; y = ny;
}
}
}
#endregion
/// <deutsch>Regulatordialog</deutsch>
      public partial class Dialog : global::System.Windows.Forms.Form
{
public C7.PidRegul pid;
/// <summary>
/// After OK, EditValue reads the accepted parameters from this view's simulator.
/// </summary>
public View view;


public Dialog.V vsel;
bool update;
}
}
        }
    }
}
