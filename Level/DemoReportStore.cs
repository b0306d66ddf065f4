using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Solvario;

namespace Level
{
	[DesignerCategory("Code")]
	public class DemoReportStore : DataGridView, IReportStore
	{
		public class Row
		{
			internal Record rec;
			internal uint did;
			internal uint off;
			internal string time;
			internal string type;
			internal string desc;

			public uint Unit
			{
				get
				{
					return did;
				}
			}
			public uint Offset
			{
				get
				{
					return off;
				}
			}
			/// <summary>
			/// Display texts are built on first read and cached in the row.
			/// </summary>
			public string Time
			{
				get
				{
					if (time == null) time = (rec == null)
						                         ? string.Empty
						                         : string.Format("{0:MM.dd. HH:mm:ss}", rec.time);
					return time;
				}
			}
			public string Type
			{
				get
				{
					if (type == null) type = (rec == null)
						                         ? string.Empty
						                         : string.Format("{0,3} {1}", rec.TypeString(), rec.TypeName());
					return type;
				}
			}
			public string Data
			{
				get
				{
					if (desc == null) desc = (rec == null)
						                         ? string.Empty
						                         : rec.DataString();
					return desc;
				}
			}
		}

		/// <summary>
		/// data holds every row; dflt holds only rows passing the filter and is what the grid
		/// shows.
		/// </summary>
		protected MorphList<Row> data = new MorphList<Row>();
		protected MorphList<Row> dflt = new MorphList<Row>();
		protected uint fltDevid;
		protected DateTime fltFrom = DateTime.MinValue;
		protected DateTime fltTo = DateTime.MaxValue;
		protected readonly Dictionary<uint, uint> offs = new Dictionary<uint, uint>();
		private AddRecordsDelegate addRecords;

		public DemoReportStore()
		{
			ReadOnly = true;
			AllowUserToAddRows = false;
			AllowUserToDeleteRows = false;

			addRecords = new AddRecordsDelegate(AddRecords);

			// A private binding context lets the grid create its columns before the control is
			// placed on a form.
			BindingContext = new BindingContext();
			DataSource = dflt;

			// Relies on the five public Row properties giving five columns, the last being Data.
			for (int i = 0; i < 4; i++)
			{
				Columns[i].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
				Columns[i].MinimumWidth = 60;
			}
			Columns[4].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
		}
		/// <summary>
		/// Get how far the device has been reported.
		/// </summary>
		/// <param name="devid">Device ID</param>
		/// <returns>Total length of reported data</returns>
		public virtual uint GetReportTop(uint devid)
		{
			uint offset;

			// Unknown devices report top 0.
			lock (offs)
			{
				offs.TryGetValue(devid, out offset);
			}
			return offset;
		}
		/// <summary>
		/// Append some records to data.
		/// Changes are passed to GUI thread.
		/// </summary>
		/// <param name="devid">Device ID</param>
		/// <param name="offset">Offset of the first record</param>
		/// <param name="size">Total length of recs</param>
		/// <param name="recs">Records</param>
		public virtual void StoreRecords(uint devid, uint offset, uint size, IEnumerable<Record> recs)
		{
			lock (offs)
			{
				// The top is updated before the rows reach the grid, so GetReportTop can run ahead
				// of what is shown.
				offs[devid] = offset + size;
			}
			// Invoke blocks the calling thread until the rows are added on the UI thread.
			this.Invoke(addRecords, devid, offset, recs);
		}
		private void AddRecords(uint devid, uint offset, IEnumerable<Record> recs)
		{
			foreach (Record r in recs)
			{
				Row row = new Row() { rec = r, did = devid, off = offset };
				// Each row keeps its own offset, e.g. offset 100 and records of 8 and 12 bytes
				// give 100 and 108.
				offset += r.Size;
				if (Filter(row))
				{
					dflt.Add(row);
				}
				data.Add(row);
			}
		}
		/// <summary>
		/// Filter cached records by device id.
		/// Zero (0) makes it show all devices.
		/// </summary>
		public uint DeviceId
		{
			get
			{
				return fltDevid;
			}
			set
			{
				if (fltDevid == value) return;
				fltDevid = value;
				Filter();
			}
		}
		/// <summary>
		/// Lower limit of record time stamps
		/// </summary>
		public DateTime From
		{
			get
			{
				return fltFrom;
			}
			set
			{
				if (fltFrom == value) return;
				fltFrom = value;
				Filter();
			}
		}
		/// <summary>
		/// Upper limit of record time stamps
		/// </summary>
		public DateTime To
		{
			get
			{
				return fltTo;
			}
			set
			{
				if (fltTo == value) return;
				fltTo = value;
				Filter();
			}
		}
		/// <summary>
		/// Modify all filter fields and apply
		/// </summary>
		public void Filter(uint devid, DateTime from, DateTime to)
		{
			// Sets all fields first so the list is rebuilt only once.
			fltDevid = devid;
			fltFrom = from;
			fltTo = to;
			Filter();
		}
		/// <summary>
		/// Only filter device (0 = all)
		/// </summary>
		public void Filter(uint devid)
		{
			fltDevid = devid;
			fltFrom = DateTime.MinValue;
			fltTo = DateTime.MaxValue;
			Filter();
		}
		protected virtual bool Filter(Row row)
		{
			if (fltDevid != 0 && row.did != fltDevid) return false;
			// Both limits are inclusive.
			if (row.rec.time < fltFrom || row.rec.time > fltTo) return false;
			
			return true;
		}
		protected virtual void Filter()
		{
			// Rebuilds the shown list from all rows on every filter change.
			dflt.Clear();
			foreach (Row r in data)
			{
				if (Filter(r)) dflt.Add(r);
			}
		}

		private delegate void AddRecordsDelegate(uint devid, uint offset, IEnumerable<Record> recs);
	}
}
