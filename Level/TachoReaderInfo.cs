using System;
using System.IO;
using Solvario;

namespace Level {
    public class TachoReaderInfo {
        public enum T : byte {
            File    = 18,
            Card1   = 19,
            Card2   = 20,
        }
        public enum I : byte {
            Size    = 1,
            Saved   = 2,
            Name    = 3,
            Sum     = 4,
            First   = 5,
            Card    = 6,
        }
        public enum S : byte {  // STATUS CODES
            NoLock  = 0,        // not locked
            Check1  = 1,
            DataOk  = 2,
            Check2  = 3,
            DataError = 4,
            GenError = 0xfe,
        }
        public T Type { get; set; }
        public I Info { get; set; }
        public S Status { get; set; }
        public UInt32 Size { get; set; }
        public UInt32 Sum { get; set; }
        public DateTime Date { get; set; }
        public String Name { get; set; }
        public TachoReaderInfo() { }
        public TachoReaderInfo(T type, I info) {
            Type = type;
            Info = info;
        }
        public void Build(Stream s) {
            s.b(Type);
            s.b(Info);
        }
        public TachoReaderInfo(Byte[] data) {
            Type = (T)data.getb(1);
            Info = (I)data.getb(2);
            int n = data.getb(3);
            // An empty payload, or a single zero byte, leaves every value at its default.
            if(n == 0) return;
            if(n == 1 && data.getb(4) == 0) return;
            switch(Info) {
                case I.Size:
                    if(n >= 4) Size = data.getu(4);
                    break;
                case I.Saved:
                case I.First:
                    // Fewer than five payload bytes give DateTime.MinValue. Otherwise offsets 4 to
                    // 8 hold the year as an offset from 2000, then month, day, hour and minute,
                    // with seconds fixed at 0. Out-of-range bytes make the DateTime constructor
                    // throw.
                    Date = n < 5 ? DateTime.MinValue :
                    new DateTime(2000 + data.getb(4), data.getb(5), data.getb(6), data.getb(7), data.getb(8), 0);
                    break;
                case I.Name:
                    Name = data.str(4, n);
                    break;
                case I.Sum:
                    // Unlike Size, Sum is read without checking n.
                    Sum = data.getu(4);
                    break;
                case I.Card:
                    Status = (S)data.getb(4);
                    break;
            }
        }
    }
    public class TachoReaderDrivers {
        public UInt32 TcoFlags { get; set; }
        public String Driver1 { get; set; }
        public String Driver2 { get; set; }
        public TachoReaderDrivers(Byte[] data) {
            // TcoFlags comes from offset 1. The text from offset 5 is then split on '*', so "A*B"
            // gives A and B, and text with no '*' leaves Driver2 empty.
            TcoFlags = data.bigu(1);
            var ary = data.str(5).Split('*');
            Driver1 = ary.Length > 0 ? ary[0] : "";
            Driver2 = ary.Length > 1 ? ary[1] : "";
        }
    }
}
