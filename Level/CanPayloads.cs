/*
 * Converts device messages to and from bytes. Each Build writes fields to a Stream in a fixed
 * order, and each Parse reads them back from a byte array at fixed offsets. SERVICE returns the
 * service code, which some classes choose from their len field. TxtMsg carries an id, a time in
 * seconds since 1970 and a text; CanConfig and CanState carry CAN interface settings and decoded
 * vehicle readings; CanMessage, CanReceive and CanCapture carry raw frames, mailbox settings and
 * capture filters. Frame ids keep a register layout: bit 29 (IDE) marks a 29-bit id, and a
 * standard 11-bit id sits in bits 18–28, which CanMessage and CanReceive mask off when parsing.
 * CanState and CanReceive only parse.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

using Solvario;

namespace Level
{
    //===================================================================================================================

    /// <summary>[tx] TxtMsg
    /// Текстовое сообщение в стандартном формате </summary>
    public class TxtMsg : Payload
    {

        /// <summary>УИД сообщения </summary>
        public int msgid;
        /// <summary>Время создания сообщения </summary>
        public DateTime msgtm;
        /// <summary>Текст сообщения </summary>
        public string text;

        /// <summary>
        /// msgtm starts as the creation time in UTC.
        /// </summary>
        public TxtMsg() { msgtm = DateTime.UtcNow; }
        public TxtMsg(int msgid) { this.msgid = msgid; msgtm = DateTime.UtcNow; }
        public TxtMsg(int msgid, string text) { this.msgid = msgid; msgtm = DateTime.UtcNow; this.text = text; }

        public override SERVICE SERVICE { get { return SERVICE.txtMsg; } }

        public override void Parse(byte[] data)
        {
            msgid = data.geti(0);
            // Reverses the encoding in Build: the wire value 0x80000004 gives (4) then ~4 = -5.
            if (msgid < 0) msgid = ~(msgid & int.MaxValue);
            // Seconds since 1970-01-01 UTC, read as unsigned.
            msgtm = TimeOffset.AddSeconds(data.getu(4));
            // The rest of the data from offset 8 is the text, decoded with Payload.Encoding.
            text = data.str(Payload.Encoding, 8);
        }

        /// <summary>
        /// Shows the time converted to local time.
        /// </summary>
        public override string ToString() { return STR.Invariant("({0} #{1:D}) {2}", msgtm.ToLocalTime().ToString(Record.TimeFormat, Record.FormatProvider), msgid, text); }

        public override void Build(Stream s)
        {
            // A negative id is sent with the sign bit set and the low bits holding -id-1; for
            // example, -5 becomes 0x80000004.
            s.i(msgid >= 0 ? msgid : ~msgid | int.MinValue);
            // The cast drops fractional seconds.
            s.u((int)(msgtm - TimeOffset).TotalSeconds);
            s.str(text);
        }

        public static DateTime TimeOffset = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }

    /// <summary>[cc] CanConfig
    /// Конфигурация CAN </summary>
    public class CanConfig : Payload
    {
        /// <summary>[Хардварное] квантование времени </summary>
        public byte atimes = 0x3A;
        /// <summary>Номер посылки для ответа или 255 - не отвечать </summary>
        public byte handle = 0xFF;
        /// <summary>Задержка перед ответом </summary>
        public byte delay = 3;
        /// <summary>Скорость CAN в бодах; -1 - не передаётся </summary>
        public int rate = -1;
        public override SERVICE SERVICE { get { return SERVICE.canConfig; } }

        public override string ToString() { return STR.Invariant("{0:X2}:{1:X2} {2:D}@{3:D}", atimes, handle, delay, rate); }

        /// <summary>
        /// Writes three bytes, plus a 4-byte rate only when rate &gt;= 0, so the default -1 gives a
        /// 3-byte payload.
        /// </summary>
        public override void Build(Stream s)
        {
            s.WriteByte(atimes);
            s.WriteByte(handle);
            s.WriteByte(delay);
            if (rate >= 0) s.writeu((uint)rate);
        }

        public override void Parse(byte[] data)
        {
            atimes = data.getb(0);
            handle = data.getb(1);
            delay = data.getb(2);
            // A rate is present only when data has at least 7 bytes (three settings bytes plus
            // four rate bytes); otherwise rate is -1, matching Build.
            rate = data.Length < 7 ? -1 : (int)data.getu(3);
        }
    }

    public class CanState : Payload.Rx
    {
        /// <summary>
        /// A nested struct, separate from the outer CanConfig class, filled only from the optional
        /// block.
        /// </summary>
        public struct CanConfig
        {
            public byte rate;
            public byte mode;
            public ushort flags;
        }
        public byte atimes;
        public byte handle;
        public byte delay;
        public uint rate;
        public uint canrate;
        public uint mode;
        public uint status;
        public uint errc;
        public uint tacho;
        public uint fuelc;
        public uint hours;
        public ushort erpm;
        public ushort speed;
        public ushort frate;
        public ushort fecon;
        public ushort weight;
        public byte fuell;
        public byte lastTacho;
        public byte lastFuelC;
        public byte lastFuelL;
        public byte ccbits;
        public byte pedal;
        public byte load;
        public byte ectemp;
        public byte brake;
        public byte fi;
        /// <summary>
        /// One unsigned G byte and three signed axis bytes.
        /// </summary>
        public Status.M3D m3d;
        public byte mg { get { return m3d.mg; } }
        public sbyte mx { get { return m3d.mx; } }
        public sbyte my { get { return m3d.my; } }
        public sbyte mz { get { return m3d.mz; } }
        /// <summary>
        /// ccbits packs four 2-bit fields, from high to low: clutch, isbrake, pbrake, tempo. For
        /// example, 0xE4 gives 3, 2, 1, 0.
        /// </summary>
        public byte clutch { get { return (byte)(ccbits >> 6); } }
        public byte isbrake { get { return (byte)((ccbits >> 4) & 3); } }
        public byte pbrake { get { return (byte)((ccbits >> 2) & 3); } }
        public byte tempo { get { return (byte)(ccbits & 3); } }
        public sbyte gear;

        /// <summary>
        /// True only when the data is longer than 151 bytes and the optional block has been read.
        /// </summary>
        public bool fw506;
        public CanConfig cfg;
        public uint tco1data;
        public string drvid1;
        public string drvid2;


        /// <summary>
        /// The fixed part runs from offset 0 to 58, and bytes 59–150 are not read.
        /// </summary>
        public override void Parse(byte[] data)
        {
            atimes = data.getb(0);
            handle = data.getb(1);
            delay = data.getb(2);
            rate = data.getu(3);
            canrate = data.getu(7);
            mode = data.getu(11);
            status = data.getu(15);
            errc = data.getu(19);
            tacho = data.getu(23);
            fuelc = data.getu(27);
            fuell = data.getb(31);
            lastTacho = data.getb(32);
            lastFuelC = data.getb(33);
            lastFuelL = data.getb(34);
            erpm = data.getw(35);
            speed = data.getw(37);
            ccbits = data.getb(39);
            pedal = data.getb(40);
            load = data.getb(41);
            ectemp = data.getb(42);
            frate = data.getw(43);
            fecon = data.getw(45);
            m3d.mg = data.getb(47);
            m3d.mx = (sbyte)data.getb(48);
            m3d.my = (sbyte)data.getb(49);
            m3d.mz = (sbyte)data.getb(50);
            hours = data.getu(51);
            gear = (sbyte)data.getb(55);
            brake = data.getb(56);
            weight = data.getw(57);
            fw506 = false;
            // The optional block starts at offset 151: cfg at 151–154, tco1data at 155–158, then
            // two 24-byte driver strings at 159–182 and 183–206.
            int i = 151;
            if (data.Length <= i) return;
            fw506 = true;
            cfg.rate = data.getb(i++);
            cfg.mode = data.getb(i++);
            cfg.flags = data.getw(i); i+= 2;
            tco1data = data.getu(i); i += 4;
            drvid1 = data.str(i, 24); i += 24;
            drvid2 = data.str(i, 24); i += 24;
        }

        /// <summary>
        /// Raw values are scaled for display: tacho and fuelc by 0.001, fuell, pedal and brake by
        /// 0.4, ectemp minus 40 (130 shows 90°C), speed as its high byte (0x3C80 shows 60), frate
        /// by 0.05, fecon by 1/512, hours by 0.05 and weight by 10.
        /// </summary>
        public override string ToString()
        { return STR.Invariant(
"cansta: {0:X2}:{1:X2} {2:D}@{3:D} {4:X8} {5:X8} {6:X8} {7:X8}\r\n" +
"tacho:  {8:F3} km; consum: {9:F2} L; fuel: {10:D}/{11:F1} (tm: {12:X2}/{13:X2}/{14:X2})\r\n" +
"egine:  {15:F0} rpm; speed: {16:D} km/h; cl:{17:D} br:{18:D} pb:{19:D} cc:{20:D}; hours: {30:F2}\r\n" +
"pedal:  {21:F0}% load: {22:D}% coolant: {23:D}°C frate: {24:F1} L/h; fecon: {25:F2} km/L\r\n" +
"brake:  {31:F0}% gear: {32,3:D} weight: {33,5:D} kg G:{26,2:D} X:{27,3:D} Y:{28,3:D} Z:{29,3:D}",
                        atimes, handle, delay, rate, canrate, mode, status, errc,
                        (double)tacho * 0.001, (double)fuelc * 0.001, fuell, fuell * 0.4, lastTacho, lastFuelC, lastFuelL,
                        FireMath.xmul(erpm, 0.125, (ushort)0xFFFE), speed >> 8, clutch, isbrake, pbrake, tempo,
                        (double)pedal * 0.4, load, ectemp - 40, (double)frate * 0.05, fecon * 0.001953125,
                        mg, mx, my, mz, hours * 0.05, brake * 0.4, gear, weight * 10); }
    }

    /// <summary>[cm] CanMessage
    /// Сообщение CAN </summary>
    public class CanMessage : Payload
    {
        /// <summary>Положения кадра в батфере приёмника. Fifo0, Fifo1 - Rx; иначе - Tx </summary>
        public const byte RX1 = 1, RXO = 2, TX = 3;
        /// <summary>Установка/запрос конфигурации коробки или setup </summary>
        public const byte CON = 4, PRO = 5;
        /// <summary>Готовность передатчика Да/Нет </summary>
        public const uint RDY = 0x00800000;
        /// <summary>Кадр передачи запроса RTR (удаленный) или передачи данных </summary>
        public const uint RTR = 0x00100000;
        /// <summary>Кадр с расширенным (29 бит) идентификатором </summary>
        public const uint IDE = 0x20000000;
        /// <summary>Маска стандартного идентификатора </summary>
        public const uint IDA = 0x1FFC0000;
        /// <summary>Маска расширенного идентификатора </summary>
        public const uint IDB = 0x1FFFFFFF;

        /// <summary>порядковый номер буфера </summary>
        public byte idx;
        /// <summary>одно из IDE2RX: Rx FIFO0, Rx FIFO1, TxMailbox0; или SETUP/QUERY </summary>
        public byte mode;
        /// <summary>длина валидной части либо setup: (255) или query: (0) </summary>
        public byte len;
        /// <summary>маска идентификатора в стандартном или расширенном формате </summary>
        public uint msk;
        /// <summary>идентификатор кадра в стандартном или расширенном формате </summary>
        public uint id;
        /// <summary>8 байт данных в формате STM-32, состояние при Rx или задержка при Tx </summary>
        public uint lo, hi;
        /// <summary>[query result] регистр состояния буфера передатчика </summary>
        public uint st;
        /// <summary>(8 байт данных в формате STM-32 </summary>
        public ulong dta { get { return ((ulong)hi << 32) | lo; } set { lo = (uint)value; hi = (uint)(value >> 32); } }

        /// <summary>
        /// The code is canBoxCfg unless len is 0xFF; the single-index constructor sets 0xFF and so
        /// selects canMessage.
        /// </summary>
        public override SERVICE SERVICE { get { return len != 0xFF ? SERVICE.canBoxCfg : SERVICE.canMessage; } }

        public CanMessage() { }
        public CanMessage(int idx) { this.idx = (byte)idx; len = 0xFF; }
        public CanMessage(int idx, byte mode) { this.idx = (byte)idx; this.mode = mode; }

        /// <summary>
        /// A canMessage packet carries only the index. Otherwise lo is written only when len &gt; 0
        /// and hi only when len &gt; 4; for example, len 3 sends lo but not hi.
        /// </summary>
        public override void Build(Stream s)
        {
            s.WriteByte(idx);
            if (pkt.service == SERVICE.canMessage) return;
            s.WriteByte(mode);
            s.WriteByte(len);
            s.writeu(msk);
            s.writeu(id);
            if (len > 0) s.writeu(lo);
            if (len > 4) s.writeu(hi);
        }

        public override void Parse(byte[] data)
        {
            idx = data.getb(0);
            mode = data.getb(1);
            msk = data.getu(3);
            id = data.getu(7);
            // For a standard id, only bits 18–28 are kept.
            if ((id & IDE) == 0) id &= IDA;
            // The canBoxCfg layout has len at offset 2 and data at 11 and 15; the frame layout
            // instead has a status word at 11, with the data moved to 15 and 19.
            if (pkt.service == SERVICE.canBoxCfg)
            {
                len = data.getb(2);
                lo = data.getu(11);
                hi = data.getu(15);
                return;
            }
            st = data.getu(11);
            // The DLC is taken from bits 16–19 of st; for example, st 0x00080000 gives len 8.
            len = (byte)(st >> 16 & 0xF); // dlc
            lo = data.getu(15);
            hi = data.getu(19);
        }

        public override string ToString()
        {
            // The 29-bit form is used when either mask or id has IDE set. The final field is the
            // RDY bit, shifted down to 0 or 1, after the low 16 bits of st.
            if (((msk | id) & IDE) != 0)
                return STR.Invariant("#{0:D}:{1:D}:{2:D} [{3:X8}:{4:X8}] {5:X8}{6:X8} [{7:X4}:{8:D}]",
                  idx, mode, len, msk & IDB, id & IDB, hi, lo, (ushort)st, (st & RDY) >> 23);
            // A standard id is shifted down 18 bits and shown in hex and decimal; for example,
            // 0x048C0000 prints as 123/0291.
            return STR.Invariant("#{0:D}:{1:D}:{2:D} [{3:X3}:{4:X3}/{4:D4}] {5:X8}{6:X8} [{7:X4}:{8:D}]",
              idx, mode, len, (msk & IDA) >> 18, (id & IDA) >> 18, hi, lo, (ushort)st, (st & RDY) >> 23);
        }
    }

    public class CanReceive : Payload.Rx
    {
        /// <summary>Кадр с расширенным (29 бит) идентификатором </summary>
        public const uint IDE = 0x20000000;
        /// <summary>Стандартный идентификатор (11 бит) </summary>
        public const uint IDA = 0x1FFC0000;
        /// <summary>Расширенный идентификатор (29 бит) </summary>
        public const uint IDB = 0x1FFFFFFF;

        /// <summary>
        /// dta shares bytes 8–15 with lo and hi, so writing either view changes the other.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct M
        {
            [FieldOffset(0)]
            public uint st;
            [FieldOffset(4)]
            public uint id;
            [FieldOffset(8)]
            public ulong dta;
            [FieldOffset(8)]
            public uint lo;
            [FieldOffset(12)]
            public uint hi;
            /// <summary>
            /// The DLC is taken from bits 16–19 of st.
            /// </summary>
            public byte len { get { return (byte)(st >> 16 & 0xF); } }
        }

        /// <summary>
        /// Each set bit marks one received frame record in the data.
        /// </summary>
        public byte boxes;
        public ushort timer;
        public M[] msg;

        /// <summary>
        /// When boxes is 0, the method returns early and leaves msg as it was.
        /// </summary>
        public override void Parse(byte[] data)
        {
            boxes = data.getb(0);
            timer = data.getw(1);
            if (boxes == 0) return;
            int count = 0;
            // Counts the set bits: the byte counter runs 1, 2, … 0x80, then wraps to 0. For
            // example, boxes 0x05 gives two 16-byte records, at offsets 3 and 19.
            for (byte i = 1; i != 0; i <<= 1)
                if ((boxes & i) != 0) count++;
            msg = new M[count];

            for (int i = 0, j = 3; i < count; i++, j += 16)
            {
                msg[i] = new M()
                {
                    st = data.getu(j + 0),
                    id = data.getu(j + 4),
                    lo = data.getu(j + 8),
                    hi = data.getu(j + 12)
                };
                // For a standard id, only bits 18–28 are kept, as in CanMessage.
                if ((msg[i].id & IDE) == 0) msg[i].id &= IDA;
            }
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.add("boxes: {0:X2} timer {1:X4}", boxes, timer);
            // With no records, only the header line is returned; otherwise one line is added per
            // frame.
            if (msg == null) return sb.ToString();
            for (int i = 0; i < msg.Length; i++)
            {
                var m = msg[i];
                sb.AppendLine();
                if ((m.id & IDE) != 0)
                    sb.add("{0:X8}:{1:D} {2:X8}{3:X8} [{4:X4}]",
                      m.id & IDB, m.len, m.hi, m.lo, (ushort)m.st);
                else
                    sb.add("{0:X3}/{0:D4}:{1:D} {2:X8}{3:X8} [{4:X4}]",
                      (m.id & IDA) >> 18, m.len, m.hi, m.lo, (ushort)m.st);
            }
            return sb.ToString();
        }
    }

    /// <summary>[lc] CanCapture
    /// Настойка фильтра приёмника в режиме захват </summary>
    public class CanCapture : Payload
    {
        /// <summary>Кадр с расширенным (29 бит) идентификатором </summary>
        public const uint IDE = 0x20000000;
        /// <summary>Стандартный идентификатор (11 бит) </summary>
        public const uint IDA = 0x1FFC0000;
        /// <summary>Расширенный идентификатор (29 бит) </summary>
        public const uint IDB = 0x1FFFFFFF;

        public uint id, idm;
        public uint lo, hi;
        public uint lom, him;
        public ulong dta { get { return ((ulong)hi << 32) | lo; } set { lo = (uint)value; hi = (uint)(value >> 32); } }
        /// <summary>
        /// mask combines lom and him the same way dta combines lo and hi.
        /// </summary>
        public ulong mask { get { return ((ulong)him << 32) | lom; } set { lom = (uint)value; him = (uint)(value >> 32); } }
        public byte len;
        /// <summary>
        /// The code is canCapture when len is 0xFF, which only the id constructor sets; the
        /// parameterless constructor leaves len 0 and so gives canCaptured.
        /// </summary>
        public override SERVICE SERVICE { get { return len == 0xFF ? SERVICE.canCapture : SERVICE.canCaptured; } }
        public CanCapture() { }
        public CanCapture(uint id, uint idm = 0x3FFFFFFF) { this.id = id; this.idm = idm; len = 0xFF; }

        /// <summary>
        /// Writes six 32-bit values, 24 bytes in all; len is not written.
        /// </summary>
        public override void Build(Stream s)
        {
            s.u(id).u(idm);
            s.u(lo).u(hi);
            s.u(lom).u(him);
        }

        /// <summary>
        /// Reads the same six values, plus a len byte at offset 0x18, so 25 bytes are expected.
        /// </summary>
        public override void Parse(byte[] data)
        {
            id = data.getu(0x00);
            idm = data.getu(0x04);
            lo = data.getu(0x08);
            hi = data.getu(0x0C);
            lom = data.getu(0x10);
            him = data.getu(0x14);
            len = data.getb(0x18);
        }
    }

}
