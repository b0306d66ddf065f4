using Level;

partial class QuateRix
{
	/// <summary>The report tree with its map, as a state view: refreshes the report nodes of every unit's buffer.</summary>
	class ReportMap : ReportAndMap, IStateView
	{
		public void RefreshView(StateViewRefresh reason)
		{
			bool change = false;
			// A periodic refresh only adds what arrived; any other reason rebuilds every node.
			// Each buffer is locked while it is read; the update RefreshNode opens is closed once.
			foreach (ReportView.Buffer log in DBASE.Values) lock (log) RefreshNode(log, ref change, reason != StateViewRefresh.Periodic);
			if (change) EndUpdate();
			// The report bar shown with the tree follows it (load progress, export).
			LOGBAR.RefreshView(reason);
		}

		/// <summary>Clears the tree and the buffers it is filled from, the records held for every unit: the next
		/// download brings a unit's records anew (Delete in IDE, a changed record time format).</summary>
		public new void Clear() { DBASE.Clear(); base.Clear(); }
	}
}
