/*
 * Reads, writes and lays out the configuration records of three BLE device kinds in a binary
 * image: a multi-channel sensor, a beacon console with MAC ranges, and a MAC/type filter. In each
 * class, Read and Write walk the same fields in the same order. Prepare calls PrepareAdjust4 on
 * the running offset, then links the device into a per-kind chain: it stores the current offset in
 * the previous device's nxoff, records the first device and then advances the offset by the record
 * size. The chain state lives in root.wrctx, so Prepare must visit devices in image order before
 * Write emits each nxoff. The Device base exposes each device's Analog channels as an enumeration,
 * which drives cloning, tree nodes, deletion and disposal.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

using Solvario;

namespace Level
{
	partial class C7
	{
		/// <summary>
		/// BLE Multi Sensor (containing sensors of many types).
		/// </summary>
		public partial class BleMultiSense : Device
		{
			/// <summary>
			/// Each bit enables one optional analog channel. Read, Write and Prepare test the bits
			/// in the same order, so the stream holds only the enabled channels, and that order
			/// must stay matched in all three methods. The values equal RAW.fBatt through
			/// RAW.fAccZ.
			/// </summary>
			[Flags()]
			public enum AINS : ushort
			{
				[DisplayAttribute("None", "Žádné")]
				None = 0,
				[DisplayAttribute("Battery", "Baterie")]
				Batt = 0x1,
				[DisplayAttribute("Humidity", "Vlhkost")]
				Humid = 0x2,
				[DisplayAttribute("Temperature #1", "Teplota #1")]
				Temp1 = 0x4,
				[DisplayAttribute("Temperature #2", "Teplota #2")]
				Temp2 = 0x8,
				[DisplayAttribute("Pressure", "Tlak")]
				Press = 0x10,
				[DisplayAttribute("Revolutions", "Otáčky")]
				Rpm = 0x20,
				[DisplayAttribute("Magnetism", "Magnetismus")]
				Mag = 0x40,
				[DisplayAttribute("X-Acceleration", "X-Zrychlení")]
				AccX = 0x80,
				[DisplayAttribute("Y-Acceleration", "Y-Zrychlení")]
				AccY = 0x100,
				[DisplayAttribute("Z-Acceleration", "Z-Zrychlení")]
				AccZ = 0x200,
				[DisplayAttribute("All", "Všechny")]
				All = Batt | Humid | Temp1 | Temp2 | Press | Rpm | Mag | AccX | AccY | AccZ
			}

			/// <summary>
			/// After the fixed fields comes the flag word, then one analog block per set bit in
			/// enum order. For example, ains = 0x5 (Batt|Temp1) reads batt and then temp, and a
			/// zero word reads no channels.
			/// </summary>
			public override void Read(Stream s)
			{
				ReadName(s);
				nxoff = s.w(); mac = new MAC(s);
				// The word after beat, and the one after motion, is read and discarded; Write puts
				// zero in both places.
				beat.Read(s); s.w();
				motion.Read(s); s.w();
				close.Read(s);
				open.Read(s);
				// The assignment stores ains even when it is zero, so a cleared mask also clears
				// the in-memory selection.
				if ((ains = (AINS) s.w()) != 0)
				{
					if ((ains & AINS.Batt) != 0) batt.Read(s);
					if ((ains & AINS.Humid) != 0) humid.Read(s);
					if ((ains & AINS.Temp1) != 0) temp.Read(s);
					if ((ains & AINS.Temp2) != 0) temp2.Read(s);
					if ((ains & AINS.Press) != 0) press.Read(s);
					if ((ains & AINS.Rpm) != 0) rpm.Read(s);
					if ((ains & AINS.Mag) != 0) mag.Read(s);
					if ((ains & AINS.AccX) != 0) accX.Read(s);
					if ((ains & AINS.AccY) != 0) accY.Read(s);
					if ((ains & AINS.AccZ) != 0) accZ.Read(s);
				}
			}

			public override void Write(Stream s)
			{
				// WriteHead returns the stream so that nxoff can be chained on. The MAC follows,
				// matching the order Read expects.
				WriteHead(s, OID.BLE_MS).w(nxoff); mac.Write(s);
				beat.Write(s); s.w(0);
				motion.Write(s); s.w(0);
				close.Write(s);
				open.Write(s);
				s.w((ushort) ains);
				if ((ains & AINS.Batt) != 0) batt.Write(s);
				if ((ains & AINS.Humid) != 0) humid.Write(s);
				if ((ains & AINS.Temp1) != 0) temp.Write(s);
				if ((ains & AINS.Temp2) != 0) temp2.Write(s);
				if ((ains & AINS.Press) != 0) press.Write(s);
				if ((ains & AINS.Rpm) != 0) rpm.Write(s);
				if ((ains & AINS.Mag) != 0) mag.Write(s);
				if ((ains & AINS.AccX) != 0) accX.Write(s);
				if ((ains & AINS.AccY) != 0) accY.Write(s);
				if ((ains & AINS.AccZ) != 0) accZ.Write(s);
			}

			/// <summary>
			/// Only enabled channels get space, packed one after another past the 32-byte header at
			/// 60 bytes each. For example, off = 1000 with Batt|Press gives batt.off = 1032 and
			/// press.off = 1092, and off ends at 1152.
			/// </summary>
			public override void Prepare(ref int off)
			{
				PrepareAdjust4(ref off);
				// The cast keeps only the low 16 bits, so a record starting above 65535 is linked
				// with a wrapped offset.
				if (root.wrctx.prevLvlSensor != null) root.wrctx.prevLvlSensor.nxoff = (ushort) off;
				if (root.wrctx.fstLvlSensor == null) root.wrctx.fstLvlSensor = this;
				root.wrctx.prevLvlSensor = this;
				// nxoff is zeroed so the last sensor in the chain ends with 0 unless a later
				// sensor overwrites it.
				nxoff = 0; off += RAW.BATT;
				if ((ains & AINS.Batt) != 0) { batt.off = off; off += 60; }
				if ((ains & AINS.Humid) != 0) { humid.off = off; off += 60; }
				if ((ains & AINS.Temp1) != 0) { temp.off = off; off += 60; }
				if ((ains & AINS.Temp2) != 0) { temp2.off = off; off += 60; }
				if ((ains & AINS.Press) != 0) { press.off = off; off += 60; }
				if ((ains & AINS.Rpm) != 0) { rpm.off = off; off += 60; }
				if ((ains & AINS.Mag) != 0) { mag.off = off; off += 60; }
				if ((ains & AINS.AccX) != 0) { accX.off = off; off += 60; }
				if ((ains & AINS.AccY) != 0) { accY.off = off; off += 60; }
				if ((ains & AINS.AccZ) != 0) { accZ.off = off; off += 60; }
			}

			/// <summary>
			/// The display text is the battery analog's text.
			/// </summary>
			public override string ToString() { return batt.ToString(); }
			protected override void SetNodeIndex() { base.SetNodeIndex(8); }

			/// <summary>
			/// The offset constants give each channel's position when all ten are present, 60 bytes
			/// apart. For example, PRESS = 32 + 4 × 60 = 272.
			/// </summary>
			public unsafe struct RAW
			{
				 // 32+(60 * 10) = 632
				public byte oid;
				public fixed sbyte name[9];
				public ushort next;
				public fixed byte mac[6];
				public ushort beat, accCounter, accChange, binCounter, binLow, binHigh;
				public const int SIZE = 632;
				public ushort flags;
				public const int BATT = 32;
				public Analog.RAW batt;
				public const int HUMID = 92;
				public const int TEMP = 152;
				public const int TEMP2 = 212;
				public const int PRESS = 272;
				public const int RPM = 332;
				public const int MAG = 392;
				public const int ACC_X = 452;
				public const int ACC_Y = 512;
				public const int ACC_Z = 572;
				public Analog.RAW humid, temp, temp2, press, rpm, mag, x, y, z;
				public const ushort fBatt = 1;
				public const ushort fHumid = 2;
				public const ushort fTemp1 = 4;
				public const ushort fTemp2 = 8;
				public const ushort fPress = 0x10;
				public const ushort fRpm = 0x20;
				public const ushort fMag = 0x40;
				public const ushort fAccX = 0x80;
				public const ushort fAccY = 0x100;
				public const ushort fAccZ = 0x200;
			}
		}

		/// <summary>
		/// Console suitable for Minew I3 beacons.
		/// </summary>
		[DisplayAttribute("BLE Beacons", "BLE ID Karty (Beacon)")]
		public class BleBeacons : Device, RefConverter.IBleMacs, IC7
		{
			protected override string acronym { get { return "btb"; } }

			/// <summary>
			/// These are references to programs tied to the console's beat, login, change and
			/// logout events. XML persists them through the *Name string properties below.
			/// </summary>
			protected Ref<Program> beat, login, change, logout;
			protected internal ushort nxoff;
			protected readonly Analog batt;
			/// <summary>
			/// The timeouts are stored in tenths of a second, so the constructor values 100 and 50
			/// read back as 10 s and 5 s, matching the defaults on OutTimeout and ChgTimeout.
			/// </summary>
			protected ushort outTmo, chgTmo;
			protected MacRange[] macs;

			/// <summary>
			/// These are cached property descriptors. They are cleared whenever the MAC array is
			/// replaced or resized, so they get rebuilt for the new entry count.
			/// </summary>
			[NonSerialized()]
			internal PropertyDescriptor[] props;

			public BleBeacons() : this(1) { }
			/// <summary>
			/// capacity sets how many MAC range slots exist, and the parameterless constructor
			/// gives one.
			/// </summary>
			public BleBeacons(int capacity)
			{
				minver = 611;
				beat = new Ref<Program>(this, "Beat");
				login = new Ref<Program>(this, "Login");
				change = new Ref<Program>(this, "Change");
				logout = new Ref<Program>(this, "Logout");
				outTmo = (ushort) 100; chgTmo = (ushort) 50;
				// The battery analog gets an upper range of 100 and precision 1.
				batt = new Analog(this) { to = 100f, prec = 1 } ;
				macs = new MacRange[capacity];
			}

			[XmlNo()]
			[DefaultAttribute((Program) null)]
			[DisplayAttribute("Signal accepted", "Přijetí signálu")]
			public Program Beat { set { beat.Set(value); } get { return (Program) beat; } }
			/// <summary>
			/// This string twin carries the Beat reference into XML, while the Program-typed
			/// property is excluded from XML and only this one is hidden from browsing.
			/// </summary>
			[XmlA("beat")]
			[System.ComponentModel.BrowsableAttribute(false), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
			[DefaultAttribute("")]
			public string BeatName { set { beat.Name = value; } get { return beat.Name; } }

			[XmlNo()]
			[DefaultAttribute((Program) null)]
			[DisplayAttribute("Login (first seen)", "Přihlášení (první detekce)")]
			public Program Login { set { login.Set(value); } get { return (Program) login; } }
			[XmlA("login")]
			[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never), System.ComponentModel.BrowsableAttribute(false)]
			[DefaultAttribute("")]
			public string LoginName { set { login.Name = value; } get { return login.Name; } }

			[XmlNo()]
			[DefaultAttribute((Program) null)]
			[DisplayAttribute("ID change (stronger beacon)", "Změna ID (silnější signál)")]
			public Program Change { set { change.Set(value); } get { return (Program) change; } }
			[XmlA("change")]
			[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never), System.ComponentModel.BrowsableAttribute(false)]
			[DefaultAttribute("")]
			public string ChangeName { set { change.Name = value; } get { return change.Name; } }

			[XmlNo()]
			[DefaultAttribute((Program) null)]
			[DisplayAttribute("Logout (no signal)", "Odhlášení (bez signálu)")]
			public Program Logout { set { logout.Set(value); } get { return (Program) logout; } }
			[XmlA("logout")]
			[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never), System.ComponentModel.BrowsableAttribute(false)]
			[DefaultAttribute("")]
			public string LogoutName { set { logout.Name = value; } get { return logout.Name; } }

			[XmlA("outTmo")]
			[DefaultAttribute(10f)]
			[DisplayAttribute("Logout timeout [s]", "Prodleva odhlášení [s]")]
			public float OutTimeout { set { Set<ushort>("OutTimeout", ref outTmo, value.w(10)); } get { return outTmo * 0.1f; } }
			[XmlA("chgTmo")]
			[DefaultAttribute(5f)]
			[DisplayAttribute("Change timeout [s]", "Prodleva přehlášení [s]")]
			public float ChgTimeout { set { Set<ushort>("ChgTimeout", ref chgTmo, value.w(10)); } get { return chgTmo * 0.1f; } }

			[XmlE("batt")]
			[DisplayAttribute("Battery", "Baterie")]
			[ReadOnly(true)]
			[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
			public Analog Batt { get { return batt; } }

			[XmlA("count")]
			[Grid(Refresh = "!")]
			[RefreshPropertiesAttribute(RefreshProperties.All)]
			[DefaultAttribute(1)]
			[DisplayAttribute("Count/Capacity", "Počet/Kapacita")]
			public int Count
			{
				// The value is clamped to 1..2000, so 0 becomes 1 and 5000 becomes 2000. Shrinking
				// drops trailing entries and growing adds default slots. The image is marked
				// size-dirty because Prepare's size depends on macs.Length.
				set
				{
					if (value > 2000) value = 2000;
					if (value <= 0) value = 1;
					if (value == macs.Length) return;
					props = null;
					var arr = new MacRange[value];
					ARR.CopyTo(macs, arr, 0, Math.Min(arr.Length, macs.Length));
					macs = arr;
					OnPropertyChanged("Count");
					root?.MarkSizeDirty(true);
				}
				get { return macs.Length; }
			}

			[XmlE("addresses")]
			[System.ComponentModel.BrowsableAttribute(false)]
			[RefreshPropertiesAttribute(RefreshProperties.All)]
			[Grid(Refresh = "!")]
			[TypeConverterAttribute(typeof(MacsConverter))]
			public MacRange[] Macs
			{
				set
				{
					// A null or empty array is replaced with one empty slot, so this setter keeps
					// at least one entry. Descriptors are reset and listeners notified only when
					// Set reports a change.
					if (value == null || value.Length == 0) value = new MacRange[1];
					if (this.Set(ref macs, value)) { props = null; Notify(""); }
				}
				get { return macs; }
			}

			public class MacsConverter : TypeConverter
			{
				public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) { return sourceType == typeof(String); }
				/// <summary>
				/// The result length is the larger of the parsed count and the editing instance's
				/// current Macs length, so capacity is not shrunk by a shorter list. For example,
				/// "a, b" against four slots gives four entries, with the last two default. An
				/// empty string returns null, which the Macs setter turns into one slot.
				/// </summary>
				public override Object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, Object value)
				{
					if (value == null) return null;
					var str = value as string; if (str == null) throw GetConvertFromException(value);
					if (str.Length == 0) return null;
					var arr = str.SplitList(); int cnt = arr.Length;
					var macs = new MacRange[Math.Max(cnt, (context?.Instance as RefConverter.IBleMacs)?.Macs?.Length ?? 0)];
					for (int i = 0; i < macs.Length && i < arr.Length; i++) macs[i] = new MacRange(arr[i]);
					return macs;
				}
				public override Object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, Object value, Type destinationType)
				{
					// Entries are joined with ", ", and a null array becomes an empty string.
					if (destinationType != typeof(String)) throw GetConvertToException(value, destinationType);
					if (value == null) return string.Empty;
					var sb = new StringBuilder();
					foreach (MacRange id in (MacRange[]) value)
					{
						// cond adds the separator only once the builder already has text, so no
						// leading comma appears.
						sb.cond(sb.Length > 0, ", ").add(id.ToString());
					}
					return sb.ToString();
				}
			}

			/// <summary>
			/// The index is 0-based, but the notification names the 1-based position. For example,
			/// idx 2 notifies "3".
			/// </summary>
			public void SetMac(int idx, MacRange mac) { macs[idx] = mac; Notify((idx + 1).ToString()); }
            /// <summary>
            /// Only the battery analog is exposed, so cloning, tree nodes, deletion and disposal in
            /// Device see just that one channel.
            /// </summary>
            public override IEnumerator<Analog> GetEnumerator() {
				yield return batt;
			}

			/// <summary>
			/// BATT = 20 is the byte count before the battery block: oid 1 + name 9 + next 2 + mac
			/// 6 + beat 2.
			/// </summary>
			public unsafe struct RAW
			{
				public byte oid;
				public fixed sbyte name[9];
				public ushort next;
				public fixed byte mac[6];
				public ushort beat;
				public const int SIZE = 112; // 112 + 8 * count
				public const int BATT = 20;
				public Analog.RAW batt;
				public ushort outTmo, chgTmo;
				public ushort login, change, logout;
				public sbyte rssi, rssi2;
				public uint atime, ctime, csince;
				public fixed byte comp[6];
				public ushort capacity;
			}

            /// <summary>
            /// The MAC is skipped rather than stored. The capacity word read from the stream sizes
            /// a new MAC array and replaces the previous one, without the 1..2000 clamp that Count
            /// applies.
            /// </summary>
            public override void Read(Stream s)
            {
                ReadName(s);
                nxoff = s.w();
                s.skip(6); //mac
                beat.Read(s);
                batt.Read(s);
                outTmo = s.w(); chgTmo = s.w();
                login.Read(s);
                change.Read(s);
                logout.Read(s);
                s.skip(20); //rssi, rssi2, atime, ctime, csince, comp[6]
                macs = new MacRange[s.w()]; for (int i = 0; i < macs.Length; i++) macs[i] = new MacRange(s);
            }

            /// <summary>
            /// Zeros are written for the MAC and the 20 bytes that Read skips, keeping the record
            /// the same length Read consumes.
            /// </summary>
            public override void Write(Stream s)
			{
				WriteHead(s, OID.BEACONS).w(nxoff);
                s.WriteZeros(6); //mac
                beat.Write(s);
				batt.Write(s);
				s.w(outTmo).w(chgTmo);
				login.Write(s);
				change.Write(s);
				logout.Write(s);
                s.WriteZeros(20);
                s.w(macs.Length); for (int i = 0; i < macs.Length; i++) macs[i].Write(s);
            }

			/// <summary>
			/// For example, off = 200 with three MAC ranges gives batt.off = 220 and advances off
			/// to 200 + 112 + 24 = 336.
			/// </summary>
			public override void Prepare(ref int off)
			{
				PrepareAdjust4(ref off);
				if (root.wrctx.prevBeacon != null) root.wrctx.prevBeacon.nxoff = (ushort) off;
				if (root.wrctx.fstBeacon == null) root.wrctx.fstBeacon = this;
				root.wrctx.prevBeacon = this;
				nxoff = 0; batt.off = off + RAW.BATT; off += RAW.SIZE;
				off += 8 * macs.Length;
			}

			public override string ToString() { return batt.ToString(); }
			/// <summary>
			/// The tree image index is 5, the same as BleFilter uses.
			/// </summary>
			protected override void SetNodeIndex() { base.SetNodeIndex(5); }
		}

		/// <summary>
		/// BLE IDs filter.
		/// </summary>
		[DisplayAttribute("BLE Filter", "BLE Filtr")]
		public class BleFilter : Device, RefConverter.IBleMacs, IC7
		{
			protected override string acronym { get { return "bft"; } }

			protected internal ushort nxoff;
			/// <summary>
			/// There are four words: types[0] is the type mask, and bit 31 of types[3] is the
			/// disable flag. types[1] and types[2] are only carried through Read and Write.
			/// </summary>
			protected uint[] types;
			protected MacRange[] macs;

			[NonSerialized()]
			internal PropertyDescriptor[] props;

			public BleFilter() : this(1) { }
			public BleFilter(int capacity)
			{
				minver = 615;
				types = new uint[4];
				macs = new MacRange[capacity];
			}

			[XmlA("enabled")]
			[DefaultAttribute(true)]
			[DisplayAttribute("Enabled", "Povolen")]
			public bool Enabled { set { Set<uint>("Enabled", ref types[3], value ? (uint) (types[3] & 0x7fFFffFF) : types[3] | 0x80000000); } get { return (types[3] & 0x80000000) == 0; } }

			/// <summary>
			/// All sets every bit of the 32-bit word, not just the defined type bits.
			/// </summary>
			[Flags()]
			public enum T : uint
			{
				[DisplayAttribute("None (All)", "Žádný (Všechny)")]
				None = 0,
				[DisplayAttribute("Minew i3/E9 (or generic)", "Minew i3/E9 (či obecný)")]
				MinewI3 = 0x1,
				[DisplayAttribute("Minew E8 Tag Beacon")]
				MinewE8 = 0x2,
				[DisplayAttribute("Minew S4 Door/Window Sensor", "Minew S4 sensor dveří/oken")]
				MinewS4 = 0x4,
				[DisplayAttribute("Fuel Level Meter", "Měřič množství paliva")]
				FuelLevel = 0x8,
				[DisplayAttribute("Teltonika Eye Sensor/Beacon")]
				EyeSensor = 0x10,
				[DisplayAttribute("LEVEL BLE MultiSensor")]
				LevelSensor = 0x20,
				[DisplayAttribute("All (in group)", "Všechny (ve skupině)")]
				All = 0xFFFFffff
			}

			[XmlA("types")]
			[DefaultAttribute(T.None)]
			[Help("Set count/capacity to zero for filtration by type only.", "Nastavte počet/kapacitu na nulu pro filtrování jen dle typu.")]
			[DisplayAttribute("Types", "Typy")]
			public T Types { set { Set<uint>("Types", ref types[0], (uint) value); } get { return (T) types[0]; } }

			[XmlA("count")]
			[Grid(Refresh = "!")]
			[RefreshPropertiesAttribute(RefreshProperties.All)]
			[DefaultAttribute(1)]
			[DisplayAttribute("Count/Capacity", "Počet/Kapacita")]
			public int Count
			{
				// Unlike BleBeacons, zero is allowed here (range 0..2000), which the Types help
				// text uses for filtering by type only.
				set
				{
					if (value > 2000) value = 2000;
					if (value < 0) value = 0;
					if (value == macs.Length) return;
					props = null;
					var arr = new MacRange[value];
					ARR.CopyTo(macs, arr, 0, Math.Min(arr.Length, macs.Length));
					macs = arr;
					OnPropertyChanged("Count");
					root?.MarkSizeDirty(true);
				}
				get { return macs.Length; }
			}

			[XmlE("addresses")]
			[System.ComponentModel.BrowsableAttribute(false)]
			[RefreshPropertiesAttribute(RefreshProperties.All)]
			[Grid(Refresh = "!")]
			[TypeConverterAttribute(typeof(BleBeacons.MacsConverter))]
			public MacRange[] Macs
			{
				set
				{
					// This setter still turns null or empty into one slot, so a zero count comes
					// only through Count or Read.
					if (value == null || value.Length == 0) value = new MacRange[1];
					if (this.Set(ref macs, value)) { props = null; Notify(""); }
				}
				get { return macs; }
			}

			/// <summary>
			/// The index is 0-based, and the notification uses the 1-based position.
			/// </summary>
			public void SetMac(int idx, MacRange mac) { macs[idx] = mac; Notify((idx + 1).ToString()); }

            /// <summary>
            /// The filter has no analog channels, so the Device base loops over nothing for it.
            /// </summary>
            public override IEnumerator<Analog> GetEnumerator() {
				yield break;
			}

			/// <summary>
			/// The 40-byte fixed part is oid 1 + name 9 + next 2 + types 16 + space 10 + capacity
			/// 2.
			/// </summary>
			public unsafe struct RAW
			{
				public byte oid;
				public fixed sbyte name[9];
				public ushort next;
				public fixed uint types[4];	// +3 global disable flag
				public fixed byte space[10];
				public ushort capacity;
				public const int SIZE = 40; // + 8 * count
			}

            /// <summary>
            /// All four type words are read back, then the 10 spare bytes are skipped before the
            /// capacity word that sizes the MAC array.
            /// </summary>
            public override void Read(Stream s)
            {
                ReadName(s); nxoff = s.w();
                types[0] = s.u(); types[1] = s.u(); types[2] = s.u(); types[3] = s.u();
                s.skip(10);
                macs = new MacRange[s.w()]; for (int i = 0; i < macs.Length; i++) macs[i] = new MacRange(s);
            }

            /// <summary>
            /// The type words are written in the order Read expects, and zeros fill the spare area.
            /// </summary>
            public override void Write(Stream s)
            {
                WriteHead(s, OID.BLE_FILTER).w(nxoff).u(types[0]).u(types[1]).u(types[2]).u(types[3]);
                s.WriteZeros(10);
                s.w(macs.Length); for (int i = 0; i < macs.Length; i++) macs[i].Write(s);
            }

			/// <summary>
			/// For example, off = 500 with count 0 advances off to 540, and with two ranges to 556.
			/// </summary>
			public override void Prepare(ref int off)
			{
				PrepareAdjust4(ref off);
				if (root.wrctx.prevBleFilter != null) root.wrctx.prevBleFilter.nxoff = (ushort) off;
				if (root.wrctx.fstBleFilter == null) root.wrctx.fstBleFilter = this;
				root.wrctx.prevBleFilter = this;
				nxoff = 0; off += RAW.SIZE;
				off += 8 * macs.Length;
			}

			protected override void SetNodeIndex() { base.SetNodeIndex(5); }
		}

		/// <summary>
		/// Parent of many types of sensors (batteries, humidity, temperature, etc).
		/// </summary>
		public abstract class Device : Named, IEnumerable<Analog>
		{
			/// <summary>
			/// Iterates all the sensors.
			/// Used to resolve analogs references.
			/// </summary>
			public abstract IEnumerator<Analog> GetEnumerator();
			/// <summary>
			/// The non-generic enumerator forwards to the typed one so foreach works through either
			/// interface.
			/// </summary>
			IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

			/// <summary>
			/// Analogs of this device and the other one are paired by position, and properties are
			/// copied between each pair. Copying stops at the end of the shorter sequence.
			/// </summary>
			protected override void CloneCore(object it, Type type, object owner)
			{
				base.CloneCore(it, type, owner);
				IEnumerator<Analog> it1 = GetEnumerator(), it2 = ((Device) it).GetEnumerator();
				while (it1.MoveNext() && it2.MoveNext())
				{
					Obj.CopyProps(it1.Current, it2.Current, false);
				}
			}

			/// <summary>
			/// The child nodes are rebuilt from the current analogs. An analog's existing TreeNode
			/// is reused and renamed, and a new one gets the image index one above root.ains' node.
			/// Each analog's own children are cleared. The method does nothing when the device has
			/// no node.
			/// </summary>
			protected internal virtual void ResetNode()
			{
				if (node == null) return;
				node.Nodes.Clear();
				foreach (Analog item in this)
				{
					if (item.node == null) item.node = new TreeNode(item.name)
						{
							Tag = item,
							ImageIndex = root.ains.node.ImageIndex + 1,
							SelectedImageIndex = root.ains.node.SelectedImageIndex + 1,
						};
					else item.node.Text = item.name;
					node.Nodes.Add(item.node); item.node.Nodes.Clear();
				}
			}

			/// <summary>
			/// Each referencing object is told through Deleting, for every referenced analog,
			/// before the device itself is removed.
			/// </summary>
			public override void Delete()
			{
				foreach (Analog item in this)
				{
					if (item.IsReferenced) foreach (RefList.Ref r in item.GetRefs()) r.obj.Deleting(item, r.prop);
				}
				base.Delete();
			}

			/// <summary>
			/// Analogs are disposed only on the disposing path, before the base releases the
			/// device.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (disposing) foreach (Analog item in this) item.Dispose();
				base.Dispose(disposing);
			}

			protected internal virtual PropertyDescriptorCollection GetProperties()
			{
				return PropsAttribute.GetProps(GetType());
			}

			/// <summary>
			/// Customizable Analog, for unclassified sensors
			/// </summary>
			public class Custom : C7.Analog
			{
				protected override string acronym { get { return abbr; } }
				protected string abbr = "ain";
				public Custom(Device device, string abbr) : base(device) { this.abbr = abbr; }
			}

			/// <summary>
			/// This is an analog list owned by a device that keeps the root's global analog list in
			/// step with its own adds and removes.
			/// </summary>
			protected internal class AinList<T, P> : C7.NList<T, P> where T : Analog where P : C7.Device
			{
				protected AinList(P owner) : base(owner) { }

				/// <summary>
				/// The update flag is mirrored onto the global list when a root exists.
				/// </summary>
				protected override void SetUpdate(bool value)
				{
					base.SetUpdate(value);
					C7 cfg = Root; if (cfg != null) cfg.ains.Global.Update = value;
				}

				/// <summary>
				/// device is set before the base hook runs. AddOnce keeps the global list from
				/// holding the same analog twice.
				/// </summary>
				protected override void HookItem(T item)
				{
					item.device = (Device) owner;
					base.HookItem(item);
					C7 cfg = Root; if (cfg != null) cfg.ains.@global.AddOnce(item);
				}

				/// <summary>
				/// The analog is removed from the global list while its device link is still set,
				/// and only then unlinked.
				/// </summary>
				protected override void UnhookItem(T item)
				{
					C7 cfg = Root; if (cfg != null) cfg.ains.Global.Remove(item);
					item.device = null;
					base.UnhookItem(item);
				}

				/// <summary>
				/// Assignments are ignored, and the getter caches and returns the owning device's
				/// node.
				/// </summary>
				public override TreeNode Node { set { } get { return node = ((Obj)owner).node; } }

				/// <summary>
				/// This variant reports itself as read-only through IList.
				/// </summary>
				public new class ReadOnly : AinList<T, P>, IList
				{
					protected ReadOnly(P owner) : base(owner) { }
					bool IList.IsReadOnly { get { return true; } }
				}
			}

			protected Device() { }
		}

		public partial class GlobalObjectList<T> : C7.NList<T, C7> where T : Named
		{
			internal GlobalObjectList(C7 owner) : base(owner) { }
		}
	}
}
