/*
 * Encodes a polygon outline into a compact column form and moves it to and from a binary stream
 * and XML attributes. gen1 builds that form: it fits the bounding box into fixed bit widths, makes
 * each distinct compressed longitude a column, cuts every edge where it crosses a column, then
 * sweeps the columns left to right listing the latitudes each one holds. lon, lat and idx decode
 * entries using the box origin and the three width and shift bytes. Prepare has to run on each
 * polygon before Write, since it fills the nxoff link that chains one polygon to the next. Scratch
 * lists are reused between calls through static caches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.IO;
using System.Threading;

using Solvario;

namespace Level
{
  partial class C7
  {

    [Display("GPS Polygon"), Editor(typeof(GpsPoly.Editor), typeof(UITypeEditor))]
    public partial class GpsPoly: GpsObject
    {

      protected override string acronym { get { return "gpspg"; } }

      protected static void SetNextOff(GpsPoly other, ushort nxoff) { other.nxoff = nxoff; }

      #region /// Data fields ///

      /// <summary>
      /// Offset of the next polygon in the written output; it is set by that polygon's Prepare, and
      /// 0 ends the chain.
      /// </summary>
      [NonSerialized]
      protected internal ushort nxoff;
      [NonSerialized]
      protected internal GpsPoly paired;
      [NonSerialized]
      protected internal LogicInput logic;

      protected Rc box;
      protected bool upper;     //or lower
      /// <summary>
      /// Number of low bits in each lonidx entry that hold the start index into lats; the high bits
      /// hold the compressed longitude.
      /// </summary>
      protected byte idxbits;   //12
      /// <summary>
      /// Right shift applied to longitude offsets from box.fr.lon so they fit the 32 - idxbits high
      /// bits.
      /// </summary>
      protected byte lonshift;
      /// <summary>
      /// Right shift applied to latitude offsets so they fit 16 bits and stay below 0xFFFF.
      /// </summary>
      protected byte latshift;

      protected uint idxmask { get { return (1U << idxbits) - 1; } }

      #endregion

      #region /// Size and coordinates ///

      /// <summary>
      /// Written byte size: 40 fixed bytes plus 4 per lonidx entry and 2 per lats entry. For
      /// example, 3 columns and 5 latitudes give 40 + 12 + 10 = 62.
      /// </summary>
      [Browsable(false), XmlNo]
      public int sz { get { return /*header-sized part*/40 + ((lonidx.Length << 1) + lats.Length << 1); } }

      /// <summary>
      /// Index in lats where column i's latitudes start; the next column's idx is where that run
      /// ends.
      /// </summary>
      public int idx(int i) { return (int)(lonidx[i] & idxmask); }
      /// <summary>
      /// The high bits are shifted back by lonshift and added to the origin, so longitudes come
      /// back with a precision of 2^lonshift units.
      /// </summary>
      public int lon(int i) { return box.fr.lon + (int)(lonidx[i] >> idxbits << lonshift); }
      public int lat(int i) {
        ushort lat = lats[i];
        // 0xFFFF is a marker, not a latitude; it decodes to int.MinValue so callers can tell it
        // apart.
        if(lat == 0xFFFF) return int.MinValue;
        return box.fr.lat + (lat << latshift);
      }
      public double clon(int i) { return Pt.ConvertLon(lon(i)); }
      public double clat(int i) { return Pt.ConvertLat(lat(i)); }

      #endregion

      protected override void SetNodeIndex() { SetNodeIndex(3); }

      #region /// I/O ///

      public override void Read(Stream s)
      {
        // Reading starts at the name, one byte later than Write begins. It drops the byte, word
        // and uint that Write fills with 0, nxoff and 0, so nxoff is not restored.
        Name = s.str(8);
        s.b();
        s.w();
        s.u();
        box.Read(s);
        // A stored 0 means the upper part, matching Write.
        upper = s.b() == 0;
        idxbits = s.b();
        lonshift = s.b();
        latshift = s.b();
        lonidx = new uint[s.w()];
        lats = new ushort[s.w()];
        for(int i=0; i<lonidx.Length; i++) lonidx[i] = s.u();
        for(int i=0; i<lats.Length; i++) lats[i] = s.w();
      }

      public override void Prepare(ref int off)
      {
        PrepareAdjust4(ref off);
        if(root.wrctx.prevPoly != null)
          root.wrctx.prevPoly.nxoff = (ushort)off;
        if(root.wrctx.fstPoly == null) root.wrctx.fstPoly = this;
        root.wrctx.prevPoly = this;
        nxoff = 0; //prepare for termination
        off += sz;
      }

      public override void Write(Stream s)
      {
        s.b(OID.POLY).str(name, 8).b(0); //res
        s.w(nxoff).u(0); //next
        box.Write(s);
        s.b(upper? 0: 1).b(idxbits);
        s.b(lonshift).b(latshift);
        s.w(lonidx.Length).w(lats.Length);
        for(int i=0; i<lonidx.Length; i++) s.u(lonidx[i]);
        for(int i=0; i<lats.Length; i++) s.w(lats[i]);
      }

      [XmlNo, ReadOnly(true)]
      public string BoundingBox { get { return Lang.lfmt("{0}..{1}", box.fr, box.to); } }
      [XmlNo, ReadOnly(true)]
      public bool UpperPart { get { return upper; } }

      /// <summary>
      /// Round-trips through the same "{0}..{1}" text that BoundingBox shows, parsed back by Rc's
      /// string constructor.
      /// </summary>
      [XmlA("box"), Browsable(false)]
      public string XmlBox { get { return BoundingBox; } set { box = new Rc(value); } }
      [XmlA("up"), Browsable(false)]
      public bool XmlUp { get { return upper; } set { upper = value; } }
      [XmlA("bits"), Browsable(false)]
      public string XmlBits {
        get { return Lang.lfmt("{0} {1} {2}", idxbits, lonshift, latshift); }
        set {
          // Expects three numbers in the getter's order: idxbits, lonshift, latshift.
          string[] s = value.SplitList(); idxbits = byte.Parse(s[0]);
          lonshift = byte.Parse(s[1]); latshift = byte.Parse(s[2]);
        }
      }
      [XmlE("lx"), Browsable(false)]
      [TypeConverter(typeof(UIntArrayConverter))]
      public uint[] XmlLX { get { return lonidx; } set { lonidx = value; } }
      [XmlE("la"), Browsable(false)]
      [TypeConverter(typeof(UShortArrayConverter))]
      public ushort[] XmlLA { get { return lats; } set { lats = value; } }

      #endregion

      #region /// Generating ///

      /// <summary>
      /// Offset from box.fr.lon divided by 2^lonshift, with halves rounded up. With lonshift 2, an
      /// offset of 13 becomes 6, which is even, so the result is 3. An offset of 14 becomes 7,
      /// which is odd, so it is bumped to 8 and gives 4.
      /// </summary>
      uint pressLon(int x)
      {
        x -= box.fr.lon;
        if(lonshift == 0) return (uint)x;
        x >>= lonshift - 1;
        if((x & 1) != 0) x ++; //round up
        return (uint)(x >> 1);
      }
      /// <summary>
      /// Same rounding for latitude. gen1 picks latshift so that points inside the box compress
      /// below 0xFFFF.
      /// </summary>
      ushort pressLat(int y)
      {
        y -= box.fr.lat;
        if(latshift == 0) return (ushort)y;
        y >>= latshift - 1;
        if((y & 1) != 0) y ++; //round up
        return (ushort)(y >> 1);
      }
      /// <summary>
      /// Rebuilds box, shifts, lonidx and lats from an outline whose last point joins back to the
      /// first. If the box is empty, it returns with lonidx and lats left null.
      /// </summary>
      internal void gen1(IList<Pt> pts, bool upper)
      {
        lonshift = latshift = 0; lonidx = null; lats = null; this.upper = upper;
        box = new Rc(pts); if(box.IsEmpty) return;
        if(idxbits == 0) idxbits = 12;
        // First guess: the bits the width needs beyond the 32 - idxbits available. With 12 index
        // bits, a 23-bit width gives 3. The loop below raises it if rounding still reaches the
        // limit.
        lonshift = (byte)Math.Max(0, FireMath.BitLen(box.to.lon - box.fr.lon) - (32 - idxbits));
        latshift = (byte)Math.Max(0, FireMath.BitLen(box.to.lat - box.fr.lat) - 16);

        // Precedence makes this 1 << (32 - idxbits), which is 2^20 for 12 index bits.
        uint idxlimit = 1U << 32 - idxbits;
        uint wmax;
        for(;;) {
          wmax = (uint)(box.to.lon - box.fr.lon);
          if(lonshift > 0) { wmax >>= lonshift - 1; if((wmax & 1) > 0) wmax ++; wmax >>= 1; }
          if(wmax < idxlimit) break;
          lonshift ++;
        }
        // If rounding dropped part of the width, box.to.lon is pulled back to the largest
        // longitude lon() can return.
        int exlon = box.fr.lon + (int)(wmax << lonshift);
        if(box.to.lon > exlon) box.to.lon = exlon;

        uint hmax;
        for(;;) {
          hmax = (uint)(box.to.lat - box.fr.lat);
          if(latshift > 0) { hmax >>= latshift - 1; if((hmax & 1) > 0) hmax ++; hmax >>= 1; }
          // 0xFFFF is kept free for the no-continuation marker.
          if(hmax < 0xFFFF) break;
          latshift ++;
        }
        int exlat = box.fr.lat + (int)(hmax << latshift);
        if(box.to.lat > exlat) box.to.lat = exlat;

        // Exchange leaves null behind, so a concurrent call allocates its own list. The list goes
        // back only if the slot is still empty.
        List<int> lons = Interlocked.Exchange(ref xaCache, null);
        if(lons == null) lons = new List<int>();
        foreach(Pt pt in pts) lons.Add(pt.lon);
        lons.Sort(); uint[] lx = new uint[lons.Count];
        int p = 0; uint u = uint.MaxValue;
        foreach(int lon in lons) {
          uint x = pressLon(lon) << idxbits;
          // After sorting, equal compressed values are adjacent, so comparing with the last kept
          // one removes duplicates. The low index bits stay zero until the sweep fills them.
          if(x != u) lx[p ++] = u = x; //otherwise skip dups
        }
        lons.Clear(); Interlocked.CompareExchange(ref xaCache, lons, null); lons = null;
        if(p == lx.Length) lonidx = lx; // nothing removed, keep it
        else {
          lonidx = new uint[p];
          Array.Copy(lx, lonidx, p);
        }

        List<Line> lns = Interlocked.Exchange(ref lnCache, null);
        if(lns == null) lns = new List<Line>();
        // Boundary latitude whose segments are dropped when both ends lie on it: the top of the
        // box for the upper part, 0 otherwise.
        ushort topv = upper? pressLat(box.to.lat): (ushort)0;
        int i = 0;
        do {
          // Pairs each point with the next one and the last with the first. i wraps to 0 after the
          // last pair, which ends the do-while.
          Pt at = pts[i++]; if(i == pts.Count) i = 0; Pt bt = pts[i];
          // Segments run left to right so the column walk below moves upward through lonidx.
          if(at.lon > bt.lon) { var t = at; at = bt; bt = t; }
          uint ax = pressLon(at.lon), bx = pressLon(bt.lon);
          ushort ay = pressLat(at.lat), by = pressLat(bt.lat);
          if(ax == bx) continue; //ignore vertical lines

          //line is interesting if it breaks across lonidx boundary or if inside region
          if(ay == topv && by == topv) continue;
          //cut segment in accordance with lonidx (there's at least one point)
          int j = Array.BinarySearch(lonidx, ax << idxbits);
          // ax came from a point's longitude, so it is a lonidx value, and its low bits are still
          // zero. The search therefore finds its column, and j++ moves to the next column.
          j ++; //uniquely positive
          for(; j < lonidx.Length; j ++) {
            uint nx = lonidx[j] >> idxbits;
            if(nx >= bx) break;
            int nlon = box.fr.lon + (int)(nx << lonshift);
            // Crossing latitude is interpolated in uncompressed units using long arithmetic, so
            // the product of two differences cannot overflow. For example, a segment from (0,0) to
            // (100,50) crossing lon 40 gives 50*40/100 = 20.
            ushort nlat = pressLat(at.lat + (int)(((long)(bt.lat - at.lat)*(nlon - at.lon))/(bt.lon - at.lon)));
            lns.Add(new Line(ax, ay, nx, nlat));
            ax = nx; ay = nlat;
          }
          lns.Add(new Line(ax, ay, bx, by));
        } while(i > 0);
        // The sweep below needs lines with the same x0 to sit together in this order.
        lns.Sort();

        List<Line> l2 = Interlocked.Exchange(ref l2Cache, null);
        List<ushort> yy = Interlocked.Exchange(ref yyCache, null);
        List<ushort> ya = Interlocked.Exchange(ref yaCache, null);
        List<ushort> yb = Interlocked.Exchange(ref ybCache, null);
        if(l2 == null) l2 = new List<Line>();
        if(yy == null) yy = new List<ushort>();
        if(ya == null) ya = new List<ushort>();
        if(yb == null) yb = new List<ushort>();
        // Sweep state: px is the current column, ya holds the latitudes entering it, l2 holds the
        // lines starting at it, and yy is the output. The first column is seeded with the start
        // latitudes of its lines.
        uint px = lonidx[0] >> idxbits;
        for(i=0; i<lns.Count; i++) {
          Line L = lns[i]; if(px != L.x0) break;
          ya.Add(L.y0);
        }
        int q = 0;
        for(i=0;;) {
          if(i < lns.Count) {
            Line L = lns[i];
            if(px == L.x0) { //add current line to next state
              i ++;
              l2.Add(L); continue;
            }
          }
          // Each entering latitude is recorded. If a line starts there, its end is carried on;
          // otherwise 0xFFFF is. Marker entries are recorded but carry nothing forward, so a
          // column's leading entries match, in order, the previous column's non-marker entries.
          foreach(ushort z in ya) {
            yy.Add(z);
            if(z == 0xFFFF) continue;
            int k = ~l2.BinarySearch(new Line(px, z)) - 1;
            if(k >= 0 && l2[k].y0 == z) {
              yb.Add(l2[k].y1); l2.RemoveAt(k);
            }
            else yb.Add(0xFFFF);
          }
          List<ushort> tmp = ya;
          ya = yb; yb = tmp; yb.Clear();
          // Unmatched lines start new chains: their start goes into this column and their end into
          // the next column's entering list.
          foreach(Line L in l2) {
            yy.Add(L.y0);
            ya.Add(L.y1);
          }
          l2.Clear();
          // Stores where the next column's latitudes start; column 0 keeps index 0. For example, a
          // first column with 2 entries gives lonidx[1] the index 2.
          lonidx[++q] |= (uint)yy.Count;
          if(i == lns.Count) {
            // No lines start at the last column, so it holds only the latitudes carried into it.
            yy.AddRange(ya);
            break;
          }
          px = lns[i].x0;
        }

        lats = yy.ToArray();
        lns.Clear(); Interlocked.CompareExchange(ref lnCache, lns, null); lns = null;
        l2.Clear(); Interlocked.CompareExchange(ref l2Cache, l2, null); l2 = null;
        yy.Clear(); Interlocked.CompareExchange(ref yyCache, yy, null); yy = null;
        ya.Clear(); Interlocked.CompareExchange(ref yaCache, ya, null); ya = null;
        yb.Clear(); Interlocked.CompareExchange(ref ybCache, yb, null); yb = null;
      }

      /// <summary>
      /// One spare list per role, shared by all instances and swapped in and out atomically by
      /// gen1.
      /// </summary>
      static List<int> xaCache;
      static List<Line> lnCache, l2Cache;
      static List<ushort> yyCache, yaCache, ybCache;


      #endregion

    } //class GpsPoly
  }
}
