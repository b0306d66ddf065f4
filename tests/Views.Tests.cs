// Tests of the views in Level.dll: the report tree and the packet list. Records are built and
// parsed by Record as the unit sends them; packets come from a real exchange with the stand-in unit
// (stubs/LevelUnit). Needs a display (xvfb).
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Level;
using Solvario;
using Xunit;
using Record = Level.Record;

public class ViewsTests
{
	static readonly DateTime T0 = new DateTime(2026, 3, 1, 8, 0, 0);

	static Record Key(int min, byte io)
		=> new Record.State2 { type = Record.TYPE.STATE2, time = T0.AddMinutes(min), gpsTime = T0.AddMinutes(min), valid = true, lat = 50.0, lon = 14.5, io = io };
	static Record Reset(int min, string why) => new Record.Reset { type = Record.TYPE.RESET, time = T0.AddMinutes(min), text = why };

	/// <summary>A buffer holding the records as one report transfer (offset + record bytes) parsed by ReportBulk.</summary>
	static ReportView.Buffer Buffer(uint devid, params Record[] recs)
	{
		var ms = new MemoryStream();
		ms.bigu(0u);
		foreach (var r in recs) { r.Build(); ms.Write(r.data, 0, r.data.Length); }
		var bulk = new ReportBulk();
		bulk.Parse(ms.ToArray());
		var buf = new ReportView.Buffer(devid);
		buf.Add(bulk, null);
		return buf;
	}

	[Fact]
	public void ReportViewFillsTreeFromParsedRecords()
	{
		var view = new ReportView { IsDark = false };
		view.RefreshNodes(new[] { Buffer(42, Key(0, 1), Reset(1, "P")) });
		var root = Assert.Single(view.Nodes.Cast<TreeNode>());
		Assert.Equal(2, root.Nodes.Count);
		// newest first: the power-up reset (a warning) then the key record with input 0 set
		var rst = Assert.IsType<Record.Reset>(root.Nodes[0].Tag);
		Assert.True(rst.Warn);
		Assert.Equal(Color.Orange, root.Nodes[0].BackColor);
		Assert.Equal(Record.TYPE.STATE2, ((Record)root.Nodes[1].Tag).Type);
		Assert.Equal(Color.LightGreen, root.Nodes[1].BackColor);
	}

	[Fact]
	public void ReportViewJoinsOlderRecordsUnderKeyRecords()
	{
		var view = new ReportView { JoinNodes = true };
		view.RefreshNodes(new[] { Buffer(42, Key(0, 0), Reset(1, "S"), Key(2, 0), Reset(3, "S")) });
		var nodes = view.Nodes[0].Nodes;
		// the newest reset stays on top; each key record takes the older records up to the next key
		Assert.Equal(3, nodes.Count);
		Assert.IsType<Record.Reset>(nodes[0].Tag);
		Assert.Equal(Record.TYPE.STATE2, ((Record)nodes[1].Tag).Type);
		Assert.IsType<Record.Reset>(Assert.Single(nodes[1].Nodes.Cast<TreeNode>()).Tag);
		Assert.Empty(nodes[2].Nodes.Cast<TreeNode>());
	}

	/// <summary>A report transfer of n key records starting at record number first (offsets count in record sizes).</summary>
	static ReportBulk Bulk(int first, int n)
	{
		var ms = new MemoryStream();
		for (int i = first; i < first + n; i++) { var r = Key(i, 0); r.Build(); if (i == first) ms.bigu((uint)(first * r.data.Length)); ms.Write(r.data, 0, r.data.Length); }
		var bulk = new ReportBulk();
		bulk.Parse(ms.ToArray());
		return bulk;
	}

	[Fact]
	public void ReportBufferChunkOverSeveralGapsKeepsTheRecordsAroundIt()
	{
		var buf = new ReportView.Buffer(42);
		buf.Add(Bulk(0, 10), null); buf.Add(Bulk(100, 10), null);
		buf.Add(Bulk(20, 10), null); buf.Add(Bulk(40, 10), null); buf.Add(Bulk(60, 10), null);
		// records 25-64 span the three blocks between the bottom and the top: 20-29 and 65-69 stay too
		buf.Add(Bulk(25, 40), null);
		var mid = buf.Cast<ReportBuffer.Bulk>().Single(b => b.off > buf.OldStart && b.off < buf.TopStart);
		Assert.Equal(50, mid.rc.Length);
		Assert.Equal(70u, buf.TotalSize / (uint)mid.rc[0].data.Length);
	}

	[Fact]
	public void PacketViewListsSentAndReceivedPackets()
	{
		const uint id = 7560043;
		var unit = new LevelUnit.Unit(id, "1234");
		var link = new Link.Tcp { Address = new IPEndPoint(IPAddress.Loopback, unit.Listen(0)), SecurityProvider = new LevelSecurity("1234", PROTOCOL.Stream) };
		var view = new PacketView();
		try
		{
			var h = view.Handle;
			view.Link = link;
			link.Open();
			for (int i = 0; i < 100 && !link.IsOn; i++) Thread.Sleep(50);
			using (var tx = new Transmitter { Link = link, DeviceId = id }) Assert.True(tx.Send(SERVICE.version)?.Good);
			TreeNode req = null;
			for (int i = 0; i < 50 && req == null; i++)
			{
				Application.DoEvents(); Thread.Sleep(100);
				foreach (TreeNode n in view.Nodes)
					if (PacketView.PacketForNode(n, false) is Packet p && p.Service == SERVICE.version && p.State == PacketState.Sent && n.Nodes.Count > 0) req = n;
			}
			// the request is listed in the sent colour with the unit's reply under it
			Assert.NotNull(req);
			Assert.Equal(view.TxColor, req.ForeColor);
			var rx = PacketView.PacketForNode(req.Nodes[0], false);
			Assert.Equal(PacketState.Received, rx.State);
			Assert.IsType<Versions>(rx.Payload);
		}
		finally { view.Dispose(); link.Close(); unit.Stop(); }
	}

}
