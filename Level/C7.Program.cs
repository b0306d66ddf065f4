/*
 * Models programs (named lists of commands) and several BLE device types of a C7 configuration,
 * and moves them to and from a binary stream. Program.Read parses a header and a count, builds
 * each command through CreateCommand from its code byte, and registers it in root.offs by the
 * position where its record starts; Write emits the same layout followed by a zero byte. Prepare
 * runs as a separate pass that gives every object its offset before writing. BLE devices use that
 * pass to chain themselves per type through root.wrctx, patching the previous device's nxoff, so
 * Prepare must cover all devices before Write emits those links.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Solvario;
using static Solvario.Notifying;

namespace Level
{
	public partial class C7
	{
		public partial class Program : Executable, IListSource
		{
			/// <summary>
			/// Stored inverted: the property is true while the nusracc bit is clear. The setter
			/// clears the bit, sets it again only for false, and refreshes the tree node when Set
			/// returns true.
			/// </summary>
			[DisplayAttribute("User Access", "Uživatelsky přístupné"), DefaultAttribute(true), XmlA("usracc"), GridAttribute(Odd=false)]
			public bool UserAccess {get { return (flags&XF.nusracc)==0 ; } set { if(Set("UserAccess", ref flags, flags&~XF.nusracc|(value?0:XF.nusracc))) UpdateNode(); }}

			/// <summary>
			/// Exposes the command list for data binding, so a grid bound to a program shows its
			/// commands.
			/// </summary>
			bool IListSource.ContainsListCollection { get{ return true;}}
			IList IListSource.GetList()  { return cmds;}

			[DisplayAttribute("Commands", "Příkazy"), GridAttribute(Header=true), XmlNo, Browsable(false), ReadOnly(true), DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
			[TypeConverterAttribute(typeof(TypeConverter))]
			public CmdList Commands { get { return cmds; }}
			[Browsable(false)] public override bool CanAddSibling {get { return true;}}

			/// <summary>
			/// Looks the name up in the program's name space and returns null both when it is
			/// absent and when the entry is not a Command.
			/// </summary>
			public Command this[string name] { get { Named n; if(!space.TryGetValue(name, out n)) return null; return n as Command;}}

			/// <summary>
			/// Reads 13 header bytes (OID 3, 8-character name, a skipped length byte, flags, group,
			/// command count), then that many command records. Each record is checked for OID 4 and
			/// read in the same order before the code byte picks the concrete class.
			/// </summary>
			public override void Read(Stream s)
			{	if(s.b()!=3) Throw.IO("Action: Bad Object ID");
				this.Name = s.str(8);
				s.b();																		// string length
				this.flags = (XF)s.b();
				this.Group = s.b();
				for(int i=s.b(); i>0; i--)
				{	int off = (int)s.Position;
					if(s.b()!=4) Throw.IO("Command: Bad Object ID");
					var name = s.str(8);
					s.b();																	// string length
					var xf = (XF)s.b();
					var gr = s.b();
					var cmd = CreateCommand((CMD)s.b());
					// A null from CreateCommand, possible in an override, stops reading here and
					// leaves the remaining commands in the stream unread.
					if(cmd==null) return;
					root.offs[cmd.off = off] = cmd;
					cmd.root = root;
					cmd.action = this;
					cmd.Name = name;
					cmd.flags = xf;
					cmd.Group = gr;
					// Called only after root, action and the header fields are set, so the
					// command's own Read can use them.
					cmd.Read(s);
					cmds.Add(cmd);
				}
			}
			/// <summary>
			/// Emits the same 13-byte header that Read consumes: OID, name padded to 9 bytes,
			/// flags, group and the command count as one byte.
			/// </summary>
			public override void Write(Stream s)
			{	s.b(OID.ACT).str(name, 9)														// OID, name
					.b((byte)flags).b(group).b(cmds.Count);												// flags, commands
				foreach(var x in cmds)
				{	if(RunLog) x.flags &= ~XF.nrunlog; else x.flags |= XF.nrunlog;						// init log flag 
					x.Write(s);
				}
				// Terminating zero after the last command, counted by the final step of Prepare.
				s.b(0);
			}
			/// <summary>
			/// Assigns offsets without writing anything. Example: a program at 100 puts its first
			/// command at 113; if that command takes 20 bytes and a second takes 30, the second
			/// starts at 133, and off ends at 163 plus 1, so 164.
			/// </summary>
			public override void Prepare(ref int off)
			{	this.off = off;
				// 13 matches the header bytes that Read and Write handle: OID 1, name 9, flags 1,
				// group 1, count 1.
				off += 13;			// base action 9 + commands length 4
				foreach(var c in cmds)
				{	root.offs[c.off = off] = c;
					c.Prepare(ref off);
				}
				off += 1;			// zero of last command
			}

			/// <summary>
			/// A program whose name is all capitals is labelled differently while it has no
			/// commands, so the node is refreshed only when the count crosses between 0 and 1.
			/// </summary>
			protected internal virtual void OnCommandAdded(Command item, int index)
			{	if(cmds.Count==1 && name.IsAllUpper()) UpdateNode();
			}
			protected internal virtual void OnCommandDeleted(Command item, int index)
			{	if(cmds.Count==0 && name.IsAllUpper()) UpdateNode();
			}

			/// <summary>
			/// All-capital names with no commands are shown as "--- NAME ---" without markers.
			/// Otherwise the label gains " (-)" when disabled, the formatted group unless it is
			/// 0xFF (the default, meaning none), " !r" when run logging is off and " !u" when user
			/// access is off.
			/// </summary>
			public override string GetLongName()
			{	var s = name;
				if(cmds.Count==0 && name.IsAllUpper()) return "--- "+s+" ---";
				if(!Enabled) s += " (-)";
				if(group!=0xFF) s += STR.Invariant(" ({0})", C7.Group.Format(group));
				if((flags&XF.nrunlog)!=0) s += " !r";
				if((flags&XF.nusracc)!=0) s += " !u";
				return s;
			}

			/// <summary>
			/// The command names joined by single spaces, or an empty string when the program has
			/// no commands.
			/// </summary>
			public override string ToString()
			{	if(cmds.Count==0) return String.Empty;
				var s = new StringBuilder();
				foreach(Command cmd in cmds) { if(s.Length>0) s.add(" "); s.add(cmd.name); }
				return s.ToString();
			}
			/// <summary>
			/// Only a general change (null or empty name) or a change of Enabled or Group refreshes
			/// the node text here.
			/// </summary>
			protected override void OnPropertyChanged(string prop)
			{	if(node!=null) switch(prop)
				{case null: case "": case "Enabled": case "Group": node.Text = GetLongName(); break;}
				base.OnPropertyChanged(prop);
			}
			/// <summary>
			/// With no owner the clone joins this program's own list and keeps its default name
			/// instead of copying Name. Otherwise it is added to a C7's Actions or to any
			/// IListSource owner's list.
			/// </summary>
			public override Obj Clone(object owner = null)
			{	var a = new Program();
				if(owner == null)
					list.Add(a);
				else if(owner is C7)
					((C7)owner).Actions.Add(a);
				else if(owner is IListSource)
					((IListSource)owner).GetList().Add(a);
				foreach(var pa in PropsAttribute.GetDescs(GetType()))			// copy properties
					if(owner!=null || pa.Name!="Name") pa.SetValue(a, pa.GetValue(this));
				foreach(var cmd in cmds)										// clone commands
					cmd.Clone(a);
				// A cloned RunAction that still points at this program is redirected to the clone.
				// When it targets a specific command, the index is kept: a target at index 2
				// becomes a.cmds[2], which requires Clone(a) to append the copies in the original
				// order.
				foreach(Command cmd in a.cmds)
				{	if(! (cmd is RunAction ra) || ra.Action!=this) continue;	// must already be cloned
					var ct = ra.Command;
					if(ct==null) ra.Action = a;
					else         ra.Command = a.cmds[cmds.IndexOf(ct)];
				}
				return a;
			}
			/// <summary>
			/// Deletes from the end so earlier indices do not shift. Each command's Delete must
			/// remove it from cmds, or this loop never ends.
			/// </summary>
			public override void Delete()
			{	while(cmds.Count>0) cmds[cmds.Count-1].Delete();
				base.Delete();
			}
			protected override void Dispose(bool disposing)
			{	if(disposing) foreach(var n in cmds) n.Dispose();
				base.Dispose(disposing);
			}
			protected override string acronym { get { return "act";}}

			/// <summary>
			/// Codes that share a class (RecLog/Record, the three timers, Wait/WaitTmo) pass the
			/// code on, so one class can handle each variant. An unknown code is reported through
			/// Throw.IO with the code in hex.
			/// </summary>
			protected virtual Command CreateCommand(CMD code)
			{	switch(code)
				{case CMD.EnableGroup:  return new EnableGroup();
				 case CMD.EnableObject: return new EnableObject();
				 case CMD.SetOut:		return new SetOutput();
				 case CMD.RecLog:
				 case CMD.Record:		return new RecLog(code);
				 case CMD.EnterSleep:	return new EnterSleep();
				 case CMD.LogoutKey:	return new LogoutKey();
				 case CMD.SendSms:		return new SendSms();
				 case CMD.Call:			return new Call();
				 case CMD.RunTimer:
				 case CMD.RunBigTimer:
				 case CMD.RunPrecTmr:	return new RunTimer(code);
				 case CMD.HangCall:		return new Hang();
				 case CMD.RunAction:	return new RunAction();
				 case CMD.SendPkt:		return new SendPkt();
				 case CMD.Wait:
				 case CMD.WaitTmo:		return new Wait(code);
				 case CMD.System:		return new SysCmd();
				 case CMD.SetDpt:		return new SetDpt();
				 case CMD.NetOp:		return new NetOp();
				 case CMD.CopyAnalog:	return new CopyAnalog();
				 case CMD.SetAnalog:	return new SetAnalog();
				 case CMD.Compare:		return new AinCompare();
				 default:				Throw.IO("Unknown Command ID: {0:X2}", (byte)code); return null;
			}	}
		}
		[PropsAttribute("Name,Enabled,Group"), XmlPropsAttribute("Name,Enabled,Group")]
		public abstract class Command : Executable
		{	[NonSerialized] protected internal Program action;
			[XmlNo, Browsable(false)]
			public abstract CMD Code { get; set;}
			[XmlNo, Browsable(false)]
			public abstract string Params { get;}
			protected internal override Dictionary<string,Named> nspace { get { return action==null? null: action.space; }}
			[XmlNo, Browsable(false)] public override object Parent { get { return action; }}

			/// <summary>
			/// Tab-separated line of code name and formatted group. A disabled command adds a third
			/// column with a localized "no".
			/// </summary>
			[XmlNo, Browsable(false)]
			public string Info { get { return Lang.lfmt(Enabled?"{0}\t{1}\t\t":"{0}\t{1}\t{2}",
					FireEnum.Convert(Code), C7.Group.Format(group), Lang.cz? "ne": "no"); }}
			protected internal override void UpdateNode()
			{	if(node==null) return;
				node.Text = Info;
				// Both indices are set to -1, so command nodes show no image.
				node.ImageIndex = node.SelectedImageIndex = -1;
			}
			[XmlA("name"), GridAttribute(Ex=true)]
			public override string Name { get { return name; } set { base.Name = value; }}
			[DisplayAttribute("Enabled", "Povoleno"), DefaultAttribute(true), XmlA("enabled"), GridAttribute(Ex=true)]
			public new bool Enabled { get { return base.Enabled; } set { base.Enabled = value; }}
			[DisplayAttribute("Group/Condition", "Skupina/Podmínka"), DefaultAttribute((byte)0xFF), XmlA("group"), GridAttribute(Ex=true)]
			[TypeConverter(typeof(GroupConverter))]
			public new byte Group { get { return group; } set { base.Group = value; }}
			/// <summary>
			/// Static, so switching labels off changes ToString for every command at once.
			/// </summary>
			public static bool ShowLabels = true;

			/// <summary>
			/// Qualifies the name as Program.Command. It falls back to the bare name when either
			/// name is empty or the command is detached, and adds the same disabled and group
			/// markers as a program.
			/// </summary>
			public override string GetLongName()
			{	if(name.Length==0 || action==null || action.name.Length==0) return name;
				var s = action.name + "." + name;
				if(!Enabled) s += " (-)";
				if(group != 0xFF) s += STR.Invariant(" ({0})", C7.Group.Format(group));
				return s;
			}
			public override string ToString()
			{	if(!ShowLabels) return Params;
				return Name + ":\t" + Params;
			}
			/// <summary>
			/// Writes the part of a command record that Program.Read parses before the code byte:
			/// OID, name padded to 9 bytes, flags and group.
			/// </summary>
			protected void WriteHead(Stream s)
			{	s.b(OID.CMD).str(name, 9).b((byte)flags).b(group);
			}
			public virtual Obj GetTarget() { return null;}
		}

		[TypeConverter(typeof(MAC.Converter))]
		public unsafe partial struct MAC : IEquatable<MAC>
		{
			public override bool Equals(object obj) { return obj is MAC a ? Equals(a) : false; }
			public static bool operator ==(MAC a, MAC b) { return a.Equals(b); }
			public static bool operator !=(MAC a, MAC b) { return !a.Equals(b); }

			fixed byte mac[6];

			public class Converter : TypeConverter
			{
				public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
				{	return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
				}
				/// <summary>
				/// A null value or a blank or whitespace-only string yields the default all-zero
				/// address; any other string is trimmed first and then parsed by the MAC
				/// constructor.
				/// </summary>
				public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
				{	if(value==null) return default(MAC);
					if(value is string s) return (null!=(s = s.Trim()) && s.Length>0)? new MAC(s) : new MAC();
					return base.ConvertFrom(context, culture, value);
				}
			}
		}
		[TypeConverter(typeof(MacRange.Converter))]
		public unsafe partial struct MacRange : IEquatable<MacRange>
		{
			public override bool Equals(object obj) { return obj is MacRange a ? Equals(a) : false; }
			public static bool operator ==(MacRange a, MacRange b) { return a.Equals(b); }
			public static bool operator !=(MacRange a, MacRange b) { return !a.Equals(b); }

			fixed byte mac[6];
			/// <summary>
			/// Stored next to the address bytes; the converter below fills both from a single
			/// string.
			/// </summary>
			ushort rng;

			public class Converter : TypeConverter
			{
				public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
				{	return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
				}
				/// <summary>
				/// Behaves like the MAC converter: null or blank text gives the default value, and
				/// other strings are trimmed and parsed by the constructor.
				/// </summary>
				public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
				{	if(value==null) return default(MacRange);
					if(value is string s) return (null!=(s = s.Trim()) && s.Length>0)? new MacRange(s) : new MacRange();
					return base.ConvertFrom(context, culture, value);
				}
			}
		}
		[DisplayAttribute("BLE Door Sensor", "BLE Sensor dveří")]
		public class BleDoor: Device
		{
			/// <summary>
			/// Field layout of the device record. BATT = 20 is the sum of oid 1, name 9, next 2,
			/// mac 6 and beat 2. With BleThermo's TEMP = 80, each Analog block spans 60 bytes, so
			/// SIZE is 20 + 60 + 2 state bytes + 6 for three program references = 88.
			/// </summary>
			public unsafe struct RAW
			{	public const int BATT = 20, SIZE = 88;
				public byte oid;
				public fixed sbyte name[9];
				public ushort next;
				public fixed byte mac[6];
				public ushort beat;
				public Analog.RAW batt;
				public byte door, tamper;
				public ushort doorClose, doorOpen, tamperChange;
			}
			protected override string acronym { get { return "btd"; }}
			/// <summary>
			/// Offset of the next device of this type. Prepare sets it and Write emits it; 0 marks
			/// the end of the chain.
			/// </summary>
			protected internal ushort nxoff;
			/// <summary>
			/// Event programs are held as references that also carry a program name, so they can be
			/// stored in XML as attributes through the *Name properties.
			/// </summary>
			protected Ref<Program> beat;
			protected Ref<Program> doorClose;
			protected Ref<Program> doorOpen;
			protected Ref<Program> tamper;
			protected MAC mac;
			protected readonly Analog batt;

			public BleDoor()
			{	minver = 0x02_63;
				beat = new Ref<Program>(this,"Beat");
				doorClose = new Ref<Program>(this,"DoorClose");
				doorOpen = new Ref<Program>(this,"DoorOpen");
				tamper = new Ref<Program>(this,"Tamper");
				batt = new Analog(this){to=100, prec=1};
			}
			[DisplayAttribute("MAC"), DefaultAttribute(typeof(MAC),"00:00:00:00:00:00"), XmlA("mac")]
			public MAC MAC { get { return mac; } set { Set("MAC",ref mac,value); }}
			[DisplayAttribute("Signal accepted", "Přijetí signálu"), XmlNo, DefaultAttribute(null)]
			public Program Beat { get { return beat; } set { beat.Set(value); }}
			[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), XmlA("beat"), DefaultAttribute("")]
			public string BeatName { get { return beat.Name; } set { beat.Name = value; }}
			[DisplayAttribute("Door close", "Dveře zavřeny"), XmlNo, DefaultAttribute(null)]
			public Program DoorClose { get { return doorClose; } set { doorClose.Set(value); }}
			[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), XmlA("doorClose"), DefaultAttribute("")]
			public string DoorCloseName { get { return doorClose.Name; } set { doorClose.Name = value; }}
			[DisplayAttribute("Door open", "Dveře otevřeny"), XmlNo, DefaultAttribute(null)]
			public Program DoorOpen { get { return doorOpen; } set { doorOpen.Set(value); }}
			[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), XmlA("doorOpen"), DefaultAttribute("")]
			public string DoorOpenName { get { return doorOpen.Name; } set { doorOpen.Name = value; }}
			[DisplayAttribute("Install/tamper change", "Změna instalace"), XmlNo, DefaultAttribute(null)]
			public Program Tamper { get { return tamper; } set { tamper.Set(value); }}
			[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), XmlA("tamper"), DefaultAttribute("")]
			public string TamperName { get { return tamper.Name; } set { tamper.Name = value; }}

			[DisplayAttribute("Battery", "Baterie"), XmlE("batt"), ReadOnly(true), DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
			public Analog Batt { get { return batt; }}

			public override IEnumerator<Analog> GetEnumerator()
			{	yield return batt;
			}
			/// <summary>
			/// Reads in RAW order. The door and tamper state bytes are discarded, and Write emits
			/// fixed values for them instead of stored ones.
			/// </summary>
			public override void Read(Stream s)
			{	ReadName(s);
				nxoff = s.w();													// next address
				mac = new MAC(s);
				beat.Read(s);
				batt.Read(s);													// battery
				s.b();
				s.b();															// door, tamper
				doorClose.Read(s);												// door close
				doorOpen.Read(s);												// door open
				tamper.Read(s);													// tamper change
			}
			public override void Write(Stream s)
			{	WriteHead(s, OID.BLE_S4).w(nxoff);								// OID, name, next
				mac.Write(s);													// mac
				beat.Write(s);													// signal accepted
				batt.Write(s);													// battery
				s.b(2).b(0);													// door, tamper
				doorClose.Write(s);												// door close
				doorOpen.Write(s);												// door open
				tamper.Write(s);												// tamper change
			}
			/// <summary>
			/// Links devices into a chain in Prepare order. Doors placed at 200 and 288 leave the
			/// first with nxoff 288 and the second with 0, because each device resets its own link
			/// and only a later device patches it.
			/// </summary>
			public override void Prepare(ref int off)
			{	PrepareAdjust4(ref off);
				if(root.wrctx.prevBleDoor!=null) root.wrctx.prevBleDoor.nxoff = (ushort)off;
				if(root.wrctx.fstBleDoor==null) root.wrctx.fstBleDoor = this;
				root.wrctx.prevBleDoor = this;
				nxoff = 0;
				// The battery block sits RAW.BATT bytes into the record, and the next object
				// starts RAW.SIZE bytes later.
				batt.off = off+RAW.BATT;												// Batt offset
				off = off+RAW.SIZE;													// delta
			}
			public override string ToString()
			{	return batt.ToString();
			}
			protected override void SetNodeIndex()
			{	SetNodeIndex(8);
			}
		}
		[DisplayAttribute("BLE Thermometer", "BLE temploměr")]
		public class BleThermo: Device
		{
			/// <summary>
			/// Same header as BleDoor, followed by two Analog blocks: battery at 20 and temperature
			/// at 80, for 140 bytes in all.
			/// </summary>
			public unsafe struct RAW
			{	public const int BATT = 20, TEMP = 80, SIZE = 140;
				public byte oid;
				public fixed sbyte name[9];
				public ushort next;
				public fixed byte mac[6];
				public ushort beat;
				public Analog.RAW batt, temp;
			}
			protected override string acronym { get { return "btt"; }}
			protected internal ushort nxoff;
			protected Ref<Program> beat;
			protected MAC mac;
			protected readonly Analog batt, temp;

			public BleThermo()
			{	minver = 0x02_63;
				beat = new Ref<Program>(this,"Beat");
				batt = new Analog(this){to=100, prec=1};
				// Temperature range is -128 to 127, the span of a signed byte.
				temp = new Analog(this){from=-128, to=127, prec=1};
			}
			[DisplayAttribute("MAC"), DefaultAttribute(typeof(MAC),"00:00:00:00:00:00"), XmlA("mac")]
			public MAC MAC { get { return mac; } set { Set("MAC",ref mac,value); }}
			[DisplayAttribute("Signal accepted", "Přijetí signálu"), XmlNo, DefaultAttribute(null)]
			public Program Beat { get { return beat; } set { beat.Set(value); }}
			[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), XmlA("beat"), DefaultAttribute("")]
			public string BeatName { get { return beat.Name; } set { beat.Name = value; }}
			[DisplayAttribute("Battery", "Baterie"), XmlE("batt"), ReadOnly(true), DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
			public Analog Batt { get { return batt; }}
			[DisplayAttribute("Temperature [°C]", "Teplota [°C]"), XmlE("temp"), ReadOnly(true), DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
			public Analog Temp { get { return temp; }}

			public override IEnumerator<Analog> GetEnumerator()
			{	yield return batt;
				yield return temp;
			}
			/// <summary>
			/// No state bytes here: the temperature block follows the battery block directly.
			/// </summary>
			public override void Read(Stream s)
			{	ReadName(s);
				nxoff = s.w();													// next address
				mac = new MAC(s);
				beat.Read(s);
				batt.Read(s);													// battery
				temp.Read(s);
			}
			public override void Write(Stream s)
			{	WriteHead(s, OID.BLE_TEMP).w(nxoff);							// OID, name, next
				mac.Write(s);													// mac
				beat.Write(s);													// signal accepted
				batt.Write(s);													// battery
				temp.Write(s);
			}
			/// <summary>
			/// Uses its own chain fields in wrctx, so thermometers and door sensors form separate
			/// lists even when they are prepared in interleaved order.
			/// </summary>
			public override void Prepare(ref int off)
			{	PrepareAdjust4(ref off);
				if(root.wrctx.prevBleTemp!=null) root.wrctx.prevBleTemp.nxoff = (ushort)off;
				if(root.wrctx.fstBleTemp==null) root.wrctx.fstBleTemp = this;
				root.wrctx.prevBleTemp = this;
				nxoff = 0;
				batt.off = off+RAW.BATT;												// Batt offset
				// The temperature block starts RAW.TEMP bytes into the record, after the 60-byte
				// battery block.
				temp.off = off+RAW.TEMP;												// Temp offset
				off = off+RAW.SIZE;													// delta
			}
			public override string ToString()
			{	return batt.ToString();
			}
			protected override void SetNodeIndex()
			{	SetNodeIndex(5);
			}
		}
		[DisplayAttribute("BLE Fuel Level", "BLE hladinoměr")]
		public partial class BleFuel : Device
		{
			protected override string acronym { get { return "btf"; }}
			protected internal ushort nxoff;
			protected Ref<Program> beat;
			protected MAC mac;
			protected readonly Analog batt, fuel, temp;

			/// <summary>
			/// Sets up the beat reference and three analog channels (battery, fuel, temperature)
			/// with the ranges shown.
			/// </summary>
			public BleFuel()
			{	minver = 0x02_63;
				beat = new Ref<Program>(this,"Beat");
				batt = new Analog(this){to=5, prec=1};
				fuel = new Analog(this){to=4095};
				temp = new Analog(this){from=-128, to=127, prec=1};
			}
			[DisplayAttribute("MAC"), DefaultAttribute(typeof(MAC),"00:00:00:00:00:00"), XmlA("mac")]
			public MAC MAC { get { return mac; } set { Set("MAC",ref mac,value); }}
			[DisplayAttribute("Signal accepted", "Přijetí signálu"), XmlNo, DefaultAttribute(null)]
			public Program Beat { get { return beat; } set { beat.Set(value); }}
			[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), XmlA("beat"), DefaultAttribute("")]
			public string BeatName { get { return beat.Name; } set { beat.Name = value; }}
		}
	}
}
