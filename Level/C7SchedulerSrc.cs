/*
 * Defines two timed configuration objects built on a shared base that supplies day-of-week and
 * time-reference enums: a scheduler that runs a program at set intervals, and a time switch that
 * drives an output from per-mode bit masks. Each property is exposed through attributes for the
 * editor grid, XML and SMS, and setters go through Set or OnPropertyChanged so that changes are
 * announced. Several properties share one backing byte through bit masks, so a setter must keep
 * the bits it does not own. Binary Read, Prepare and Write must agree on the same field order and
 * byte count. Program and output links are held in reference objects that serialize themselves
 * after the fixed fields.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using Solvario;

namespace Level
{
	public partial class C7
	{
		public abstract partial class SchedBase : TimeObj
		{
			[TypeConverter(typeof(FireEnum))]
			public enum DAY : byte
			{
				[Display("Monday", "Pondělí", XX = "mon")]
				Monday = 0,
				[Display("Tuesday", "Úterý", XX = "tue")]
				Tuesday = 1,
				[Display("Wednesday", "Středa", XX = "wed")]
				Wednesday = 2,
				[Display("Thursday", "Čtvrtek", XX = "thu")]
				Thursday = 3,
				[Display("Friday", "Pátek", XX = "fri")]
				Friday = 4,
				[Display("Saturday", "Sobota", XX = "sat")]
				Saturday = 5,
				[Display("Sunday", "Neděle", XX = "sun")]
				Sunday = 6,
			}

			[TypeConverter(typeof(FireEnum))]
			public enum TREF : sbyte
			{
				/// <summary>
				/// Local is the only negative value; Schedule.Read relies on its byte form having
				/// all low six bits set.
				/// </summary>
				[Display("Local Time (see System Options)", "Lokální čas (dle systémových voleb)", "local", Alt = "default")]
				Local = -1,
				[Display("Disable / Off", "Zakázat / Vypnout", "off", Alt = "no|false")]
				Off = 0,
				[Display("Winter Time / UTC", "Zimní čas / UTC", "winter", Alt = "on|enabled|yes|true")]
				Winter = 1,
				[Display("European (Last Sunady in March/October)", "Evropský (poslední neděle v březnu a říjnu)", "europe", Alt = "european")]
				Europe = 2,
				[Display("North America (Second Sunday in March, First Sunday in November)", "Severoamerický (druhá neděle v březnu, první neděle v listopadu)", "north", Alt = "northern|usa|namerica|america|american")]
				North = 3,
			}
		}

		[Display("Scheduler", "Plánovač")]
		public class Schedule : SchedBase
		{
			[TypeConverter(typeof(FireEnum))]
			public enum MODE : byte
			{
				[Display("Minutes", "Minutový", XX = "min", Alt = "minute|minutes|minuty")]
				Minute = 1,
				[Display("Hours", "Hodinový", XX = "hour", Alt = "hours|hodiny")]
				Hour = 2,
				[Display("Days", "Denní", XX = "day", Alt = "days|dny")]
				Day = 3,
				[Display("Weeks", "Týdenní", XX = "week", Alt = "weeks|týdny")]
				Week = 4,
				[Display("Months, by Day of Week", "Měsíční, dle dne v týdnu", XX = "month", Alt = "months|měsíce")]
				Months = 5,
				[Display("Months, by Day of Month", "Měsíční, dle dne v měsíci", XX = "month2", Alt = "months2")]
				Months2 = 6,
			}

			protected override string acronym => "sched";

			[Display("Time Reference", "Zdroj Času")]
			[XmlA("tref")]
			[Default(TREF.Local)]
			[Sms(".enable", "Composite Byte: Time Reference (0x0F) + RAM Only (0x80)", "Složený bajt: Zdroj Času (0x0F) + Pouze v RAM (0x80)")]
			public TREF TimeRef
			{
				get => tref;
				set => Set(nameof(TimeRef), ref tref, value);
			}

			[XmlNoWrite]
			[XmlA("enabled")]
			[Browsable(false)]
			[Default(true)]
			public bool Enabled
			{
				// Only Off counts as disabled; enabling from Off always picks Winter, not Local.
				get => tref != TREF.Off;
				set { if (Enabled != value) TimeRef = value ? TREF.Winter : TREF.Off; }
			}

			TREF tref = TREF.Local;
			bool ramOnly;
			bool noActAfterWrite;
			/// <summary>
			/// Packs mode in bits 5-7 and day in bits 0-2, so 0xA0 starts as mode 5 (Months) with
			/// day 0 (Monday).
			/// </summary>
			byte mode = 0xA0;
			byte mul = 1;
			byte hour = 0;
			byte mnt = 0;

			readonly Ref<Program> action;

			[Display("Mode", "Režim")]
			[Sms(".mode", "Composite Byte: highest three bits (0xE0) contain mode, lowest three (0x07) contain day of week", "Složený bajt: horní tři bity (0xE0) obsahují režim, dolní tři (0x07) den v týdnu")]
			[XmlA("mode")]
			[Grid(Odd = false, Refresh = nameof(Time))]
			public MODE Mode
			{
				get => (MODE)(mode >> 5);
				// Keeps the low five bits (day and the unused middle bits) and replaces the top
				// three, e.g. Week (4) on 0xA2 gives 0x82.
				set => Set(nameof(Mode), ref mode, (byte)((mode & 0x1F) | ((byte)value << 5)));
			}

			[Display("Each Nth", "Každý n-tý")]
			[XmlA("mul")]
			[Sms(".mul")]
			[Default((byte)1)]
			[Grid(Odd = false)]
			[Help("Selects how many executions to skip (N-1). For example: Nth=12 with Mode=Hours means to execute the action twice a day.", "Vybírá kolik vykonání se má přeskočit (N-1). Například: n-tý=12 v hodinovém režimu znamená vykonávat dvakrát denně.")]
			public byte Mul
			{
				get => mul;
				set => Set(nameof(Mul), ref mul, value);
			}

			[Display("RAM Only", "Pouze v RAM")]
			[XmlA("ram")]
			[Default(false)]
			public bool RamOnly
			{
				get => ramOnly;
				set => Set(nameof(RamOnly), ref ramOnly, value);
			}

			[Display("No Action After Write", "Bez akce po zápise")]
			[XmlA("wnoa")]
			[Default(false)]
			[Grid(Odd = false)]
			[Help(
				"Will not execute the action if the scheduler would trigger just after configuration write.",
				"Nespustí akci pokud jsou podmínky plánovače splněny ihned po zápise konfigurace.")]
			public bool NoActAfterWrite
			{
				get => noActAfterWrite;
				set => Set(nameof(NoActAfterWrite), ref noActAfterWrite, value);
			}

			[Display("Day", "Den")]
			[XmlA("day")]
			[Sms(".mode", InSummary = false)]
			[Default(DAY.Monday)]
			public DAY Day
			{
				get => (DAY)(mode & 0x7);
				// Masks with 0xF8 so the mode bits survive; only the low three bits take the day.
				set => Set(nameof(Day), ref mode, (byte)((mode & 0xF8) | (byte)value));
			}

			[Display("Time", "Čas")]
			[Sms(".time", "Time (HH:MM)", "Čas (HH:MM)", new[] { ".hour", "Hour", "Hodina", ".min, .minute", "Minute", "Minuta" })]
			[XmlA("time")]
			[Default("0:00")]
			[Grid(Odd = false, Refresh = nameof(ExeTime))]
			[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
			public string Time
			{
				// In Months2 mode the text leads with the day of month taken from the
				// last-execution date, e.g. "15. 7:30".
				get => Mode == MODE.Months2 ? STR.Invariant("{2}. {0}:{1:D2}", hour, mnt, ExeTime.Day) : STR.Invariant("{0}:{1:D2}", hour, mnt);
				set
				{
					// Empty input is ignored rather than resetting the time.
					if (STR.IsEmptyOrNull(value)) return;
					string[] val = value.Split(':');
					if (Mode == MODE.Months2)
					{
						// In Months2 mode a "day." prefix before the hour is split off and stored
						// in the execution date; without a dot only hour and minute are read.
						int index = val[0].IndexOf('.');
						if (index >= 0)
						{
							byte day = byte.Parse(val[0].Substring(0, index).Trim());
							val[0] = val[0].Substring(index + 1).Trim();
							if (0 < day && day < 32)
							{
								// A zero month would leave the date unusable, so it becomes
								// January; February days above 28 are clamped, while other months
								// accept up to 31.
								if (time.month == 0) time.month = 1;
								if (day > 28 && time.month == 2) day = 28;
								time.day = day;
								OnPropertyChanged(nameof(ExeTime));
							}
						}
					}
					byte h;
					// A missing or unparsable part keeps its previous value, so "8" changes only
					// the hour and "x:15" changes only the minute.
					if (val.Length < 1 || !byte.TryParse(val[0], out h)) h = hour;
					byte m;
					if (val.Length < 2 || !byte.TryParse(val[1], out m)) m = mnt;
					if (hour != h || mnt != m)
					{
						hour = h;
						mnt = m;
						OnPropertyChanged(nameof(Time));
					}
				}
			}

			[XmlNoWrite]
			[XmlA("hour")]
			[Browsable(false)]
			[Default((byte)0)]
			[Grid(Odd = false)]
			public byte Hour
			{
				get => hour;
				// Both Hour and Minute raise the Time notification, since Time is the visible
				// property built from them.
				set => Set(nameof(Time), ref hour, value);
			}

			[XmlNoWrite]
			[XmlA("minute")]
			[Browsable(false)]
			[Default((byte)0)]
			[Grid(Odd = false)]
			public byte Minute
			{
				get => mnt;
				set => Set(nameof(Time), ref mnt, value);
			}

			/// <summary>
			/// Backing store for ExeTime; it starts as day 1, month 1, year 10 so that it always
			/// converts to a valid date.
			/// </summary>
			RTC time = new RTC { day = 1, month = 1, year = 10 };

			public class ExeTimeConverter : DateTimeConverter
			{
				/// <summary>
				/// Day and month may have one or two digits, and the year four digits or a short
				/// form.
				/// </summary>
				static string[] formats = { "d.M.yyyy", "d.M.y" };

				public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
				{
					if (value is string str)
					{
						str = str.Trim();
						// A blank entry yields DateTime.MinValue instead of failing.
						if (str.Length == 0) return DateTime.MinValue;
						if (culture == null) culture = Lang.Info;
						if (DateTime.TryParseExact(str, formats, culture, DateTimeStyles.AllowWhiteSpaces, out DateTime result)) return result;
					}
					return base.ConvertFrom(context, culture, value);
				}

				public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
				{
					// Always shows two-digit day and month with a four-digit year, regardless of
					// culture.
					if (destinationType == typeof(string) && value is DateTime date) return date.ToString("dd.MM.yyyy");
					return base.ConvertTo(context, culture, value, destinationType);
				}
			}

			[Display("Previous Execution Time", "Předchozí čas spuštění")]
			[XmlA("last")]
			[Grid(Odd = false, Refresh = nameof(Time))]
			[TypeConverter(typeof(ExeTimeConverter))]
			public DateTime ExeTime
			{
				get => (DateTime)time;
				set => Set(nameof(ExeTime), ref time, (RTC)value);
			}

			public Schedule()
			{
				action = new Ref<Program>(this, nameof(Action));
			}

			[Display("Action", "Akce")]
			[Default(null), XmlNo]
			[Sms(".action")]
			public Program Action
			{
				get => (Program)action;
				set => action.Set(value);
			}

			[XmlA("action")]
			[Default("")]
			[Browsable(false)]
			public string ActionName
			{
				get => action.Name;
				set => action.Name = value;
			}

			public override void Read(Stream s)
			{
				// The name takes eight bytes and is followed by one byte that is skipped, matching
				// the nine-byte name in Write.
				Name = s.str(8);
				s.b();

				byte x = s.b();
				// The low six bits carry the time reference, bit 7 RAM only and bit 6
				// no-action-after-write. Write XORs the flags into the byte, so Local (0xFF) with
				// RAM only arrives as 0x7F; its low bits are 0x3F, and both flag bits come back
				// inverted, which the block below undoes.
				tref = (TREF)(sbyte)(x & 0x3F);
				ramOnly = (x & 0x80) != 0;
				noActAfterWrite = (x & 0x40) != 0;
				if ((sbyte)tref == 0x3F)
				{
					tref = TREF.Local;
					ramOnly = !ramOnly;
					noActAfterWrite = !noActAfterWrite;
				}

				mode = s.b();
				mul = s.b();
				hour = s.b();
				mnt = s.b();

				time.day = s.b();
				time.month = s.b();
				time.year = s.b();
				time.hour = s.b();
				time.minute = s.b();
				time.second = s.b();

				// The action reference is read last, after the fixed fields.
				action.Read(s);
			}

			public override void Prepare(ref int off) => off += 23;

			public override void Write(Stream s)
			{
				// Field order must match Read; the OID byte comes first and is not read back by
				// Read.
				s.b(OID.RTS).str(name, 9).b((byte)tref ^ (ramOnly ? 0x80 : 0) ^ (noActAfterWrite ? 0x40 : 0)).b(mode).b(mul).b(hour).b(mnt).b(time.day).b(time.month).b(time.year).b(time.hour).b(time.minute).b(time.second);
				action.Write(s);
			}

			public override string ToString()
			{
				MODE mode = Mode;
				// The RAM Only label is appended when RAM only is set or the mode is Minute or
				// Hour; Week and later modes add the day name, and an "xN" part appears only when
				// Mul exceeds 1.
				return STR.Invariant(ramOnly || mode < MODE.Day ?
					mode >= MODE.Week ?
						mul > 1 ? "{1} x{2} {3} {4:D2}:{5:D2} {6} [{0}; {7}]" : "{1} {3} {4:D2}:{5:D2} {6} [{0}; {7}]" :
						mul > 1 ? "{1} x{2} {4:D2}:{5:D2} {6} [{0}; {7}]" : "{1} {4:D2}:{5:D2} {6} [{0}; {7}]" :
					mode >= MODE.Week ?
						mul > 1 ? "{1} x{2} {3} {4:D2}:{5:D2} {6} [{0}]" : "{1} {3} {4:D2}:{5:D2} {6} [{0}]" :
						mul > 1 ? "{1} x{2} {4:D2}:{5:D2} {6} [{0}]" : "{1} {4:D2}:{5:D2} {6} [{0}]", FireEnum.Invariant(TimeRef), FireEnum.Convert(Mode), mul, FireEnum.Convert(Day), hour, mnt, ActionName, Lang.cz ? "Pouze v RAM" : "RAM Only");
			}

			protected override void SetNodeIndex() => SetNodeIndex(2);

			[XmlNo]
			[Browsable(false)]
			public override ushort MinimalVersion
				=> ramOnly ? (ushort)0x0200 :
				Mode == MODE.Months2 ? ExeTime.Day == 1 ? (ushort)0x01FB : (ushort)0x01FE : (ushort)minver;
		}

		[XmlName("tswitch")]
		[Display("Time Switch", "Časový spínač")]
		public partial class TimeSwitch : SchedBase
		{
			protected override string acronym => "tmsw";

			[Display("Output", "Výstup")]
			[RefOutput.Direct(true)]
			[Default(null), XmlNo]
			[Grid(Refresh = nameof(OutputGroup))]
			public InOut Output
			{
				get => (InOut)output;
				set => output.Set(value);
			}

			[XmlA("output")]
			[Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public string OutputName
			{
				get => output.Name;
				set => output.Name = value;
			}

			readonly RefOutput output;

			protected override void SetRoot(C7 root)
			{
				// Detach while the old root is still set and attach only once the new root is in
				// place, so the output link is always registered with the root that owns it.
				if (this.root != null) output.Detach();
				base.SetRoot(root);
				if (root != null) output.Attach();
			}

			[Display("Output To Group", "Výstup do skupiny")]
			[XmlA("outgrp")]
			[Grid(Refresh = nameof(Output), Odd = false)]
			[GroupOutputWarning]
			[Default((byte)0xFF)]
			[TypeConverter(typeof(GroupConverter))]
			public byte OutputGroup
			{
				get => output.Group;
				set => output.Group = value;
			}

			[Display("Time Reference", "Zdroj Času")]
			[XmlA("tref")]
			[Default(TREF.Local)]
			public TREF TimeRef
			{
				get => tref;
				set => Set(nameof(TimeRef), ref tref, value);
			}

			[XmlNoWrite]
			[XmlA("enabled")]
			[Browsable(false)]
			[Default(true)]
			[TypeConverter(typeof(BoolYesNoConverter))]
			public bool Enabled
			{
				get => tref != TREF.Off;
				// Unlike Schedule, enabling returns to Local rather than Winter.
				set { if (Enabled != value) TimeRef = value ? TREF.Local : TREF.Off; }
			}

			TREF tref = TREF.Local;

			MODE mode;

			[XmlA("mode")]
			[Display("Mode", "Režim")]
			public MODE Mode
			{
				get => mode;
				set
				{
					if (mode == value) return;
					// Clearing the buffer makes the next Bits read allocate a zeroed array sized
					// for the new mode, so old masks never carry over.
					bits = null;
					mode = value;
					OnPropertyChanged(nameof(Mode));
					OnPropertyChanged(nameof(Bits));
				}
			}

			[XmlE("bits")]
			[Browsable(false)]
			[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
			public string XmlBitString
			{
				get => Solvario.ByteArrayConverter.Convert(Bits);
				set => Bits = Solvario.ByteArrayConverter.Convert(value);
			}

			public partial class BitsConverter : Solvario.ByteArrayConverter
			{
				protected static TimeSwitch TimeSwitchFromContext(ITypeDescriptorContext context) => context == null ? null : context.Instance as TimeSwitch;

				/// <summary>
				/// Strings are accepted only when the edited instance is a TimeSwitch, since the
				/// mode decides how the text maps to bytes.
				/// </summary>
				public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) ? TimeSwitchFromContext(context) != null : base.CanConvertFrom(context, sourceType);
			}

			protected byte[] bits = null;

			[Display("Bits / Ranges", "Bity / Rozsahy")]
			[TypeConverter(typeof(BitsConverter))]
			[XmlNo]
			[Sms("*", "Ranges (e.g. 7:30-9:00,15:00-16:30)", "Rozsahy (např. 7:30-9:00,15:00-16:30)")]
			public byte[] Bits
			{
				get
				{
					// Allocated lazily at the size for the current mode.
					if (bits == null) bits = new byte[ByteSizeForMode(mode)];
					return bits;
				}
				set
				{
					// Passing null when the buffer is already null, or the same array, changes
					// nothing.
					if (bits == value) return;
					if (value == null)
					{
						bool changed = false;
						// Null clears the mask; if every byte is already zero no change is
						// reported and the buffer is kept.
						for (int i = 0; i < bits.Length; ++i) if (bits[i] != 0) { changed = true; break; }
						if (!changed) return;
						bits = null;
					}
					else
					{
						if (bits == null) bits = new byte[ByteSizeForMode(mode)];
						bool changed = false;
						// A shorter value counts as padded with zeros; bytes beyond the buffer
						// length are ignored, so the buffer size stays fixed by the mode.
						for (int i = 0; i < bits.Length; ++i) { if (bits[i] != (i < value.Length ? value[i] : 0)) { changed = true; break; } }
						if (!changed) return;
						ARR.copy(value, 0, bits, 0, bits.Length);
					}
					OnPropertyChanged(nameof(Bits));
				}
			}

			public static int ByteSizeForMode(MODE mode)
			{
				switch (mode)
				{
					// Sizes give 24, 48, 96 and 144 bits for the first four modes and 168 bits for
					// Week; modes not listed get an empty buffer.
					case MODE.Hour: return 3;
					case MODE.Half: return 6;
					case MODE.Fifteen: return 12;
					case MODE.Ten: return 18;
					case MODE.Week: return 3 * 7;
					case MODE.DayOfWeek: return 1;
					case MODE.DayOfMonth: return 4;
					case MODE.Date: return 48;
					case MODE.Month: return 2;
				}
				return 0;
			}

			[Display("Use Active Level", "Dle aktivní úrovně")]
			[XmlA("active")]
			[Default(true)]
			[Grid(Odd = false)]
			public bool Active
			{
				get => (flg & F.Active) != 0;
				// Bit 2 of the flag byte holds Active; Invert uses bit 3 and IniVal bits 0-1, so
				// each setter masks out only its own bits.
				set => Set(nameof(Active), ref flg, (F)(value ? (byte)flg | 0x04 : (byte)flg & 0xFB));
			}

			[Display("Invert Output", "Negovaný výstup")]
			[XmlA("invert")]
			[Default(false)]
			[Grid(Odd = false)]
			public bool Invert
			{
				get => (flg & F.Invert) != 0;
				set => Set(nameof(Invert), ref flg, (F)(value ? (byte)flg | 0x08 : (byte)flg & 0xF7));
			}

			readonly Ref<Program> ahi;
			readonly Ref<Program> alo;

			[Display("After Reset", "Po resetu")]
			[XmlA("ini")]
			[Default(Logic.I.Tri)]
			public Logic.I IniVal
			{
				get => (Logic.I)((byte)flg & 0x03);
				set => Set(nameof(IniVal), ref flg, (F)(((byte)flg & 0xFC) | (byte)value));
			}

			[Display("When On (1/Active)", "Při rozsvícení (1/aktivní)")]
			[Default(null), XmlNo]
			public Program OnHi
			{
				get => (Program)ahi;
				set => ahi.Set(value);
			}

			[XmlA("ahi")]
			[Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public string OnHiName
			{
				get => ahi.Name;
				set => ahi.Name = value;
			}

			[Display("When Off (0/Inactive)", "Při zhasnutí (0/neaktivní)")]
			[Default(null), XmlNo]
			[Grid(Odd = false)]
			public Program OnLo
			{
				get => (Program)alo;
				set => alo.Set(value);
			}

			[XmlA("alo")]
			[Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public string OnLoName
			{
				get => alo.Name;
				set => alo.Name = value;
			}

			/// <summary>
			/// Starts with IniVal as Tri and Active set, matching the declared defaults.
			/// </summary>
			F flg = F.Tri | F.Active;

			public TimeSwitch()
			{
				// minver is the version floor this object reports unless a subclass rule overrides
				// it.
				minver = 0x1F5;
				output = new RefOutput(this, nameof(Output), true);
				ahi = new Ref<Program>(this, nameof(OnHi));
				alo = new Ref<Program>(this, nameof(OnLo));
			}

			public override void Read(Stream s)
			{
				Name = s.str(8);
				s.b();
				// Read as a signed byte so Local (-1) is restored.
				tref = (TREF)(sbyte)s.b();
				mode = (MODE)s.b();
				flg = (F)s.b();
				output.Read(s);
				ahi.Read(s);
				alo.Read(s);
				// Mask bytes follow the three references and fill the whole Bits buffer, allocated
				// here if still null.
				int l = Bits.Length;
				s.ReadAll(bits, 0, l);
			}

			/// <summary>
			/// Counts 18 fixed bytes plus the mask length, so a mode change alters the offsets of
			/// everything that follows.
			/// </summary>
			public override void Prepare(ref int off) => off += 18 + Bits.Length;

			public override void Write(Stream s)
			{
				// Order matches Read, with the OID byte first and the name padded to nine bytes.
				s.b(OID.TSWITCH).str(name, 9).b((byte)tref).b(mode).b(flg);
				output.Write(s);
				ahi.Write(s);
				alo.Write(s);
				s.Write(bits);
			}

			protected override void SetNodeIndex() => SetNodeIndex(4);

			/// <summary>
			/// The output part appears only when an output is linked.
			/// </summary>
			public override string ToString() => Lang.lfmt(output.IsEmpty ? "{0}" : "{0} -> {1}", FireEnum.Convert(Mode), output);
		}
	}
}
