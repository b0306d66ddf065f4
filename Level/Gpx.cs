/*
 * Converts position records into GPX 1.1 tracks, and reads or writes them as XML through the
 * attribute-driven XmlPropsAttribute serializer. The record constructor first splits the record
 * stream into segments, then wraps each segment in its own track named after its time span. Points
 * carry coordinates, elevation, time, speed and the source record's text, and the markers on each
 * class give the XML element and attribute names.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using Solvario;

namespace Level {
    [XmlName("gpx")][Props("")][XmlItem(typeof(Gpx.Trk))]
    public class Gpx : FireList<Object> {
        public void Save(Stream s) {
            // Indentation keeps the output readable. The root element is written by hand with the
            // GPX namespace and version, and this object is then passed to XmlPropsAttribute.Write
            // inside that root.
            using(var wr = XmlWriter.Create(s, new XmlWriterSettings() { Indent = true })) {
                wr.WriteStartDocument();
                wr.WriteStartElement("gpx", "http://www.topografix.com/GPX/1/1");
                wr.WriteAttributeString("xmlns", "http://www.topografix.com/GPX/1/1");
                wr.WriteAttributeString("version", "1.1");
                wr.WriteAttributeString("creator", "Norrorio");
                XmlPropsAttribute.Write(wr, this);
                wr.Close();
            }
        }
        public static Gpx Deserialize(Stream s) {
            using(var xr = XmlReader.Create(s)) {
                Gpx doc = null;
                // Any exception while reading is swallowed, so malformed or non-GPX input gives
                // null rather than an error, and callers must check for null.
                try { doc = (Gpx)XmlPropsAttribute.Read(xr, typeof(Gpx)); } catch(Exception) { }
                xr.Close();
                return doc;
            }
        }
        public void Save(String path) {
            // FileMode.Create replaces any existing file at the path.
            using(Stream s = new FileStream(path, FileMode.Create)) Save(s);
        }
        public static Gpx Deserialize(String path) {
            using(Stream s = new FileStream(path, FileMode.Open, FileAccess.Read)) 
                return Deserialize(s);
        } 
        public Gpx() { }
        public Gpx(IEnumerable<Record> recs) {
            // Each segment found by the Trk splitter becomes a separate one-segment track, so
            // three segments give three tracks.
            foreach(var seg in new Trk(recs)) {
                var trk = new Trk();
                trk.Add(seg);
                // min takes the first point and max the last point whose year is after 2000, so
                // the name assumes the points are in time order. Points with no usable time hold
                // DateTime.MinValue and are skipped. If no point qualifies, the name reads
                // DateTime.MaxValue .. DateTime.MinValue.
                DateTime min = DateTime.MaxValue, max = DateTime.MinValue;
                foreach(var pt in seg) {
                    if(pt.time.Year <= 2000) continue;
                    if(min == DateTime.MaxValue) min = pt.time;
                    max = pt.time;
                }
                trk.name = "{0:s} .. {1:s}".Invariant(min, max);
                Add(trk);
            }
        }
        [XmlName("trk")][Props(".")][XmlItem(typeof(Gpx.Trk.Seg))]
        public class Trk : FireList<Trk.Seg> {
            [XmlE("name")][Default(null)]
            public String name;
            public Trk() { }
            public Trk(IEnumerable<Record> recs) {
                Seg seg = null;
                TriState is1 = TriState.Unspecified;
                foreach(var r in recs) {
                    var rp = r as Record.LatLon;
                    if(rp == null || !rp.valid) continue;
                    TriState is2 = TriState.Unspecified;
                    // For the four record types listed, bit 0 of io gives the state. Any other
                    // LatLon record leaves the state Unspecified.
                    if(r is Record.SmallIoTacho) is2 = (((Record.SmallIoTacho)r).io & 1) == 0 ? TriState.No : TriState.Yes;
                    else if(r is Record.State3) is2 = (((Record.State3)r).io & 1) == 0 ? TriState.No : TriState.Yes;
                    else if(r is Record.CanKey) is2 = (((Record.CanKey)r).io & 1) == 0 ? TriState.No : TriState.Yes;
                    else if(r is Record.CanHist) is2 = (((Record.CanHist)r).io & 1) == 0 ? TriState.No : TriState.Yes;
                    // A new segment starts only where the bit goes from 0 on the previous LatLon
                    // record to 1 on this one. For example, bits 0,0,1,1,0,1 give segments of
                    // points 1–2, 3–5 and 6. An Unspecified record between them resets is1, so no
                    // split happens across it.
                    if(is2 == TriState.Yes && is1 == TriState.No && seg != null) {
                        Add(seg); seg = null;
                    }
                    is1 = is2;
                    if(seg == null) seg = new Seg();
                    seg.Add(new Seg.Pt(rp));
                }
                if(seg != null) Add(seg);
            }
            [XmlName("trkseg")][Props("")][XmlItem(typeof(Gpx.Trk.Seg.Pt))]
            public class Seg : FireList<Seg.Pt> {
                public Seg() { }
                /// <summary>
                /// Unlike the Trk splitter, this keeps every valid LatLon record in a single
                /// segment.
                /// </summary>
                public Seg(IEnumerable<Record> recs) {
                    foreach(var r in recs) {
                        var rp = r as Record.LatLon;
                        if(rp == null || !rp.valid) continue;
                        Add(new Pt(rp));
                    }
                }
                [XmlName("trkpt")][Props(".")]
                public class Pt {
                    [XmlA("lat")][Default(Double.NaN)]
                    public Double lat = Double.NaN;
                    [XmlA("lon")][Default(Double.NaN)]
                    public Double lon = Double.NaN;
                    [XmlE("ele")][Default(Double.NaN)]
                    public Double ele = Double.NaN;
                    [XmlE("time")][Default(null)]
                    public String TimeString {
                        // "s" gives the sortable yyyy-MM-ddTHH:mm:ss form without a zone suffix,
                        // and an unset time is written as null.
                        get { return time == DateTime.MinValue ? null : time.ToString("s"); }
                        // When parsing fails, including on null, TryParse leaves time at
                        // DateTime.MinValue, which the getter then reports as null.
                        set { DateTime.TryParse(value, out time); }
                    }
                    [XmlNo]
                    public DateTime time = DateTime.MinValue;
                    [XmlE("speed")][Default(Double.NaN)]
                    public Double speed = Double.NaN;
                    [XmlE("desc")][Default(null)]
                    public String desc;
                    public Pt() { }
                    public Pt(Record.IPos rec) {
                        lat = rec.Latitude; lon = rec.Longitude; ele = rec.Altitude;
                        DateTime tm = rec.Time;
                        // Times in or before the year 2000 count as unset and stay at
                        // DateTime.MinValue.
                        if(tm.Year > 2000) time = tm;
                        var rr = rec as Record.Small;
                        // 1000/3600 is the km/h to m/s factor, so 36 becomes 10. Other record
                        // kinds keep speed at NaN.
                        if(rr != null) speed = rr.speed * (1000.0 / 3600.0);
                        desc = rec.ToString();
                    }
                }
            }
        }
    }
}
