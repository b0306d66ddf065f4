/*
 * Models the family of devices identified by a 64-bit address within C7. The address keeps a
 * family byte in its low byte, a 48-bit body above it and a check byte in the top byte.
 * TypeFromAddress maps the family byte to a concrete device class. AddressConverter turns text
 * into that layout and back, and it checks the top byte against CRC.crc8d. IdButton, its Multi
 * variant and Thermo each pair Read/Write over a stream with Prepare, which advances a running
 * offset by the record's size.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml.Serialization;
using Solvario;
using static Solvario.Notifying;


namespace Level
{
	#region C7Dallas

	public partial class C7 : WithDirtyFlag,IDeserializationCallback,IMassUpdate,INamed,IC7
	{
		#region Dallas
		// Dallas device
		public abstract class Dallas:Device
		{
			/// <summary>
			/// Layout, per AddressConverter: bits 0-7 family, bits 8-55 address body, bits 56-63
			/// check byte; 0 means no address.
			/// </summary>
			protected UInt64 addr; // address

			#region Access
			[Display("Dallas Address","Dallas adresa"),AddressHelp]
			[XmlA("addr"),Default(0UL),Sms("*"),TypeConverter(typeof(AddressConverter))]
			public virtual UInt64 Address  {
				get => addr;
				set => Set("Address", ref addr, value);
			}
			#endregion
			#region Static

			/// <summary>
			/// Only the low byte, the family code, decides the type, e.g. 0x...28 maps to Thermo.
			/// </summary>
			public static Type TypeFromAddress(UInt64 addr) => TypeFromAddress((byte)addr);
			public static Type TypeFromAddress(byte addr)
			{
				switch (addr)
				{
					case 0x01: case 0x14: case 0x81:	return typeof(IdButton);
					case 0x20:	return typeof(QuadAnalog);
					case 0x10: case 0x28:		return typeof(Thermo);
					case 0x29:		return typeof(IoExpander);
					case 0x32:		return typeof(BatteryMonitor);
				}
				// Unlisted families yield null, so callers must handle an unknown type.
				return null;
			}
			#endregion

			// address help
			public class AddressHelpAttribute:HelpAttribute
			{
				public AddressHelpAttribute():base("Expected format is family/address*crc (where *crc can be omitted). Other accepted formats are: crc*address/family (or address/family) or address only (6-12 digits - default family code will be selected and crc computed).",
						"Očekávaný formát je family/address*crc (kde *crc může být vynecháno). Další možnosti jsou crc*address/family (nebo address/family) nebo pouze adresa (6-12 hexadecimálních cifer - family kód bude vybrán a crc dopočítáno).") {}
			}
			// address converter
			public class AddressConverter:Hex64Converter
			{
				public static UInt64 Convert(string s) {return Convert(s, CultureInfo.CurrentCulture);}
				public static UInt64 Convert(string s, byte family) {return Convert(s, CultureInfo.CurrentCulture, family);}
				/// <summary>
				/// Trace for "28/0000012345AB*7F": the slash at index 2 gives family 0x28 and
				/// leaves "0000012345AB*7F". The star at Length-3 gives crc 0x7F and leaves twelve
				/// digits. v becomes 0x28 | (0x12345AB &lt;&lt; 8), the crc goes into the top byte,
				/// and Check verifies it.
				/// </summary>
				public static UInt64 Convert(string s, CultureInfo culture, byte family = 0)
				{
					if (s == null) return 0;
					s = s.Trim();
					// Empty text or "-" yields 0, the same value that Convert(UInt64) renders as
					// an empty string, so a cleared field round-trips.
					if (s.Length == 0 || s=="-") return 0;
					UInt64 v;
					int i = s.IndexOf('/');
					bool flif = false;
					// family code with 2-digits
					if (i == 2 || i == s.Length - 3)
					{
						flif = true;
						family = byte.Parse((i == 2) ? s.Substring(0, i) : s.Substring(i + 1), NumberStyles.HexNumber, culture.NumberFormat);
						s = (i == 2) ? s.Substring(i + 1) : s.Substring(0, i);
					}
					// crc with 2-digits
					int j = s.LastIndexOf('*');
					int crc = -1;
					// As with the family, a star at index 2 puts the crc first and a star at
					// Length-3 puts it last; LastIndexOf picks the rightmost star.
					if (j == 2 || j == s.Length - 3)
					{
						crc = byte.Parse((j == 2) ? s.Substring(0, j) : s.Substring(j + 1), NumberStyles.HexNumber, culture.NumberFormat);
						s = (j == 2) ? s.Substring(j + 1) : s.Substring(0, j);
					}
					if (s.Length >= 6) {
						v = UInt64.Parse(s, NumberStyles.HexNumber, culture.NumberFormat);
						// Sixteen bare digits are taken as the full stored value, so only the crc
						// check applies.
						if (s.Length == 16 && j<0 && i<0) return Check(v); // non-ambigous crc included
						// A 6-12 digit body needs a family, either parsed from the text or
						// supplied by the caller. Shorter bodies, 13-15 digits, and 16 digits with
						// separators all fall through to the FormatException.
						if (s.Length <= 12 && (family != 0 || flif)) {
							v = family | (v << 8);
							if (family == 0 & flif) return v; // family and addr with preceding crd
							// Twelve digits shifted by 8 fill bits 8-55, leaving the top byte free
							// for the crc. A parsed crc must then pass Check, while a computed one
							// passes by construction.
							return Check(v | (((ulong)(crc >= 0 ? crc : CRC.crc8d(v,7)))<<56)); // address token only (6-12)
						}
					}
					// The message depends on whether a default family was available, because only
					// then are bare 6-12 digit addresses accepted.
					throw new FormatException(family==0? Lang.cz? "Očekáváno fam/addr*crc, crc*addr/fam nebo 16 cifer":"Expected fam/addr*crc, crc*addr/fam or 16 digits"
																					:  Lang.cz? "Očekáváno fam/addr*crc nebo crc*addr/fam či 6-12 nebo 16 cifer":"Expected fam/addr*crc or crc*addr/fam or 6-12 or 16 digits");
				}
				/// <summary>
				/// Throws ArgumentException rather than FormatException when the top byte differs
				/// from CRC.crc8d(s,7).
				/// </summary>
				public static UInt64 Check(UInt64 s)
				{
					byte btest = CRC.crc8d(s,7), bval = (byte)(s>>56);
					if (btest !=bval)
						throw new ArgumentException(Lang.lfmt(Lang.cz? "Chybné CRC, očekáváno {0:X2} místo {1:X2}": "Wrong CRC, expected {0:X2} instead of {1:X2}",btest, bval));
					return s;
				}
				public static string Convert(UInt64 s)	{ return Convert(s, CultureInfo.CurrentCulture); }
				/// <summary>
				/// Example: 0x7F0000012345AB28 formats as "28/0000012345AB*7F", the same form the
				/// parser expects first.
				/// </summary>
				public static string Convert(UInt64 val, CultureInfo culture) {
					if (val == 0) return ""; return String.Format(culture, "{0:X2}/{1:X12}*{2:X2}", (byte)val,
						((val >> 8) & 0xFFFFFFFFFFFF), (byte)(val >> 56));
				}

				/// <summary>
				/// The edited instance supplies the default family, so a bare address typed in the
				/// grid gets a family and crc. Multi is already matched by the IdButton test.
				/// QuadAnalog and other types keep 0, so bare addresses are rejected for them.
				/// </summary>
				public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
				{
					byte fam = 0;
					if (context!=null && context.Instance is Dallas) {
						if (context.Instance is IdButton || context.Instance is IdButton.Multi)
							{ fam = 0x01; }
						else if (context.Instance is Thermo)
							{ fam = 0x28; }
						else if (context.Instance is IoExpander)
							{ fam = 0x29; }
						else if (context.Instance is BatteryMonitor)
							{ fam = 0x32; }
					}
					// A non-string value becomes null, which parses to address 0.
					return Convert(value as string, culture, fam);
				}
				public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
				{
					var val = (ulong)value;
					if (destinationType == typeof(string)) return Convert(val);
					return base.ConvertTo(context, culture, value, destinationType);
				}
			}
		}
		#endregion
		#region iButton
		// iButton ID device
		[Display("iButton (ID key)", "iButton (klíčenka)")]
		public class IdButton: Dallas
		{
			/// <summary>
			/// Each of the four references has a Program-typed property (XmlNo) and a string *Name
			/// property. The *Name property carries the reference through XML, while the Program
			/// property serves the grid and SMS.
			/// </summary>
			protected Ref<Program> first;
			protected Ref<Program> second;
			protected Ref<Program> logout;
			protected Ref<Program> discon;
			protected override string acronym { get { return "btn"; } }
			public IdButton()
			{
				first = new(this,"First");
				second = new(this, "Second");
				logout = new(this, "Logout");
				discon = new(this, "Discon");
			}
			#region Access
			[Display("First-Time Connected","Prvně přiložený"),XmlNo,Sms(".first"), Default(null)]
			public Program First
			{
				get => (Program)first;
				set => first.Set(value);
			}
			[XmlA("first"), Default(""), Browsable(false)]
			public string FirstName
			{
				get => first.Name;
				set => first.Name = value;
			}
			[Display("Next-Time Connected","Znovu přiložený"),XmlNo,Sms(".second"), Default(null)]
			public Program Second
			{
				get => (Program)second;
				set => second.Set(value);
			}
			[XmlA("second"), Default(""), Browsable(false)]
			public string SecondName
			{
				get => second.Name;
				set => second.Name = value;
			}
			[Display("Logout", "Odhlášení"), XmlNo, Sms(".logout"), Default(null)]
			public Program Logout
			{
				get => (Program)logout;
				set => logout.Set(value);
			}
			[XmlA("logout"), Default(""), Browsable(false)]
			public string LogoutName
			{
				get => logout.Name;
				set => logout.Name = value;
			}
			[Display("Disonnected", "Odpojení"), XmlNo, Sms(".discon"), Default(null)]
			public Program Disconnect
			{
				get => (Program)discon;
				set => discon.Set(value);
			}
			[XmlA("discon"), Default(""), Browsable(false)]
			public string DisconnectName
			{
				get => discon.Name;
				set => discon.Name = value;
			}
			#endregion
			#region Methods

			/// <summary>
			/// A button reports no analog values, so enumeration is empty.
			/// </summary>
			public override IEnumerator<Analog> GetEnumerator()
			{
				// nothing, no analogs given
				yield break;
			}
			/// <summary>
			/// The name is read as 8 characters plus one more byte, matching the 9-byte name field
			/// that Write emits after its object-id byte.
			/// </summary>
			public override void Read(Stream s)
			{
				Name = ARR.str(s, 8); ARR.b(s);
				addr = ARR.q(s);
				first.Read(s);
				second.Read(s);
				logout.Read(s);
				discon.Read(s);
			}
		    public override void Write(Stream s)
			{
				// The ARR helpers return the stream, so this chain writes the object-id byte, the
				// 9-byte name and the 8-byte address in that order.
				ARR.q(ARR.str(ARR.b(s, (byte)OID.IBTN), name,9),addr);
				first.Write(s);
				second.Write(s);
				logout.Write(s);
				discon.Write(s);
			}
			public override void Prepare(ref int off)
			{
				// The button record has a fixed size of 26 bytes: 1 id + 9 name + 8 address = 18,
				// leaving 8 for the four program references.
				off += 26;
			}
			protected override void SetNodeIndex() { SetNodeIndex(4); }
			#endregion
			#region Multi

			// multi-iButton
			[Display("Multi-iButton"), XmlName("mbutton"), Props("Name,First,Second,Logout,Disconnect,Count"), XmlProps("Name,FirstName,SecondName,LogoutName,DisconnectName,Count,Addresses"),
			SmsCmds("*", "Comma-separated list of all addresses/ids (first 16) if capacity is not more than 8", "Seznam všech adres/id (prvních 16), oddělený čárkou, pokud však kapacita nepřevyšuje 8",
			".all", "Comma-separated list of all addresses/ids (first 16)", "Seznam všech adres/id (prvních 16), oddělený čárkou",
			".add a1\\i ,a2,...\\i0", "Add address/identifier (returns last 16)", "Přidej adresu/identifikátor (vrací posledních 16)",
			".rem, .remove, .del, .delete, .erase a1\\i ,a2,...\\i0", "Remove address/identifier (erase the matching slots; returns last 16)", "Odeber adresu/identifikátor (vymaž odpovídající pozice; vrací posledních 16)")]
			public class Multi:IdButton
			{
				/// <summary>
				/// Slot 0 always mirrors addr. The Address setter, the Addresses setter and Read
				/// each keep the two in step, and Write emits slot 0 in the address position.
				/// </summary>
				protected UInt64[] addrs;
				[NonSerialized]
				internal PropertyDescriptor[] props;
				public Multi():this(1) {}
				public Multi(int capacity)
				{
					minver = 510;
					// Capacity is at least 1 so addrs[0] always exists.
					addrs = new UInt64[Math.Max(1, capacity)];
				}
				#region Access

				[XmlA("count"), Default(1),Display("Count/Capacity"/*EN*/,"Počet/Kapacita"/*CZ*/),Grid(Refresh="!"),RefreshProperties(RefreshProperties.All)]
				public int Count
				{
					get => addrs.Length;
					set
					{
						// do not allow too many (besides backward compatibility)
						if (value > 2000) value = 2000;
						if (value <= 0) value = 1;
						if (value == addrs.Length) return;
						props = null;
						var nar = new UInt64[value];
						ARR.CopyTo(addrs, nar, 0, Math.Min(nar.Length,addrs.Length));
						addrs = nar;
						OnPropertyChanged("Count");
						root?.MarkSizeDirty(true);
					}
				}

				[Browsable(false), XmlNo, EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
				public override ulong Address
				{
					get => addr;
					set
					{
						// Slot 0 is updated only when Set reports a real change.
						if (Set("Address", ref addr, value))
							addrs[0] = addr;
					}
				}

				[XmlE("addresses"), Browsable(false), TypeConverter(typeof(Converter)),Grid(Refresh="!"),RefreshProperties(RefreshProperties.All)]
				public ulong[] Addresses
				{
					get => addrs;
					set
					{
						// A null or empty array becomes one zero slot, preserving the non-empty
						// invariant that addr = addrs[0] relies on.
						if (value == null || value.Length == 0) value = new ulong[1];
						if (Set("Addresses", ref addrs, value))
						{
							addr = addrs[0]; props = null;
							Notify(""); // could hardly be dynamic
						}
					}
				}
				/// <summary>
				/// No range check is made, so an index outside 0..Count-1 throws. The notification
				/// uses the 1-based slot number as the property name.
				/// </summary>
				public void SetAddress(int idx, ulong addr)
				{
					addrs[idx] = addr;
					Notify((idx+1).ToString());
				}
				#endregion
				#region Methods

				public override void Read(Stream s)
				{
					Name = ARR.str(s, 8); ARR.b(s); // name
					addr = ARR.q(s);
					first.Read(s);
					second.Read(s);
					logout.Read(s);
					discon.Read(s);
					// The stored word counts only the extra addresses; slot 0 comes from the
					// address field read earlier.
					addrs = new ulong[ARR.w(s)+1];
					addrs[0] = addr;
					for (int i=1; i<addrs.Length; i++)
						addrs[i] = ARR.q(s);
				}
				public override void Write(Stream s)
				{
					ARR.str(ARR.b(s,(byte)OID.MBUTTON), name, 9);
					ARR.q(s, addrs[0]);
					first.Write(s);
					second.Write(s);
					logout.Write(s);
					discon.Write(s);
					// Writes Length-1 as the extra-address count, mirroring Read, then the
					// remaining slots in order.
					ARR.w(s, addrs.Length-1);
					for (int i=1; i<addrs.Length; i++)
						ARR.q(s, addrs[i]);
				}
				public override void Prepare(ref int off)
				{
					// 28 is the button record plus a 2-byte count word, and each extra slot adds
					// 8; for example, Count 3 gives 28 + 16 = 44.
					off += 28 + 8 * (addrs.Length - 1);
				}
				#endregion

				#region Converter

				public class Converter:TypeConverter
				{
					public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
					{
						return sourceType == typeof(string);
					}
					public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
					{
						if (value == null) return null;
						string s = value as string;
						if (s == null) throw GetConvertFromException(value);
						if (s.Length == 0) return null;
						// parse to array
						var ar = STR.SplitList(s);
						// The array is sized to the larger of the entry count and the current
						// Count, so typing fewer entries keeps the capacity and zero-fills the
						// rest. Each entry defaults to family 0x01.
						var addrs = new ulong[Math.Max(ar.Length, (context?.Instance as Multi)?.Count??0)];
						for (int i=0; i<addrs.Length && i<ar.Length; i++)
							addrs[i] = AddressConverter.Convert(ar[i], culture, (byte)0x01);
						return addrs;
					}
					public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
					{
						if (destinationType != typeof(string)) throw GetConvertToException(value, destinationType);
						if (value == null) return string.Empty;
						var builder = new System.Text.StringBuilder();
						// Addresses are joined with ", ", the form the ConvertFrom list split
						// reads back.
						foreach (var addr in (ulong[])value)
							STR.add(STR.cond(builder, builder.Length>0, ", "),AddressConverter.Convert(addr,culture));
						return builder.ToString();
					}
				}
			#endregion
			}
			#endregion
		}
		#endregion
		#region Thermometer
		// Thermo
		[Display("Thermometer", "Teploměr")]
		public partial class Thermo:Dallas
		{
			protected readonly Value ain;
			protected override string acronym { get { return "therm"; } }
			public Thermo() { ain = new(this); }

			#region Access
			[XmlE("ain"), Display("Value", "Hodnota"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public Value Ain { get { return ain; } }
			#endregion

			#region Methods

			public override IEnumerator<Analog> GetEnumerator()
			{
				yield return ain;
			}
			public override void Read(Stream s)
			{
				Name = ARR.str(s, 8); ARR.b(s);
				addr = ARR.q(s);
				ain.Read(s);
			}
			public override void Write(Stream s)
			{
				// Writes the THRM_B id byte, the 9-byte name and the address; the analog value
				// follows.
				ARR.q(ARR.str(ARR.b(s,(byte)OID.THRM_B), name, 9),addr);
				ain.Write(s);
			}
			public override void Prepare(ref int off)
			{
				// 18 covers 1 id + 9 name + 8 address; the value then adds its own size.
				off += 18; ain.Prepare(ref off);
			}
			public override string ToString() { return ain.ToString(); }
			protected override void SetNodeIndex() { SetNodeIndex(3); }
			#endregion

			#region Value
			[Props("Name,Width,Precision,Bits,Add,Mul,IntMpy,..")]
			public partial class Value:Analog {
				public Value(Thermo thermo) : base(thermo)
				{
					from = -55; to = 125;
					bits = 10; prec = 1; // prec 0.1 Celsius, internal precision 10 bits
					itmo = 60000; // internal time in ms
					vtmo = 30000; // value time in ms
					flg = F.Valid|F.IntMpy|F.Stay;
					// mul is 0.0625, matching the IntMpy property's display text; IntMpy is set by
					// default in flg.
					mul = 0.0625f;
				}

				#region Access
				[Display("Bits","Bitů"),XmlA("bits"),Grid(Ex=true)]
				public B Bits {
					get { return (B)bits; }
					set { Set("Bits", ref bits, (byte)value); }
				}
				/// <summary>
				/// Changing this flag refreshes Mul in the grid.
				/// </summary>
				[Display("Internal * 0.0625", "Interní * 0.0625"), XmlA("intmpy"), Default(true), Grid(Odd=false,Refresh="Mul"), RefreshProperties(RefreshProperties.Repaint)]
				public bool IntMpy
				{
					get => (flg & F.IntMpy)!=0;
					// Only the IntMpy bit is flipped; the other bits in flg are kept.
					set => Set("IntMpy", ref flg, value ? flg | F.IntMpy : flg & ~F.IntMpy);
				}
				#endregion
			}
			#endregion
		}
		#endregion
	}
	#endregion
}
