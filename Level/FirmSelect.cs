/*
 * Lets the user pick a firmware upgrade in a dialog. At construction it scans the application
 * folder for .fw files named type-version and groups the nxlevel, tfinder, positra and canbus
 * files under each accepted version. Sensor files get their own rows, and the grid shows one row
 * per version in descending string order. Choosing a row fills Selected and enables Upgrade, while
 * "From file..." clears Selected, stores CustomPath and closes with OK. After the dialog returns,
 * GetFiles turns whichever of the two was set into a FirmFile chain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Solvario;

// ReSharper disable LocalizableElement

namespace Level
{
	public class FirmSelect : FireForm
	{
	   /// <summary>
	   /// One offered version, holding the path of each type file found for it; a null path means
	   /// that file is absent.
	   /// </summary>
	   [DebuggerDisplay("{Version}: {Info}")]
		public class Firmware
		{
			public string Version  { get; protected set; }
			public string Nxlevel  { get; protected set; }
			public string Tfinder  { get; protected set; }
			public string Positra  { get; protected set; }
			public string Canbus   { get; protected set; }
			public string Sensor   { get; protected set; }

			/// <summary>
			/// Text for the grid's second column naming the files present, for example Tfinder and
			/// Canbus set gives "tfinder, canbus". When Nxlevel is set, only nxlevel and tfinder
			/// are ever named.
			/// </summary>
			public string Info => HasNxt ? (HasMid ? "nxlevel, tfinder" : "nxlevel") : HasMid ? (HasOld ? (HasCan ? "tfinder, positra, canbus" : "tfinder, positra") : (HasCan ? "tfinder, canbus" : "tfinder")) : HasOld ? (HasCan ? "positra, canbus" : "positra") : HasCan ? "canbus" : HasSns ? "sensor" : "???";
			public bool HasNxt     => Nxlevel != null;
			public bool HasMid     => Tfinder != null;
			public bool HasOld     => Positra != null;
			public bool HasCan     => Canbus  != null;
			public bool HasSns     => Sensor  != null;

			public Firmware(string version, string nxlevel = null, string tfinder = null, string positra = null, string canbus = null, string sensor = null)
			{
				Version = version;
				Nxlevel = nxlevel;
				Tfinder = tfinder;
				Positra = positra;
				Canbus  = canbus;
				Sensor  = sensor;
			}
		}

		private readonly List<Firmware> List;
		private readonly Grid           Box;
		private readonly Button         FromFile;
		private readonly Button         Okbtn;
		private readonly Button         Cancel;

		private OpenFileDialog OpenDlg;
		public  Firmware       Selected   { get; protected set; }
		public  string         CustomPath { get; protected set; }

		/// <summary>
		/// Returns null when no row was chosen and no custom path was set. A custom path is used
		/// only while Selected is null, which SelectFile ensures.
		/// </summary>
		public FirmFile GetFiles()
		{
			if(Selected == null)
			{
				if(CustomPath == null || CustomPath.Length == 0) return null;

				return new FirmFile(CustomPath);
			}
			// A sensor row carries only the sensor path, so that file is returned alone.
			if(Selected.HasSns) return new FirmFile(Selected.Sensor);

			// The first present file in the order nxlevel, tfinder, positra, canbus becomes the
			// primary FirmFile, and every later one is attached to it with AddAlt.
			FirmFile L = null;
			if(Selected.HasNxt) L = new FirmFile(Selected.Nxlevel);
			if(Selected.HasMid)
			{
				FirmFile F = new FirmFile(Selected.Tfinder);
				if(L == null) L = F;
				else L.AddAlt(F);
			}
			if(Selected.HasOld)
			{
				FirmFile F = new FirmFile(Selected.Positra);
				if(L == null) L = F;
				else L.AddAlt(F);
			}
			if(Selected.HasCan)
			{
				FirmFile F = new FirmFile(Selected.Canbus);
				if(L == null) L = F;
				else L.AddAlt(F);
			}

			return L;
		}

		public FirmSelect(string path = null)
		{
			List = new List<Firmware>();

			Box = new Grid { TableMode=true, TableFullRows=true };
			Box.Columns.Add(Lang.Cz ? "Verze" : "Version");
			Box.Columns.Add(Lang.Cz ? "Nalezené soubory" : "Discovered Files");

			FromFile = new Button{ Text = (Lang.Cz ? "Ze souboru..." : "From file...") };
			Okbtn    = new Button{ Text = "Upgrade", Font = BoldFont, Enabled = false, DialogResult = DialogResult.OK };
			Cancel   = new Button{ Text = (Lang.Cz ? "Zrušit" : "Cancel"), DialogResult = DialogResult.Cancel };

			OpenDlg         = new OpenFileDialog();
			OpenDlg.DefaultExt = "fw";
			OpenDlg.Filter     = "Firmware (*.fw)|*.fw";

			ClientSize      = new System.Drawing.Size(400, 300);
			Text            = Lang.Cz ? "Vyberte verzi firmware" : "Select Firmware Version";
			StartPosition   = FormStartPosition.CenterParent;
			ShowInTaskbar   = false;
			// The optional path only sets where the "From file..." dialog starts; the list itself
			// is always scanned from the executable's folder.
			if(path?.Length > 0) OpenDlg.InitialDirectory = path;

         UI.AddControls(this, Box, FromFile, Okbtn, Cancel);
         AcceptButton = Okbtn;

			// Both maps sort keys in reverse string order, so higher version strings come first,
			// e.g. "4.30" before "4.18".
			SortedDictionary<string, string[]> L = new SortedDictionary<string, string[]>(new Rstrcmp());
			SortedDictionary<string, string>   S = new SortedDictionary<string, string>(new Rstrcmp());

			string[] A = Directory.GetFiles(WinApi.AppExeDir, "*.fw");
			foreach(string F in A)
			{
				string G = Path.GetFileNameWithoutExtension(F);

				int sep = G.IndexOf('-');
				if(sep  < 0 ) continue;

				// Example: "tfinder-4.30" gives sep 7, t "tfinder", then sep 8 points at '4', so
				// the version is "4.30". Names without '-' or without a digit right after it are
				// skipped.
				string t = G.Substring(0, sep++);
				if(sep >= G.Length || !char.IsDigit(G, sep)) continue;

				if(t == "sensor")
				{
					S[G.Substring(sep)] = F;
					continue;
				}
				if(t != "nxlevel" && t != "positra" && t != "tfinder" && t != "canbus") continue;

				int n = 0;
				// Slot index into the per-version array: nxlevel 0, tfinder 1, positra 2, canbus
				// 3, matching the Firmware constructor's argument order below.
				if(t != "nxlevel") n = (t == "tfinder" ? 1 : t == "positra" ? 2 : 3);
				if(n < 0) continue;

				string s = G.Substring(sep);
				// Versions are compared as strings, not numbers: "4.9" passes because '9' > '1',
				// while "10.0" is dropped because '1' < '4'.
				if(s == "5.05" || s == "4.20" || string.Compare(s, "4.17", StringComparison.Ordinal) < 0) continue;

				string[] E;
				// One four-slot array per version; a second file mapping to the same version and
				// slot replaces the earlier path.
				if(!L.TryGetValue(s, out E)) L[s] = E =new string[4];

				E[n] = F;
			}

			// Sensor rows are added before the device rows, each group in its reverse-sorted
			// order.
			foreach(KeyValuePair<string, string> I in S) List.Add(new Firmware(I.Key, null, null, null, null, I.Value));
			foreach(KeyValuePair<string, string[]> I in L) List.Add(new Firmware(I.Key, I.Value[0], I.Value[1], I.Value[2], I.Value[3]));

			Box.It = List;
			Box.Selection += Selection;
			// Selects the second grid row when there is more than one.
			if(Box.Rows.Count > 1) Box.Selected = Box.Rows[1];
			FromFile.Click += SelectFile;
		}

		/// <summary>
		/// Reverses the natural string comparison; a null right-hand side compares as -1.
		/// </summary>
		public class Rstrcmp : IComparer<string> { public int Compare(string lhs, string rhs) => rhs?.CompareTo(lhs) ?? -1; }

		private void Selection(object sender, Grid.RowArgs args)
		{
			// Any row whose value is not a Firmware clears Selected and disables Upgrade.
			Okbtn.Enabled = (Selected = args.Row?.Value as Firmware) != null;
		}

		private void SelectFile(object sender, EventArgs eventArgs)
		{
			if(OpenDlg.ShowDialog() != DialogResult.OK) return;

			// Selected is cleared so GetFiles falls through to CustomPath.
			Selected       = null;
			CustomPath     = OpenDlg.FileName;
			DialogResult   = DialogResult.OK;
			Close();
		}

		protected override void OnLayout(LayoutEventArgs layoutEventArgs)
		{
			// FireForm's constructor sets the font, which lays the form out before these controls exist.
			if(Box == null) return;
			var F = ClientSize;

			// Three equal button widths with 6-pixel margins. At 400×300 this gives W = 125 and
			// buttons at x = 6, 137 and 269, with the grid columns at 60 and 326.
			var W = (F.Width-24)/3;
			var H = FromFile.GetPreferredSize(System.Drawing.Size.Empty).Height;
			var Y = F.Height-6-H;

			Box     .SetBounds(       7,       7, F.Width-14, Y-14);
			Okbtn   .SetBounds(       6,     Y, W      , H);
			FromFile.SetBounds((F.Width-W)/2,Y, W      , H);
			Cancel  .SetBounds(F.Width-6-W,  Y, W      , H);

			var C = Box.Columns;
			C[0].Width = 60;
			C[1].Width = F.Width-74;
		}
	}
}
