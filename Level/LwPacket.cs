/*
 * Parses comma-separated text messages shaped +KIND:GTxxx,fields...,counter$ into a kind, a
 * three-letter type, the IMEI, a hexadecimal counter, a send time and blocks of twelve-field
 * position points, and builds the matching acknowledgement text. Every WhitePacket constructor
 * runs Parse at once. parts stays null when the text fails any check, and that is what Corrupted
 * reports. Both packet classes decide Accepts by comparing counters, so a message and its reply
 * are paired through cntr.
 */
using System;
using System.Globalization;
using Solvario;

namespace Level {
    public class WhitePacket : TxtPacket {
        /// <summary>
        /// Fallback that ParseTime assigns when a timestamp field cannot be read.
        /// </summary>
        public static DateTime ZeroTime = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public String kind;
        public String type;
        public String[] parts;
        public UInt64 imei;
        public DateTime stm;
        public DateTime gtm;
        public Pt[] pts;
        public UInt16 cntr;
        /// <summary>
        /// odo, bv and bp keep NaN or 0xff when the message type does not supply them.
        /// </summary>
        public Double odo = Double.NaN;
        public Single bv = Single.NaN;
        public Byte bp = 0xff;
        public WhitePacket(ILink link, Byte[] raw) : base(link, raw) {
            Parse();
        }
        public WhitePacket(String str) : base(str) {
            Parse();
        }
        public WhitePacket(Byte[] rawstr, Int32 index, Int32 count) : base(rawstr, index, count) {
            Parse();
        }
        public override Boolean Corrupted => parts == null;

        public struct Pt {
            public DateTime time;
            public Double lat, lon;
            public Double odo;
            public Single spd, alt;
            public UInt16 cog;
            public UInt16 mcc, mnc, lac, bts;
            public Byte acc;

            /// <summary>
            /// Combines the two codes as mcc*1000+mnc, so 262 and 1 give 262001.
            /// </summary>
            public UInt32 operid => mcc * 1000u + mnc;
            /// <summary>
            /// Reads twelve consecutive fields from idx in this order: acc, spd, cog, alt, lon,
            /// lat, time, mcc, mnc, lac, bts, odo, which is why callers step by 12. A field that
            /// fails to parse becomes 0, except lon and lat, which become NaN, and time, which
            /// becomes ZeroTime. The caller must make sure idx+11 is inside par.
            /// </summary>
            public void Parse(String[] par, Int32 idx) {
                Byte.TryParse(par[idx++], out acc);
                Single.TryParse(par[idx++], NumberStyles.Currency, Lang.XxInfo, out spd);
                UInt16.TryParse(par[idx++], out cog);
                Single.TryParse(par[idx++], NumberStyles.Currency, Lang.XxInfo, out alt);
                if(!Double.TryParse(par[idx++], NumberStyles.Currency, Lang.XxInfo, out lon)) lon = Double.NaN;
                if(!Double.TryParse(par[idx++], NumberStyles.Currency, Lang.XxInfo, out lat)) lat = Double.NaN;
                ParseTime(par[idx++], out time);
                // Area and cell identifiers are hexadecimal in the message, unlike the decimal
                // speed, course, altitude, country and network codes.
                UInt16.TryParse(par[idx++], out mcc);
                UInt16.TryParse(par[idx++], out mnc);
                UInt16.TryParse(par[idx++], NumberStyles.HexNumber, Lang.XxInfo, out lac);
                UInt16.TryParse(par[idx++], NumberStyles.HexNumber, Lang.XxInfo, out bts);
                Double.TryParse(par[idx++], NumberStyles.Currency, Lang.XxInfo, out odo);
            }
        }
        public static Boolean ParseTime(String s, out DateTime tm) {
            // Accepts exactly 14 digits read as UTC, and AdjustToUniversal keeps the result's Kind
            // as Utc.
            if(DateTime.TryParseExact(s, "yyyyMMddHHmmss", 
                Lang.XxInfo, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out tm))
            return true;
            tm = ZeroTime; return false;
        }
        protected virtual void Parse() {
            // Rejects the text unless it is at least 16 characters long, starts with '+' and ends
            // with '$', and its last comma sits six characters from the end. That leaves exactly
            // four characters for the counter before '$'.
            if(text.Length < 16 || text[0] != '+' || text[text.Length - 1] != '$') return;
            if(text.LastIndexOf(',') != text.Length - 6) return;
            Int32 p1 = text.IndexOf(':');
            Int32 p2 = text.IndexOf(',');
            // The first ':' must be at index 4 or later and the first ',' exactly six characters
            // after it, which ':GT' plus a three-letter type fills.
            if(p1 < 4 || p2 != p1 + 6 || p1 >= text.Length - 6) return;
            if(text[p1+1] != 'G' || text[p1+2] != 'T') return;
            kind = text.Substring(1, p1 - 1);
            type = text.Substring(p1 + 3, 3);
            // The fields run from after the first comma up to, but not including, '$'. So p[1] is
            // the IMEI and the last field is the counter.
            var p = text.Substring(p2 + 1, text.Length - p2 - 2).Split(',');
            if(p.Length < 2) return;
            if(!UInt64.TryParse(p[1], out imei)) return;
            if(!UInt16.TryParse(p[p.Length - 1], NumberStyles.HexNumber, Lang.XxInfo, out cntr)) return;
            if(type.Length != 3 || !type.IsAllUpperAscii()) return;
            // ACK messages are accepted after the header checks alone. Kinds other than ACK, RESP
            // and BUFF leave parts null.
            if(kind == "ACK") { parts = p; return; }
            if(kind != "RESP" && kind != "BUFF") return;
            // n is the point count, j the index of the first point's first field, and tx the
            // send-time field just before the counter.
            Int32 n = 0, j = 6, tx = p.Length - 2;
            if(type == "FRI" || type == "GEO" || type == "SPD" || type == "SOS" || type == "RTL" || type == "PNL" || type == "NMR" || type == "DIS" || type == "DOG" || type == "IGL") {
                if(p.Length < 21) return;
                // An NMR message whose p[2] matches the literal compared here carries one point at
                // index 8, with bp at index 7.
                if(p[3] != "GV500" && type == "NMR" && p[2] == "GL500") {
                    if(p.Length < 24) return;
                    Byte.TryParse(p[7], out bp);
                    n = 1; j = 8;
                } else {
                    if(p[3] != "GV500") {
                        Byte.TryParse(p[p.Length - 3], out bp);
                        Int32.TryParse(p[5], out n);
                    }
                    // When p[3] matches the literal or p[5] gives 10 or more, the layout is taken
                    // as shifted by one field: the count comes from p[6] and points start at index
                    // 7.
                    if(p[3] == "GV500" || n >= 10) {
                        if(p.Length < 22) return;
                        Byte.TryParse(p[p.Length - 3], out bp);
                        Int32.TryParse(p[6], out n); j = 7;
                    }
                }
            } else if(type == "LBC") {
                if(p.Length < 19) return;
                n = 1; j = 4;
            } else if(type == "GCR") {
                if(p.Length < 21) return;
                n = 1;
            } else if(type  == "INF") {
                // INF carries no point blocks, so odo, bv, gtm and bp are read from fixed
                // positions.
                if(p.Length < 24) return;
                Double.TryParse(p[8], NumberStyles.Currency, Lang.XxInfo, out odo);
                Single.TryParse(p[10], NumberStyles.Currency, Lang.XxInfo, out bv);
                ParseTime(p[16], out gtm);
                Byte.TryParse(p[17], out bp);
            } else if(type == "EPN" || type == "EPF" || type == "BTC") {
                if(p.Length < 17) return;
                n = 1; j = 3;
            } else if(type == "BPL") {
                if(p.Length < 18) return;
                Single.TryParse(p[3], NumberStyles.Currency, Lang.XxInfo, out bv);
                n = 1; j = 4;
            } else if(type == "STC" || type == "STT" || type == "SWG" || type == "IGN" || type == "IGF") {
                if(p.Length < 18) return;
                n = 1; j = 4;
                // With j = 5 the point's time field falls at index 11, so a 14-character p[11]
                // signals that layout.
                if(p[3] == "GV500" || p[11].Length == 14) {
                    j = 5;
                    if(p.Length < 19) return;
                }
            } else if(type == "ANT") {
                if(p.Length < 19) return;
                n = 1; j = 5;
            } else if(type == "CTN" || type == "STR") {
                if(p.Length < 24) return;
                n = 1; j = 8;
            } else { // USE NO PACKET DATA
                // Other types are accepted with their fields but get no points and no send time.
                parts = p;  return;
            }
            // An unreadable send time is replaced by the current UTC time.
            if(tx < 0 || !DateTime.TryParseExact(p[tx], "yyyyMMddHHmmss", Lang.XxInfo, 
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out stm)) 
                stm = DateTime.UtcNow;
            // Rejects counts that would read past the end of p. With p.Length 21 and j 7,
            // (21-7)/12 = 1, so only one point is allowed.
            if(n < 0 || n > (p.Length - j) / 12) return;
            if(n > 0) {
                pts = new Pt[n];
                for(Int32 i = 0; i < n; i++) {
                    pts[i].Parse(p, j); j += 12;
                }
                // odo and gtm take the values of the last point.
                odo = pts[n - 1].odo;
                gtm = pts[n - 1].time;
            }
            parts = p;
        }
        public override bool Accepts(Packet rx) {
            var ac = rx as WhiteAcknowledge;
            // A reply matches on the counter whether it comes as an acknowledgement or as another
            // WhitePacket, and ProcessAccepts receives the result of that comparison.
            if(ac != null) return ProcessAccepts(rx, ac.cntr == cntr);
            var xwp = rx as WhitePacket;
            return ProcessAccepts(rx, xwp != null && xwp.cntr == cntr);
        }
    }
    public class WhiteAcknowledge : TxtPacket {
        public UInt16 cntr;
        public WhiteAcknowledge(UInt16 cntr) : 
            base("+SACK:{0:X4}$".Invariant((Int32)cntr)) { this.cntr = cntr; }
        public WhiteAcknowledge(UInt16 cntr,String ver) : 
            base("+SACK:GTHBD,{0},{1:X4}$".Invariant(ver,(Int32)cntr)) { this.cntr = cntr; }
        public override bool Accepts(Packet rx) {
            var cpk = rx as WhitePacket;
            // Mirrors WhitePacket.Accepts, matching either packet class on cntr.
            if(cpk != null) return ProcessAccepts(rx, cpk.cntr == cntr);
            var cwa = rx as WhiteAcknowledge;
            return ProcessAccepts(rx, cwa != null && cwa.cntr == cntr);
        }
    }
}
