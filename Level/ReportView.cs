/*
 * Shows per-device report buffers as a tree of coloured record nodes and rebuilds only what
 * changed. RefreshNodes and the property setters lock each Buffer and call RefreshNode. The first
 * time a buffer has content, RefreshNode creates its root node. After that it merges the buffer's
 * records into the existing children, matching node tags against record references. The change
 * flag shared with callers lets BeginUpdate run at most once per pass, and the caller closes the
 * pass with EndUpdate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Solvario;

namespace Level
{
  public class ReportView : FireView
  {
    public bool IsDark { get { return dark; } set { dark = value; } }
    public void RefreshNodes(IEnumerable<Buffer> dbase, bool all = false) {
      bool change = false;
      // Each buffer's lock is held while its records are read; change starts false, so EndUpdate
      // runs only if some RefreshNode actually called BeginUpdate.
      foreach (Buffer log in dbase) lock (log) RefreshNode(log, ref change, all);
      if (change) EndUpdate();
    }
    /// <summary>
    /// The root node's text is filled in later by the header line RefreshNode builds.
    /// </summary>
    protected virtual System.Windows.Forms.TreeNode CreateRootNode(Buffer log) { return new() { Tag = log }; }
    protected virtual System.Windows.Forms.TreeNode CreateNode(Buffer log, Record rec) {
      var node = new System.Windows.Forms.TreeNode(rec.ToString()) { Tag = rec };
      // For orange and light green, the dark theme sets the foreground where the light theme sets
      // the background.
      if (rec.Type == Record.TYPE.RESET) {
        // A reset record that is not a Record.Reset instance is shown like a severe one.
        if (rec is not Record.Reset rst || rst.Severe) { node.BackColor = Color.Red; node.ForeColor = Color.White; }
        else if (rst.Warn) { if (dark) node.ForeColor = Color.Orange; else node.BackColor = Color.Orange; }
        else { node.BackColor = Color.White; node.ForeColor = Color.Green; }
      }
      else if (rec.Type == Record.TYPE.PWR || rec.Type == Record.TYPE.FMT || rec.Type == Record.TYPE.SMS_ERR) {
        node.BackColor = Color.Red; node.ForeColor = Color.White;
      }
      else if (rec.Type >= Record.TYPE.SATLIST && rec.Type <= Record.TYPE.MSS || rec.Type == Record.TYPE.EVT || rec.Type == Record.TYPE.STATE) {
        node.ForeColor = Color.DarkGray;
        // Debug records keep their group's gray unless their code falls in one of the listed
        // ranges; then they are shown red on white.
        if (rec.Type == Record.TYPE.DBG && (rec as Record.Debug)?.code is (<= 0x1E or (>= 0x32 and <= 0x3C) or (>= 0xC6 and <= 0xCA))) {
          node.ForeColor = Color.Red; node.BackColor = Color.White;
        }
      }
      else if (rec.Type == Record.TYPE.RDEVT) node.ForeColor = dark ? Color.Blue : Color.Navy;
      else if (rec.Type == Record.TYPE.MEASURE) node.ForeColor = Color.Blue;
      else if (rec.Type == Record.TYPE.BLUE) node.BackColor = dark ? Color.DimGray : Color.WhiteSmoke;
      else if (rec.Type >= Record.TYPE.GPS_IO && rec.Type <= Record.TYPE.CANHIST && (rec as Record.IKey) is { } key) {
        if ((key.IoState & 1) == 0) {
          if (dark) node.ForeColor = Color.Orange; else node.BackColor = Color.Orange;
        }
        else {
          if (dark) node.ForeColor = Color.LightGreen; else node.BackColor = Color.LightGreen;
        }
      }
      return node;
    }
    uint _loadLimit = 0;
    public uint LoadLimit {
      get => _loadLimit;
      // Every root header is rebuilt, since the header takes the kB and percentage form only when
      // the limit is nonzero; change is preset so RefreshNode does not call BeginUpdate again.
      set {
        if (value == _loadLimit) return;
        _loadLimit = value;
        var change = true;
        BeginUpdate();
        foreach (Buffer log in Logs) lock (log) RefreshNode(log, ref change);
        EndUpdate();
      }
    }
    bool _joinNodes = false;
    public bool JoinNodes {
      get => _joinNodes;
      // Toggling nesting forces a full rebuild (all = true clears and re-adds children), limited
      // to the focused buffer when there is one.
      set {
        if (_joinNodes == value) return;
        _joinNodes = value;
        var change = true;
        BeginUpdate();
        if (Alog == null) foreach (Buffer log in Logs) lock (log) RefreshNode(log, ref change, true);
        else lock (Alog) RefreshNode(Alog, ref change, true);
        EndUpdate();
      }
    }
    /// <summary>
    /// Subtraction binds before the shift, so a type with value 22 tests bit 2 of joinPoints.
    /// </summary>
    protected virtual bool IsJoinPoint(Record rec) => rec.Type >= Record.TYPE.GPS_IO && rec.Type <= Record.TYPE.CANHIST && (joinPoints >> (int)rec.Type - 20 & 1) != 0;
    public event Action<ReportView, Buffer, System.Windows.Forms.TreeNode>? NewBuffer;

    /// <summary>
    /// The buffers' own node fields are left as they are.
    /// </summary>
    public void Clear() { Logs.Clear(); Alog = null; Nodes.Clear(); }

    uint _deviceId = 0;
    Buffer? Alog;
    public uint DeviceId {
      get => _deviceId;
      set {
        // The current top-level nodes go back under the previously focused buffer's root, so that
        // buffer's tree survives while hidden.
        if (value == DeviceId) return;
        BeginUpdate();
        if (DeviceId != 0 && Alog != null) {
          var nodes = new System.Windows.Forms.TreeNode[Nodes.Count];
          Nodes.CopyTo(nodes, 0); Nodes.Clear();
          Alog.nodes = Alog.node.Nodes;
          Alog.nodes.AddRange(nodes);
          Alog = null;
        }
        Nodes.Clear();
        // The first buffer with that devid has its children moved to the top level and its nodes
        // pointed at the view's Nodes, so later refreshes write straight into the view; without
        // such a buffer nothing shows until RefreshNode creates one.
        if (value != 0) {
          foreach (var log in Logs) if (log.devid == value) {
              var nodes = new System.Windows.Forms.TreeNode[log.nodes.Count];
              log.nodes.CopyTo(nodes, 0); log.nodes.Clear();
              log.nodes = Nodes;
              Nodes.AddRange(nodes);
              Alog = log;
              break;
            }
        }
        else foreach (var log in Logs) Nodes.Add(log.node);
        _deviceId = value;
        var change = true;
        // A full refresh follows, so children and headers match the new filter.
        if (Alog != null) lock (Alog) RefreshNode(Alog, ref change, true);
        else if (value == 0) foreach (var log in Logs) lock (log) RefreshNode(log, ref change, true);
        EndUpdate();
      }
    }

    /// <summary>
    /// Makes up to two passes through BEFORE: first over TopRecords, then over imported records
    /// with before set, which skips root setup and clearing and leaves prevTopRecs alone. Records
    /// are walked from the last array element to the first, so the last record becomes the first
    /// node.
    /// </summary>
    protected void RefreshNode(Buffer log, ref bool change, bool all = false) {
      // Buffers with nothing to show, or belonging to another device while one is focused, are
      // skipped without touching change.
      if (log.TopSize == 0 && log.imported == null || DeviceId != 0 && DeviceId != log.devid) return;
      var toprecs = log.TopRecords;
      var node = log.node;
      var nodes = log.nodes;
      var before = false;
    BEFORE:
      if (nodes == null || nodes.Count == 0) {
        if (!change) { change = true; BeginUpdate(); }
        if (!before) {
          log.prevTopRecs = toprecs;
          log.node = node = CreateRootNode(log);
          log.nodes = nodes = node.Nodes;
          Logs.Add(log);
          if (log.devid == DeviceId) { log.nodes = nodes = Nodes; Alog = log; }
        }
        if (!JoinNodes) {
          for (int i = toprecs.Length - 1; i >= 0; i--) {
            nodes.Add(CreateNode(log, toprecs[i]));
          }
        }
        else  {
          var nds = nodes;
          for (int i = toprecs.Length - 1; i >= 0; i--) {
            var rec = toprecs[i];
            var newnode = CreateNode(log, rec);
            if (!IsJoinPoint(rec)) nds.Add(newnode);
            else { nodes.Add(newnode); nds = newnode.Nodes; }
          }
        }
        // Root nodes enter the tree only in the all-devices view; the TreeView check stops a
        // second pass from adding one twice.
        if (DeviceId == 0 && node.TreeView == null) Nodes.Add(node);
        NewBuffer?.Invoke(this, log, node);
      }
      else if (all || before || log.prevTopRecs != toprecs) {
        if (!before) log.prevTopRecs = toprecs;
        if (all || !before && log.imported != null) { if (!change) { change = true; BeginUpdate(); } nodes.Clear(); }
        // next is the existing node expected to match; a match by Tag advances it, anything else
        // is inserted at j. Example: nodes A,B and records A,C,B: A matches, C is inserted at 1, B
        // matches.
        var next = nodes.Count > 0 ? nodes[0] : null;
        if (!JoinNodes) {
          for (int i = toprecs.Length - 1, j = 0; i >= 0; i--, j++) {
            var newrec = toprecs[i];
            if (next != null && next.Tag == newrec) next = next.NextNode;
            else {
              if (!change) { change = true; BeginUpdate(); }
              nodes.Insert(j, CreateNode(log, newrec));
            }
          }
        }
        else {
          for (int i = toprecs.Length - 1, j = 0; i >= 0;) {
            var newrec = toprecs[i--];
            if (!IsJoinPoint(newrec)) {
              if (next != null && next.Tag == newrec) { j++; next = next.NextNode; }
              else {
                if (!change) { change = true; BeginUpdate(); }
                nodes.Insert(j++, CreateNode(log, newrec));
              }
            }
            else while (true) {
              if (next != null && next.Tag == newrec) {
                j++;
                if (i < 0) goto EXIT;
                newrec = toprecs[i--];
                foreach (System.Windows.Forms.TreeNode nd in next.Nodes) {
                  if (nd.Tag != newrec) break;
                  if (i < 0) goto EXIT;
                  newrec = toprecs[i--];
                }
                if (IsJoinPoint(newrec)) next = next.NextNode;
                else {
                  if (!change) { change = true; BeginUpdate(); }
                  do {
                    next.Nodes.Add(CreateNode(log, newrec));
                    if (i < 0) goto EXIT;
                    newrec = toprecs[i--];
                  } while (!IsJoinPoint(newrec));
                  next = next.NextNode;
                }
              }
              else {
                if (!change) { change = true; BeginUpdate(); }
                var newnode = CreateNode(log, newrec);
                nodes.Insert(j++, newnode);
                while (true) {
                  if (i < 0) goto EXIT;
                  newrec = toprecs[i--];
                  if (IsJoinPoint(newrec)) break;
                  if (!change) { change = true; BeginUpdate(); }
                  if (next != null && next.Tag == newrec) { var nn = next; next = next.NextNode; nn.Remove(); newnode.Nodes.Add(nn); }
                  else newnode.Nodes.Add(CreateNode(log, newrec));
                }
              }
            }
          }
        }
      }
    // The imported records get a second pass; all is reset so that pass keeps what the first one
    // built.
    EXIT:
      if (!before && log.imported != null) {
        before = true;
        all = false;
        toprecs = log.imported;
        goto BEFORE;
      }
      // Joined nodes leave fewer top-level entries than records, so the count shown is the length
      // of the last TopRecords array instead.
      int count = nodes.Count;
      if (JoinNodes && log.prevTopRecs != null) count = log.prevTopRecs.Length;
      var info = log.info;
      uint size = info == null ? 0 : info.end - info.begin;
      uint loadLimit = LoadLimit;
      // With a limit, size is shown in kB (TopSize >> 10: 5120 bytes gives 5) with percentages;
      // without one, offsets and the node count appear, plus info's range when present.
      var newTxt = loadLimit > 0 ?
        info == null ? STR.Invariant("{0:D6} {1,3:D}kB {2,3:D}%    [{3:N0} .. {4:N0}]", log.devid, log.TopSize >> 10, Percent(log.TopSize, loadLimit), log.TopStart, log.EndOffset)
        : STR.Invariant("{0:D6} {1,3:D}kB {2,3:D}% / {3,3:D}%    [{4:N0} .. {5:N0} / {6:N0} .. {7:N0}]",
                   log.devid, log.TopSize >> 10, Percent(log.TopSize, size, loadLimit), Percent(log.TopSize, size),
                   log.TopStart, log.EndOffset, info.begin, info.end)
      : info == null ?
        STR.Invariant("{0:D6} [{4,4:D}; {1,7:D}{2,7:+#;-#} ={3,7:D}]", log.devid, log.TopStart, log.TopSize, log.EndOffset, count)
        : STR.Invariant(info.count != 0 ? "{0:D6} [{4,4:D}/{5,3:D}; {1,7:D}{2,7:+#;-#} ={3,7:D}; {6,7:D}{7,7:+#;-#} ={8,7:D}; {9,3:D}%]"
                   : "{0:D6} [{4,4:D}; {1,7:D}{2,7:+#;-#} ={3,7:D}; {6,7:D}{7,7:+#;-#} ={8,7:D}; {9,3:D}%]",
                  log.devid, log.TopStart, log.TopSize, log.EndOffset, count, info.count, info.begin, size, info.end, Percent(log.TopSize, size));
      // Identical text is not reassigned, so an unchanged buffer never starts an update.
      if (node.Text == newTxt) return;
      if (!change) { change = true; BeginUpdate(); }
      node.Text = newTxt;
    }
    /// <summary>
    /// Clamps the denominator to max, returns 0 for a zero denominator and caps at 999:
    /// Percent(300, 200) gives 150, and Percent(50, 1000, 100) gives 50.
    /// </summary>
    public uint Percent(uint part, uint from, uint max = uint.MaxValue) {
      if (from > max) from = max;
      if (from == 0) return 0;
      return Math.Min(part * 100 / from, 999);
    }
    protected bool dark = Solvario.WinApi.IsDarkTheme;
    /// <summary>
    /// Bit n selects the type with value 20 + n in IsJoinPoint.
    /// </summary>
    protected uint joinPoints = 0x634Cu;
    List<Buffer> Logs = new();
    /// <summary>
    /// Create gives each new Buffer the key as its device id.
    /// </summary>
    public class DBase : SyncDict<uint, Buffer>.AutoCreate
    {
      protected override Buffer Create(uint key) { return new Buffer(key); }
    }
    /// <summary>
    /// nodes is the collection children are written to: the root's own, or the view's while
    /// focused.
    /// </summary>
    public class Buffer : ReportBuffer
    {
      public System.Windows.Forms.TreeNode node;
      public System.Windows.Forms.TreeNodeCollection nodes;
      public Record[]? prevTopRecs;
      public Record[]? imported;
      public ReportState? info;
      public Buffer(uint devid) { this.devid = devid; }
      /// <summary>
      /// A null info keeps the previously stored state.
      /// </summary>
      public new void Add(ReportBulk bulk, ReportState? info) { if (info != null) this.info = info; base.Add(bulk); }
      public new void Add(ReportBulk bulk, ReportState? info, IDebugLog log) { if (info != null) this.info = info; base.Add(bulk, log); }
    }
  }
}
