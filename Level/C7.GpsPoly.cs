/*
 * Splits a GPS polygon, given as a closed ring of fixed-point points, into a lower and an upper
 * part at the vertex latitude that gives the smallest combined index size, with ties going to the
 * closest sizes, and lets a designer edit it. gen2 builds the index with gen1, tries each cut and
 * keeps the best pair, linking the halves through paired; copyFrom moves a built index into an
 * existing object. Pt and Rc hold coordinates in 1e-7 degree units, with int.MinValue as the empty
 * marker. Editor shows Dialog, where pasted text is parsed, split and drawn; on OK the halves are
 * written back into the edited polygon, its partner and a shared Or LogicInput.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Solvario;
using static Solvario.Notifying;

namespace Level
{
	partial class C7
	{
		public partial class GpsPoly : GpsObject
		{
			/// <summary>
			/// Builds this polygon's index from the closed ring pts. The size sz left by the first
			/// gen1 call is the cost any cut must beat; if no cut beats it, or the box is empty,
			/// the single-piece index stays.
			/// </summary>
			internal void gen2(IList<Pt> pts)
			{
				gen1(pts,true);
				if (box.IsEmpty) return;
				var pa2 = new List<Pt>();
				var ai = new List<int>();
				// Rotates the ring so it starts at a vertex on the lowest latitude, box.fr.lat;
				// this relies on box having been built from these same points.
				int k = pts.Count, i = 0; while (pts[i].lat != box.fr.lat) ++i;
				for (int j = 0; j < k; ++j)
				{	var p = pts[i++];
					if (i == pts.Count) i = 0;
					pa2.Add(p);
					ai.Add(p.lat);
				}
				// The sorted vertex latitudes are the candidate cuts; duplicates are tried again,
				// and the top latitude is skipped because nothing lies above it.
				ai.Sort();
				int split = box.to.lat;
				// The starting bar is the unsplit size with a difference equal to itself, e.g. sz
				// 100 gives (100<<12) + 100 = 409700.
				int fill = sz, min = fill + (fill<<(4+8));
				// az and bz are scratch polygons rebuilt for every cut; when a cut wins they are
				// swapped into mn and mx, and the previous winners are reused as scratch.
				GpsPoly mn = null, mx = null, az = new GpsPoly(), bz = new GpsPoly();
				var pa = new List<Pt>();
				var pb = new List<Pt>();
				foreach (int my in ai)
				{	if (my==split) continue;
					// Walks each edge ta→tb of the ring once, sending points at or below my to pa
					// and at or above to pb; a straddling edge adds its crossing point to both, so
					// each part stays a closed outline.
					for (int a=0; a<k;)
					{	var ta = pa2[a++];
						var tb = pa2[a==k ? 0 : a];
						if (ta.lat<=my && tb.lat<my) { pa.Add(tb); continue; }
						if (ta.lat>=my && tb.lat>my) { pb.Add(tb); continue; }
						if (tb.lat==my) { pa.Add(tb); pb.Add(tb); continue; } // b neřeším, je procházen v příští iteraci
						// Linear interpolation of longitude at latitude my; Math.BigMul keeps the
						// product in 64 bits, since two 1e-7 degree differences multiplied
						// overflow int. Example: ta (lat 0, lon 0), tb (lat 100, lon 200), my 30
						// gives lon 60.
						var tc = new Pt(my,ta.lon + (int)(Math.BigMul(tb.lon-ta.lon,my-ta.lat)/(tb.lat-ta.lat)));
						// Upward edge: the ring leaves pa at tc and continues in pb with tb; the
						// else branch mirrors this for a downward edge.
						if (ta.lat<=my) { pa.Add(tc); pb.Add(tc); pb.Add(tb); }
						else { pb.Add(tc); pa.Add(tc); pa.Add(tb); }
					}
					// A side with at most one point has no area, so the cut is dropped and both
					// buffers are cleared.
					if (pa.Count<=1 || pb.Count<=1) { pa.Clear(); pb.Clear(); continue; }
					az.gen1(pa,true);
					pa.Clear();
					bz.gen1(pb,false);
					pb.Clear();
					if (az.box.IsEmpty || az.lonidx==null || az.lats==null || bz.box.IsEmpty || bz.lonidx==null || bz.lats==null) continue;
					int csz = az.sz, sssz = bz.sz;
					// Shift binds looser than +, so this is ((csz+sssz)<<12) | |csz-sssz|: total
					// size decides and balance breaks ties, e.g. sizes 40 and 50 give (90<<12) |
					// 10 = 368650.
					int comp = csz+sssz<<(4+8) | Math.Abs(csz-sssz);
					if (comp<min)
					{	min = comp;
						// min is already lowered here, so a winner with an empty box leaves mn or
						// mx null, and any later cut must still beat this cost.
						var cu = mn; mn = az; if (cu==null) cu = new GpsPoly();  az = cu;
						cu = mx; mx = bz; if (cu==null) cu = new GpsPoly();  bz = cu;
						if (mn.box.IsEmpty) { mn = null; continue; }
						if (mx.box.IsEmpty) { mx = null; continue; }
						// Lowers the lower part's top by one unit so its box ends just below the
						// upper part's box and the two do not overlap.
						mn.box.to.lat = mx.box.fr.lat-1;
					}
				}
				// Only a complete pair replaces this index: this takes the lower part's data, and
				// the paired fields of this and mx point at each other.
				if (mn!=null && mx!=null)
				{	copyFrom(mn);
					paired = mx;
					mx.paired = this;
				}
			}
			/// <summary>
			/// Shallow copy: the arrays are shared by reference, while paired and logic stay
			/// unchanged, so callers set pairing themselves.
			/// </summary>
			internal void copyFrom(GpsPoly other)
			{
				box = other.box;
				upper = other.upper;
				idxbits = other.idxbits;
				lonshift = other.lonshift;
				latshift = other.latshift;
				lonidx = other.lonidx;
				lats = other.lats;
			}
			protected uint[] lonidx = TYPE<uint>.EmptyArray;
			protected ushort[] lats = TYPE<ushort>.EmptyArray;
			/// <summary>
			/// The int constructor takes latitude first, while the double constructor takes
			/// longitude first.
			/// </summary>
			public struct Pt : IEquatable<Pt>, IComparable<Pt>
			{
				public int lon;
				public int lat;
				public void Reset() { lat = lon = int.MinValue; }
				public Pt(int lat7,int lon7) { lat = lat7; lon = lon7; }
				public Pt(double dlon,double dlat) { lon = Convert(dlon,180); lat = Convert(dlat,90); }
				/// <summary>
				/// Clamps to ±max degrees and scales by 1e7 with rounding, e.g. 14.4378 becomes
				/// 144378000 and longitude 200 becomes 1800000000; NaN maps to int.MinValue, +∞ to
				/// int.MaxValue and -∞ to int.MinValue+1.
				/// </summary>
				public static int Convert(double v,double max) { return
				double.IsNaN(v) ? int.MinValue : double.IsInfinity(v) ? (double.IsPositiveInfinity(v) ? int.MaxValue : int.MinValue+1) : (int)Math.Round(1e7*(v>=max ? max : v<=-max ? -max : v));
				}
				/// <summary>
				/// Inverse with max in 1e-7 units; the infinity markers lie outside ±max and come
				/// back as infinities, and int.MinValue comes back as NaN.
				/// </summary>
				public static double Convert(int v,int max) { return
				v==int.MinValue ? double.NaN : v>max ? double.PositiveInfinity : v<-max ? double.NegativeInfinity : v*1e-7;
				}
				public static int ConvertLon(double v) { return Convert(v,180); }
				public static int ConvertLat(double v) { return Convert(v,90); }
				public static double ConvertLon(int v) { return Convert(v,180*10000000); }
				public static double ConvertLat(int v) { return Convert(v,90*10000000); }
				public double Lon { get { return Convert(lon,180*10000000); } set { lon = Convert(value,180); } }
				public double Lat { get { return Convert(lat,90*10000000); } set { lat = Convert(value,90); } }
				/// <summary>
				/// The text form is "lat:lon" with seven decimals, the same order Pt(string)
				/// parses.
				/// </summary>
				public override string ToString() { return Lang.lfmt("{0:F7}:{1:F7}",Lat,Lon); }
				public Pt(string s)
				{	int c = s.IndexOf(':'); if (c<0) throw new ArgumentException("No Colon");
					lat = ConvertLat(Lang.pdouble(s.Substring(0,c)));
					lon = ConvertLon(Lang.pdouble(s.Substring(c+1)));
				}
				public override int GetHashCode() { return lon ^ lat; }
				public override bool Equals(object obj) { return obj is Pt && Equals((Pt)obj); }
				public bool Equals(Pt other) { return lon==other.lon && lat==other.lat; }
				/// <summary>
				/// Orders by longitude first, then latitude.
				/// </summary>
				public int CompareTo(Pt other) { int v; return (v = lon.CompareTo(other.lon))!=0 ? v : lat-other.lat; }
				public static bool operator == (Pt a,Pt b) { return a.Equals(b); }
				public static bool operator != (Pt a,Pt b) { return !a.Equals(b); }
				public static bool operator <(Pt a,Pt b) { return 0>a.CompareTo(b); }
				public static bool operator >(Pt a,Pt b) { return 0<a.CompareTo(b); }
				public static bool operator <=(Pt a,Pt b) { return 0>=a.CompareTo(b); }
				public static bool operator >=(Pt a,Pt b) { return 0<=a.CompareTo(b); }
				/// <summary>
				/// Written as longitude, then latitude; Read expects the same order.
				/// </summary>
				public void Write(Stream s)
				{	ARR.i(ARR.i(s,lon),lat);
				}
				public void Read(Stream s)
				{	lon = ARR.i(s);
					lat = ARR.i(s);
				}
			}
			/// <summary>
			/// Axis-aligned box with fr as the minimum corner and to as the maximum, in the same
			/// fixed-point units.
			/// </summary>
			public struct Rc : IEquatable<Rc>
			{
				public Pt fr;
				public Pt to;
				/// <summary>
				/// Inverted box that Include shrinks onto the points; after one Include both
				/// corners equal that point.
				/// </summary>
				public void Reset() { fr = new Pt(int.MaxValue,int.MaxValue); to = new Pt(int.MinValue+1,int.MinValue+1); }
				public Rc(Pt fr,Pt to) { this.fr = fr; this.to = to; }
				/// <summary>
				/// Arguments come longitude first, unlike Pt(int,int).
				/// </summary>
				public Rc(int frLon,int frLat,int toLon,int toLat) { fr = new Pt(frLat,frLon); to = new Pt(toLat,toLon); }
				public Rc(double frLon,double frLat,double toLon,double toLat) { fr = new Pt(frLon,frLat); to = new Pt(toLon,toLat); }
				public override string ToString() { return string.Format("[{0}..{1}]",fr,to); }
				/// <summary>
				/// Parses the ToString form "[lat:lon..lat:lon]"; brackets are optional, and the
				/// first ".." splits the corners, which a single decimal point never matches.
				/// </summary>
				public Rc(string s)
				{	int i = s.IndexOf("..");
					if (i<0) throw new ArgumentException("No '..'");
					int f = s[0]=='[' ? 1 : 0;
					int t = s.Length - (s[s.Length-1]==']' ? 1 : 0);
					fr = new Pt(s.Substring(f,i-f));
					to = new Pt(s.Substring(i+2,t-i-2));
				}
				public override int GetHashCode() { return fr.GetHashCode() ^ to.GetHashCode(); }
				public override bool Equals(object obj) { return obj is Rc && Equals((Rc)obj); }
				public bool Equals(Rc other) { return fr.Equals(other.fr) && to.Equals(other.to); }
				public void Write(Stream s)
				{	fr.Write(s);
					to.Write(s);
				}
				public void Read(Stream s)
				{	fr.Read(s);
					to.Read(s);
				}

				/// <summary>
				/// A box with zero width or height, including a single point, counts as empty, so
				/// Width, Height and Join treat it as nothing.
				/// </summary>
				public bool IsEmpty { get { return fr.lon >= to.lon || fr.lat >= to.lat; } }
				public int X { get { return fr.lon; } }
				public int Y { get { return fr.lat; } }
				public int Width { get { return IsEmpty ? 0 : to.lon-fr.lon; } }
				public int Height { get { return IsEmpty ? 0 : to.lat-fr.lat; } }
				/// <summary>
				/// Bounds are inclusive on every side.
				/// </summary>
				public bool Contains(Pt pt) { return pt.lon>=fr.lon && pt.lon<=to.lon && pt.lat>=fr.lat && pt.lat<=to.lat; }
				public bool Contains(IEnumerable<Pt> pts) { foreach (Pt pt in pts) if (!Contains(pt)) return false; return true; }
				public bool Contains(IList<Pt> pts,int idx,int num) { while (num-->0) if (!Contains(pts[idx++])) return false; return true; }
				public void Include(Pt pt)
				{	if (fr.lon > pt.lon) fr.lon = pt.lon;
					if (fr.lat > pt.lat) fr.lat = pt.lat;
					if (to.lon < pt.lon) to.lon = pt.lon;
					if (to.lat < pt.lat) to.lat = pt.lat;
				}
				public void Include(IEnumerable<Pt> pts) { foreach (Pt pt in pts) Include(pt); }
				public void Include(IList<Pt> pts,int idx,int num) { while (num-->0) Include(pts[idx++]); }
                public Rc (IEnumerable<Pt> pts) { fr = new Pt(int.MaxValue,int.MaxValue); to = new Pt(int.MinValue+1,int.MinValue+1); Include(pts); }
                public Rc (IList<Pt> pts,int idx,int num) { fr = new Pt(int.MaxValue,int.MaxValue); to = new Pt(int.MinValue+1,int.MinValue+1); Include(pts,idx,num); }
				public void Join(Rc rc) { if (!rc.IsEmpty) { Include(rc.fr); Include(rc.to); } }
				public Rc(Rc copy) { fr = copy.fr; to = copy.to; }
				/// <summary>
				/// If join1 is empty, the result is join2 as is, even when that is empty too.
				/// </summary>
				public Rc(Rc join1,Rc join2)
				{	if (join1.IsEmpty) { fr = join2.fr; to = join2.to; }
					else { fr = join1.fr; to = join1.to; Join(join2); }
				}
			}

			/// <summary>
			/// Modal property editor that edits the GpsPoly in place and always returns the same
			/// value it received.
			/// </summary>
			public class Editor : UITypeEditor
			{
				public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
				{	return UITypeEditorEditStyle.Modal;
				}
				public override object EditValue(ITypeDescriptorContext context,IServiceProvider provider,object value)
				{	GpsPoly poly = value as GpsPoly ?? context?.Instance as GpsPoly;
					if (poly==null) return value;
					IWindowsFormsEditorService wfes = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
					if (wfes==null) return value;
					Dialog dlg = new Dialog(poly);
					if (wfes.ShowDialog(dlg)==DialogResult.OK)
					{	GpsPoly result = dlg.poly;
						GpsPoly other= result.paired;
						C7 root = poly.Root;
						LogicInput logic = poly.logic;
						GpsPoly partner = poly.paired;
						// Creates an Or LogicInput in root.InOuts, fed by this polygon and its
						// current partner, which may be null.
						if (logic==null)
						{	logic = new LogicInput();
							root.InOuts.Add(logic);
							logic.Source1.Gps = poly;
							logic.Source2.Gps = partner;
							logic.Type = LogicInput.O.Or;
						}
						// Split result: existing objects are refilled, so references from the
						// logic input stay valid; without a partner, the upper half is added to
						// root.Gps, cross-linked and put into the logic source slot that is not
						// poly.
						if (other!=null)
						{	if (partner!=null)
							{	poly.copyFrom(result);
								partner.copyFrom(other);
							}
							else
							{	root.Gps.Add(other);
								poly.copyFrom(result);
								poly.paired = other;
								other.paired = poly;
								other.logic = logic;
								logic.Type = LogicInput.O.Or;
								if (logic.Source1.Gps==poly) logic.Source2.Gps = other;
								else logic.Source1.Gps = other;
							}
							poly.Notify(null);
							poly.paired.Notify(null);
						}
						else
						{	if (poly.paired==null) poly.copyFrom(result);
							else
							{	if (logic.Source1.Gps==poly.paired) logic.Source1.Gps = null;
								else if (logic.Source2.Gps==poly.paired) logic.Source2.Gps = null;
								poly.paired.Dispose();
								poly.paired = null;
								poly.copyFrom(result);
							}
							poly.Notify(null);
						}
					}
					return value;
				}
				/// <summary>
				/// poly starts as the edited polygon and is replaced by a fresh object on each
				/// parse; EditValue reads it back as the result.
				/// </summary>
				public class Dialog : Form
				{	public GpsPoly poly;
					public GpsPoly orig;
					FireSplit split = new FireSplit(false,100,2){ Panel2MinSize = 200 };
					Strip tools = new Strip();
					Strip.Button pasteButton = new Strip.BoldButton("Paste","Vlep");
					Strip.Button parseButton = new Strip.BoldButton("Parse (prepare)","Parsuj (připrav)");
					Strip.Button applyButton = new Strip.BoldButton("Apply","Použij"){ Alignment=ToolStripItemAlignment.Right, Enabled=false };
					FireSplit right = new FireSplit(true);
					TextBox points = new TextBox{ Font=FireForm.MonoFont, Multiline=true, Dock=DockStyle.Fill, ScrollBars=ScrollBars.Vertical };
					TextBox log = new TextBox{ Font=FireForm.MonoFont, Multiline=true, Dock=DockStyle.Fill, ScrollBars=ScrollBars.Vertical, ReadOnly=true };
					TextBox dpos = new TextBox{ Font=FireForm.MonoFont, Dock=DockStyle.Bottom, ReadOnly=true };
					DrawPanel draw = new DrawPanel();
					protected internal Dialog(GpsPoly poly)
					{	orig = this.poly = poly;
						// Local only: when the partner is the upper part it is listed first, while
						// this.poly keeps the edited object.
						if (poly!=null && poly.paired!=null && poly.paired.upper) poly = poly.paired;
						SuspendLayout();
						Text = "GPS Polygon";
						ShowInTaskbar = false;
						Icon = Images.Poly;
						ClientSize = new Size(800,600);
						StartPosition = FormStartPosition.CenterParent;
						// Failures while listing are written into the text boxes instead of
						// aborting the dialog.
						try { report(poly); report(poly?.paired,true); } catch (Exception e) { log.AppendText("\r\nException: "+e.GetLongMessage()); }
						try { reconstruct(poly); reconstruct(poly?.paired); } catch (Exception e) { points.AppendText("\r\nException: "+e.GetLongMessage()); }
						tools.AddItems(pasteButton,parseButton,applyButton);
						split.Add1(draw);
						right.Add1(points,tools);
						right.Add2(log,dpos);
						split.Add2(right);
						this.AddControl(split);
						ResumeLayout(true);
						pasteButton.Click += (a,b)=>{ points.SelectAll(); points.Paste(); };
						parseButton.Click += process;
						applyButton.Click += apply;
						draw.Paint += paint;
						draw.MouseMove += (o,a)=>
						{	if (this.poly==null) return;
							var cr = draw.ClientRectangle;
							if (!cr.Contains(a.Location)) return;
							var box = new Rc(this.poly.box);
							if (this.poly.paired!=null) box.Join(this.poly.paired.box);
							if (box.IsEmpty) return;
							// Maps the cursor linearly over the joined box of both halves;
							// latitude counts down from the top edge, since screen y grows
							// downward.
							double lon = box.fr.Lon + (box.to.Lon-box.fr.Lon) * (a.X-cr.X) / cr.Width;
							double lat = box.to.Lat - (box.to.Lat-box.fr.Lat) * (a.Y-cr.Y) / cr.Height;
							dpos.Text = STR.Invariant("{0,10:F7} {1,11:F7}",lat,lon);
						};
					}
					/// <summary>
					/// Lists each non-NaN latitude with its column's longitude; column i owns
					/// entries idx(i) up to idx(i+1), and the last column runs to the end of lats.
					/// </summary>
					void report(GpsPoly poly,bool newline=false)
					{	if (poly==null) return;
						if (newline) log.AppendText("\r\n");
						for (int i=0,j=0; i<poly.lonidx.Length;)
						{	double lon = poly.clon(i++);
							int step = i<poly.lonidx.Length ? poly.idx(i) : poly.lats.Length;
							for (; j<step; ++j)
							{	double lat = poly.clat(j);
								if (!double.IsNaN(lat)) log.AppendText(Lang.lfmt("{0,11:F7} {1,10:F7}\r\n",lat,lon));
							}
						}
					}
					/// <summary>
					/// Rebuilds point chains from the column index: it follows row j rightward
					/// while the next column has an entry in that row, then steps one column back
					/// and one row down; when a chain runs off, the next chain starts at column 0,
					/// row k+1.
					/// </summary>
					void reconstruct(GpsPoly poly)
					{	if (poly==null) return;
						// Caps the walk at one step per stored latitude plus one, so an
						// inconsistent index ends with GUARD instead of looping.
						int guard = poly.lats.Length + 1;
						int i=0, j=0, k=0;
						bool conti = false;
						points.AppendText(STR.Invariant("{0} #{1}\r\n",poly.upper ? "UPPER" : "LOWER",k+1));
						while (--guard>=0)
						{	if (i<0 || i>=poly.lonidx.Length) { if (!conti) points.AppendText(STR.Invariant("\r\nERROR: INDEX {0} out of 0..{1}\r\n",i,poly.lonidx.Length-1)); return; }
							int start = poly.idx(i), endj = i+1 >= poly.lonidx.Length ? poly.lats.Length : poly.idx(i+1);
							if (j<0 || j>=endj-start)
							{	if (conti) { i = 0; j = ++k; start = poly.idx(i); endj = i+1 >= poly.lonidx.Length ? poly.lats.Length : poly.idx(i+1); if (j>=endj-start) return; points.AppendText(STR.Invariant("{0} #{1}\r\n",poly.upper ? "UPPER" : "LOWER",k+1)); }
								else { points.AppendText(STR.Invariant("\r\nERROR: INDEX {0},{1} out of 0..{2}\r\n",i,j,endj-start-1)); return; }
							}
							double lat = poly.clat(j+start), lon = poly.clon(i);
							if (double.IsNaN(lat)) { points.AppendText(STR.Invariant("\r\nERROR: NO POS AT [{0}:{1}+{2}; {3:F7}]\r\n",i,j,start,lon)); return; }
							conti = false;
							if (++i>=poly.lonidx.Length || double.IsNaN(poly.clat(j+poly.idx(i)))) conti = true;
							// '<' marks a turn back, '>' a continuation to the right, followed by
							// column, row and column start.
							points.AppendText(STR.Invariant("{0,10:F7} {1,11:F7} {2} {3}:{4}+{5}\r\n",lat,lon,conti ? '<' : '>',i-1,j,start));
							if (conti) { i-=2; ++j; }
						}
						points.AppendText("\r\nERROR: GUARD\r\n");
					}
					void paint(object sender,PaintEventArgs e)
					{	if (poly==null) return;
						var box = new Rc(poly.box);
						Rectangle cr = draw.ClientRectangle;
						if (cr.IsEmpty) return;
						if (poly.paired==null)
						{	if (box.IsEmpty) return;
							using (var ctx=new PaintContext(e,box,cr)) paint(poly,ctx);
						}
						else
						{	box.Join(poly.paired.box);
							if (box.IsEmpty) return;
							using (var ctx=new PaintContext(e,box,cr))
							{	paint(poly,ctx);
								paint(poly.paired,ctx);
							}
						}
					}
					/// <summary>
					/// Draws segments between neighbouring columns, joining each entry of the
					/// previous column in order to the next entry of column i and skipping pairs
					/// with an int.MinValue end.
					/// </summary>
					void paint(GpsPoly poly,PaintContext ctx)
					{	if (poly.box.IsEmpty) return;
						int x0 = poly.lon(0), j = 0;
						for (int i=1; i<poly.lonidx.Length; ++i)
						{	int idx1 = poly.idx(i), x1 = poly.lon(i), end0=idx1;
							for (; j<idx1; ++j)
							{	int y0 = poly.lat(j);
								if (y0==int.MinValue) continue;
								int y1 = poly.lat(end0++);
								if (y1==int.MinValue) continue;
								ctx.Line(x0,y0,x1,y1,Pens.Black);
							}
							x0 = x1;
							j = idx1;
						}
					}
					/// <summary>
					/// Maps fixed-point points into the panel with a 4-pixel margin, flipping
					/// latitude so north is up; Dispose only suppresses finalization.
					/// </summary>
					class PaintContext : IDisposable
					{	PaintEventArgs e;
						Rc box;
						RectangleF cr;
						public PaintContext(PaintEventArgs e,Rc box,RectangleF cr) { this.e=e; this.box=box; this.cr=cr; }
						public void Dispose() { GC.SuppressFinalize(this); }
						/// <summary>
						/// box.Width and Height are in 1e-7 units, hence the 1e-7 factor against
						/// Lon and Lat in degrees; paint never passes an empty box, so neither
						/// divisor is zero.
						/// </summary>
						public PointF Convert(Pt pt) { return new PointF((float)(cr.X+4+(cr.Width-9)*(pt.Lon-box.fr.Lon)/(box.Width*1e-7)),(float)(cr.Y+4+(cr.Height-9)*(box.to.Lat-pt.Lat)/(box.Height*1e-7))); }
						public void Line (Pt fr,Pt to,Pen pen) { var ip = Convert(fr); var id = Convert(to); e.Graphics.DrawLine(pen,ip,id); }
						public void Line (int x0,int y0,int x1,int y1,Pen pen) { Line(new Pt(y0,x0),new Pt(y1,x1),pen); }
					}
					/// <summary>
					/// Reads each line as latitude then longitude from digit runs only; a sign
					/// counts as a separator, so every value is non-negative, e.g. "50.0755
					/// 14.4378" gives lat 50.0755, lon 14.4378.
					/// </summary>
					void process(object sender,EventArgs e)
					{	applyButton.Enabled = false;
						var pts = new List<Pt>();
						foreach (string line in points.Lines)
						{	double n=0, f=0, m=1;
							int i=0;
							for (; i<line.Length && !char.IsDigit(line[i]); ++i) ;
							for (; i<line.Length &&  char.IsDigit(line[i]); ++i) f = f*10 + line[i]-'0';
							for (; i<line.Length && !char.IsDigit(line[i]); ++i) ;
							for (; i<line.Length &&  char.IsDigit(line[i]); ++i) f += (line[i]-'0') * (m*=0.1);
							for (; i<line.Length && !char.IsDigit(line[i]); ++i) ;
							for (; i<line.Length &&  char.IsDigit(line[i]); ++i) n = n*10 + line[i]-'0';
							for (; i<line.Length && !char.IsDigit(line[i]); ++i) ;
							// A line with nothing after the second number's integer digits is
							// skipped, so a longitude needs a fractional part.
							if (i>=line.Length) continue;
							m = 1;
							for (; i<line.Length &&  char.IsDigit(line[i]); ++i) n += (line[i]-'0') * (m*=0.1);
							pts.Add(new Pt(n,f));
						}
						// With no points, Apply stays disabled and the current poly is kept.
						if (pts.Count==0) return;
						poly = new GpsPoly();
						poly.gen2(pts);
						draw.Invalidate();
						applyButton.Enabled = true;
					}
					void apply(object sender,EventArgs e)
					{	DialogResult = DialogResult.OK;
						Close();
					}
					/// <summary>
					/// Double buffering and ResizeRedraw avoid flicker and repaint the whole
					/// picture on resize.
					/// </summary>
					class DrawPanel : Panel
					{	internal DrawPanel()
						{	DoubleBuffered = true;
							SetStyle(ControlStyles.ResizeRedraw,true);
							Cursor = Cursors.Cross;
							Dock = DockStyle.Fill;
							BackColor = Color.White;
							ForeColor = Color.Black;
						}
					}
				}
			}
			partial struct Line : IComparable<Line>
			{	public uint x0;
				public uint x1;
				public ushort y0;
				public ushort y1;
				public Line(uint alon,ushort alat,uint blon,ushort blat) { x0 = alon; x1 = blon; y0 = alat; y1 = blat; }
				/// <summary>
				/// With maximal end values, this line sorts after every line that shares its start
				/// under CompareTo.
				/// </summary>
				public Line(uint alon,ushort alat) { x0 = alon; y0 = alat; x1 = uint.MaxValue; y1 = ushort.MaxValue; }
				/// <summary>
				/// Orders by x0, then y0, then x1, then y1.
				/// </summary>
				public int CompareTo(Line other) { int comp; return (comp=x0.CompareTo(other.x0))!=0 || (comp=y0-other.y0)!=0 || (comp=x1.CompareTo(other.x1))!=0 ? comp : y1-other.y1; }
			}
		}
	}
}
