/*
 * Defines three BLE sensor devices nested in C7: BleFuel, EyeSensor and BleMultiSense. Each one
 * exposes its analog channels through an enumerator and, for BleFuel and EyeSensor, reads and
 * writes a binary record field by field in a fixed order. Prepare must run before Write. It
 * assigns each analog its byte offset inside the record and links devices of the same kind into a
 * chain through nxoff. The chain state is held in root.wrctx: the first device and the previous
 * device of each kind. EyeSensor and BleMultiSense keep an AINS flag set that decides which
 * optional channels are enumerated, stored and shown.
 */
using static Solvario.ARR; // readers/writers
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Solvario;
using static Solvario.Notifying;
using static Level.C7.OID;

namespace Level
{
	public partial class C7 : Solvario.Notifying.WithDirtyFlag, System.Runtime.Serialization.IDeserializationCallback
	{
		public partial class BleFuel : Device
		{
			/// <summary>
			/// Read-only channel objects, serialized as nested XML content rather than attributes;
			/// the same order is kept by GetEnumerator, Read, Write and Prepare.
			/// </summary>
			[XmlE("batt"), Display("Battery", "Baterie"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public Analog Batt => batt;
			[XmlE("fuel"), Display("Fuel Level", "Výška hladiny"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public Analog Fuel => fuel;
			[XmlE("temp"), Display("Temperature [°C]", "Templota [°C]"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public Analog Temp => temp;
			
			/// <summary>
			/// Yields all three channels unconditionally, in the same order as their record slots.
			/// </summary>
			public override System.Collections.Generic.IEnumerator<Analog> GetEnumerator()
			{
				yield return batt;
				yield return fuel;
				yield return temp;
			}
			/// <summary>
			/// Field order must mirror Write exactly, because nothing in the stream marks where one
			/// field ends and the next begins.
			/// </summary>
			public override void Read(Stream s)
			{
				ReadName(s);
				nxoff = ARR.w(s);
				mac = new MAC(s);
				beat.Read(s);
				batt.Read(s);
				fuel.Read(s);
				temp.Read(s);
			}
			public override void Write(Stream s)
			{
				// WriteHead returns the stream, so the next-device offset is written directly
				// after the head, as Read expects after ReadName.
				ARR.w(WriteHead(s, BLE_FUEL), nxoff);
				mac.Write(s);
				beat.Write(s);
				batt.Write(s);
				fuel.Write(s);
				temp.Write(s);
			}
			/// <summary>
			/// Links this device after the previously prepared BleFuel by storing this device's
			/// offset in that device's nxoff, so the last device in a pass keeps nxoff 0. Example:
			/// the first device placed at off 100 becomes fstBleFuel, gets batt 120, fuel 180 and
			/// temp 240, and leaves off at 300. The ushort cast truncates offsets above 65535.
			/// </summary>
			public override void Prepare(ref int off)
			{
				PrepareAdjust4(ref off);
				if (root.wrctx.prevBleFuel != null) root.wrctx.prevBleFuel.nxoff = (ushort)off;
				if (root.wrctx.fstBleFuel == null) root.wrctx.fstBleFuel = this;
				root.wrctx.prevBleFuel = this; nxoff = 0;
				batt.off = off + RAW.BATT;
				fuel.off = off + RAW.FUEL;
				temp.off = off + RAW.TEMP;
				off += RAW.SIZE;
			}
			public override string ToString() => batt.ToString();
			protected override void SetNodeIndex() => SetNodeIndex(5);
			/// <summary>
			/// Record layout: oid 1 byte, name 9, next 2, mac 6 and beat 2 add up to 20, which is
			/// where BATT starts. The 60-byte steps between BATT, FUEL, TEMP and SIZE are the room
			/// taken by each Analog.RAW.
			/// </summary>
			public unsafe struct RAW
			{
				public const int BATT = 20;
				public const int FUEL = 80;
				public const int TEMP = 140;
				public const int SIZE = 200;
				public byte oid;
				public fixed sbyte name[9];
				public ushort next;
				public fixed byte mac[6];
				public ushort beat;
				public Analog.RAW batt, fuel, temp;
			}
		}

		[Solvario.Display("BLE Eye Sensor")]
		public class EyeSensor  : Device
		{
			/// <summary>
			/// Program references held by name; each one is exposed both as a Program property for
			/// the grid and as a hidden string property for XML.
			/// </summary>
			protected Ref<Program> beat;
			protected Ref<Program> magYes;
			protected Ref<Program> magNo;
			protected Ref<Program> moveYes;
			protected Ref<Program> moveNo;
			protected Ref<Program> moveChg;
			/// <summary>
			/// Offset of the next EyeSensor record, filled in by the following device's Prepare; it
			/// stays 0 for the last one.
			/// </summary>
			protected internal ushort nxoff;
			protected MAC mac;
			protected readonly BattAnalog batt;
			protected readonly Analog humid;
			protected readonly Analog temp;
			
			protected override string acronym => "eye";
			/// <summary>
			/// Selects whether temp and humid exist in the record; the default is overwritten by
			/// the byte read in Read.
			/// </summary>
			protected AINS ains = AINS.ALL;
			
			public EyeSensor()
			{
				minver = 614;
				beat = new Ref<Program>(this, "Beat");
				magYes = new Ref<Program>(this, "MagYes");
				magNo = new Ref<Program>(this, "MagNo");
				moveYes = new Ref<Program>(this, "MoveYes");
				moveNo = new Ref<Program>(this, "MoveNo");
				moveChg = new Ref<Program>(this, "MoveChg");
				batt = new BattAnalog(this);
				humid = new Analog(this) { to = 100, prec = 0 };
				temp = new Analog(this) { from = -128, to = 127, prec = 1 };
			}
			[XmlA("mac"), Display("MAC"), Default(typeof(MAC), "00:00:00:00:00:00")]
			public MAC MAC { get => mac; set => Set("MAC", ref mac, value); }

			/// <summary>
			/// The Program property is excluded from XML; the reference is persisted through the
			/// hidden BeatName attribute below. The same pairing repeats for every program
			/// reference.
			/// </summary>
			[XmlNo, Default(null), Display("Signal accepted", "Přijetí signálu")]
			public Program Beat { get => (Program)beat; set => beat.Set(value); }
			[XmlA("beat"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public string BeatName { get => beat.Name; set => beat.Name = value; }

			[XmlNo, Default(null), Display("Magnetism detected", "Magnetismus detekován")]
			public Program MagYes { get => (Program)magYes; set => magYes.Set(value); }
			[XmlA("magYes"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public string MagYesName { get => magYes.Name; set => magYes.Name = value; }

			[XmlNo, Default(null), Display("Magnetism not detected", "Magnetismus nedetekován"), Grid(Odd = true)]
			public Program MagNo { get => (Program)magNo; set => magNo.Set(value); }
			[XmlA("magNo"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public string MagNoName { get => magNo.Name; set => magNo.Name = value; }

			[XmlNo, Default(null), Display("Movement detected", "Pohyb detekován")]
			public Program MoveYes { get => (Program)moveYes; set => moveYes.Set(value); }
			[XmlA("moveYes"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public string MoveYesName { get => moveYes.Name; set => moveYes.Name = value; }

			[XmlNo, Default(null), Display("Movement not detected", "Pohyb nedetekován"), Grid(Odd = true)]
			public Program MoveNo { get => (Program)moveNo; set => moveNo.Set(value); }
			[XmlA("moveNo"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public string MoveNoName { get => moveNo.Name; set => moveNo.Name = value; }

			[XmlNo, Default(null), Display("Movement counter change", "Změna čítače pohybu"), Grid(Odd = true)]
			public Program MoveChg { get => (Program)moveChg; set => moveChg.Set(value); }
			[XmlA("moveChg"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public string MoveChgName { get => moveChg.Name; set => moveChg.Name = value; }
			

			/// <summary>
			/// Switches ains to ALL around base disposal, so anything that enumerates the channels
			/// during disposal also reaches temp and humid, then restores the saved flags.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				var _ = ains;
				ains = AINS.ALL;
				base.Dispose(disposing);
				ains = _;
			}

			[XmlE("batt"), Display("Battery", "Baterie"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public BattAnalog Batt => batt;
			[XmlE("temp"), Display("Temperature [°C]", "Teplota [°C]"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public Analog Temp => temp;
			[XmlE("humid"), Display("Humidity [%]", "Vlhkost [%]"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public Analog Humid => humid;
			
			/// <summary>
			/// Battery is always present; the optional channels follow only when their flag bit is
			/// set.
			/// </summary>
			public override System.Collections.Generic.IEnumerator<Analog> GetEnumerator()
			{
				yield return batt;
				if ((ains & AINS.TEMP) != 0) yield return temp;
				if ((ains & AINS.HUMID) != 0) yield return humid;
			}
			/// <summary>
			/// Layout after batt: four skipped bytes, then five program references, then the flags
			/// byte and a reserved byte, then the optional analogs.
			/// </summary>
			public override void Read(Stream s)
			{
				ReadName(s);
				nxoff = ARR.w(s);
				mac = new MAC(s);
				beat.Read(s);
				batt.Read(s);
				// These four bytes occupy the mag, move and counter slots of RAW and are
				// discarded.
				ARR.b(s); ARR.b(s); ARR.w(s); // unused analog sensors
				magYes.Read(s);
				magNo.Read(s);
				moveYes.Read(s);
				moveNo.Read(s);
				moveChg.Read(s);
				// The flags byte is cast without masking, so any higher bits survive; only the
				// TEMP and HUMID bits change what is read next.
				ains = (AINS)ARR.b(s); ARR.b(s); // reserved
				// An absent channel has no bytes in the stream, so these checks must agree with
				// the ones in Write.
				if ((ains & AINS.TEMP) != 0) temp.Read(s);
				if ((ains & AINS.HUMID) != 0) humid.Read(s);
			}
			public override void Write(Stream s)
			{
				ARR.w(WriteHead(s, EYE_SENSOR), nxoff);
				mac.Write(s);
				beat.Write(s);
				batt.Write(s);
				// Fills the four skipped bytes with 2, 2 and a zero word.
				ARR.w(ARR.b(ARR.b(s,2),2),0);// unused analog sensors
				magYes.Write(s);
				magNo.Write(s);
				moveYes.Write(s);
				moveNo.Write(s);
				moveChg.Write(s);
				// Writes the flag set and a zero reserved byte; Read relies on the flags to know
				// whether temp and humid follow.
				ARR.b(ARR.b(s, ains), 0);// reserved
				if ((ains & AINS.TEMP) != 0) temp.Write(s);
				if ((ains & AINS.HUMID) != 0) humid.Write(s);
			}
			/// <summary>
			/// The fixed part is 96 bytes: 20 of header, 60 for batt, 4 skipped, 10 for five
			/// program references and 2 for flags. Optional channels are packed directly after it.
			/// Example: with HUMID only, humid.off is base+96 and the record takes 156 bytes. With
			/// both flags set, temp lands at 96 and humid at 156, as in RAW.
			/// </summary>
			public override void Prepare(ref int off)
			{
				PrepareAdjust4(ref off);
				if (root.wrctx.prevEyeSensor != null) root.wrctx.prevEyeSensor.nxoff = (ushort)off;
				if (root.wrctx.fstEyeSensor == null) root.wrctx.fstEyeSensor = this;
				root.wrctx.prevEyeSensor = this; nxoff = 0;
				batt.off = off + 20;
				off += 96;
				if ((ains & AINS.TEMP) != 0) { temp.off = off; off += 60; }
				if ((ains & AINS.HUMID) != 0) { humid.off = off; off += 60; }
			}
			public override string ToString() => batt.ToString();
			protected override void SetNodeIndex() => SetNodeIndex(8);
			/// <summary>
			/// Full layout with both optional channels present; fTemp and fHumid match the AINS
			/// TEMP and HUMID bits.
			/// </summary>
			public unsafe struct RAW
			{
				public const int BATT = 20;
				public const int TEMP = 96;
				public const int HUMID = 156;
				public const int SIZE = 216;
				public byte oid;
				public fixed sbyte name[9];
				public ushort next;
				public fixed byte mac[6];
				public ushort beat;
				public Analog.RAW batt;
				public byte mag, move;
				public ushort counter;
				public ushort magYes, magNo, moveYes, moveNo, moveChg;
				public byte flags, _reserved;
				public Analog.RAW temp, humid;
				public const byte fTemp = 1, fHumid = 2;
			}

			/// <summary>
			/// Battery channel whose Kind selects a preset for offset, scale, upper range and
			/// precision.
			/// </summary>
			[Solvario.Props("Name,Kind,..")]
			public class BattAnalog : Analog
			{
				public BattAnalog(Device dev) : base(dev) => Kind = KIND.VOLTS;

				[XmlA("kind"), Display("Value type", "Typ hodnoty")]
				public KIND Kind
				{
					get => (KIND)kind;
					set
					{
						// Presets apply only when Set reports a real change; assigning the current
						// kind leaves manual adjustments untouched. A value outside the switch
						// stores the kind byte and changes nothing else.
						if (!Set("Kind", ref kind, (byte)value)) return;
						switch (value)
						{
						// Matches the RAW display text "*0.01+2V": a raw 150 gives 150 × 0.01 + 2
						// = 3.5 V.
						case KIND.RAW: Add = 2; Mul = 0.01f; To = 4; Precision = 2; break;
						case KIND.VOLTS: Add = 0; Mul = 1; To = 4; Precision = 2; break;
						case KIND.CR2032: Add = 0; Mul = 1; To = 100; Precision = 0; break;
						}
					}
				}

				/// <summary>
				/// Stores the kind byte directly, bypassing the Kind setter, so reading does not
				/// reapply a preset or raise a change.
				/// </summary>
				protected override void PostRead(byte idx, byte kind) => this.kind = kind;

				public enum KIND : byte
				{
					/// <summary>
					/// RAW stays a valid value but is hidden from selection lists.
					/// </summary>
					[System.ComponentModel.Browsable(false), Display("Raw value [*0.01+2V]", "Přímá hodnota [*0.01+2V]")]
					RAW = 0,
					[Solvario.Display("Volts", "Volty")]
					VOLTS = 1,
					[Solvario.Display("Percents for CR2032", "Procenta pro CR2032")]
					CR2032 = 2,
				}

			}

			/// <summary>
			/// Bit flags for the optional EyeSensor channels; ALL is TEMP | HUMID.
			/// </summary>
			[Flags]
			public enum AINS : byte
			{
				[Display("None", "Žádné")] NONE = 0,
				[Display("Temperature", "Teplota")] TEMP = 1,
				[Display("Humidity", "Vlhkost")] HUMID = 2,
				[Display("All", "Všechny")] ALL = 3,
			}
		}

		[Display("BLE Multi Sensor")]
		public partial class BleMultiSense  : Device
		{
			/// <summary>
			/// Program references with the same name-pairing scheme as EyeSensor.
			/// </summary>
			protected Ref<Program> beat;
			protected Ref<Program> motion;
			protected Ref<Program> close;
			protected Ref<Program> open;
			/// <summary>
			/// Offset of the next BleMultiSense in its chain; it is 0 for the last one.
			/// </summary>
			protected internal ushort nxoff;
			protected MAC mac;
			protected readonly EyeSensor.BattAnalog batt;
			protected readonly Analog humid;
			protected readonly Analog temp;
			protected readonly Analog temp2;
			protected readonly Analog press;
			protected readonly Analog rpm;
			protected readonly Analog mag;
			protected readonly Analog accX;
			protected readonly Analog accY;
			protected readonly Analog accZ;
			
			protected override string acronym => "bms";
			/// <summary>
			/// Default channel set; Temp2, Rpm and the three acceleration axes start disabled.
			/// </summary>
			protected AINS ains = AINS.Batt | AINS.Humid | AINS.Temp1 | AINS.Press | AINS.Mag;
			
			public BleMultiSense()
			{
				minver = 615;
				beat = new Ref<Program>(this, "Beat");
				motion = new Ref<Program>(this, "Motion");
				close = new Ref<Program>(this, "Close");
				open = new Ref<Program>(this, "Open");
				batt = new EyeSensor.BattAnalog(this);
				humid = new Analog(this) { to = 100, prec = 0 };
				temp = new Analog(this) { from = -128, to = 128, prec = 1 };
				temp2 = new Analog(this) { from = -128, to = 128, prec = 1 };
				press = new Analog(this) { to = 2000, prec = 2 };
				rpm = new Analog(this) { to = 65535 };
				mag = new Analog(this) { to = 8.661f, prec = 3 };
				accX = new Analog(this) { from = -2, to = 2, prec = 2 };
				accY = new Analog(this) { from = -2, to = 2, prec = 2 };
				accZ = new Analog(this) { from = -2, to = 2, prec = 2 };
			}

			[XmlA("mac"), Display("MAC"), Default(typeof(MAC), "00:00:00:00:00:00")]
			public MAC MAC { get => mac; set => Set("MAC", ref mac, value); }

			[XmlNo, Default(null), Display("Signal accepted", "Přijetí signálu")]
			public Program Beat { get => (Program)beat; set => beat.Set(value); }
			[XmlA("beat"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public string BeatName { get => beat.Name; set => beat.Name = value; }

			[XmlNo, Default(null), Display("Motion detected", "Detekce pohybu")]
			public Program Motion { get => (Program)motion; set => motion.Set(value); }
			[XmlA("motion"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public string MotionName { get => motion.Name; set => motion.Name = value; }

			[XmlNo, Default(null), Display("Contact open", "Rozpojení kontaktu")]
			public Program Open { get => (Program)open; set => open.Set(value); }
			[XmlA("open"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public string OpenName { get => open.Name; set => open.Name = value; }

			[XmlNo, Default(null), Display("Contact close", "Spojení kontaktu")]
			public Program Close { get => (Program)close; set => close.Set(value); }
			[XmlA("close"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public string CloseName { get => close.Name; set => close.Name = value; }

			/// <summary>
			/// Changing the set on an attached device resets the root's global analog list and this
			/// node, so the enumerated channels and the displayed properties are rebuilt.
			/// </summary>
			[XmlA("ains"), Display("Analog values", "Analogové hodnoty"), Grid(Ex = true, Refresh="!")]
			public AINS Ains
			{
				get => ains;
				set { if (Set(ref ains, value) && root != null) { root.ains.global.Reset(); ResetNode(); } }
			}

			/// <summary>
			/// Same as EyeSensor: every channel is visible to enumeration during base disposal,
			/// then the saved set is restored.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				var _ = ains;
				ains = AINS.All;
				base.Dispose(disposing);
				ains = _;
			}

			/// <summary>
			/// Keeps every descriptor except the last ten, then appends the enabled analogs. This
			/// assumes the last ten descriptors are the analog properties in the order the flags
			/// are checked. Example: with 25 descriptors the list keeps 15, n is 15 and props[15]
			/// must be Batt.
			/// </summary>
			protected internal override PropertyDescriptorCollection GetProperties()
			{
				if (ains == AINS.All) return base.GetProperties();
				var props = Solvario.PropsAttribute.GetDescs(GetType(), null);
				var list = new FireList<PropertyDescriptor>(props, 0, props.Length - 10);
				var n = list.Count;
				if ((ains & AINS.Batt) != 0) list.Add(props[n]);
				if ((ains & AINS.Humid) != 0) list.Add(props[n + 1]);
				if ((ains & AINS.Temp1) != 0) list.Add(props[n + 2]);
				if ((ains & AINS.Temp2) != 0) list.Add(props[n + 3]);
				if ((ains & AINS.Press) != 0) list.Add(props[n + 4]);
				if ((ains & AINS.Rpm) != 0) list.Add(props[n + 5]);
				if ((ains & AINS.Mag) != 0) list.Add(props[n + 6]);
				if ((ains & AINS.AccX) != 0) list.Add(props[n + 7]);
				if ((ains & AINS.AccY) != 0) list.Add(props[n + 8]);
				if ((ains & AINS.AccZ) != 0) list.Add(props[n + 9]);
				return new PropertyDescriptorCollection(list.ToArray());
			}

			[XmlE("batt"), Display("Battery", "Baterie"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public EyeSensor.BattAnalog Batt => batt;
			/// <summary>
			/// Follows the component-model ShouldSerialize naming convention, so disabled channels
			/// are left out when serializing; each channel below repeats it.
			/// </summary>
			bool ShouldSerializeBatt() => (ains & AINS.Batt) != 0;

			[XmlE("humid"), Display("Humidity [%]", "Vlhkost [%]"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public Analog Humid => humid;
			bool ShouldSerializeHumid() => (ains & AINS.Humid) != 0;

			[XmlE("temp"), Display("Temperature #1 [°C]", "Teplota #1 [°C]"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public Analog Temp => temp;
			bool ShouldSerializeTemp() => (ains & AINS.Temp1) != 0;

			[XmlE("temp2"), Display("Temperature #2 [°C]", "Teplota #2 [°C]"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public Analog Temp2 => temp2;
			bool ShouldSerializeTemp2() => (ains & AINS.Temp2) != 0;

			[XmlE("press"), Display("Pressure [hPa]", "Tlak [hPa]"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public Analog Press => press;
			bool ShouldSerializePress() => (ains & AINS.Press) != 0;

			[XmlE("rpm"), Display("Revolutions [/min]", "Otáček [/min]"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public Analog Rpm => rpm;
			bool ShouldSerializeRpm() => (ains & AINS.Rpm) != 0;

			[XmlE("mag"), Display("Magnetism [mT]", "Magnetismus [mT]"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public Analog Mag => mag;
			bool ShouldSerializeMag() => (ains & AINS.Mag) != 0;

			[XmlE("accX"), Display("X-Acceleration [g]", "X-Zrychlení [g]"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public Analog AccX => accX;
			bool ShouldSerializeAccX() => (ains & AINS.AccX) != 0;

			[XmlE("accY"), Display("Y-Acceleration [g]", "Y-Zrychlení [g]"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public Analog AccY => accY;
			bool ShouldSerializeAccY() => (ains & AINS.AccY) != 0;

			[XmlE("accZ"), Display("Z-Acceleration [g]", "Z-Zrychlení [g]"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public Analog AccZ => accZ;
			bool ShouldSerializeAccZ() => (ains & AINS.AccZ) != 0;

			/// <summary>
			/// Enumeration order matches the descriptor order used in GetProperties.
			/// </summary>
			public override System.Collections.Generic.IEnumerator<Analog> GetEnumerator()
			{
				if ((ains & AINS.Batt) != 0) yield return batt;
				if ((ains & AINS.Humid) != 0) yield return humid;
				if ((ains & AINS.Temp1) != 0) yield return temp;
				if ((ains & AINS.Temp2) != 0) yield return temp2;
				if ((ains & AINS.Press) != 0) yield return press;
				if ((ains & AINS.Rpm) != 0) yield return rpm;
				if ((ains & AINS.Mag) != 0) yield return mag;
				if ((ains & AINS.AccX) != 0) yield return accX;
				if ((ains & AINS.AccY) != 0) yield return accY;
				if ((ains & AINS.AccZ) != 0) yield return accZ;
			}
		}

	}
}
