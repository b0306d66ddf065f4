/*
 * Packets reported by one or more links are shown as a tree, with replies and follow-ups nested
 * under the packet they answer. Link events call Process on the link's thread, which drops packets
 * for other devices and pushes the rest onto one static PacketQueue shared by every view. The
 * queue's thread wakes once a second, moves each packet into its view's pkts list and calls
 * RecordQueued. RecordQueued moves itself onto the UI thread, turns pkts into nodes and pairs each
 * packet with a recent packet from the same device, using the last-Rx/last-Tx caches. Node details
 * are built only when a node is first selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Solvario;

namespace Level
{
	/// <summary>
	/// Display incoming and outgoing (snooped) packets in a tree view like fashion.
	/// Rx packets are displayed using normal, Tx using blue text color.
	/// </summary>
	[DesignerCategory("Code")]
	public class PacketView : FireView
	{
		/// <summary>
		/// Forwarding class whose Process method is the target of the rec delegate; it calls the
		/// owning view's Process.
		/// </summary>
		class Processor
		{
			PacketView pv;
			internal Processor(PacketView pv)
			{
				this.pv = pv;
			}
			public void Process(object s, Packet pkt)
			{
				pv.Process(s, pkt);
			}
		}

		public static Color DefaultRxColor = SystemColors.WindowText;
		public static Color DefaultTxColor = WinApi.IsDarkTheme ? Color.FromArgb(0, 128, 255) : Color.Blue;
		public static Color DefaultErrColor = WinApi.IsDarkTheme ? Color.Orange : Color.Red;
		public static Color DefaultDropColor = Color.Gray;

		private ILink link;
		private List<ILink> linkList;
		/// <summary>
		/// One delegate instance is added to and removed from every link, so -= matches the earlier
		/// +=.
		/// </summary>
		private readonly Packet.Event rec;
		/// <summary>
		/// Packets waiting for the UI thread; the queue thread adds to it and RecordQueued empties
		/// it, both under lock on the list.
		/// </summary>
		private readonly List<Packet> pkts = new List<Packet>();
		/// <summary>
		/// Tree node of each packet still shown; pairing only nests under packets found here, so
		/// removed nodes can no longer become parents.
		/// </summary>
		private readonly Dictionary<Packet, TreeNode> map = new Dictionary<Packet, TreeNode>();
		/// <summary>
		/// Last Rx/Tx packet per device, for devices other than the current one; lastRxId/lastTxId
		/// with lastRx1/lastTx1 hold the current device, and lastRx0/lastTx0 hold device 0.
		/// </summary>
		private Dictionary<uint, Packet> lastRx, lastTx;
		private Packet lastRx0, lastRx1, lastTx0, lastTx1;
		private uint filter;
		private uint lastRxId, lastTxId;

		private bool suspended;
		private bool bottomup;
		private int autoDeleteAt = 1024;
		private int autoSuspendAt = 0;
		private int autoDeleteAmount = 256;

		private Color rxColor = DefaultRxColor;
		private Color txColor = DefaultTxColor;
		private Color errColor = DefaultErrColor;
		private Color dropColor = DefaultDropColor;

		public PacketView()
		{
			rec = new Packet.Event(new Processor(this).Process);

			Dock = DockStyle.Fill;
			Font = FireForm.MonoFont;
		}
		public PacketView(string name)
			: this()
		{
			Name = name;
		}
		public PacketView(ILink link)
			: this()
		{
			Link = link;
		}
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// Packets that arrived before the handle existed are still in pkts; this shows them
			// now.
			RecordQueued(this, EventArgs.Empty);
		}
		protected override void Dispose(bool disposing)
		{
			// Setting Link to null takes rec off the primary link and every extra link.
			Link = null;
			base.Dispose(disposing);
		}
		/// <summary>
		/// Clear the list
		/// </summary>
		public void Clear()
		{
			lock (pkts)
			{
				pkts.Clear();
			}
			// Nodes may only be touched on the UI thread, so a call from another thread posts
			// ClearNodes instead.
			if (InvokeRequired == false)
			{
				ClearNodes();
			}
			else
			{
				BeginInvoke(new Action(ClearNodes));
			}
		}
		private void ClearNodes()
		{
			Nodes.Clear();
			map.Clear();
			// The pairing caches point at packets whose nodes are gone, so they are reset with the
			// tree.
			lastRx = lastTx = null;
			lastRx0 = lastRx1 = lastTx0 = lastTx1 = null;
			lastRxId = lastTxId = 0;
		}
		public virtual void Process(object s, Packet pkt)
		{
			if (filter != 0 && pkt.DeviceId != filter) return;

			// Only the thread whose CompareExchange installs the new queue starts it; a thread
			// that loses the race uses the queue that won.
			if (PQ == null && Interlocked.CompareExchange(ref PQ, new PacketQueue(), null) == null)
			{
				PQ.Start();
			}
			PQ.Push(new Pair<PacketView, Packet>(this, pkt));
		}
		[Default(null)]
		public ILink Link
		{
			get
			{
				return link;
			}
			set
			{
				if (link == value) return;

				// While suspended, rec is already off the old link, so it is not removed again.
				if (link != null && suspended == false)
				{
					link.Rx -= rec;
					link.Tx -= rec;
					link.RemoveHandler(0xFFFFFFFD, rec);
					link.RemoveHandler(0xFFFFFFFE, rec);
				}

				link = value;

				if (link != null && suspended == false)
				{
					link.Rx += rec;
					link.Tx += rec;
					link.AddHandler(0xFFFFFFFD, rec);
					link.AddHandler(0xFFFFFFFE, rec);
				}
				// Changing the primary link also drops every extra link added with AddLink.
				if (linkList != null)
				{
					if (!suspended)
					{
						foreach (Link item in linkList)
						{
							item.Rx -= rec;
							item.Tx -= rec;
							item.RemoveHandler(0xFFFFFFFD, rec);
							item.RemoveHandler(0xFFFFFFFE, rec);
						}
					}
					linkList.Clear();
				}
			}
		}

		public void AddLink(Link lnk)
		{
			// The first link becomes the primary through the Link setter; later links go to
			// linkList.
			if (link == null) { Link = lnk; return; }
			if (linkList == null) linkList = new List<ILink>();
			linkList.Add(lnk);
			if (!suspended)
			{
				lnk.Rx += rec;
				lnk.Tx += rec;
				lnk.AddHandler(0xFFFFFFFD, rec);
				lnk.AddHandler(0xFFFFFFFE, rec);
			}
		}
		[Category("Behavior"), Default(false)]
		public bool Suspended
		{
			get
			{
				return suspended;
			}
			set
			{
				if (suspended == value) return;

				suspended = value;
				// Extra links exist only while a primary link is set, so this check also covers
				// linkList.
				if (link != null)
				{
					if (value)
					{
						link.Rx -= rec;
						link.Tx -= rec;
						link.RemoveHandler(0xFFFFFFFD, rec);
						link.RemoveHandler(0xFFFFFFFE, rec);
						if (linkList != null)
						{
							foreach (Link item in linkList)
							{
								item.Rx -= rec;
								item.Tx -= rec;
								item.RemoveHandler(0xFFFFFFFD, rec);
								item.RemoveHandler(0xFFFFFFFE, rec);
							}
						}
					}
					else
					{
						link.Rx += rec;
						link.Tx += rec;
						link.AddHandler(0xFFFFFFFD, rec);
						link.AddHandler(0xFFFFFFFE, rec);
						if (linkList != null)
						{
							foreach (Link item in linkList)
							{
								item.Rx += rec;
								item.Tx += rec;
								item.AddHandler(0xFFFFFFFD, rec);
								item.AddHandler(0xFFFFFFFE, rec);
							}
						}
					}
				}
			}
		}
		[Category("Behavior"), Default(0U)]
		public uint Filter
		{
			get
			{
				return filter;
			}
			set
			{
				filter = value;
			}
		}

		[Category("Behavior"), Default(false)]
		public bool BottomUp
		{
			get
			{
				return bottomup;
			}
			set
			{
				bottomup = value;
			}
		}
		[Category("Behavior"), Default(0)]
		public int AutoSuspendAt
		{
			get
			{
				return autoSuspendAt;
			}
			set
			{
				autoSuspendAt = value;
			}
		}
		[Category("Behavior"), Default(1024)]
		public int AutoDeleteAt
		{
			get
			{
				return autoDeleteAt;
			}
			set
			{
				autoDeleteAt = value;
			}
		}
		[Category("Behavior"), Default(256)]
		public int AutoDeleteAmount
		{
			get
			{
				return autoDeleteAmount;
			}
			set
			{
				autoDeleteAmount = value;
			}
		}

		[Category("Appearance"), Default(typeof(Color), "Black")]
		public Color RxColor
		{
			get
			{
				return rxColor;
			}
			set
			{
				rxColor = value;
			}
		}
		[Category("Appearance"), Default(typeof(Color), "Blue")]
		public Color TxColor
		{
			get
			{
				return txColor;
			}
			set
			{
				txColor = value;
			}
		}
		[Category("Appearance"), Default(typeof(Color), "Red")]
		public Color ErrColor
		{
			get
			{
				return errColor;
			}
			set
			{
				errColor = value;
			}
		}
		[Category("Appearance"), Default(typeof(Color), "Gray")]
		public Color DropColor
		{
			get
			{
				return dropColor;
			}
			set
			{
				dropColor = value;
			}
		}
		[Default(DockStyle.Fill)]
		public override DockStyle Dock
		{
			get
			{
				return base.Dock;
			}
			set
			{
				base.Dock = value;
			}
		}
		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
			}
		}
		private bool ShouldSerializeFont()
		{
			return Font != FireForm.MonoFont;
		}
		[Browsable(false), ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Packet.Event Record
		{
			get
			{
				return rec;
			}
		}

		private void RemoveAt(int idx)
		{
			TreeNode node = Nodes[idx];
			Nodes.RemoveAt(idx);
			Unmap(node);
		}
		/// <summary>
		/// Removes the map entries of the node and all its descendants, since nested children are
		/// removed with their parent.
		/// </summary>
		private void Unmap(TreeNode node)
		{
			Packet pkt = PacketForNode(node, false);
			if (pkt != null) map.Remove(pkt);
			foreach (TreeNode child in node.Nodes) Unmap(child);
		}
		private void CheckCapacity()
		{
			if (autoSuspendAt == 0 && autoDeleteAt == 0) return;

			// Counts top-level nodes only, so nested replies do not count toward the limits.
			int nc = GetNodeCount(false);

			if (autoSuspendAt > 0 && nc > autoSuspendAt)
			{
				Suspended = true;
			}
			if (autoDeleteAt > 0 && nc >= autoDeleteAt)
			{
				BeginUpdate();
				TreeNode snod = SelectedNode;
				SelectedNode = null;
				// Trims down to autoDeleteAt minus autoDeleteAmount, e.g. 1024 - 256 = 768
				// top-level nodes, removing the oldest ones: at the end in bottom-up mode, at the
				// start otherwise.
				int target = autoDeleteAt - autoDeleteAmount;
				if (target < 0) target = 0;
				if (bottomup)
				{
					while (GetNodeCount(false) > target)
					{
						RemoveAt(Nodes.Count - 1);
					}
				}
				else
				{
					while (GetNodeCount(false) > target)
					{
						RemoveAt(0);
					}
				}
				// The saved selection is restored only if its node was not among those removed.
				if (snod != null && snod.TreeView != this) snod = null;
				SelectedNode = snod;
				EndUpdate();
			}
		}
		private void RecordQueued(object q, EventArgs a)
		{
			// Without a handle no nodes can be made, so only the backlog is trimmed: with 1100
			// queued, 1024 and 256, it removes 1100 - 1024 + 256 = 332 and keeps the newest 768.
			if (!IsHandleCreated)
			{
				if (autoDeleteAt > 0)
				{
					lock (pkts)
						if (pkts.Count > autoDeleteAt)
						{
							pkts.RemoveRange(0, pkts.Count - autoDeleteAt + autoDeleteAmount);
						}
				}
				return;
			}
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler(RecordQueued), q, a);
				return;
			}
			// While suspended, queued packets stay in pkts.
			if (suspended) return;

			lock (pkts)
			{
				if (pkts.Count == 0) return;
				BeginUpdate();

				foreach (Packet pkt in pkts)
					try
					{
						PacketState state = PacketState.New;
						Color color;
						Packet srefp = null;

						bool emul = pkt is Packet.Emul;

						// Packets outside Sent..Received, and corrupted ones, keep state New, so
						// they are never paired and always become top-level nodes.
						if (pkt.State < PacketState.Sent || pkt.State > PacketState.Received)
						{
							color = dropColor;
						}
						else if (pkt.Corrupted)
						{
							color = errColor;
						}
						else
						{
							state = pkt.State;
							// The sign of the state gives the direction: positive is Rx, otherwise
							// Tx. For emulated packets the sign is flipped after the color is
							// chosen, so pairing treats them as the other direction.
							color = ((sbyte)state > 0) ? rxColor : txColor;
							if (emul) state = (PacketState)(sbyte)(-(sbyte)state);
						}

						string sref = pkt.ToString();
						if (pkt.UserByte != 0) sref = STR.Invariant("{0} [CHNL#{1}]", sref, pkt.UserByte);

						TreeNode node = null, pnod = null;
						if (state != PacketState.New)
						{
							// An unanswered packet that is not a notify is offered to the last Tx
							// packet of its device, if it came over the same link and was not sent
							// later; Accepts decides whether they pair.
							if (pkt.Accepted == null && pkt.Service != SERVICE.notify)
							{
								if (pkt.DeviceId == 0)
								{
									if (lastTx0 != null && lastTx0.Accepted == null && lastTx0.Link == pkt.Link && lastTx0.SentTime <= pkt.SentTime)
									{
										lastTx0.Accepts(pkt);
									}
								}
								else if (pkt.DeviceId == lastTxId)
								{
									if (lastTx1 != null && lastTx1.Accepted == null && lastTx1.Link == pkt.Link && lastTx1.SentTime <= pkt.SentTime)
									{
										lastTx1.Accepts(pkt);
									}
								}
								else if (lastTx != null && lastTx.TryGetValue(pkt.DeviceId, out srefp))
								{
									if (srefp.Link != pkt.Link || srefp.SentTime > pkt.SentTime || srefp.Accepts(pkt) == false)
									{
										srefp = null;
									}
								}
							}
							if (pkt.Accepted != null)
							{
								if (map.TryGetValue(pkt.Accepted, out pnod))
								{
									srefp = pkt.Accepted;
									// An Rx reply becomes a child of its request. A Tx packet
									// instead moves the accepted node under a new top-level node
									// of its own.
									if ((sbyte)state > 0)
									{
										node = pnod.Nodes.Add(sref);
									}
									else
									{
										Nodes.Remove(pnod);
										node = bottomup ? Nodes.Insert(0, sref) : Nodes.Add(sref);
										node.Nodes.Add(pnod);
									}
								}
							}
							else if (((sbyte)state > 0) || pkt.Service == SERVICE.notify)
							{
								if (pkt.DeviceId == 0)
								{
									if (lastRx0 != null && lastRx0.Link == pkt.Link && lastRx0.Accepts(pkt))
									{
										srefp = lastRx0;
									}
								}
								else if (pkt.DeviceId == lastRxId)
								{
									if (lastRx1 != null && lastRx1.Link == pkt.Link && lastRx1.Accepts(pkt))
									{
										srefp = lastRx1;
									}
								}
								else if (lastRx != null && lastRx.TryGetValue(pkt.DeviceId, out srefp))
								{
									if (srefp.Link != pkt.Link || srefp.Accepts(pkt) == false)
									{
										srefp = null;
									}
								}
								if (srefp != null)
								{
									if (!map.TryGetValue(srefp, out pnod))
									{
										srefp = null;
									}
									else
									{
										node = pnod.Nodes.Add(sref);
									}
								}
							}
						}
						if (node == null) node = bottomup ? Nodes.Insert(0, sref) : Nodes.Add(sref);
						node.ForeColor = color;
						node.Tag = pkt;
						map[pkt] = node;

						// The caches move on only when the packet became a top-level node, or was
						// nested under a parent of the other direction (the other way round for
						// emulated packets); a packet chained under one of its own direction
						// leaves them unchanged.
						if (state != PacketState.New && (pnod == null || (srefp != null && (emul ? (sbyte)srefp.State > 0 : (sbyte)srefp.State < 0))))
						{
							if ((sbyte)state > 0)
							{
								if (pkt.DeviceId == 0)
								{
									lastRx0 = pkt;
								}
								else
								{
									// When the device changes, the previous device's last packet
									// is saved in the dictionary. E.g. Rx from device 5 then 7
									// stores lastRx[5] and makes 7 current.
									if (lastRxId != 0 && pkt.DeviceId != lastRxId)
									{
										if (lastRx == null) lastRx = new Dictionary<uint, Packet>();
										lastRx[lastRxId] = lastRx1;
									}
									lastRxId = pkt.DeviceId;
									lastRx1 = pkt;
								}
							}
							else 
							{
								if (pkt.DeviceId == 0)
								{
									lastTx0 = pkt;
								}
								else
								{
									if (lastTxId != 0 && pkt.DeviceId != lastTxId)
									{
										if (lastTx == null) lastTx = new Dictionary<uint, Packet>();
										lastTx[lastTxId] = lastTx1;
									}
									lastTxId = pkt.DeviceId;
									lastTx1 = pkt;
								}
							}
						}
					}
					catch (Exception ex)
					{
						// A failing packet becomes an error line, and the remaining packets are
						// still shown.
						if (bottomup)
							Nodes.Insert(0, STR.GetLongMessage(ex)).ForeColor = errColor;
						else
							Nodes.Add(STR.GetLongMessage(ex)).ForeColor = errColor;
					}
				pkts.Clear();
				CheckCapacity();
				EndUpdate();
			}
		}
		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			TreeNode node = e.Node;

			if (node != null)
			{
				if (node.Tag is Packet)
				{
					Packet pkt = node.Tag as Packet;
					// The tag is swapped for a KeyValuePair so details are built only on the first
					// selection; PacketForNode reads both forms.
					node.Tag = new KeyValuePair<Packet, object>(pkt, null);

					BeginUpdate();
					Color color = node.ForeColor;
					byte[] data = pkt.Data;
					int idx = 0;
					int off = 0;
					int cnt = data.Length;
					int rem = cnt;
					// Data of up to 64 bytes is shown on the node itself; longer data gives a "...
					// " node with 64-byte children. For 150 bytes rem starts at 0, then the
					// children hold 64, 64 and 22 bytes.
					if (rem > 64) rem = 0;
					TreeNode pnd = node.Nodes.Insert(idx++,
							(cnt == 0) ? "payload empty" :
										(rem == 0) ? "payload ..." :
											(pkt is TxtPacket) ? ARR.hex(data, 0, rem) : string.Format("payload {0}", ARR.hex(data, 0, rem))
						);
					pnd.ForeColor = color;
					while ((cnt -= rem) > 0)
					{
						off += rem;
						rem = Math.Min(cnt, 64);
						TreeNode nnd = pnd.Nodes.Add(ARR.hex(data, off, rem));
						nnd.ForeColor = color;
					}

					if ((pkt is TxtPacket) == false)
					{
						data = pkt.Raw;
						off = 0;
						cnt = data.Length;
						rem = cnt;
						if (rem > 64) rem = 0;
						TreeNode rnd = pnd.Nodes.Add((rem == 0) ? "raw ..." : string.Format("raw: {0}", ARR.hex(data, 0, rem)));
						rnd.ForeColor = color;
						while ((cnt -= rem) > 0)
						{
							off += rem;
							rem = Math.Min(cnt, 64);
							TreeNode nnd = rnd.Nodes.Add(ARR.hex(data, off, rem));
							nnd.ForeColor = color;
						}
						if (pkt.Payload != null)
						{
							try
							{
								foreach (string s in pkt.Payload.ToString().Split(crlf, StringSplitOptions.RemoveEmptyEntries))
								{
									// Payload text lines go in as siblings in front of the
									// existing child nodes; bulk records go under the last line
									// inserted, or under the payload node when there are no lines.
									pnd = node.Nodes.Insert(idx++, s);
									pnd.ForeColor = color;
								}
								ReportBulk bulk = pkt.Payload as ReportBulk;
								if (bulk != null && bulk.recs != null)
								{
									foreach (var r in bulk.recs)
									{
										string s = r.ToString();
										if (s.IndexOfAny(crlf) < 0)
										{
											pnd.Nodes.Add(r.ToString());
										}
										else
										{
											string[] sa = s.Split(crlf, StringSplitOptions.RemoveEmptyEntries);
											// A record whose text has several lines shows its
											// first line, with the other lines as children.
											TreeNode rnode = pnd.Nodes.Add(sa[0]);
											for (int i = 1; i < sa.Length; i++)
												rnode.Nodes.Add(sa[i]);
										}
									}
								}
							}
							catch (Exception ex)
							{
								node.Nodes.Add(STR.GetLongMessage(ex)).ForeColor = errColor;
							}
						}
					}
					EndUpdate();
				}
				node.Expand();
			}

			base.OnAfterSelect(e);
		}
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (keyData == (Keys.Control | Keys.C))
			{
				string s = PacketsToString();
				if (STR.IsEmptyOrNull(s) == false) Clipboard.SetText(s);
				// Ctrl+C is used up even when there is nothing to copy.
				return true;
			}
			return base.ProcessDialogKey(keyData);
		}
		public string PacketsToString()
		{
			StringBuilder sb = new StringBuilder();
			// Only top-level nodes and their direct children are written; deeper nodes are
			// skipped.
			foreach (TreeNode node in Nodes)
			{
				Packet pkt = PacketForNode(node, false);
				if (pkt != null)
				{
					PacketToString(pkt, sb);
					foreach (TreeNode child in node.Nodes)
					{
						pkt = PacketForNode(child, false);
						if (pkt != null)
						{
							PacketToString(pkt, sb);
						}
					}
				}
			}
			return sb.ToString();
		}
		public void PacketToString(Packet pkt, StringBuilder sb)
		{
			sb.AppendLine(pkt.ToString());
			string s = pkt.Payload?.ToString();
			if (!string.IsNullOrEmpty(s))
			{
				sb.AppendLine(s);
			}
			sb.AppendLine(ARR.hex(pkt.Data));
		}
		/// <summary>
		/// Detail nodes have no packet tag, so with parents set the walk climbs to the packet that
		/// owns them.
		/// </summary>
		public static Packet PacketForNode(TreeNode node, bool parents)
		{
			while (node != null)
			{
				Packet pkt = node.Tag as Packet;
				if (pkt != null) return pkt;
				KeyValuePair<Packet, object> kvp;
				if (node.Tag is KeyValuePair<Packet, object>)
				{
					kvp = (KeyValuePair<Packet, object>)node.Tag;
					return kvp.Key;
				}
				if (!parents) break;
				node = node.Parent;
			}
			return null;
		}

		private static readonly char[] crlf = new char[] { '\r', '\n' };

		private static PacketQueue PQ;

		class PacketQueue : BlockingQueue<Pair<PacketView, Packet>>.AutoDispose
		{
			internal PacketQueue()
			{
			}
			internal void Start()
			{
				new Thread(new ThreadStart(Run)) { Name = "PacketViewQueue" }.Start();
			}
			private void Run()
			{
				try
				{
					List<Pair<PacketView, Packet>> q = new List<Pair<PacketView, Packet>>();
					List<PacketView> pv = new List<PacketView>();
					// The loop ends once the base queue's array is null. Polling once a second
					// sends packets to the UI in batches.
					while (array != null)
					{
						Thread.Sleep(1000);
						Pop(0, q, null);
						if (array == null) return;

						if (q.Count != 0)
						{
							foreach (Pair<PacketView, Packet> p in q)
							{
								lock (p.a.pkts)
								{
									p.a.pkts.Add(p.b);
								}
								// Each view gets a single RecordQueued call per batch, however
								// many of its packets arrived.
								ListUtil.AddOnce(pv, p.a);
							}
							q.Clear();
							foreach (PacketView p in pv)
							{
								p.RecordQueued(this, EventArgs.Empty);
							}
							pv.Clear();
						}
					}
				}
				catch
				{
					// On failure the static queue is cleared only if it is still this one, so the
					// next Process starts a new queue.
					Interlocked.CompareExchange(ref PQ, null, this);
				}
			}
		}
	}
}
