/*
 * Runs the read-from-unit action of a configuration file bar and shows live unit state as text
 * grids. A read click clears the bar, disables its buttons, schedules enableRead and subscribes a
 * read handler to the current unit's Once event. Either the scheduled call or ReadFinished then
 * reaches EnableRead, which detaches the handlers and re-enables the buttons; whichever comes
 * second does nothing. GenData and CanData read the last unit in UNITS on every property get and
 * format its version, status, memory, GSM, analog, CAN and motion data as cells, using "?" for
 * missing data and "-" where the unit type lacks the feature. RefreshView re-reads each row and
 * repaints the grid.
 */
using System;
using System.Drawing;
using System.Text;
using System.IO;
using System.Windows.Forms;
using Solvario;
using static Solvario.Notifying;

#pragma warning disable 0162, 0219

public partial class QuateRix : FireForm, ILangAware, IMessageFilter {

#region def class cfg_base
private abstract partial class CfgBar<T> : Solvario.FileBar where T : WithDirtyFlag {

	#region img bar load_write_img
	/// <summary>
	/// Static, so the icons are converted to bitmaps once per closed generic type and shared by
	/// every bar of that type.
	/// </summary>
	internal static Image UploadImg = Level.Images.Upload.ToBitmap();
	internal static Image DownloadImg = Level.Images.Download.ToBitmap();
	#endregion

	#region bars Read

	#region CLEAR
	/// <summary>
	/// Each guard returns before anything is cleared. Editor changes are committed first; after
	/// that the read needs a connection, a current unit whose open is 0, a passing CheckSaved and a
	/// passing PrepareRead.
	/// </summary>
	internal void OnReadClick(object sender, EventArgs e) {
		IDE.AcceptEditor();
		if(!CONNECTED) return;
		Unit unit = UNITS.Current;
		if(unit == null || unit.open != 0) return;
		if(!CheckSaved()) return;
		if(!PrepareRead(sender, e)) return;
		Clear();
		SetPath("");
		NotDirty();
		// Read and Write stay disabled until EnableRead runs, so a second read cannot start while
		// one is pending.
		btNew.Enabled = true;
		btRead.Enabled = false;
		btWrite.Enabled = false;
		// this is passed as the owner so that EnableRead can cancel the scheduled call through
		// Remove(this) if the read finishes first.
		Scheduler.It.Schedule(10, enableRead, this);
		// EnableRead removes this handler with -=, which only works if GetReadHandler returns an
		// equal delegate for the same unit each time.
		unit.Once += GetReadHandler(unit);
		}
	#endregion

	#region READS

	/// <summary>
	/// Reached both from the scheduler and from ReadFinished. The btRead check turns the later of
	/// the two calls into a no-op. A non-scheduler caller cancels the pending scheduled call.
	/// Either way the read handlers are detached from every unit, the current tree node is
	/// reselected, and the buttons return only while connected.
	/// </summary>
	internal virtual void EnableRead(object s, object a) {
		if(btRead.Enabled) return;
		if(s!=Scheduler.It) Scheduler.It.Remove(this);
		else foreach(var e in UNITS.Values) {
			e.Once -= GetReadHandler(e);
			}
		foreach(var e in UNITS.Values) {
			e.Once -= GetReadHandler(e);
			}
		QuateRix.TreeBase.CUR.doselect(true);
		btWrite.Enabled = btRead.Enabled = CONNECTED;
		}

	/// <summary>
	/// The unit is forwarded as the sender, so EnableRead takes the non-scheduler branch and
	/// cancels the pending scheduled call.
	/// </summary>
	internal virtual void ReadFinished(object unit, Level.Packet rx) {
		EnableRead(unit, rx);
		}
	#endregion
	#endregion

	#region catch exink OnIOError
	/// <summary>
	/// Messages are in Czech or English. For open errors, a missing file shows only its name, and a
	/// missing drive or directory shows a fixed text and then the path. Every other open error, and
	/// every save error, shows the path when it is known and then the exception's long message.
	/// </summary>
	protected override void OnIOError(IOErrorArgs e) {
		string title = Lang.cz ? (e.Saving ? "QuateRix: Chyba uložení souboru" : "QuateRix: Chyba otevření souboru") : (e.Saving ? "QuateRix: File Save Error" : "QuateRix: File Open Error");
		string warn = null;
		if(!STR.IsEmptyOrNull(e.Path)) warn = (Lang.cz ? "Cesta: " : "Path: ") + e.Path;
		if(!e.Saving) {
			FileNotFoundException fnfe = e.Exception as FileNotFoundException;
			if(fnfe != null) {
				MessageBox.Show(IDE, STR.Invariant(Lang.cz ? "Soubor {0} nenalezen" : "File {0} not found", fnfe.FileName), title, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
				}
			if(e.Exception is DirectoryNotFoundException || e.Exception is DriveNotFoundException) {
				warn = (Lang.cz ? "Disk nebo některý z adresářů v cestě neexistuje" : "Drive or some directory in the path does not exist") + (warn == null ? "" : "\r\n\r\n" + warn);
				MessageBox.Show(IDE, warn, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
				}
			}
		// The blank-line separator is added only when a path line exists.
		warn = (warn == null ? "" : warn + "\r\n\r\n") + STR.GetLongMessage(e.Exception);
		MessageBox.Show(IDE, warn, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	#endregion

	#region public void btClick
	/// <summary>
	/// Triggers the buttons as if clicked, so these go through the same Click handlers as the user.
	/// </summary>
	public void PerformReadClick() {
		btRead.PerformClick();
		}

	public void PerformWriteClick() {
		btWrite.PerformClick();
		}
	#endregion
	}
#endregion



#region def class status_view
[Display("State (Overview)", "Stav (přehled)")]
public partial class GenData : IStateView {

	#region refresh
	/// <summary>
	/// reason is ignored: every row under PROPS.Root re-reads its value, then the grid is
	/// invalidated so it repaints.
	/// </summary>
	public void RefreshView(StateViewRefresh reason) {
		foreach(Solvario.Grid.Row row in PROPS.Root) {
			row.RefreshValue();
			}
		PROPS.Invalidate();
		}
	#endregion

	/// <summary>
	/// Every property reads through this getter, so the view always shows the last unit in UNITS.
	/// </summary>
	private QuateRix.Unit unit { get { return UNITS.Last; } }
	private Level.Versions ver { get { return unit?.ver; } }
	private bool nover { get { return unit?.ver == null; } }
	private Level.Status sta { get { return unit.sta; } }
	private bool nosta { get { return unit?.sta == null; } }

	#region DEVICE ID
	[Display("Serial Number (Device ID)", "Výrobní číslo")]
	public string DevID {
		get {
			if(unit != null) {
				// D8 zero-pads the ID: 1234 gives "00001234". The text after the tab is added only
				// while disconnected.
				return Lang.lfmt(CONNECTED ? "{0:D8}" : Lang.Cz ? "{0:D8}\tspojení již není navázáno" : "{0:D8}\tthis unit is no longer connected", ((Level.Receiver)unit).DeviceId);
				}
			return "?";
			}
		}
	#endregion

	#region CONFIGURATION
	[Display("Configuration", "Konfigurace")]
	public string Config {
		get {
			// Bit 16 of warn selects a prefix and bit 32 picks which one: warn 48 gives "WRITE! ",
			// warn 16 gives "DISABLED! ", and warn 0 gives no prefix.
			return (nosta ? "" : (sta.warn & 16) == 0 ? "" : (sta.warn & 32) == 0 ? Lang.Cz ? "VYŘAZENA! " : "DISABLED! " : Lang.Cz ? "ZÁPIS! " : "WRITE! ")
				+ (unit?.text1 ?? "?");
			}
		}
	#endregion

	#region Firmware
	[Display("Firmware")]
	public string Firmware {
		get {
			Level.Versions ver = unit?.ver;
			if(ver == null || !ver.v21) return "?";
			// sb is shared by the getters, so each one empties it before use.
			sb.Length = 0;
			sb.Append(ver.FirmVerStr());
			// The minor part is two digits: boot 1.5 shows "BOOT: 1.05".
			if(ver.bootmajor != 0 || ver.bootminor != 0) {
				sb.AppendFormat("\tBOOT: {0:D}.{1:D2}", ver.bootmajor, ver.bootminor);
				}
			Level.Status.SystemBlock sys = unit?.sta?.sys;
			if(sys != null) {
				if(sys.twdMajor != 0 || sys.twdMinor != 0) {
					// When the major part is 0, only the minor number is printed.
					if(sys.twdMajor == 0) sb.AppendFormat("; TWD: {0:D}", sys.twdMinor);
					else sb.AppendFormat("; TWD: {0:D}.{1:D2}", sys.twdMajor, sys.twdMinor);
					}
				// Skipped when extVersion is -1. Only the low 7 bits are printed. For board 1, a
				// negative extVersion or bit 8 of unit.defects adds "(err?)".
				if(sys.extBoard != 0 && sys.extVersion != -1) {
					switch(sys.extBoard) {
						case 1: sb.AppendFormat(sys.extVersion < 0 || ((int)unit.defects & 8) != 0 ? "; NRF: {0:D} (err?)" : "; NRF: {0:D}", sta.sys.extVersion & 127); break;
						case 2: sb.AppendFormat("; BLE: {0:D}", sta.sys.extVersion & 127); break;
						case 3: sb.AppendFormat("; BLE: {0:D}.{1:D}.{2:D}", sta.sys.extVersion & 127, sta.sys.extMinor, sta.sys.extBuild); break;
						}
					}
				if(sys.accChip == 6) sb.Append("; ADXL355");
				}
			return sb.ToString();
			}
		}
	#endregion

	#region Hardware
	[Display("Hardware")]
	public string Hardware {
		get {
			Level.Versions ver = unit?.ver;
			if(ver == null || !ver.v21) return "?";
			sb.Length = 0;
			ver.FormatProductType(sb);
			// hw 12.3 prints "0012.03".
			sb.AppendFormat("\t{0:D4}.{1:D2}", ver.hwmajor, ver.hwminor);
			Level.Status.SystemBlock sys =  sta?.sys;
			if(sys != null) {
				// The three flag words are shown in hex only when at least one of them is nonzero.
				if(sys.hwFlags1 != 0 || sys.hwFlags2 != 0 || sys.hwFlags3 != 0) {
					sb.AppendFormat(" [{0:X2}:{1:X4}:{2:X4}]", sys.hwFlags1, sys.hwFlags2, sys.hwFlags3);
					}
				}
			// A text GPS firmware string takes precedence over the packed version numbers below.
			if(sta?.gpsFwStr != null) {
				sb.AppendFormat(";  GPS: {0}", sta.gpsFwStr);
				}
			else if(ver.gpsHw != 0) {
				// Each packed GPS value holds the major part in the high byte and the minor part
				// in the low byte: 0x0203 prints "2.03".
				sb.AppendFormat(";  GPS: {0:D}.{1:D2}/{2:D}.{3:D2}", ver.gpsSw>>8, ver.gpsSw&255, ver.gpsHw>>8, ver.gpsHw&255);
				if(ver.gpsEx != 0) {
					sb.AppendFormat("/{0:D}.{1:D2}", ver.gpsEx>>8, ver.gpsEx&255);
					}
				}
			return sb.ToString();
			}
		}
	#endregion

	#region GSM Module
	[Display("GSM Module", "GSM Modul")]
	public string GsmModule {
		get {
			Level.GetGsm gsm = unit?.gsm;
			if(gsm != null) return Lang.Lfmt("{0}\t{1} {2}", gsm.gmm, gsm.gmr, gsm.gmi);
			return "?";
			}
		}
	#endregion

	#region MEMORY
	[Display("Report Span", "Zaplnění reportu")]
	public string Memory {
		get {
			Level.MemoryState mem = unit?.mem;
			if(mem == null) return "?";
			sb.Length = 0;
			// av is the buffer span. A zero span skips the percentage to avoid dividing by zero.
			// Integer math: report 2048 with av 8192 gives "2048B ~ 25%".
			var av = mem.buf.end - mem.buf.begin;
			if(av==0) sb.AppendFormat("{0:D}B", mem.report);
			else sb.AppendFormat("{0:D}B ~ {1:D}%", mem.report, mem.report*100/av);
			sb.AppendFormat(Lang.Cz ? "\tDostupná paměť: {0:D}B" : "\tAvailable Memory: {0:D}", av);
			sb.AppendFormat(Lang.Cz ? ";  Konfigurace: {0:D}" : ";  Configuration: {0:D}", mem.cfg);
			Level.Status sta = unit.sta;
			if(sta != null) {
				// 112 is 64|32|16. Write in progress (32) is reported instead of "disabled" (16)
				// when both bits are set.
				if((sta.warn & 112) != 0) {
					if((sta.warn & 64) != 0) sb.Append("; ").Append(Lang.Cz ? "Nízké napětí" : "Low power");
					if((sta.warn & 32) != 0) sb.Append("; ").Append(Lang.Cz ? "Probíhá zápis" : "Write in progress");
					else if((sta.warn & 16) != 0) sb.Append("; ").Append(Lang.Cz ? "Konfigurace vyřazena" : "Configuration disabled");
					}
				// The four counters appear as a+b/c+d only when at least one of them is positive.
				if(sta.eep_rerr > 0 || sta.eep_werr > 0 || sta.eep_rfer > 0 || sta.eep_wfer > 0) {
					sb.Append(";  ").Append(Lang.Cz ? "Chyby" : "Errors"); sb.AppendFormat(": {0:D}+{1:D}/{2:D}+{3:D}", sta.eep_rerr, sta.eep_werr, sta.eep_rfer, sta.eep_wfer);
					} 
				}
			return sb.ToString();
			}
		}
	#endregion

	#region -- col POWER --
	/// <summary>
	/// Header row that opens the power section; its value is always empty.
	/// </summary>
	[Display("Power, Sleep Modes and Basic State", "Napájení, režimy spotřeby a základní stav")]
	[Grid(Header=true)] public string _POWER { get { return ""; } }

	#region SLEEP MODE
	[Display("Sleep Mode", "Režim spotřeby")]
	public string Sleep {
		get {
			Level.Status sta = unit?.sta;
			if(sta == null) return "?";
			sb.Length = 0;
			// Bit 128 of slp wins. Otherwise both bits 32 and 64 (96) mean delayed sleep, and
			// anything else is full run.
			sb.Append((sta.slp & 128) != 0 ? Lang.Cz ? "Snížená" : "Sleeping" : (sta.slp & 96) == 96 ? Lang.Cz ? "Usínání" : "Delayed Sleep" : Lang.Cz ? "Normální" : "Full Run");
			Level.Versions ver = unit?.ver;
			// The battery state is appended only for EL22M and EL22AM units.
			if(ver == null || (ver.ptid != (PTID.EL22M) && ver.ptid != (PTID.EL22AM))) return sb.ToString();
			sb.Append(Lang.Cz ? "\tBaterie: " : "\tBattery: ");
			// pwr bit 1 clear means running from; otherwise bit 8 means charging, bit 2 means OK,
			// and neither means none.
			sb.Append((sta.pwr & 1) == 0 ? Lang.Cz ? "Běží z" : "Running From" : (sta.pwr & 8) != 0 ? Lang.Cz ? "Nabíjím" : "Charging" : (sta.pwr & 2) != 0 ? "OK" : Lang.Cz ? "Není" : "None");
			return sb.ToString();
			}
		}
	#endregion

	#region POWER
	[Display("Power", "Napájení")]
	[Grid(Odd=false)]
	public string Power {
		get {
			Level.Versions ver = unit?.ver;
			if(ver == null) return "?";
			float[] ains = unit.ains?.ains;
			if(ains == null) return "?";

			sb.Length = 0;
			// The length checks leave the text empty when there are too few inputs. EL51BT shows
			// ains[7]. EM01BTG shows a single value: ains[1] when ver.AtLeast(5,14), otherwise
			// ains[0]. Other types show ains[0] and ains[1] as the battery.
			switch((byte)ver.ptid) {
				case PTID.EL51BT: { if(ains.Length >= 8) sb.AppendFormat("{0:F2} V", ains[7]); break; }
				default: { if(ains.Length >= 2) sb.AppendFormat((byte)ver.ptid == PTID.EM01BTG ? (ver.AtLeast(5,14) ? "{1:F2} V" : "{0:F2} V") : (Lang.Cz ? "{0:F2} V\tBaterie: {1:F2} V" : "{0:F2} V\tBattery: {1:F2} V"), ains[0], ains[1]); break; }
				}
			return sb.ToString();
			}
		}
	#endregion

	#endregion
	}
#endregion

#region def class can_view
[Display("CAN BUS")]
public class CanData : IStateView {

	#region refresh
	public void RefreshView(StateViewRefresh reason) {
		foreach(Solvario.Grid.Row row in PROPS.Root) {
			row.RefreshValue();
			}
		PROPS.Invalidate();
		}
	#endregion

	private QuateRix.Unit unit { get { return UNITS.Last; } }
	private Level.CanState can { get { return unit?.can; } }
	private bool nocan { get { return unit?.can == null; } }
	private Level.Status sta { get { return unit?.sta; } }
	private bool nosta { get { return unit?.sta == null; } }
	private bool fw510 { get { return unit?.sta?.fw510 == true; } }
	private bool hasCan { get { return unit?.sta?.hasCan == true; } }
	private bool none { get { return nocan && !hasCan; } }
	/// <summary>
	/// True when there is no unit, no product type (a null ver makes the comparison true), a type
	/// flagged nonCan, or status CAN data with rate 0 and xuart outside 1..3.
	/// </summary>
	private bool nonCan { get { QuateRix.Unit unit = this.unit; return unit == null || unit.ver?.ptid.nonCan != false || (hasCan && sta.can.rate == 0 && (sta.xuart == 0 || sta.xuart > 3)); } }
	private bool nonMot { get { QuateRix.Unit unit = this.unit; return unit == null || unit.ver?.ptid.nonMot != false; } }
	private Level.MotionState msta { get { return unit?.msta; } }

	#region TACHO
	[Display("Odometer", "Tachometr")]
	public string Tacho {
		get {
			// Every CAN getter follows one pattern: "-" when nonCan, "?" when there is no data
			// source, status fields when hasCan, and CanState fields otherwise.
			if(nonCan) return "-";
			Level.CanState can = this.can;
			Level.Status sta = this.sta;
			if(can == null && sta?.hasCan != true) return "?";
			// The value is divided by 1000: 123456 shows "123.456 km".
			string s = Lang.lfmt("{0:F3} km", (double)(sta?.hasCan == true ? sta.canTacho : can.tacho) * (1.0 / 1000.0));
			switch(sta?.xuart) {
			  case 1:
				if(sta.clfw != null && sta.clfw[0] == 73) {
					if(sta.clex == null) return Lang.lfmt("{0}\tFormula CAN-Logistic: {1}.{2}.{3:D2}.{4}/{5}", s, sta.clfw[1] >> 4, sta.clfw[1] & 15, sta.clfw[2], sta.clfw[3] & 0x1F, sta.clfw[3] >> 5);
					// The six clex bytes are appended in hex.
					return Lang.lfmt("{0}\tFormula CAN-Logistic: {1}.{2}.{3:D2}.{4}/{5} [{6:X2}{7:X2}{8:X2}{9:X2} {10:X2}{11:X2}]", s, sta.clfw[1] >> 4, sta.clfw[1] & 15, sta.clfw[2], sta.clfw[3] & 0x1F, sta.clfw[3] >> 5, sta.clex[0], sta.clex[1], sta.clex[2], sta.clex[3], sta.clex[4], sta.clex[5]);
					}
				if(sta.trfw != null && sta.trfw[0] == 75) {
					// Reached only when the CAN-Logistic check fails; when both are present, Speed
					// shows this text instead.
					if(sta.trhw == null || sta.trtm == null) return Lang.lfmt("{0}\tFormula TachoReader: {1}.{2}.{3:D2}.{4}/{5}", s, sta.trfw[1] >> 4, sta.trfw[1] & 15, sta.trfw[2], sta.trfw[3] & 0x1F, sta.trfw[3] >> 5);
					return Lang.lfmt("{0}\tFormula TachoReader: {1}.{2}.{3:D2}.{4}/{5} HW {6}.{7}#{8}/{9} {10}", s, sta.trfw[1] >> 4, sta.trfw[1] & 15, sta.trfw[2], sta.trfw[3] & 0x1F, sta.trfw[3] >> 5, sta.trhw[0] >> 4, sta.trhw[0] & 15, sta.trhw.getu(1), sta.trtm[0], ARR.str(sta.trtm, 1).Trim());
					}
				break;
			  case 2:
				// Appended only when the firmware number is nonzero: type in 4 digits, firmware in
				// 6.
				if(sta.tlvCanFwVer != 0) return Lang.lfmt("{0}\tTeltonika LVCAN: {1:D4}, {2:D6}", s, sta.tlvCanType, sta.tlvCanFwVer);
				break;
			  case 3://[UL203]
				if(!string.IsNullOrEmpty(sta.ul203)) return Lang.lfmt("{0}\tUL203: {1}", s, sta.ul203);
				break;
			  }
			return s;
			}
		}
	#endregion

	#region Speed
	[Display("Speed", "Rychlost")]
	public string Speed {
		get {
			if(nonCan) return "-";
			if(none) return "?";
			// The value is divided by 256: 25600 shows "100.0 km/h".
			string s = Lang.lfmt("{0:F1} km/h", (double)(hasCan ? sta.speed : can.speed) * (1.0 / 256.0));
			// Tacho already showed CAN-Logistic, so the TachoReader details go in this row.
			if(sta?.xuart == 1 && sta.clfw != null && sta.clfw[0] == 73 && sta.trfw != null && sta.trfw[0] == 75) {
				if(sta.trhw == null || sta.trtm == null) return Lang.lfmt("{0}\tFormula TachoReader: {1}.{2}.{3:D2}.{4}/{5}", s, sta.trfw[1] >> 4, sta.trfw[1] & 15, sta.trfw[2], sta.trfw[3] & 0x1F, sta.trfw[3] >> 5);
				return Lang.lfmt("{0}\tFormula TachoReader: {1}.{2}.{3:D2}.{4}/{5} HW {6}.{7}#{8}/{9} {10}", s, sta.trfw[1] >> 4, sta.trfw[1] & 15, sta.trfw[2], sta.trfw[3] & 0x1F, sta.trfw[3] >> 5, sta.trhw[0] >> 4, sta.trhw[0] & 15, sta.trhw.getu(1), sta.trtm[0], ARR.str(sta.trtm, 1).Trim());
				}
			return s;
			}
		}
	#endregion

	#region Engine
	[Display("Revolutions", "Otáčky")]
	[Grid(Odd = false)]
	public string Engine {
		get {
			if(nonCan) return "-";
			if(none) return "?";
			ushort v = hasCan ? sta.erpm : can.erpm;
			// 0xFFFF means no reading and shows "-". Otherwise the value is divided by 8: 12000
			// shows "1500/min".
			return v != ushort.MaxValue ? Lang.lfmt("{0:F0}/min", FireMath.xmul(v, 1.0/8)) : "-";
			}
		}
	#endregion

	#region Fuel consumed
	[Display("Fuel Consumed", "Spotřebováno paliva")]
	public string Consumed {
		get {
			if(nonCan) return "-";
			return none ? "?" : Lang.lfmt("{0:F3} L", (double)(hasCan ? sta.fuelc : can.fuelc) * 0.001);
			}
		}
	#endregion

	#region Tank
	[Display("Fuel Tank", "Nádrž")]
	[Grid(Odd=false)]
	public string Tank {
		get {
			if(nonCan) return "-";
			if(none) return "?";
			// fuell × 0.4 gives the percentage, and the raw value gives litres: 200 shows "80.0% /
			// 200L ". The jdf and jde modes show litres only. On the CanState path this needs
			// fw506.
			if(hasCan) return Lang.lfmt(sta.can.mode == (byte)Level.C7.CM.MOD_jdf || sta.can.mode == (byte)Level.C7.CM.MOD_jde ? "{1:D}L" : "{0:F1}% / {1:D}L ", sta.fuell * 0.4, sta.fuell);
			Level.CanState can = this.can;
			return Lang.lfmt(can.fw506 && (can.cfg.mode == (byte)Level.C7.CM.MOD_jdf || can.cfg.mode == (byte)Level.C7.CM.MOD_jde) ? "{1:D}L" : "{0:F1}% / {1:D}L ", can.fuell * 0.4, can.fuell);
			}
		}
	#endregion

	#region Economy
	[Display("Fuel Economy", "Aktuální spotřeba")]
	[Grid(Odd=false)]
	public string Economy {
		get {
			if(nonCan) return "-";
			// frate/20 gives L/h and fecon/512 gives km/L. L/100km is the inverse and is 0 when
			// fecon is 0. For example, fecon 1024 gives 2.00 km/L and 50.0 L/100km.
			return none ? "?" : hasCan ? Lang.lfmt("{0:F1} L/h, {1:F2} km/L, {2:F1} L/100km", sta.frate / 20.0, sta.fecon / 512.0, sta.fecon != 0 ? 100 * 512.0 / sta.fecon : 0) : Lang.lfmt("{0:F1} L/h, {1:F2} km/L, {2:F1} L/100km", can.frate / 20.0, can.fecon/ 512.0, can.fecon != 0 ? 100*512.0 / can.fecon : 0);
			}
		}
	#endregion

	#region _OTHER
	/// <summary>
	/// Blank spacer row.
	/// </summary>
	[Display(" ")][Grid(Empty=true)]
	public string _OTHER { get { return ""; } }
	#endregion

	#region Hours
	[Display("Engine Hours", "Motohodiny")]
	public string Hours {
		get {
			if(nonCan) return "-";
			// 0.05 h per unit: 200 shows "10.00 h".
			return none ? "?" : Lang.lfmt("{0:F2} h", (double)(hasCan ? sta.hours : can.hours)*0.05);
			}
		}
	#endregion

	#region Weight
	[Display("Weight", "Váha")]
	public string Weight {
		get {
			if(nonCan) return "-";
			// 10 kg per unit.
			return none ? "?" : Lang.lfmt("{0:D} kg", (hasCan ? sta.weight : can.weight) * 10);
			}
		}
	#endregion

	#region Load
	[Display("Engine Load", "Zátěž motoru")]
	public string Load {
		get {
			if(nonCan) return "-";
			return none ? "?" : Lang.lfmt("{0:D}%", hasCan ? sta.load : can.load);
			}
		}
	#endregion

	#region GEAR
	[Display("Gear", "Převodový stupeň")]
	[Grid(Odd=false)]
	public string Gear {
		get {
			if(nonCan) return "-";
			return none ? "?" : (hasCan ? sta.gear : can.gear).ToString();
			}
		}
	#endregion

	#region Pedal
	[Display("Accel. Pedal", "Plynový pedál")]
	public string Pedal {
		get {
			if(nonCan) return "-";
			// 0.4% per unit: 250 shows "100.0%".
			return none ? "?" : Lang.lfmt("{0:F1}%", (hasCan ? sta.pedal : can.pedal) * 0.4);
			}
		}
	#endregion

	#region BRAKE
	[Display("Brake Pedal", "Brzdový pedál")]
	[Grid(Odd=false)]
	public string Brake {
		get {
			if(nonCan) return "-";
			return none ? "?" : Lang.lfmt("{0:F1}%", (hasCan ? sta.brake : can.brake)*0.4);
			}
		}
	#endregion

	#region Coolant
	[Display("Coolant", "Chladič")]
	public string Coolant {
		get {
			if(nonCan) return "-";
			// Offset by 40: 130 shows "90 °C".
			return none ? "?" : Lang.lfmt("{0:D} °C", (hasCan ? sta.ectemp : can.ectemp) - 40);
			}
		}
	#endregion

	#region _MORE
	[Display(" ")][Grid(Empty=true)]
	public string _MORE { get { return ""; } }
	#endregion

	#region DRIVER IDs
	/// <summary>
	/// A driver is shown only in modes at or above Alderio. The status path also needs a non-empty
	/// ID; the CanState path needs fw506, and gives "?" without it.
	/// </summary>
	[Display("1. Driver", "1. Řidič")]
	public string Drv1 { get { return nonCan ? "-" : (none ? "?" : hasCan ? (sta.can.mode >= (byte)Level.C7.CM.Alderio && !STR.IsEmptyOrNull(sta.drvid1) ? sta.drvid1 : "-") : can.fw506 ? (can.cfg.mode >= (byte)Level.C7.CM.Alderio ? can.drvid1 : "-") : "?"); } }

	[Display("2. Driver", "2. Řidič")]
	public string Drv2 { get { return nonCan ? "-" : (none ? "?" : hasCan ? (sta.can.mode >= (byte)Level.C7.CM.Alderio && !STR.IsEmptyOrNull(sta.drvid2) ? sta.drvid2 : "-") : can.fw506 ? (can.cfg.mode >= (byte)Level.C7.CM.Alderio ? can.drvid2 : "-") : "?"); } }
	#endregion

	#region CAN BUS MODE
	/// <summary>
	/// Rate and mode enums are converted to text, from status when hasCan, otherwise from CanState,
	/// which needs fw506.
	/// </summary>
	[Display("CAN BUS Mode", "Režim CAN BUS")]
	public string Canmode { get { return nonCan ? "-" : hasCan||this.unit?.can?.fw506==true ? Lang.lfmt("{0} {1}", FireEnum.Convert(hasCan ? (Level.C7.CS)sta.can.rate : (Level.C7.CS)can.cfg.rate), FireEnum.Convert(hasCan ? (Level.C7.CM)sta.can.mode : (Level.C7.CM)can.cfg.mode)) : "?"; } }
	#endregion

	#region _MOTION
	[Display(" ")]
	[Grid(Empty = true)]
	public string _MOTION { get { return ""; } }
	#endregion

	#region -- col MOTION --
	[Display("Motion Sensor (3D)", "Senzor pohybu (3D)")]
	[Grid(Header = true)]
	public string _MOTION_ { get { return ""; } }

	/// <summary>
	/// With fw510 the text comes from msta when present and falls back to sta.m3d; otherwise it
	/// comes from can.m3d. Without a CanState and without fw510 the result is "?".
	/// </summary>
	public string G { get { return nonMot ? "-" : nocan && !fw510 ? "?" : this.fw510 ? (msta?.GStr ?? this.sta.m3d.GStr) : this.can.m3d.GStr; } }
	public string X { get { return nonMot ? "-" : nocan && !fw510 ? "?" : fw510 ? (msta?.XStr ?? this.sta.m3d.XStr) : this.can.m3d.XStr; } }
	public string Y { get { return nonMot ? "-" : nocan && !fw510 ? "?" : fw510 ? (msta?.YStr ?? this.sta.m3d.YStr) : this.can.m3d.YStr; } }
	public string Z { get { return nonMot ? "-" : nocan && !fw510 ? "?" : fw510 ? (msta?.ZStr ?? this.sta.m3d.ZStr) : this.can.m3d.ZStr; } }

	/// <summary>
	/// The sign character is a space for 0. The scaled value is v × 0.02, followed by the raw
	/// value: -25 gives "-0.50 [-25]". The int cast before Math.Abs keeps -128 from overflowing.
	/// </summary>
	public static string Axis(sbyte v) { var sb = new StringBuilder(); sb.AppendFormat("{0}{1,4:F2} ", v >= 0 ? (v == 0 ? ' ' : '+') : '-', Math.Abs(v * 2 * 0.01)); sb.AppendFormat("[{0}{1,2:D}]", v >= 0 ? (v == 0 ? ' ' : '+') : '-', Math.Abs((int)v)); return sb.ToString(); }
	public static string AxisRealStr(double v) { return Lang.lfmt("{0}{1,4:F2}", v >= 0 ? (v == 0 ? ' ' : '+') : '-', Math.Abs(v)); }
	/// <summary>
	/// The value is two wide: 7 gives "+ 7".
	/// </summary>
	public static string AxisByteStr(sbyte v) { return Lang.lfmt("{0}{1,2:D}", v >= 0 ? (v == 0 ? ' ' : '+') : '-', Math.Abs((int)v)); }
	#endregion
	}
#endregion

}

#pragma warning restore 0162, 0219
