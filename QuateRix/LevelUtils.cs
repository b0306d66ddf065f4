/*
 * Gives the report view its record context menu and its toolbar behaviour. The menu can copy a
 * record's text or open its position in Google Maps. The position comes from a record's own
 * coordinates or is parsed from one of three text formats. ReportBar's handlers change shared
 * settings (LOGSTT, UISTT, REPORT) and keep the toggle buttons in step with them. They also export
 * the record buffers in DBASE as GPX or semicolon-separated text. LoadProgress draws loaded, limit
 * and total amounts against memory capacity on a power-scaled bar.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Solvario;
using GMap;
using Level;

public partial class QuateRix: FireForm, ILangAware, IMessageFilter
{
    public class ReportCtxMenu: ContextMenuStrip
    {
        public ReportCtxMenu(Level.Record rec)
        {
            this.rec = rec;
            this.SuspendLayout();
            Items.Add(Lang.Cz? "Kopíruj text do schránky": "Copy text to clipboard",
                       Level.Images.Clipboard, this.CopyText);
            // The Maps item is added only when a position can be found and passes the range check;
            // test mode checks this without opening a browser.
            if(GoGoogle(rec, true))
                Items.Add(Lang.Cz? "Zobraz pozici v Google mapách": "Show position in Google Maps",
                                     Level.Images.GoogleMaps, this.GoGoogle);
            this.ResumeLayout();
        }
 
        public void CopyText(object Object, EventArgs eventArgs)
        {
            Clipboard.SetText(rec.ToString());
        }
 
        public void GoGoogle(object Object, EventArgs eventArgs)
        {
            GoGoogle(rec);
        }

		/// <summary>
		/// Built on first use in GetLatLon and reused afterwards; ExplicitCapture keeps only the
		/// named groups.
		/// </summary>
		static Regex GpsEvtRegex;

		public static bool GoGoogle(Record record, bool test = false)
		{
			double lat, lon;
			return GetLatLon(record, out lat, out lon) && GoGoogle(lat, lon, test);
		}

		/// <summary>
		/// Records that expose a position are used directly, and an invalid position gives false.
		/// Otherwise the first coordinate match in a text record is converted to signed decimal
		/// degrees. On false, lat and lon stay NaN.
		/// </summary>
		public static bool GetLatLon(Record record, out double lat, out double lon)
		{
			lat = lon = double.NaN;
            if(record == null)
                return false;
            var pos = record as Record.IPos;
            if(pos != null){
                if(!pos.ValidPosition)
                    return false;
                lat = pos.Latitude;
                lon = pos.Longitude;
                return true;
            }
            var txt = record as Record.Text;
            if(txt == null) return false;
            string str = txt.text;
            if(str == null || str.Length == 0)
                return false;
            var re = GpsEvtRegex;
            if (re == null)
				GpsEvtRegex = re = new Regex(
					@"\b((?<gpsd>\d{1,2}\.\d{6}[NS] \d{1,3}\.\d{6}[EW])" +
					@"|(?<gps>\d\d \d\d\.\d{4} [NS] \d{2,3} \d\d\.\d{4} [EW])" +
					@"|(?<czd>[SJ] \d\d\.\d\d\.\d\d\.\d\d,[VZ] \d{3}\.\d\d\.\d\d\.\d\d))\b",
					RegexOptions.ExplicitCapture);
            Match ma = re.Match(str);
            if(!ma.Success)
                return false;
            Group gr = ma.Groups["gpsd"];
            // Decimal degrees with the hemisphere letter attached. For "49.123456N 16.654321E":
            // i=0 and j=10, so lat is Substring(0,9)="49.123456" and lon is
            // Substring(11,9)="16.654321". S or W negates the value.
            if(gr.Success){
                int i = gr.Index, l = gr.Length;
                int j = str.IndexOf(' ', i);
                lat = str.Substring(i, j-i-1).pdouble();
                if(str[j-1] == 'S') lat = -lat;
                lon = str.Substring(j+1, i+l-j-2).pdouble();
                if(str[i+l-1] == 'W') lon = -lon;
                return true;
            }
            gr = ma.Groups["gps"];
            // Degrees and decimal minutes at fixed offsets, e.g. "49 07.4074 N 016 39.2593 E"
            // gives 49+7.4074/60. The longitude degrees may have two or three digits, so j finds
            // the space after them, searching from i+15.
            if(gr.Success){
                int i = gr.Index;
                lat = str.Substring(i, 2).pdouble();
                lat += str.Substring(i+3, 7).pdouble() / 60;
                if(str[i+11] == 'S') lat = -lat;
                int j = str.IndexOf(' ', i+15);
                lon = str.Substring(i+13, j-i-13).pdouble();
                lon += str.Substring(j+1, 7).pdouble() / 60;
                if(str[j+9] == 'W') lon = -lon;
                return true;
            }
            gr = ma.Groups["czd"];
            if(gr.Success){
                int i = gr.Index;
                lat = str.Substring(i+2, 2).pdouble();
                lat += (str.Substring(i+5, 5) + str.Substring(i+11, 2)).pdouble() / 60;
                if(str[i] == 'J') lat = -lat;
                lon = str.Substring(i+16, 3).pdouble();
                lon += (str.Substring(i+20, 5) + str.Substring(i+26, 2)).pdouble() / 60;
                if(str[i+14] == 'Z') lon = -lon;
                return true;
            }
            return false;
		}

        public static bool GoGoogle(double lat, double lon, bool test = false)
        {
			// Only latitudes within ±90 and longitudes within ±160 are accepted; the URL uses
			// invariant formatting with seven decimals.
			if(lat >= -90.0 && lat <= 90.0 && lon >= -160.0 && lon <= 160.0){
				if(!test)
					Process.Start(STR.Invariant("https://www.google.com/maps?q={0:F7},{1:F7}", lat, lon));
                return true;
            }else
				return false;
        }

        readonly Record rec;
	}

public partial class ReportBar: Solvario.Strip, IStateView
{
    /// <summary>
    /// Converted once and shared by every ReportBar.
    /// </summary>
    static Bitmap UnitDataBmp = Level.Images.UnitData.ToBitmap();
    static Bitmap UnitBmp = Level.Images.Unit.ToBitmap();

    /// <summary>
    /// Each menu item's Tag holds a device id, with 0 meaning all units. Choosing 0 toggles
    /// btAllUnits. If that unchecks it while DBASE is empty, the button reads "No Unit"; otherwise
    /// it is rechecked and reads "All Units". Other ids are shown as eight digits.
    /// </summary>
    void switchUnit(object sender, EventArgs e)
    {
		var idu = (uint)((ToolStripItem)sender).Tag;
		var dbc = DBASE.Count;
		btAllUnits.Checked = idu == 0 && !btAllUnits.Checked;
		REPORT.DeviceId = idu;
		if(idu == 0){
            if(btAllUnits.Checked || dbc > 0){
			    btAllUnits.Checked = true;
			    btUnit.EnText = "All Units";
			    btUnit.CzText = "Všechny";
            }else{
			    btUnit.EnText = "No Unit";
			    btUnit.CzText = "Žádná";
            }
		}else
			btUnit.Text = idu.ToInvariantString("D8");
        REPORT.RefreshView(StateViewRefresh.UnitChange);
    }

    void fastClick(object sender, EventArgs e)
    {
        LOGSTT.Fast = btFast.Checked;
    }

    void tenClick(object sender, EventArgs e)
    {
        // The four load buttons act as a radio group: each handler sets LOGSTT.Load and checks
        // only its own button.
        LOGSTT.Load = LogStt.LOAD.Ten;
        btTen.Checked = true;
        btFifty.Checked = false;
        btTriple.Checked = false;
        btAll.Checked = false;
        RefreshView(StateViewRefresh.Generic);
    }

    void fiftyClick(object sender, EventArgs e)
    {
        LOGSTT.Load = LogStt.LOAD.Fifty;
        btTen.Checked = false;
        btFifty.Checked = true;
        btTriple.Checked = false;
        btAll.Checked = false;
        RefreshView(StateViewRefresh.Generic);
    }

    void tripleClick(object sender, EventArgs e)
    {
        LOGSTT.Load = LogStt.LOAD.Triple;
        btTen.Checked = false;
        btFifty.Checked = false;
        btTriple.Checked = true;
        btAll.Checked = false;
        RefreshView(StateViewRefresh.Generic);
    }

    void allClick(object sender, EventArgs e)
    {
        LOGSTT.Load = LogStt.LOAD.All;
        btTen.Checked = false;
        btFifty.Checked = false;
        btTriple.Checked = false;
        btAll.Checked = true;
        RefreshView(StateViewRefresh.Generic);
    }

    void foldClick(object sender, EventArgs e)
    {
        btFold.Checked = LOGSTT.Fold = !LOGSTT.Fold;
    }

    void utcClick(object sender, EventArgs e)
    {
        // The UTC button shows the opposite of ConvertTime, so it is checked when times are left
        // unconverted.
        btUTC.Checked = !(UISTT.ConvertTime = !UISTT.ConvertTime);
    }
    
    void delHereClick(object sender, EventArgs e)
    {
        // Clears only the local view; deleteClick below acts on the units.
        REPORT.Clear();
    }

    void deleteClick(object sender, EventArgs e)
    {
		// Queues dellog on each unit's Once event, skipping units marked MultiSkip and stopping
		// after the one marked MultiLast.
		if(!CONNECTED) return;
        foreach(var unit in UNITS)
            if(!unit.MultiSkip){
                unit.Once += unit.dellog;
                if(unit.MultiLast) break;
            }
    }

    void exportClick(object sender, EventArgs e)
    {
        if(dlgExport.ShowDialog() != DialogResult.OK)
			return;

        // log stays null to export every buffer in DBASE. The selection button picks the current
        // device's buffer, or else the buffer tagged on the root node above the selected tree
        // node. If no such buffer exists, nothing is written.
        ReportView.Buffer log = null;
        if(sender == btExportSel){
            var id = REPORT.DeviceId;
            if(id != 0){
                if(!DBASE.TryGetValue(id, out log))
                    return;
            }else{
                var tn = REPORT.SelectedNode;
                if(tn == null)
                    return;
                while(tn.Level > 0)
                    tn = tn.Parent;
                log = tn.Tag as ReportView.Buffer;
                if(log == null)
                    return;
            }
        }
        // The file type is chosen by extension. For an all-device GPX export, each device becomes
        // a track named by its eight-digit id.
        if(Path.GetExtension(dlgExport.FileName).EqualsOIC(".gpx")){
			Gpx root;
			if(log != null){
                // Buffers are locked while their records are read.
                lock(log)
                    root = new Gpx(log.TopRecords);
			}else{
				root = new Gpx();
                foreach(var val in DBASE.Values){
                    Gpx.Trk trk;
                    lock(val)
						trk = new Gpx.Trk(val.TopRecords);
					trk.name = val.devid.ToInvariantString("D8");
                    root.Add(trk);
                }
            }
            root.Save(dlgExport.FileName);
            return;
        }
        // Scratch buffer reused by STR.Escape for every row.
        var sb = new StringBuilder();
        using(var fs = dlgExport.OpenFile())
        using(var sw = new StreamWriter(fs)){
            sw.WriteLine("dev;type;time;data;raw");
            if(log != null)
                lock(log)
                    ex2cvs(sw, sb, log);
            else
                foreach(var val in DBASE.Values)
                    lock(val)
                        ex2cvs(sw, sb, val);
        }
    }

    /// <summary>
    /// Writes one CSV row per top record, walking the array from its last element to its first.
    /// Each row holds the device id, record type, time, and escaped data in quotes, followed by the
    /// raw bytes from hdrlen2 onward as hex.
    /// </summary>
    void ex2cvs(TextWriter wr, StringBuilder sb, ReportView.Buffer log)
    {
        var ra = log.TopRecords;
        for(int i = ra.Length; i --> 0;){
            var rec = ra[i];
            wr.Write("{0:D7};{1,3:D};{2:yyyy-MM-dd HH:mm:ss};\"{3}\";",
                     log.devid, (byte)rec.type, rec.time, STR.Escape(rec.Data, 'x', sb));
            for(int j = rec.hdrlen2; j < rec.data.Length; j++)
                wr.Write("{0:X2}", rec.data[j]);
            wr.WriteLine();
        }
    }

    public class LoadProgress: Control
    {
        public LoadProgress()
        {
            Width = 150;
            DoubleBuffered = true;
        }

        public Label Label { get; } = new Label{
            AutoSize = false,
            Width = 100,
            CzTip = "KB načteno / v jednotce / kapacita paměti",
            EnTip = "KB loaded / in unit / memory capacity"
        };

        public double Power { get; set; } = 0.5; // transformation from square root scales..

        public ToolTip ToolTip { get; } = new ToolTip();

        /// <summary>
        /// now and lim are clamped to end before scaling. Sizes are rounded to KB by adding 512 and
        /// shifting by 10, so 1535 gives 1 and 1536 gives 2. The bar is repainted when a bar
        /// position or a KB value changes. The tooltip is rebuilt then, or when the record count
        /// changes.
        /// </summary>
        public void Update(uint now, uint lim, uint end, uint max, uint count)
        {
            Now = Math.Min(now, end);
            Lim = Math.Min(lim, end);
            End = end;
            Max = max;
            int oldX1 = X1, oldX2 = X2, oldX3 = X3;
            Recalc();
            int nowKb = (int)(now +  512 >> 10);
            int limKb = (int)(lim +  512 >> 10);
            int endKb = (int)(end +  512 >> 10);
            int maxKb = (int)(max +  512 >> 10);
            bool refresh = count != Cnt;
            if(oldX1 != X1 || oldX2 != X2 || oldX3 != X3 || N1 != nowKb || N2 != limKb || N3 != endKb || N4 != maxKb){
                // The label shows the loaded, in-unit and capacity values; limKb is stored in N2
                // but not displayed.
                Label.Text = Lang.lfmt("{0} / {2} / {3}", N1 = nowKb, N2 = limKb, N3 = endKb, N4 = maxKb);
                Invalidate();
                refresh = true;
            }
            if(refresh){
                Cnt = count;
                ToolTip.SetToolTip(this, STR.Invariant(Lang.Cz?
                    "Záznamů v jednotce: {0}\r\n{1} KB načteno, {2} KB v jednotce":
                    "Number of records in unit: {0}\r\n{1} KB loaded, {2} KB in unit", count, nowKb, endKb));
            }
        }

        /// <summary>
        /// Current values; Max is the full-width reference and must be nonzero for Recalc.
        /// </summary>
        uint Now, End, Lim = 10240, Max = 524288, Cnt;
        int X1, X2, X3;

        /// <summary>
        /// Maps each value to pixels as round((value/Max)^Power × W), with W excluding the 1-pixel
        /// border. With Power 0.5, Max 524288 and Now 131072, the ratio is 0.25, its root 0.5, so
        /// X1=74 on a 150-wide control. X3 is kept at or after X1, and X2 is kept between X1 and
        /// X3.
        /// </summary>
        private void Recalc()
        {
            int W = Width - 2;
            double invMax = 1.0 / Max;
            X1 = Math.Max(0, Math.Min(W, (int)Math.Round(Math.Pow(Now * invMax, Power) * W)));
            X3 = Math.Max(X1, Math.Min(W, (int)Math.Round(Math.Pow(End * invMax, Power) * W)));
            X2 = Math.Max(X1, Math.Min(X3, (int)Math.Round(Math.Pow(Lim * invMax, Power) * W)));
        }

        /// <summary>
        /// Last KB values shown, compared in Update to avoid needless repaints.
        /// </summary>
        int N1, N2, N3, N4;

        protected override void OnSizeChanged(EventArgs eventArgs)
        {
            // Pixel positions depend on Width, so they are recomputed before the base raises the
            // event.
            Recalc();
            base.OnSizeChanged(eventArgs);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            Graphics gr = pe.Graphics;
            var cr = ClientRectangle;
            cr.Inflate(-1,-1);
            int W = cr.Width, H = cr.Height;
            // Draws a border, then fills consecutive segments: loaded (YellowGreen), up to the
            // limit (Orange), up to the unit total (LightBlue), and the rest up to capacity
            // (WhiteSmoke).
            gr.DrawRectangle(Pens.Black, 0, 0, W+1, H+1);
            if(X1 > 0) gr.FillRectangle(Brushes.YellowGreen, 1, 1, X1, H);
            if(X2 > X1) gr.FillRectangle(Brushes.Orange, 1+X1, 1, X2-X1, H);
            if(X3 > X2) gr.FillRectangle(Brushes.LightBlue, 1+X2, 1, X3-X2, H);
            if(W > X3) gr.FillRectangle(Brushes.WhiteSmoke, 1+X3, 1, W-X3, H);
        }
    }
}
}
