using System;
using Solvario;

namespace Level
{
	public partial class D7
	{
		#region ViewWithData<T> class

		/// <summary>
		/// Base of views that edit a block of object data read from the unit (time switch, analog
		/// schedule). The exec view loads the block on LoadClick, writes it on SaveClick and hands
		/// the unit's answer back through Data.
		/// </summary>
		public abstract class ViewWithData<T> : ViewCtrl<T> where T : RowBase
		{
			/// <summary>
			/// The data block as last read from the unit, edited in place; null until it arrives.
			/// </summary>
			protected byte[] data;

			/// <summary>
			/// Set when the user changed the block since it was read.
			/// </summary>
			protected bool dirty;

			/// <summary>
			/// Writes the block to the unit (raises SaveClick); enabled only while dirty.
			/// </summary>
			protected ViewButtonBase btnSave = new ViewButtonBase { EnText = "Save", CzText = "Ulož", Enabled = false };

			/// <summary>
			/// Reads the block from the unit again (raises LoadClick).
			/// </summary>
			protected ViewButtonBase btnLoad = new ViewButtonBase { EnText = "Load", CzText = "Načti" };

			/// <summary>
			/// Occurs when the user asks for the block to be read from the unit.
			/// </summary>
			public event EventHandler LoadClick;

			/// <summary>
			/// Occurs when the user asks for the edited block to be written to the unit.
			/// </summary>
			public event EventHandler SaveClick;

			protected ViewWithData() : base()
			{
				// The view itself is the sender, so the handler can tell which view asks.
				btnLoad.Click += delegate(object sender, EventArgs e) { if (LoadClick != null) LoadClick(this, e); };
				btnSave.Click += delegate(object sender, EventArgs e) { if (SaveClick != null && data != null) SaveClick(this, e); };
			}

			/// <summary>
			/// Shows the given block (null: no data yet); implementations keep it in data.
			/// </summary>
			protected abstract void SetData(byte[] data);

			/// <summary>
			/// The block; setting it (data from the unit) shows it and clears Dirty.
			/// </summary>
			public byte[] Data
			{
				get { return data; }
				set { SetData(value); Dirty = false; }
			}

			/// <summary>
			/// Changed since read; only a dirty block can be saved.
			/// </summary>
			public bool Dirty
			{
				get { return dirty; }
				set { dirty = value; btnSave.Enabled = value; }
			}

			/// <summary>
			/// Disabled while waiting for the unit: no edits and no buttons until the block comes.
			/// </summary>
			public bool Disable
			{
				get { return !Enabled; }
				set { Enabled = !value; }
			}
		}

		#endregion ViewWithData<T> class
	}
}
