/*
 * Holds the log settings. Load picks a size preset, and LimitKB stores a number. Setting either
 * one pushes LimitBytes(false) into REPORT.LoadLimit. Fold has no field of its own and reads and
 * writes REPORT.JoinNodes directly.
 */
using System;
using System.ComponentModel;
using System.IO.Compression;
using Solvario;
using static Solvario.Lang;
using static Solvario.UI;

partial class QuateRix
{
	public class LogStt : Notifying
	{
		public enum LOAD { All, Ten, Fifty, Triple }

		LOAD load = LOAD.Ten;
		[XmlA("load"), XmlNoWrite, Default(LOAD.Ten)]
		public LOAD Load
		{
			get { return load; }
			set
			{
				// An unchanged value returns early and skips the limit update. This setter raises
				// no property-change notification.
				if (load == value) return;
				load = value;
				REPORT.LoadLimit = LimitBytes( false );
			}
		}

		[Obsolete, EditorBrowsable( EditorBrowsableState.Never )]
		[Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ), XmlA( "usb" ), XmlNoWrite, Default(false)]
		public bool LimitUsb { get { return false; } set {} }

		uint lim = 200;
		[XmlA("limit"), Default("200")]
		public uint LimitKB
		{
			get { return lim; }
			set
			{
				// REPORT.LoadLimit is only recomputed when Set reports that the value actually
				// changed.
				if (!Set( "LimitKB", ref lim, value )) return;
				REPORT.LoadLimit = LimitBytes( false );
			}
		}

		/// <summary>
		/// With local true, the result is 1 MiB (1048576) whatever the preset is. Otherwise load
		/// picks the size, for example Ten gives 10*1024 = 10240 and Triple gives 150*1024 =
		/// 153600. All, and any value outside the enum, fall to the default of 1048576.
		/// </summary>
		public uint LimitBytes( bool local )
		{
			if (local) return 1024*1024;

			switch (load)
			{
				case LOAD.Ten:      return 10 *1024;
				case LOAD.Fifty:    return 50 *1024;
				case LOAD.Triple:   return 150*1024;
				case LOAD.All:
				default:            return 1024*1024;
			}
		}

		bool fast;
		[XmlA("fast"), Default(false)]
		public bool Fast
		{
			get { return fast;      }
			set { Set("Fast", ref fast, value); }
		}

		[XmlA("fold"), Default(false)]
		public bool Fold
		{
			get { return REPORT.JoinNodes; }
			set
			{
				// Because the value lives in REPORT.JoinNodes, changes made elsewhere show up in
				// the getter but do not raise a notification here.
				if (REPORT.JoinNodes == value) return;
				REPORT.JoinNodes = value;
				OnPropertyChanged("Fold");
			}
		}
	}
}
