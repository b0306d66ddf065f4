// Solvario on its own: the FireList change events that bound views follow, ListCore's search and move bounds,
// the XML reading and writing of the settings, and the property grid's drop-down list (needs a display, xvfb).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Solvario;
using Xunit;

/// <summary>
/// The property grid test needs a display; the other tests run without one.
/// </summary>
public class SolvarioTests
{
	public class Item : Notifying
	{
		string name;
		/// <summary>
		/// Name goes through Notifying's Set, so a change of it can reach a hooking list as
		/// ItemChanged.
		/// </summary>
		public string Name { get { return name; } set { Set(nameof(Name), ref name, value); } }
	}

	[Fact]
	public void HookingListRaisesChangesOfListAndItems()
	{
		var list = new FireList<Item>.Hooking();
		var seen = new List<string>();
		// Each event is logged as type:NewIndex, and a move adds "<OldIndex": moving a from 0 to 1
		// logs "ItemMoved:1<0".
		list.ListChanged += (s, e) => seen.Add(e.ListChangedType + ":" + e.NewIndex + (e.ListChangedType == ListChangedType.ItemMoved ? "<" + e.OldIndex : ""));
		Item a = new Item(), b = new Item();
		list.Add(a); list.Add(b);
		a.Name = "x";
		list.Move(0, 1);
		// After the move a sits at index 1, hence "ItemDeleted:1".
		list.Remove(a);
		a.Name = "y"; // no longer hooked
		// While Update is true the Add and the Clear log no events of their own; the only entry
		// left is one Reset with NewIndex -1.
		list.Update = true; list.Add(a); list.Clear(); list.Update = false;
		Assert.Equal(new[] { "ItemAdded:0", "ItemAdded:1", "ItemChanged:0", "ItemMoved:1<0", "ItemDeleted:1", "Reset:-1" }, seen);
	}

	/// <summary>
	/// Ints exposes ListCore's protected Core methods so the test can call them directly.
	/// </summary>
	class Ints : ListCore<int>
	{
		public Ints(params int[] a) : base(a, false) { }
		public int Last(int v) => LastIndexOfCore(v);
		public int Last(int v, int start, int count) => LastIndexOfCore(v, start, count);
		public int Search(int v, int index, int count) => SearchCore(v, index, count);
		public void Add(int v) => AddCore(v);
		public int SetIndex(int v, int to) => SetIndexCore(v, to);
	}

	[Fact]
	public void ListCoreSearchesAndMovesStayInsideTheList()
	{
		var list = new Ints(1, 2, 3, 4, 5);
		Assert.Equal(-1, new Ints().Last(1));
		// Searching indexes 2 to 4 finds the value 4 at index 3.
		Assert.Equal(3, list.Search(4, 2, 3));
		// From start 3 with count 4 the backward search covers indexes 3 down to 0 and finds 2 at
		// index 1.
		Assert.Equal(1, list.Last(2, 3, 4));
		// Start 5 is past the last index, 4, of five items.
		Assert.Throws<ArgumentOutOfRangeException>(() => list.Last(2, 5, 1));
		list.Add(6); // the storage grows past the count
		// After the Add the count is 6, so 6 is one past the last index.
		Assert.Throws<ArgumentOutOfRangeException>(() => list.SetIndex(1, 6));
		Assert.Equal(0, list.Last(1));
		// Value 1 is moved to the last index, 5; the call returns 0 here.
		Assert.Equal(0, list.SetIndex(1, 5));
		Assert.Equal(5, list.Last(1));
	}

	public class Inner { [XmlA("v")] public int V { get; set; } }
	[XmlRoot(Namespace = "urn:level")]
	public class Outer { [XmlA("x")] public int X { get; set; } [XmlE("in")] public Inner In { get; set; } = new Inner(); [XmlE("note")] public string Note { get; set; } }
	public class Doc { [XmlE("outer")] public Outer Outer { get; set; } = new Outer(); [XmlE("tail")] public string Tail { get; set; } }

	[Fact]
	public void XmlPropsReadsUnindentedDocumentsAndNamesAnUnnamedRoot()
	{
		// an unknown element last, then a known one last, in a document without white space
		var d = new Doc();
		// The document has no white space, so an unknown element, then a known one, come directly
		// before a closing tag.
		XmlPropsAttribute.Read(XmlReader.Create(new StringReader("<doc><outer x='1'><note>n</note><what/></outer><tail>t</tail></doc>")), d, e => true);
		Assert.Equal(1, d.Outer.X); Assert.Equal("n", d.Outer.Note); Assert.Equal("t", d.Tail);
		d = new Doc();
		XmlPropsAttribute.Read(XmlReader.Create(new StringReader("<doc><outer><in v='2'/></outer><tail>t</tail></doc>")), d);
		Assert.Equal(2, d.Outer.In.V); Assert.Equal("t", d.Tail);

		// a reader with nothing left to read fails instead of spinning
		var rd = XmlReader.Create(new StringReader("<doc/>")); rd.Read(); rd.Read();
		// Read runs on a task so that a read that never ends fails the 5-second wait instead of
		// hanging the test.
		var read = Task.Run(() => XmlPropsAttribute.Read(rd, new Doc()));
		Assert.True(((IAsyncResult)read).AsyncWaitHandle.WaitOne(5000), "Read does not end");
		// The task's exception is an AggregateException; the XmlException is its inner one.
		Assert.IsType<XmlException>(read.Exception.InnerException);

		// XmlRoot gives only a namespace: the root element takes the type's name
		var ms = new MemoryStream();
		XmlPropsAttribute.Serialize(ms, new Outer { X = 3 });
		Assert.Contains("<outer x=\"3\"", System.Text.Encoding.UTF8.GetString(ms.ToArray()));
	}

	[Fact]
	public void BitLenOfANegativeNumberCountsItsTwosComplementBits()
	{
		// 7 is 111 in binary: 3 bits. -8 ends in 1000 in two's complement: 3 bits below the sign.
		// -1 is all ones: 0 bits.
		Assert.Equal(3, FireMath.BitLen(7));
		Assert.Equal(3, FireMath.BitLen(-8));
		Assert.Equal(0, FireMath.BitLen(-1));
	}

	[Fact]
	public void BlockingQueueDisposeWakesEveryWaiter()
	{
		var q = new BlockingQueue<int>();
		var got = new Exception[3];
		var ts = new Thread[3];
		for (int i = 0; i < ts.Length; i++)
		{
			int k = i;
			ts[k] = new Thread(() => { try { q.Pop(); } catch (Exception e) { got[k] = e; } }) { IsBackground = true };
			ts[k].Start();
		}
		// The sleep lets all three threads block in Pop on the empty queue before Dispose.
		Thread.Sleep(300);
		q.Dispose();
		foreach (var t in ts) Assert.True(t.Join(5000), "a waiter still blocks");
		Assert.All(got, e => Assert.IsType<ObjectDisposedException>(e));
	}

	[Fact]
	public void ArrCopyClipsANegativeIndexOnEitherSide()
	{
		var dst = new byte[4];
		// Target index -2 drops the first two source bytes; 3, 4, 5 land at 0 to 2 and dst[3]
		// stays 0.
		ARR.copy(new byte[] { 1, 2, 3, 4, 5 }, 0, dst, -2, 5);
		Assert.Equal(new byte[] { 3, 4, 5, 0 }, dst);
		var win = new byte[] { 9, 9, 9, 9, 9 };
		// Source index -2 leaves win's first two bytes with no source; they come out 0, and 7, 8,
		// 9 fill indexes 2 to 4.
		unsafe { fixed (byte* p = win) ARR.copy(new byte[] { 7, 8, 9 }, -2, p, 5); }
		Assert.Equal(new byte[] { 0, 0, 7, 8, 9 }, win);
	}

	static void Pump(int ms)
	{
		// Runs the message loop for ms milliseconds so queued grid messages are handled and
		// painted.
		for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(10)) Application.DoEvents();
	}

	public class Choices { public DayOfWeek Day { get; set; } public bool Flag { get; set; } }

	static Bitmap Shot(Rectangle r)
	{
		var b = new Bitmap(r.Width, r.Height);
		using (var g = Graphics.FromImage(b)) g.CopyFromScreen(r.Location, Point.Empty, r.Size);
		return b;
	}

	[Fact]
	public void GridDropDownListIsOnScreenEachTimeItOpens()
	{
		using (var form = new Form { Width = 500, Height = 400 })
		{
			var grid = new Grid { Dock = DockStyle.Fill };
			form.Controls.Add(grid);
			form.Show();
			grid.It = new Choices();
			Pump(300);
			for (int k = 0; k < 3; k++)
			{
				// k = 0, 1, 2 selects rows 1, 2, 1, so a list opens again on a row it has already
				// opened on.
				grid.Selected = grid.Rows[1 + k % 2];
				grid.AsyncMessage(Grid.MSG.Popup, 0);   // F4 in the value, or its "v" button
				Pump(300);
				var list = grid.DropDownControl;
				Assert.NotNull(list);
				// The list's parent bounds: the screen area shot with the list open and again
				// after it closes.
				var at = list.Parent.Bounds;
				var open = Shot(at);
				grid.AsyncMessage(Grid.MSG.AcceptPopup, 0);   // Enter in the list
				Pump(300);
				var closed = Shot(at);
				bool differs = false;
				// Every third pixel in each direction is compared; one differing pixel shows the
				// list was on screen.
				for (int x = 0; x < at.Width && !differs; x += 3) for (int y = 0; y < at.Height && !differs; y += 3) differs = open.GetPixel(x, y) != closed.GetPixel(x, y);
				Assert.True(differs, "drop-down " + (k + 1) + " is not on the screen");
			}
		}
	}
}
