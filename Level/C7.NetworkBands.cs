/*
 * Exposes device configuration values as editable, serializable properties. Each property reads
 * and writes a packed field on the shared `root` (the enclosing `C7`) or on its `ext` block.
 * Scaled numbers are stored as integer counts and converted to display units. Band and scan-order
 * lists travel between space-separated text and bit masks or byte sequences. Setters go through
 * `Set`, or compare before writing and then raise `OnPropertyChanged`, so that change notification
 * happens only when the stored value actually differs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Solvario;
using STR = Solvario.STR;


namespace Level {
	public partial class C7: Solvario.Notifying.WithDirtyFlag, IMassUpdate, INamed, IDeserializationCallback, IC7 {
		public partial class SysOpts: Params {
			/// <summary>
			/// The value is stored as a count of 64-byte units. The setter rounds up and clamps the
			/// count to `ushort.MaxValue`. For example, 100 becomes (100+63)&gt;&gt;6 = 2 units,
			/// and the getter then reports 2&lt;&lt;6 = 128.
			/// </summary>
			[Display("Round in roaming [B; 0=10kB; min 64]", "Zaokrouhlení v roamingu [B; 0=10kB; min 64]"), XmlA("gprsRoamCtx"), Default(0u), Grid(Odd = false)]
			public uint GprsRoamCtx { get { return (uint)root.glRoamCtx << 6; } set { value = (value + 63) >> 6; if (value > ushort.MaxValue) value = ushort.MaxValue; Set("GprsRoamCtx", ref root.glRoamCtx, (ushort)value); } }
			#region IQ
			/// <summary>
			/// These section-marker properties carry no data and always return an empty string.
			/// Only their attributes matter; they act as dividers in the grid.
			/// </summary>
			[Display(" "), XmlNo, Default(""), ReadOnly(true), Grid(Empty = true), EditorBrowsable(EditorBrowsableState.Never)]
			public string _IQOPSEL { get { return ""; } }
			/// <summary>
			/// This toggles a single `F2` bit in the shared `root.F` word, and leaves the other
			/// flags stored there untouched.
			/// </summary>
			[Display("Smart re-registration", "Chytré přehlašování"), XmlA("iqOpSel"), Default(false), Help("Manages black-list of operators that got enough bad points and selects different operator when possible. [Since FW 4.16.]", "Udržuje seznam operátorů, kteří dostali dostatečný počet trestných bodů a vybere jiného operátora, je-li to možné. [Od FW 4.16.]"), Grid(Ex = true, Refresh = "IqOpFull")]
			public bool IqOpSel { get { return (root.F & F2.IqOpReSel) != 0; } set { Set("IqOpSel", ref root.F, (F2)(value ? root.F | F2.IqOpReSel : root.F & ~F2.IqOpReSel)); } }
			[Display("Number of bad points needed", "Počet potřebných trestných bodů"), XmlA("iqOpBadVal"), Default((byte)50), Help("Bad points are acquiered on certain GPRS/IP errors or by system command.", "Trestné body jsou získávány za různé chyby GPRS/IP a skrze systémový příkaz.")]
			public byte IqOpBadVal { get { return root.iqOpBadVal; } set { Set("IqOpBadVal", ref root.iqOpBadVal, value); } }
			[Display("Bad poinits from sys. command", "Počet bodů ze sys. příkazu"), XmlA("iqOpSysInc"), Default((byte)10), Help("Internally detected errors give one bad point, system command gives selected amount.", "Automaticky zjištěné chyby přidělují jeden bod, systémový záznam vybraný počet bodů."), Grid(Odd = false)]
			public byte IqOpSysInc { get { return root.iqOpSysInc; } set { Set("IqOpSysInc", ref root.iqOpSysInc, value); } }
			[Display("Min. delay to first point [s]", "Min. prodleva do prvního bodu [s]"), XmlA("iqOpMinRun"), Default((ushort)(30 * 10)), Help("Current operator will first be marked as suspicious (when first error is detected) and will keep zero points for selected duration of time.", "Aktuální operátor bude nejprve označen za podezřelý (při první chybě) a po vybranou dobu zůstane bez bodů.")]
			public ushort IqOpMinRun { get { return root.iqOpMinRun; } set { Set("IqOpMinRun", ref root.iqOpMinRun, value); } }
			/// <summary>
			/// The raw value is kept in tenths of a second, so the getter multiplies by 0.1. The
			/// setter passes the matching scale of 10 to `FireMath.w` along with its bounds.
			/// </summary>
			[Display("Min. delay between points [s]", "Min. prodleva mezi body [s]"), XmlA("iqOpIncTmo"), Default(1f), Format("F1"), Help("Internally detected errors cannot give more than one bad point in selected period. (System command not limited by this.)", "Automaticky zjištěné chyby nemohou přidělit více než jeden bod v daném intervalu. (Netýká se systémového příkazu.)"), Grid(Odd = false)]
			public float IqOpIncTmo { get { return root.iqOpIncTmo * 0.1f; } set { Set("IqOpIncTmo", ref root.iqOpIncTmo, FireMath.w(value, 10, 0, 6000)); } }
			[Display("Point reduction interval [s]", "Interval snižování bodů [s]"), XmlA("iqOpDearm"), Default((ushort)(15 * 60)), Help("Bad points are decremented each selected interval.", "Trestné body jsou snižovány v pravidelných intervalech."), Grid(Odd = false)]
			public ushort IqOpDearm { get { return root.iqOpDearm; } set { Set("IqOpDearm", ref root.iqOpDearm, value); } }
			[Display("Remove oldest every [min]", "Vyjmout nejstarší každých [min]"), XmlA("iqOpClean"), Default((ushort)1440), Grid(Odd = false)]
			public ushort IqOpClean { get { return root.iqOpClean; } set { Set("IqOpClean", ref root.iqOpClean, value); } }
			#endregion
			#region LTE
			[Display(" "), XmlNo, Default(""), ReadOnly(true), Grid(Empty = true), EditorBrowsable(EditorBrowsableState.Never)]
			public string _LTE { get { return ""; } }
			/// <summary>
			/// The scan order is stored as three bytes in `root.ext.netScanSeq`. The codes are 1
			/// for GSM, 2 for M1 and 3 for NB, listed in scan order. A zero first byte means the
			/// list is empty.
			/// </summary>
			[XmlA("netScan"), Default(""), Grid(Ex = true), Help("Select enabled technologies and order of scanning. Options are: GSM M1 NB. All three are enabled by default (if this setting is empty), but order is firmware-dependent.", "Vyberte povolené technologie a pořadí prohledávání. Možnosti jsou: GSM M1 NB. Všechny tři jsou standardně povoleny (když je toto pole prázdné), ale pořadí určuje firmware."), Display("Network Scan Order (BG95-M3)", "Pořadí technologií sítě (BG95-M3)"), ]
			public string NetScanSeq {
				get {
					// This reads the bytes in order and stops at the first zero, so {2,1,0}
					// renders as "M1 GSM".
					var arr = root.ext.netScanSeq;
					if (arr[0] == 0) return "";
					using (var sb = root.sbCache.Get()) {
						for (int ix = 0; ix < 3; ix++) {
							var v = arr[ix];
							if(v == 0) break;
							if (ix > 0) sb.Append(' ');
							switch (v) {
								case 1: sb.Append("GSM"); break;
								case 2: sb.Append("M1"); break;
								case 3: sb.Append("NB"); break;
								// When a byte holds a code outside 1..3, the text built so far is
								// returned as is and later bytes are ignored.
								default: return sb.ToString();
							}
						}
						return sb.ToString();
					}
				}
				set {
					// The setter writes into the shared array in place rather than replacing it.
					byte[] arr = root.ext.netScanSeq;
					// Null, empty or whitespace-only input clears all three bytes. Notification is
					// raised only if something was set before.
					if(value is null || (value = value.Trim()).Length == 0) {
						if (arr[0] != 0) { arr[0] = 0; arr[1] = 0; arr[2] = 0; OnPropertyChanged("NetScanSeq"); }
						return;
					}
					int sh = 0; int nw = 0;
					foreach(var s in STR.SplitList(value)) {
						byte tid = 0;
						// Matching is case-insensitive through `ToUpper`, and "GPRS" and "2G" are
						// accepted as aliases for GSM.
						switch(s.ToUpper()) {
							case "GSM": case "GPRS": case "2G": tid = 1; break;
							case "M1": tid = 2; break;
							case "NB": tid = 3; break;
						}
						// Parsing stops at the first unrecognized token but keeps the tokens
						// before it. If the first token is unknown, `nw` stays 0 and the result
						// matches an empty setting.
						if (tid == 0) break;
						// The first token goes into the low byte. For example, "M1 GSM" gives 2 |
						// (1<<8) = 0x0102, which is stored as {2,1,0}.
						nw |= tid << sh;
						sh += 8;
						// Only three bytes exist, so any token after the third is ignored.
						if (sh >= 24) break;
					}
					// The value is compared byte by byte against the packed result, so an
					// unchanged setting raises no event.
					if(arr[0] != (byte)nw || arr[1] != (byte)(nw >> 8) || arr[2] != (byte)(nw >> 16))  {
						arr[0] = (byte)nw; arr[1] = (byte)(nw >> 8); arr[2] = (byte)(nw >> 16); OnPropertyChanged("NetScanSeq");
					}
				}
			}
			/// <summary>
			/// GSM bands are stored as a 4-bit mask in `root.ext.netGsmBands`. The bits are: 0 for
			/// 900, 1 for 1800, 2 for 850 and 3 for 1900.
			/// </summary>
			[Display("GSM Bands", "GSM bandy"), XmlA("netGsmBands"), Default(""), Help("850 900 1800 1900")]
			public string NetGsmBands {
				get {
					var val = root.ext.netGsmBands;
					// Any bit above the low four makes the whole value display as empty.
					if (val == 0 || val > 0x0f) return "";
					using (var sb = root.sbCache.Get()) {
						bool isFirst = true;
						// Output follows bit order, not the order the user typed. Setting "850
						// 900" stores 1|4 = 5, which reads back as "900 850".
						for (int i = 0; i < 4; i++) {
							if ((val & (1 << i)) != 0) {
								if (!isFirst) sb.Append(' ');
								isFirst = false;
								switch (i) {
									case 0: sb.Append("900"); break;
									case 1: sb.Append("1800"); break;
									case 2: sb.Append("850"); break;
									case 3: sb.Append("1900"); break;
								}
							}
						}
						return sb.ToString();
					}
				}
				set {
					if (value is null || (value = value.Trim()).Length == 0) {
						if (root.ext.netGsmBands != 0) { root.ext.netGsmBands = 0; OnPropertyChanged("NetGsmBands"); }
						return;
					}
					// Tokens must match exactly, and the bits are OR-ed together. Parsing stops at
					// the first unrecognized token, keeping the bands read so far.
					byte val = 0;
					foreach (var s in STR.SplitList(value)) {
						byte b = 0;
						switch (s) {
							case "900": b = 1; break;
							case "1800": b = 2; break;
							case "850": b = 4; break;
							case "1900": b = 8; break;
						}
						if (b == 0) break;
						val |= b;
					}
					if (root.ext.netGsmBands != val) { root.ext.netGsmBands = val; OnPropertyChanged("NetGsmBands"); }
				}
			}
			/// <summary>
			/// Band n is bit (n-1) of a 96-bit mask held in three `uint` words. Bands 1–32 use word
			/// 0, 33–64 use word 1 and 65–96 use word 2.
			/// </summary>
			[Display("Cat M1 Bands", "Cat M1 bandy"), XmlA("netM1Bands"), Default(""), Help("Default bands (if empty) are firmware-dependent. FW 6.14 used 2 3 4 12 20 28. Available bands: 1 2 3 4 5 8 12 13 18 19 20 25 26 27 28 66 85", "Standardně povolené bandy (je-li nastavení prázdné) se různí dle firmware. FW 6.14 má povoleno 2 3 4 12 20 28. Možné bandy: 1 2 3 4 5 8 12 13 18 19 20 25 26 27 28 66 85")]
			public string NetM1Bands {
				get {
					var val = root.ext.netM1Bands;
					if ((val[0] | val[1] | val[2]) == 0) return "";
					using (var sb = root.sbCache.Get()) {
						bool isFirst = true;
						for (int u = 0; u < 3; u++) {
							uint v = val[u];
							if (v == 0) continue;
							// Bits are scanned from low to high within each word, so bands come
							// out in ascending order.
							for (int i = 0; i < 32; i++) {
								if ((v & (1 << i)) != 0) {
									if (!isFirst) sb.Append(' ');
									isFirst = false;
									// This maps bit i of word u back to band u*32+i+1. For
									// example, band 66 is stored as word 2, bit 1, and 2*32+1+1 =
									// 66.
									sb.Invariant("{0:D}", u * 32 + i + 1);
								}
							}
						}
						return sb.ToString();
					}
				}
				set {
					var val = root.ext.netM1Bands;
					if (value is null || (value = value.Trim()).Length == 0) {
						if ((val[0] | val[1] | val[2]) != 0) { val[0] = 0; val[1] = 0; val[2] = 0; OnPropertyChanged("NetM1Bands"); }
						return;
					}
					uint v0 = 0, v1 = 0, v2 = 0;
					foreach (var s in STR.SplitList(value)) {
						// `byte.Parse` throws on non-numeric text or values above 255. The stored
						// words are written only after the loop, so an exception leaves them
						// unchanged.
						byte v = byte.Parse(s);
						// A zero token is skipped, because band numbering starts at 1.
						if (v == 0) continue;
						// Converting to a zero-based bit index: band 85 becomes index 84, which
						// lands in word 2 at bit 20.
						--v;
						if (v < 32) v0 |= 1u << v;
						else if (v < 64) v1 |= 1u << (v - 32);
						else v2 |= 1u << (v - 64);
					}
					// The new mask fully replaces the old one, and notification happens only if
					// any word changed.
					if (val[0] != v0 || val[1] != v1 || val[2] != v2) {
						val[0] = v0; val[1] = v1; val[2] = v2; OnPropertyChanged("NetM1Bands");
					}
				}
			}
			/// <summary>
			/// NB bands use the same three-word, band-minus-one bit layout and the same parsing
			/// rules as the M1 bands above, stored in `root.ext.netNBBands`.
			/// </summary>
			[Display("Cat NB Bands", "Cat NB bandy"), XmlA("netNBBands"), Default(""), Help("Default bands (if empty) are firmware-dependent. FW 6.14 used 8 20. Available bands: 1 2 3 4 5 8 12 13 18 19 20 25 28 66 71 85", "Standardně povolené bandy (je-li nastavení prázdné) se různí dle firmware. FW 6.14 má povoleno 8 20. Možné bandy: 1 2 3 4 5 8 12 13 18 19 20 25 28 66 71 85")]
			public string NetNBBands {
				get {
					var val = root.ext.netNBBands;
					if ((val[0] | val[1] | val[2]) == 0) return "";
					using (var sb = root.sbCache.Get()) {
						bool isFirst = true;
						for (int u = 0; u < 3; u++) {
							uint v = val[u];
							if (v == 0) continue;
							for (int i = 0; i < 32; i++) {
								if ((v & (1 << i)) != 0) {
									if (!isFirst) sb.Append(' ');
									isFirst = false;
									sb.Invariant("{0:D}", u * 32 + i + 1);
								}
							}
						}
						return sb.ToString();
					}
				}
				set {
					var val = root.ext.netNBBands;
					if (value is null || (value = value.Trim()).Length == 0) {
						if ((val[0] | val[1] | val[2]) != 0) { val[0] = 0; val[1] = 0; val[2] = 0; OnPropertyChanged("NetNBBands"); }
						return;
					}
					uint v0 = 0, v1 = 0, v2 = 0;
					foreach (var s in STR.SplitList(value)) {
						byte v = byte.Parse(s);
						if (v == 0) continue;
						--v;
						if (v < 32) v0 |= 1u << v;
						else if (v < 64) v1 |= 1u << (v - 32);
						else v2 |= 1u << (v - 64);
					}
					if (val[0] != v0 || val[1] != v1 || val[2] != v2) {
						val[0] = v0; val[1] = v1; val[2] = v2; OnPropertyChanged("NetNBBands");
					}
				}
			}
			#endregion
			////GR: AIN --------------------------------------------
			[Display(" "), XmlNo, Default(""), ReadOnly(true), Grid(Empty = true), EditorBrowsable(EditorBrowsableState.Never)]
			public string _ADC { get { return ""; } }
			/// <summary>
			/// This flag also decides the unit of `AdcInt`. The refresh attribute makes the grid
			/// re-read that value when the flag changes.
			/// </summary>
			[Display("Precise analog timing", "Přesnější časování analogů"), XmlA("precAin"), Default(true), Help("This options changes timing resolution of analog monitors from 1s to 0.1s.", "Toto nastavení mění rozlišení časování analogových monitorů z 1s na 0.1s."), Grid(Refresh = "AdcInt"), RefreshProperties(RefreshProperties.Repaint)]
			public bool PrecAin { get { return (root.F & F2.PrecAinMon) != 0; } set { Set("PrecAin", ref root.F, (F2)(value ? root.F | F2.PrecAinMon : root.F & ~F2.PrecAinMon)); } }
			/// <summary>
			/// The raw `root.adcInt` counts tenths of a second when `PrecAin` is on and whole
			/// seconds when it is off. Toggling `PrecAin` does not rescale the stored count, so a
			/// raw 5 shows as 0.5 s or as 5 s depending on the flag.
			/// </summary>
			[Display("Voltage measurement period [s]", "Interval měření napětí [s]"), XmlA("adcInt")]
			public float AdcInt { get { return root.adcInt * (PrecAin? 0.1f: 1f); } set { Set("AdcInt", ref root.adcInt, (ushort)FireMath.b(value, (PrecAin? 10f: 1f))); } }
			/// <summary>
			/// Following the `ShouldSerialize` naming convention, `AdcInt` counts as non-default
			/// unless the raw count equals 1.
			/// </summary>
			bool ShouldSerializeAdcInt() { return root.adcInt != 1; }
			////GR: PWR --------------------------------------------
			[Display("Low Voltage #1", "Nízké napětí #1"), XmlA("pwr1lo"), Sms("pwr1lo"), Default(8f)]
			public float Pwr1Lo { get { return root.pwr1lo * 0.01f; } set { Set("Pwr1Lo", ref root.pwr1lo, FireMath.w(value, 100f)); } }
			/// <summary>
			/// The voltage thresholds are stored in hundredths of a volt, so the getter multiplies
			/// by 0.01. A raw 1000 reads as 10 V.
			/// </summary>
			[Display("Good Voltage #1", "Dobré napětí #1"), XmlA("pwr1ok"), Sms("pwr1hi"), Default(10f), Grid(Odd = false)]
			public float Pwr1Ok { get { return root.pwr1ok * 0.01f; } set { Set("Pwr1Ok", ref root.pwr1ok, FireMath.w(value, 100f)); } }
			[Display("Low Voltage #2", "Nízké napětí #2"), XmlA("pwr2lo"), Sms("pwr2lo"), Default(8f)]
			public float Pwr2Lo { get { return root.pwr2lo * 0.01f; } set { Set("Pwr2Lo", ref root.pwr2lo, FireMath.w(value, 100f)); } }
			[Display("Good Voltage #2", "Dobré napětí #2"), XmlA("pwr2ok"), Sms("pwr2hi"), Default(10f), Grid(Odd = false)]
			public float Pwr2Ok { get { return root.pwr2ok * 0.01f; } set { Set("Pwr2Ok", ref root.pwr2ok, FireMath.w(value, 100f)); } }
			////GC-====--- Battery Charging ---====------------------
			[Display("Charging OFF in Normal Mode [0=13.8V; GC076]", "V běžném režimu nenabíjet nad [0=13,8V; GC076]"), XmlA("batOk"), Sms("batOk"), Default(0f)]
			public float BatOk { get { return root.batOk * 0.01f; } set { Set("BatOk", ref root.batOk, FireMath.w(value, 100f)); } }
			[Display("Charging ON in Normal Mode [0=12.5V; GC076]", "V běžném režimu nabíjet od [0=12,5V; GC076]"), XmlA("batChrg"), Sms("batChrg"), Default(0f), Grid(Odd = false)]
			public float BatChrg { get { return root.batChrg * 0.01f; } set { Set("BatChrg", ref root.batChrg, FireMath.w(value, 100f)); } }
			/// <summary>
			/// The sleep-mode charging thresholds live in `root.ext`, not directly on `root`, but
			/// use the same hundredths-of-a-volt scaling.
			/// </summary>
			[Display("Charging OFF in Sleep Mode [0=Same; GC076]", "Ve snížené spotřebě nenabíjet nad [0=stejně; GC076]"), XmlA("batOk2"), Default(0f)]
			public float BatOk2 { get { return root.ext.batOk2 * 0.01f; } set { Set("BatOk2", ref root.ext.batOk2, FireMath.w(value, 100f)); } }
			[Display("Charging ON in Sleep Mode [0=Never; GC076]", "Ve snížené spotřebě nabíjet od [0=nikdy; GC076]"), XmlA("batChrg2"), Default(0f), Grid(Odd = false)]
			public float BatChrg2 { get { return root.ext.batChrg2 * 0.01f; } set { Set("BatChrg2", ref root.ext.batChrg2, FireMath.w(value, 100f)); } }
			////GC-------------Battery On/Off ------------------------
			[Display("Battery ON [0=11.5V; GC076]", "Připnout při [0=11,5V; GC076]"), XmlA("batOn"), Sms("batOn"), Default(0f)]
			public float BatOn { get { return root.batOn * 0.01f; } set { Set("BatOn", ref root.batOn, FireMath.w(value, 100f)); } }
			[Display("Battery OFF [0=10.0V; GC076]", "Odepnout při [0=10,0V; GC076]"), XmlA("batOff"), Sms("batOff"), Default(0f), Grid(Odd = false)]
			public float BatOff { get { return root.batOff * 0.01f; } set { Set("BatOff", ref root.batOff, FireMath.w(value, 100f)); } }
			////GC-====--- MORE & OLD ---====-----------------------
			[Display(" "), XmlNo, Default(""), ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), Grid(Empty = true)]
			public string _MORE_AND_OLD { get { return ""; } }
			////GR------------- BeOnRoad -------------------------
			[Display("Be On Road"), XmlA("bor"), Default(false)]
			public bool BeOnRoad { get { return (root.F & F2.BeOnRoad) != 0; } set { Set("BeOnRoad", ref root.F, (F2)(value ? root.F | F2.BeOnRoad : root.F & ~F2.BeOnRoad)); } }
			[Display(" "), XmlNo, Default(""), ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), Grid(Empty = true)]
			public string _DIVIDER { get { return ""; } }
		}
		[Display("Other Parameters", "Další parametry"), Props(".")]
		public partial class ExParams : Params, IClearable {
			/// <summary>
			/// `Clear` runs in the constructor so that a new instance starts from the same defaults
			/// as a reset one.
			/// </summary>
			internal ExParams(C7 root) { this.root = root; Clear(); }

			////GR: Crd -------------------------------------------
			internal string crdCmd, crdPfx;
			internal bool crd;
			/// <summary>
			/// `Clear` resets this field to 24 * 60 = 1440.
			/// </summary>
			internal ushort crdInt;
			internal float crdLow;

			////GR: Maximum ---------------------------------------
			internal ushort maxDop, maxAcc;
			internal byte minFix, minSat;
			/// <summary>
			/// `Clear` resets both volume fields to 255.
			/// </summary>
			internal byte volumeIn, volumeOut;

			////GR: Dallas ---------------------------------------
			internal DallasMode dlsm;
			/// <summary>
			/// Only the crd and volume fields are reset here. Everything else is left to
			/// `base.Clear()`, which runs last.
			/// </summary>
			public override void Clear() {
				crdCmd = crdPfx = ""; crd = false;
				crdInt = 24 * 60; crdLow = 0;
				volumeIn = volumeOut = 255;
				base.Clear();
			}
			////GR------------- FIX: ShortTime ------------------------
			[Display("Short time format (4B) in records", "Kratší formát času (4B) v záznamech"), XmlA("shortTime"), Default(true), Grid(Ex = true, Advanced = true),
				Help("Recommended setting: YES. 4B-format (short) is known as P2Time and is used by most systems. 6B time format (long) is only for systems requiring compatibility with GB060. This setting must match the setting in the application.", "Doporučené nastavení: ANO. 4B-formát (kratší) je známý jako P2Time a používá jej většina systémů. 6B formát času (dlouhý) je pouze pro systémy vyžadující kompatibilitu s GB060. Toto nastavení musí být stejné v aplikaci i v jednotce.")
			]
			public bool ShortTime { get { return (root.f1 & F1.PackTime) != 0; } set { Set("ShortTime", ref root.f1, (F1)(value ? root.f1 | F1.PackTime : root.f1 & ~F1.PackTime)); } }
			/// <summary>
			/// `ShortTime`, `Map32` and `Map25` are bits in `root.f1`, of type `F1`. This is a
			/// different flag word from the `F2` word `root.F` used by the other boolean options.
			/// </summary>
			[XmlA("map32"), Sms("map32"), Display("Map Group 32 to first input", "Mapuj skupinu 32 na první vstup"), Default(false), Help("This mapping changes lowest bit of IO-byte in some records and packets. Does not alter first input behaviour.", "Toto mapování mění nejnižší bit IO-bajtu některých paketů a záznamů. Nemění chování prvního vstupu.")]
			public bool Map32 { get { return (root.f1 & F1.Map32) != 0; } set { Set("Map32", ref root.f1, (F1)(value ? root.f1 | F1.Map32 : root.f1 & ~F1.Map32)); } }
			[XmlA("map25"), Sms("map25"), Display("Map Groups 25-32 to inputs byte", "Mapuj skupiny 25-32 na bajt vstupů"), Default(false), Grid(Odd = false), Help("This mapping changes IO-byte in some records and packets. Does not alter inputs behaviour.", "Toto mapování mění IO-bajt některých paketů a záznamů. Nemění chování vstupů.")]
			public bool Map25 { get { return (root.f1 & F1.Map25) != 0; } set { Set("Map25", ref root.f1, (F1)(value ? root.f1 | F1.Map25 : root.f1 & ~F1.Map25)); } }
			////GR: GC Swap -------------------------------------------------------------------------
			[XmlA("swap25"), Default(true), Display("Swap inputs 2 and 5 in GC075", "Prohodit vstupy 2 a 5 u GC075")]
			public bool Swap25 {
				get { return (root.F & F2.Swap25) != 0; }
				set {
					// The nodes are refreshed only when `Set` reports a change, and only for unit
					// type `GC7` with an existing `io` collection.
					if (Set("Swap25", ref root.F, (F2)(value ? root.F | F2.Swap25 : root.F & ~F2.Swap25)))
						if (root.utype == UT.GC7) if (root.io != null) {
								// Refreshing starts at index 1 and stops below min(7,
								// `StableCount`), so it covers at most nodes 1–6. For example, a
								// `StableCount` of 4 refreshes nodes 1, 2 and 3.
								var ma = Math.Min(7, (int)root.io.StableCount);
								for (int i = 1; i < ma; ++i) root.io[i].UpdateNode();
							}
				}
			}
			////GR: Is Hw/Serial2 *************************************************
			[Display("Prefer HW out2 over int. buzzer in VT", "Preferovat HW out2 před int. bzučákem u VT"), XmlA("vtHwOut2"), Default(false), Help("VTxxx Vehicle Tracker with UNIVERSAL configuration only. Will redirect second output to second HW output instead of internal buzzer.", "Pouze pro VTxxx Vehicle Tracker s UNIVERZÁLNÍ konfigurací.")]
			public bool VtHwOut2 { get { return (root.ext.opts & XO.HwOut2) != 0; } set { Set("VtHwOut2", ref root.ext.opts, (XO)(value ? root.ext.opts | XO.HwOut2 : root.ext.opts & ~XO.HwOut2)); } }
			/// <summary>
			/// The enum value is stored as a single byte in `root.ext.extProto`, and the getter
			/// casts it straight back.
			/// </summary>
			[XmlA("serialMode"), Display("Serial Mode (VT)", "Režim UART/RS (VT)")]
			public XP SerialMode { get { return (XP)root.ext.extProto; } set { Set("SerialMode", ref root.ext.extProto, (byte)value); } }
			[XmlA("serialRate"), Display("Serial Rate (VT)", "Rychlost UART/RS (VT)")]
			public uint SerialRate { get { return root.ext.extRate; } set { Set("SerialRate", ref root.ext.extRate, value); } }
			/// <summary>
			/// The raw byte is shown in hex through `Hex8Converter`.
			/// </summary>
			[XmlA("wiegand"), Default((byte)0), TypeConverter(typeof(Hex8Converter))]
			public byte Wiegand { get { return root.wiegand; } set { Set("Wiegand", ref root.wiegand, value); } }
			/// <summary>
			/// The logic is inverted: true means the `SF.DisWiFi` bit in `root.S` is cleared, and
			/// false sets it.
			/// </summary>
			[Display("BLE/nRF/WiFi after reset", "BLE/nRF/WiFi po resetu"), XmlA("radio"), Default(true), TypeConverter(typeof(BoolEnableDisableConverter))]
			public bool NrfElable { get { return (root.S & SF.DisWiFi) == 0; } set { Set("NrfElable", ref root.S, (SF)(value ? root.S & ~SF.DisWiFi : root.S | SF.DisWiFi)); } }
			[Display("Benevolent mode of nRF cards", "Benevolentí režim nRF karet"), XmlA("nrfLess"), Default(false), Help("Will not require counter match if enabled. Enables battery replacement outside of unit's reach.", "Nebude vyžadovat správný čítač. Dovoluje vyměnit baterii mimo dosah jednotky.")]
			public bool NrfLess { get { return (root.F & F2.NrfLess) != 0; } set { Set("NrfLess", ref root.F, (F2)(value ? root.F | F2.NrfLess : root.F & ~F2.NrfLess)); } }
		}
	}
}
