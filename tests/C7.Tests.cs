// Tests of the C7 unit configuration (Level) through the project's own code: the unit image
// blocks, the embedded UNI templates, and a few rules they rest on.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Level;
using Solvario;
using Xunit;

public class C7Tests
{
	static string Xml(C7 c)
	{
		var sb = new StringBuilder();
		using (var w = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true })) c.Write(w);
		return sb.ToString();
	}

	// A configuration touching the analogs, commands, timer-list objects, output groups and references.
	static C7 Make()
	{
		var c = new C7();
		c.Ains.FreeCount = 2;
		var fv = (C7.SysAins.FreeValue)c.Ains[c.Ains.Count - 1]; fv.Val = 3.5f;
		var t = new C7.Timer(C7.Timer.MODE.Big) { Name = "tbig", Period = 100 }; c.Timers.Add(t);
		var a = new C7.Program { Name = "act1" }; c.Actions.Add(a);
		var b = new C7.Program { Name = "act2" }; c.Actions.Add(b);
		t.Action = a;
		var so = new C7.SetOutput(); a.Commands.Add(so); so.Output = c.InOuts[5]; so.Level = C7.InOut.LVL.Lo;
		var sg = new C7.SetOutput(); a.Commands.Add(sg); sg.OutputGroup = 3;
		var eg = new C7.EnableGroup(); a.Commands.Add(eg); eg.Target = 5; eg.Mode = C7.EnMode.Toggle;
		var ra = new C7.RunAction(); a.Commands.Add(ra); ra.Action = b; ra.Jump = true;
		var rt = new C7.RunTimer(); a.Commands.Add(rt); rt.Timer = t; rt.Period = 12;
		var eo = new C7.EnableObject(); a.Commands.Add(eo); eo.Action = b; eo.Mode = C7.EnMode.Disable;
		var th = new C7.ThermoSched { Name = "therm" }; c.Timers.Add(th); th.Source = c.Ains[0]; th.Output = c.InOuts[6];
		var fl = new C7.Filter { Name = "filt" }; c.Timers.Add(fl); fl.Source = c.Ains[1]; fl.Target = fv;
		var fm = new C7.FlowMeter { Name = "flow" }; c.Timers.Add(fm); fm.Input = 3; fm.Target = fv;
		var sr = new C7.SunRise { Name = "sun" }; c.Timers.Add(sr); sr.Latitude = 49.5; sr.OutputGroup = 7; sr.OnRise = b;
		var am = new C7.AinMon { Name = "mon" }; c.Monitors.Add(am); am.Source = fv;
		c.Timers.Add(new C7.Timer(C7.Timer.MODE.Precise) { Name = "tprec", Period = 0.29 }); // 29 hundredths, not 28
		return c;
	}

	[Fact]
	public void UnitImageBlocksReadBack()
	{
		var c = Make();
		var file = new MemoryStream(); c.Write(file);
		// The image is the basic block (1 KB) and the extended block (the dynamic part) that the unit gets.
		var r = new BinaryReader(new MemoryStream(file.ToArray()));
		r.ReadBytes(10);
		var basic = new MemoryStream(r.ReadBytes(r.ReadInt32()));
		var ext = new MemoryStream(r.ReadBytes(r.ReadInt32()));
		Assert.Equal(1024, basic.Length); Assert.Equal(c.DynamicSize, ext.Length);
		var d = new C7(); d.Read(basic, ext);
		Assert.Equal(Xml(c), Xml(d));
	}

	[Fact]
	public void EmbeddedTemplateOpensAndTakesAProfile()
	{
		var c = new C7();
		Assert.True(c.Read(C7.Embedded.UNI15));
		var p = new C7.UniProfile(); p.UpdateFromCfg(c);
		Assert.Equal(C7.Embedded.NONE, p.Create); // recognised as a UNI configuration
		p.Wanted = C7.UniProfile.P.Track; p.ApplyTo(c);
		var wake = (C7.Program)c["wakeup"];
		Assert.True(wake["track"].Enabled); Assert.False(wake["motion"].Enabled); Assert.False(wake["fast"].Enabled);
		Assert.False(new C7().Read((C7.Embedded)99)); // no such template
	}

	[Fact]
	public void AnalogReferencesUseTheGlobalIndex()
	{
		var c = Make();
		// System values first, then the free values, so the last free value comes right after them.
		var fv = c.Ains[c.Ains.Count - 1];
		Assert.Equal(c.Ains.Count - 1, c.Devices.Global.IndexOf(fv));
		var file = new MemoryStream(); c.Write(file); file.Position = 0;
		var d = new C7(file);
		Assert.Same(d.Ains[d.Ains.Count - 1], ((C7.AinMon)d.Monitors[0]).Source);
	}

	[Fact]
	public void UnitTypeSwitchKeepsTheOutputs()
	{
		var c = new C7();
		c.Extended.VtHwOut2 = true; // the second output is the HW out2, not the buzzer
		var names = string.Join(",", c.InOuts.Select(x => x.Name));
		c.UnitType = UT.AKL96; c.UnitType = UT.SD4;
		Assert.Equal(names, string.Join(",", c.InOuts.Select(x => x.Name)));
		c.UnitType = UT.AKL96; c.UnitType = UT.ExpF;
		Assert.Equal(12, c.InOuts.Count);
		Assert.Equal("out2", c.InOuts[7].Name);
	}

	[Fact]
	public void WaitSetToTheShortFormDropsItsOutput()
	{
		var w = new C7.Wait { Output = 3, Timeout = 5 };
		Assert.Equal(C7.CMD.WaitTmo, w.Code);
		w.Code = C7.CMD.Wait;
		Assert.Equal(C7.CMD.Wait, w.Code);
		Assert.Equal(255, w.Output);
	}

	[Fact]
	public void BadFileIsRejected()
	{
		var c = Make();
		Assert.Throws<C7.BadSignature>(() => c.Read(new MemoryStream(Encoding.ASCII.GetBytes("NOTAGC7-FILE........"))));
		Assert.Equal(2, c.Actions.Count); // rejected before anything is touched
		var m = new C7.MacRange("aa:bb:cc:dd:ee:0f+3");
		Assert.Equal("AA:BB:CC:DD:EE:0F+3", m.ToString());
	}
}
