/*
 * Decodes binary log records into typed objects and renders each as a line of text, and can encode
 * a few record kinds back into bytes. A record starts with a length byte and a type byte, followed
 * by either a 4-byte packed time or six date bytes, so the header is 6 or 8 bytes. ParseRecord
 * copies one record out of a buffer, picks the subclass registered for its type byte in Types, and
 * calls Parse, which starts with ParseHead to set hdrlen and time; subclasses then read their
 * fields at offsets counted from hdrlen. DataString renders the payload, and ToString puts the
 * time, the type number and the label from Names in front of it. Shared static settings such as
 * FormatProvider, TimeToLocal and HidePasswords affect the text of every record. The static
 * FindByOffset, FindByOffLo and OffsetOf helpers binary-search sequences of records that are
 * sorted by their offset field.
 */
using Solvario;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Level
{
  public partial class Record : IEquatable<Record>
  {
    public static readonly Record[] EmptyArray = Solvario.TYPE<Record>.EmptyArray;

    /// <summary>
    /// Maps a type byte to the class ParseRecord instantiates. A type with no entry is parsed as a
    /// plain Record, whose DataString shows text or hex. Type 15 (GPS_SMALL) is decided in
    /// ParseRecord before this lookup, so its entry here is not consulted.
    /// </summary>
    public static Dictionary<TYPE, Type> Types = LoadTypes();

    /// <summary>
    /// Holds the label that ToString and TypeName print after the numeric type. Most labels are
    /// four characters, which keeps the columns aligned; a type with no entry gets an empty label.
    /// </summary>
    public static Dictionary<TYPE, string> Names = LoadNames();

    /// <summary>
    /// Options used by the parameterless Parse and Build and by the shorter ParseRecord overloads.
    /// P2TIME is the value 0, so the default is the 6-byte header with a packed 4-byte time.
    /// </summary>
    public static OPTS DefaultOpts = OPTS.P2TIME;

    /// <summary>
    /// Culture used by nearly every number and date format in the DataString methods. It is shared
    /// by all records, so changing it changes the output of every record type at once.
    /// </summary>
    public static IFormatProvider FormatProvider = Solvario.Lang.XxInfo;

    /// <summary>
    /// When true, TimeString, AdjustTime and the Backup date fields convert times later than the
    /// year 2000 with ToLocalTime before formatting. Times at or before 2000 are left alone because
    /// they act as placeholders.
    /// </summary>
    public static bool TimeToLocal = false;

    /// <summary>
    /// Format for record times after the year 2000. TimeString switches to Y2KFormat for earlier
    /// times, so a placeholder time shows dashes in place of the day and month.
    /// </summary>
    public static string TimeFormat = "dd.MM. HH:mm:ss";

    public static string Y2KFormat = "------ HH:mm:ss";

    public static DateTime Year2000 = Packet.Year2000;

    public static DateTime Year2099 = Packet.Year2099;

    /// <summary>
    /// Numeric format applied to the type byte in TypeString; "D" gives plain decimal, e.g. type
    /// GPS_SMALL prints as 15.
    /// </summary>
    public static string TypeFormat = "D";

    /// <summary>
    /// When true, the base DataString removes a password-like second word from SMS_CTL text; see
    /// the rules in DataString.
    /// </summary>
    public static bool HidePasswords = false;

    /// <summary>
    /// Layout of ToString: {0} is the time string, {1} the type number right-aligned in three
    /// columns, {2} the label from Names and {3} the DataString text.
    /// </summary>
    public static string FullFormat = "{0} {1,3} {2} {3}";

    /// <summary>
    /// Radius in metres and the degree-to-radian factor (π/180) that GeoDistance uses to turn
    /// degree differences into distances.
    /// </summary>
    private const double rbase = 6378140.0;

    private const double radk = 0.01745329252;

    /// <summary>
    /// Position of the record in its source stream. ParseRecord does not set it, so callers must
    /// assign it before Equals, GetHashCode or the offset search helpers give useful results.
    /// </summary>
    public uint offset;

    /// <summary>
    /// Number of bytes in front of the payload: 6 or 8 after a successful ParseHead, 0 when the
    /// header is too short, which makes DataString and ToString report CORRUPTED. Debug.Parse moves
    /// it past extra bytes, so hdrlen2 is the copy that keeps the real header length.
    /// </summary>
    public int hdrlen;

    public int hdrlen2;

    /// <summary>
    /// First byte of the record, equal to the total length minus one: ParseRecord adds one to it to
    /// get the size, and Build stores data.Length - 1 here.
    /// </summary>
    public byte len;

    public TYPE type;

    public DateTime time;

    /// <summary>
    /// Whole record including the header bytes; the field offsets in every subclass are counted
    /// from hdrlen within this array.
    /// </summary>
    public byte[] data;

    /// <summary>
    /// Values are the type byte at offset 1 of a record. Members without a value continue counting
    /// from the previous one, so SMS_ERR is 5, RESET 6, GPS_SMALL 15, TFPOS 36, GREEN 46, ORDERD 92
    /// and MSS 100.
    /// </summary>
    public enum TYPE : byte
    {
      EVT,
      CALL = 1,
      SMS_SENT = 4,
      SMS_ERR,
      RESET,
      SMS_IN = 11,
      SMS_CTL,
      HOST,
      GPS_BIG,
      GPS_SMALL,
      IO,
      FILE,
      GPS_REL,
      LATLON,
      GPS_IO,
      GPS_IoTacho,
      STATE,
      STATE2,
      M3DTA,
      M3GPS,
      STATE3,
      GPRSCNT,
      STATE4,
      FMSKEY,
      FMSGPS,
      GPS3D,
      FMS3D,
      CANKEY,
      CANHIST,
      RDEVT,
      TFPOS,
      STPOS,
      MEASURE,
      ACCMSMPL,
      GPSBTS,
      RDE2,
      ALDERIO,
      TFPOS2,
      MSDATA,
      BLUE,
      GREEN,
      TXTMSG = 64,
      ORDER,
      BTSLIST = 89,
      SILENT,
      TXTMSGD,
      ORDERD,
      SATLIST = 96,
      MDBG,
      DBG,
      SYS,
      MSS,
      FMT,
      PWR,
      CFG,
      ASPENTA,
    }

    /// <summary>
    /// BIGTIME selects the 8-byte header with separate day, month, year, hour, minute and second
    /// bytes. P2TIME is 0, so it can only be detected as the absence of BIGTIME, which is how
    /// ParseHead and Build test it.
    /// </summary>
    [Flags]
    public enum OPTS
    {
      [Display("Short time format (4B)", "Kratší formát času (4B)")]
      P2TIME = 0,
      [Display("Long time format (6B)", "Delší formát času (6B)")]
      BIGTIME = 1
    }

    /// <summary>
    /// Record whose payload is text decoded from hdrlen to the end. ParseParts lazily splits the
    /// text into semicolon-separated name=value pairs; the indexer and the enumerator run it on
    /// first use. Reset and Message build on this class.
    /// </summary>
    public class Text : Record, IEnumerable<string>, System.Collections.IEnumerable
    {
      public static System.Text.Encoding Encoding = Payload.Encoding;

      /// <summary>
      /// Decoded payload; Build writes it back out through BuildData.
      /// </summary>
      public string text;

      /// <summary>
      /// Null until ParseParts runs; the indexer and GetEnumerator use that null to trigger the
      /// split once.
      /// </summary>
      public string[] parts;

      /// <summary>
      /// Parallel arrays with the same length as parts: names[i] and values[i] come from parts[i].
      /// </summary>
      public string[] names;

      public string[] values;

      /// <summary>
      /// Static and shared, so changing these arrays changes how every Text instance splits its
      /// text.
      /// </summary>
      public static char[] separators = new char[1] { ';' };

      public static char[] nameValueSeparators = new char[1] { '=' };

      public override string DataString()
      {
        return text;
      }

      public Text()
      {
      }

      public Text(string text)
      {
        this.text = text;
      }

      /// <summary>
      /// Builds the text with the shared FormatProvider, so numbers in args follow that culture.
      /// </summary>
      public Text(string fmt, params object[] args)
      {
        this.text = string.Format(FormatProvider, fmt, args);
      }

      /// <summary>
      /// Called by Build after the header has been written; writes only the text through ARR.str.
      /// </summary>
      protected override void BuildData(Stream s)
      {
        ARR.str(s, text);
      }

      /// <summary>
      /// Reads the header first so hdrlen is known, then decodes everything after it with the
      /// shared Text.Encoding.
      /// </summary>
      public override void Parse(OPTS opts)
      {
        ParseHead(opts);
        text = ARR.str(data, Encoding, hdrlen);
      }

      /// <summary>
      /// Empty entries are dropped at both levels. For "a=1;;b=" the parts are "a=1" and "b=",
      /// giving names "a","b" and values "1","". A part "=5" loses its empty name, so its name
      /// becomes "5" with an empty value, and in "a=1=2" the "=2" is ignored.
      /// </summary>
      public void ParseParts()
      {
        parts = text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        string[] partNames = new string[parts.Length];
        string[] partValues = new string[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
          string[] pair = parts[i].Split(nameValueSeparators, StringSplitOptions.RemoveEmptyEntries);
          partNames[i] = string.Empty;
          partValues[i] = string.Empty;
          if (pair.Length >= 1)
            partNames[i] = pair[0];
          if (pair.Length >= 2)
            partValues[i] = pair[1];
        }
        // parts is assigned before the loop, so the indexer's null test on parts does not re-run
        // ParseParts on later calls.
        names = partNames;
        values = partValues;
      }

      /// <summary>
      /// Returns the value of the first part whose name matches exactly with string.Equals, which
      /// is case-sensitive. It returns null when no name matches and an empty string when the name
      /// is present without a value.
      /// </summary>
      public string this[string name]
      {
        get
        {
          if (parts == null)
            ParseParts();
          for (int i = 0; i < names.Length; i++)
          {
            if (names[i].Equals(name))
              return values[i];
          }
          return null;
        }
      }

      /// <summary>
      /// True even for a name that has no value, because an empty string is not null.
      /// </summary>
      public bool Contains(string name)
      {
        return this[name] != null;
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        return GetEnumerator();
      }

      /// <summary>
      /// Yields the raw "name=value" parts, not the names or values on their own.
      /// </summary>
      public IEnumerator<string> GetEnumerator()
      {
        if (parts == null)
          ParseParts();

        foreach (string s in parts)
          yield return s;
      }

      /// <summary>
      /// Message payload: a 4-byte id at hdrlen, a 4-byte count of seconds from TimeOffset at
      /// hdrlen+4, and text from hdrlen+8 to the end.
      /// </summary>
      public class Message : Text
      {
        /// <summary>
        /// Base time for msgtm; static, so changing it shifts the message time of every Message.
        /// </summary>
        public static DateTime TimeOffset = new DateTime(1970, 1, 1);

        public int msgid;

        public DateTime msgtm;

        public override void Parse(OPTS opts)
        {
          ParseHead(opts);
          msgid = ARR.geti(data, hdrlen);
          // A negative id keeps its low 31 bits and is complemented, e.g. 0x80000005 gives 5 after
          // the mask and ~5 = -6; ids with the top bit clear are kept as read.
          if (msgid < 0)
            msgid = ~(msgid & int.MaxValue);
          msgtm = TimeOffset.AddSeconds(ARR.getu(data, hdrlen + 4));
          text = ARR.str(data, Text.Encoding, hdrlen + 8);
        }

        public override string DataString()
        {
          // Prints "(time #id) text" with the shared TimeFormat, e.g. "(03.04. 10:15:00 #12)
          // hello".
          return string.Format(FormatProvider, "({0} #{1:D}) {2}", msgtm.ToString(TimeFormat, FormatProvider), msgid, text);
        }
      }
    }

    /// <summary>
    /// Turns the short reset code left in text by Text.Parse into a readable description and sets
    /// two flags for callers: Severe and Warn.
    /// </summary>
    public class Reset : Text
    {
      public bool SingleChar { get; protected set; }

      public bool Severe { get; protected set; }

      public bool Warn { get; protected set; }

      public override void Parse(OPTS opts)
      {
        // Severe is set before any test, so empty text and unknown codes count as severe; benign
        // codes clear it below. Warn is only ever set here, never cleared.
        base.Parse(opts);
        Severe = true;
        // Empty text returns before SingleChar is assigned, so it keeps its earlier value.
        if (text.Length == 0)
          return;
        // The assignment inside the condition records whether the code was one character. An
        // unknown single character keeps its text and stays severe.
        if (SingleChar = (text.Length == 1))
        {
          switch (text[0])
          {
            case 'P': text = "Power-up"; Severe = false; Warn = true; break;
            case 'U': text = "User/Pin (Power Watchdog)"; break;
            case 'B': text = "Brown-out (Low Power)"; break;
            case 'S': text = "Software"; Severe = false; Warn = true; break;
            case 'E': text = "Error"; break;
            case 'W': text = "Watchdog"; break;
            case 'D': text = "Deadlock"; break;
            case 'C': text = "New Configuration"; Severe = false; break;
            case 'I': text = "New Int. Configuration"; Severe = false; break;
            case 'R': text = "Configuration Reloaded (Write Canceled)"; break;
            case 'T': text = "Configuration Reloaded (Time-out)"; break;
            case 'A': text = "Alarm Wakeup"; Severe = false; break;
            case 'M': text = "Motion Wakeup"; Severe = false; break;
            case '1':
            case '2':
            case '3':
            case '4':
            // Codes '1' to '5' keep the digit in the message, e.g. '3' becomes "Input#3 Wakeup".
            case '5': text = Solvario.STR.Invariant("Input#{0} Wakeup", text[0]); Severe = false; break;
            case '?': text = "Input Wakeup?"; Severe = false; Warn = true; break;
            case 'H': text = "Hit Wakeup"; Severe = false; Warn = true; break;
            case 'X': text = "External (USB) Wakeup"; Severe = false; break;
          }
        }
        else if (text.Length == 2 && text[0] == 'F')
        {
          switch (text[1])
          {
            case '1': text = "Shutdown Failure"; Severe = false; Warn = true; break;
            case '2': text = "Shutdown Error"; break;
            default: break;
          }
        }
        else if (text[0] == 'X' && text == "X-PWR")
        {
          text = "External (PWR) Wakeup";
          Severe = false;
        }
      }
    }

    /// <summary>
    /// System backup record with counters and optional tail blocks. Fields at payload offsets 0 to
    /// 35 are always read, 36 to 43 are skipped, and each later block is read only when the payload
    /// is long enough for it. Dates are stored as seconds after Packet.Year2000, and a zero leaves
    /// the DateTime.MinValue default.
    /// </summary>
    public class Backup : Record
    {
      public uint tacho;

      public uint visible;

      public uint io;

      public uint grp;

      public uint c1;

      public uint c2;

      public uint c3;

      public uint c4;

      public uint c5;

      public uint gps;

      public uint gsm;

      public uint cpu;

      public DateTime clr = DateTime.MinValue;

      public sbyte mx;

      public sbyte my;

      public sbyte mz;

      public byte flags;

      public DateTime xlpSince = DateTime.MinValue;

      public DateTime alarm = DateTime.MinValue;

      public DateTime alarm2 = DateTime.MinValue;

      /// <summary>
      /// Each flag is a payload-length threshold equal to the end of the block it guards: tf covers
      /// gps, gsm and cpu at offsets 44 to 55, hasClr the clr time at 56 to 59, hasM3D the three
      /// axes at 60 to 62, and so on up to hasAlarm2 at 72 to 75.
      /// </summary>
      public bool tf => data.Length - hdrlen >= 56;

      public bool hasClr => data.Length - hdrlen >= 60;

      public bool hasM3D => data.Length - hdrlen >= 63;

      public bool hasXlp => data.Length - hdrlen >= 68;

      public bool hasAlarm => data.Length - hdrlen >= 72;

      public bool hasAlarm2 => data.Length - hdrlen >= 76;

      /// <summary>
      /// Reads in layout order and returns at the first missing block, so a longer payload always
      /// implies every earlier block was read as well.
      /// </summary>
      public override void Parse(OPTS opts)
      {
        base.Parse(opts);
        tacho = ARR.getu(data, hdrlen);
        visible = ARR.getu(data, hdrlen + 4);
        io = ARR.getu(data, hdrlen + 8);
        grp = ARR.getu(data, hdrlen + 12);
        c1 = ARR.getu(data, hdrlen + 16);
        c2 = ARR.getu(data, hdrlen + 20);
        c3 = ARR.getu(data, hdrlen + 24);
        c4 = ARR.getu(data, hdrlen + 28);
        c5 = ARR.getu(data, hdrlen + 32);
        if (!tf)
          return;
        gps = ARR.getu(data, hdrlen + 44);
        gsm = ARR.getu(data, hdrlen + 48);
        cpu = ARR.getu(data, hdrlen + 52);
        if (!hasClr)
          return;
        uint clrSeconds = ARR.getu(data, hdrlen + 56);
        // A zero count means the time was never set; clr then keeps DateTime.MinValue, which
        // DataString prints as "-".
        if (clrSeconds != 0)
          clr = Packet.Year2000.AddSeconds(clrSeconds);
        if (!hasM3D)
          return;
        // Signed axis bytes; DataString scales them by 0.02, e.g. -50 prints as -1.00.
        mx = (sbyte)data[hdrlen + 60];
        my = (sbyte)data[hdrlen + 61];
        mz = (sbyte)data[hdrlen + 62];
        if (!hasXlp)
          return;
        // The flags byte shares the hasXlp gate, so it is only read together with xlpSince.
        flags = data[hdrlen + 63];
        uint xlpSeconds = ARR.getu(data, hdrlen + 64);
        if (xlpSeconds != 0)
          xlpSince = Packet.Year2000.AddSeconds(xlpSeconds);
        if (!hasAlarm)
          return;
        uint alarmSeconds = ARR.getu(data, hdrlen + 68);
        if (alarmSeconds != 0)
          alarm = Packet.Year2000.AddSeconds(alarmSeconds);
        if (!hasAlarm2)
          return;
        uint alarm2Seconds = ARR.getu(data, hdrlen + 72);
        if (alarm2Seconds != 0)
          alarm2 = Packet.Year2000.AddSeconds(alarm2Seconds);
      }

      public override string DataString()
      {
        // Borrows the shared pooled builder; RetBuilder at each return clears it and puts it back
        // for the next caller.
        StringBuilder stringBuilder = GetBuilder();
        stringBuilder.AppendFormat(FormatProvider, "{0,6:D}m", tacho);
        bool hasTimes = tf;
        // gps and gsm are divided by 10 before FormatDelay while cpu is not, e.g. gps 1234 becomes
        // 123 and prints "2m3s". USB prints the top bit of io as 0 or 1.
        if (hasTimes)
          stringBuilder.AppendFormat(FormatProvider, "; GPS:{0,-9} GSM:{1,-9} CPU:{2,-9} USB:{3}", FormatDelay(gps / 10u), FormatDelay(gsm / 10u), FormatDelay(cpu), io >> 31);
        stringBuilder.AppendFormat(FormatProvider, "; C:{0:D},{1:D},{2:D},{3:D},{4:D}", c1, c2, c3, c4, c5);
        // Records without the time block close the bracket straight after io and grp.
        if (!hasTimes)
        {
          stringBuilder.AppendFormat(FormatProvider, " [{0:X8}:{1:X8}]", io, grp);
          return RetBuilder(stringBuilder);
        }
        stringBuilder.AppendFormat(FormatProvider, " [{0:X8}:{1:X8}", io, grp);
        if (hasClr)
        {
          // Dates within six months before to one month after the record time print as day.month
          // with seconds; dates outside that window get a two-digit year and no seconds.
          DateTime recentFrom = time.AddMonths(-6);
          DateTime recentTo = time.AddMonths(1);
          // The unset MinValue and the Year2000 base both fall in this test and print "-".
          if (clr <= Packet.Year2000)
            stringBuilder.Append(";-");
          else
            stringBuilder.AppendFormat(FormatProvider, (clr < recentFrom || clr > recentTo) ? ";{0:dd.MM.yy HH:mm}" : ";{0:dd.MM. HH:mm:ss}", TimeToLocal ? clr.ToLocalTime() : clr);
          // The 3D part is printed only when at least one axis is non-zero.
          if (hasM3D && (mx != 0 || my != 0 || mz != 0))
            stringBuilder.AppendFormat(FormatProvider, ";{0:F2}:{1:F2}:{2:F2}", mx * 0.02, my * 0.02, mz * 0.02);
          // The flags, xlp and alarm part appears when any of those times is set or flags is
          // non-zero; an unset xlp time then prints "|S:-".
          if (hasXlp && xlpSince > Packet.Year2000 || hasAlarm && alarm > Packet.Year2000 || hasAlarm2 && alarm2 > Packet.Year2000 || flags != 0)
          {
            stringBuilder.AppendFormat(FormatProvider, ";{0:X2}", flags);
            if (xlpSince <= Packet.Year2000)
              stringBuilder.Append("|S:-");
            else
              stringBuilder.AppendFormat(FormatProvider, (xlpSince < recentFrom || xlpSince > recentTo) ? "|S:{0:dd.MM.yy HH:mm}" : "|S:{0:dd.MM. HH:mm:ss}", TimeToLocal ? xlpSince.ToLocalTime() : xlpSince);
            if (hasAlarm && alarm > Packet.Year2000 || hasAlarm2 && alarm2 > Packet.Year2000)
            {
              // Alarm times use a wider window, from one month before to nine months after the
              // record time, before the year is added to the text.
              DateTime alarmFrom = time.AddMonths(-1);
              DateTime alarmTo = time.AddMonths(9);
              if (alarm <= Packet.Year2000)
                stringBuilder.Append("|A:-");
              else
                stringBuilder.AppendFormat(FormatProvider, (alarm < alarmFrom || alarm > alarmTo) ? "|A:{0:dd.MM.yy HH:mm}" : "|A:{0:dd.MM. HH:mm:ss}", TimeToLocal ? alarm.ToLocalTime() : alarm);
              // alarm2 follows the first alarm after a comma and uses the same window.
              if (hasAlarm2 && alarm2 > Packet.Year2000)
                stringBuilder.AppendFormat(FormatProvider, (alarm2 < alarmFrom || alarm2 > alarmTo) ? ",{0:dd.MM.yy HH:mm}" : ",{0:dd.MM. HH:mm:ss}", TimeToLocal ? alarm2.ToLocalTime() : alarm2);
            }
          }
        }
        stringBuilder.Append(']');
        return RetBuilder(stringBuilder);
      }

      /// <summary>
      /// Payload: a 4-byte configuration offset, a 4-byte seconds count after Packet.Year2000 and a
      /// 2-byte awake time. Unlike Backup, a zero count is not treated as unset and gives the
      /// Year2000 date itself.
      /// </summary>
      public class MS : Record
      {
        public uint cnfOffset;

        public DateTime cnfTime;

        public ushort awake;

        public override void Parse(OPTS opts)
        {
          base.Parse(opts);
          cnfOffset = ARR.bigu(data, hdrlen);
          cnfTime = Packet.Year2000.AddSeconds(ARR.bigu(data, hdrlen + 4));
          awake = ARR.bigw(data, hdrlen + 8);
        }

        public override string DataString()
        {
          StringBuilder stringBuilder = GetBuilder();
          // The offset is printed twice, as decimal in eight columns and as eight hex digits, e.g.
          // 4096 gives "    4096/00001000".
          stringBuilder.AppendFormat(FormatProvider, "{0,8:D}/{0:X8}", cnfOffset);
          stringBuilder.AppendFormat(FormatProvider, " {0:dd.MM.yy HH:mm:ss}", TimeToLocal ? cnfTime.ToLocalTime() : cnfTime);
          // Awake seconds are omitted when zero.
          if (awake > 0)
            stringBuilder.AppendFormat(FormatProvider, " {0,3:D}s", awake);
          return RetBuilder(stringBuilder);
        }
      }
    }

    /// <summary>
    /// Diagnostic record. The first payload byte is a code that chooses a label and how the
    /// remaining bytes are decoded; MDBG records also carry a repeat count. The IPos members report
    /// the position that DataString builds for codes 102 and 210; until then position is null and
    /// they return NaN, false or MinValue.
    /// </summary>
    public class Debug : Record, IPos
    {
      public static System.Text.Encoding Encoding = Text.Encoding;

      public byte code;

      public byte count;

      public IPos position;

      public double Latitude => position?.Latitude ?? double.NaN;

      public double Longitude => position?.Longitude ?? double.NaN;

      public bool ValidPosition => position?.ValidPosition ?? false;

      public float Altitude => position?.Altitude ?? float.NaN;

      public DateTime GpsTime => position?.GpsTime ?? DateTime.MinValue;

      /// <summary>
      /// hdrlen is advanced past each byte read, so afterwards it points at the detail bytes that
      /// DataString starts from, while hdrlen2 still holds the header length. A count byte of 0
      /// means the next byte holds the count, e.g. bytes [code, 0, 7] give count 7 and move hdrlen
      /// by 3.
      /// </summary>
      public override void Parse(OPTS opts)
      {
        base.Parse(opts);
        code = ARR.getb(data, hdrlen++);
        count = 0;
        if (type == TYPE.MDBG)
        {
          count = ARR.getb(data, hdrlen++);
          if (count == 0)
            count = ARR.getb(data, hdrlen++);
        }
      }

      /// <summary>
      /// The switch picks the label and sets three flags: showHex and showText for how the
      /// remaining bytes are shown, and gsmState for a 12-byte modem status block decoded after the
      /// switch. Cases that return directly skip the status block and the tail. `at` moves forward
      /// as bytes are consumed so the tail shows only what is left.
      /// </summary>
      public override string DataString()
      {
        int at = hdrlen;
        StringBuilder stringBuilder = new StringBuilder();
        if (type == TYPE.MDBG)
          stringBuilder.AppendFormat(FormatProvider, "x{0:D} ", count);
        bool showHex = true;
        bool showText = true;
        bool gsmState = false;
        switch (code)
        {
          case 1:
            stringBuilder.Append("GPS-COM");
            break;
          case 2:
            stringBuilder.Append("GPS-NOA");
            break;
          case 3:
          case 13:
            stringBuilder.Append("GPS-URX");
            // Detail bytes that start with ASCII '$' (36) are shown as text; anything else is
            // shown as hex.
            showText = ARR.getb(data, at) == 36;
            showHex = !showText;
            break;
          case 4:
            stringBuilder.Append("EXT-COM");
            break;
          case 5:
            stringBuilder.Append("EXT-URX");
            showText = ARR.getb(data, at) == 36;
            showHex = !showText;
            break;
          case 10:
            stringBuilder.Append("GPS-UTC");
            break;
          case 11:
            stringBuilder.Append("GPS-FIX");
            break;
          case 12:
            stringBuilder.Append("GPS-FLT");
            break;
          case 14:
            stringBuilder.Append("EXT-FIX");
            break;
          case 21:
            stringBuilder.Append("GSM-ATE");
            showHex = false;
            // When the bytes do not start with ASCII "AT" but bytes 12 and 13 do, the first 12
            // bytes are decoded as a status block and the text after it is shown; otherwise only
            // hex is shown.
            if (ARR.getb(data, at) != 65 || ARR.getb(data, at + 1) != 84)
            {
              if (ARR.getb(data, at + 12) == 65 && ARR.getb(data, at + 13) == 84)
              {
                gsmState = true;
                break;
              }
              showText = false;
              showHex = true;
            }
            break;
          case 22:
            stringBuilder.Append("GSM-WDT");
            gsmState = true;
            showText = false;
            break;
          case 23:
            stringBuilder.Append("GSM-DSR");
            break;
          case 24:
            stringBuilder.Append("GSM-SIM");
            gsmState = true;
            showHex = false;
            break;
          case 25:
            stringBuilder.Append("GSM-REG");
            break;
          case 26:
            stringBuilder.Append("GSM-SIG");
            break;
          case 27:
            stringBuilder.Append("GSM-ENG");
            gsmState = true;
            showText = false;
            break;
          case 28:
            stringBuilder.Append("GSM-NRT");
            break;
          case 29:
            stringBuilder.Append("GSM-T3P");
            gsmState = true;
            break;
          case 30:
            stringBuilder.Append("GSM-MUX");
            showText = false;
            break;
          case 31:
            stringBuilder.Append("CMS:500");
            break;
          case 32:
            stringBuilder.Append("RST-BGS");
            break;
          case 49:
            stringBuilder.Append("GSM-STA");
            gsmState = true;
            showHex = false;
            break;
          case 50:
            {
              // The first byte holds a percentage in its low 7 bits and a disabled flag in bit 7.
              // The second byte carries flags in bits 7 and 6, and the value after '@' keeps the
              // low 20 bits of the 3-byte read that starts at that same byte.
              byte limit = ARR.getb(data, at);
              byte limitState = ARR.getb(data, at + 1);
              STR.add(stringBuilder, "GPRS-LIM {0:D}% @{1:D}", limit & 0x7F, ARR.big3u(data, at + 1) & 0xFFFFF);
              if ((limit & 0x80) != 0)
                stringBuilder.Append(", disabled");
              if ((limitState & 0x80) != 0)
                stringBuilder.Append(", limited");
              if ((limitState & 0x40) != 0)
                stringBuilder.Append(", warning");
              showText = false;
              showHex = false;
              break;
            }
          case 51:
            stringBuilder.Append("GPRS-PPP");
            break;
          case 52:
            stringBuilder.Append("GPRS-ICM");
            break;
          case 53:
            stringBuilder.Append("GPRS-TST");
            break;
          case 60:
            stringBuilder.Append("GPRS-10x");
            break;
          case 61:
            stringBuilder.Append("GPRS-HUP");
            break;
          case 62:
          case 63:
            {
              stringBuilder.Append(code == 62 ? "GPRS-URX" : "GPRS-FCS");
              // An optional two-byte prefix 0xFF 0x03 is skipped so the next byte can be read as
              // the protocol value.
              if (ARR.getb(data, at) == byte.MaxValue && ARR.getb(data, at + 1) == 3)
                at += 2;
              switch (ARR.getb(data, at))
              {
                case 33:
                  {
                    // Protocol 33 is decoded as an IPv4 packet: the version nibble at at+1 must be
                    // 4, the protocol number is read at at+10 and the addresses start at at+13,
                    // which matches a standard 20-byte IPv4 header placed after the protocol byte.
                    if ((ARR.getb(data, at + 1) & 0xF0) != 64)
                      stringBuilder.Append(" IP?");
                    else
                      switch (ARR.getb(data, at + 10))
                      {
                        case 1:
                          {
                            stringBuilder.Append(" ICMP ");
                            // The ICMP type is read at at+21, the first byte after a 20-byte IPv4
                            // header: 0 prints ECHO and 3 prints the unreachable code read from
                            // at+22.
                            switch (ARR.getb(data, at + 21))
                            {
                              case 0:
                                stringBuilder.Append("ECHO ");
                                break;
                              case 3:
                                switch (ARR.getb(data, at + 22))
                                {
                                  default:
                                    stringBuilder.AppendFormat("UNREACH:{0:D} ", ARR.getb(data, at + 22));
                                    break;
                                  case 1:
                                    stringBuilder.Append("BAD HOST ");
                                    break;
                                  case 3:
                                    stringBuilder.Append("BAD PORT ");
                                    break;
                                }
                              break;
                            }
                            // ICMP has no ports, so only the two addresses are printed.
                            PrintIp(stringBuilder, at + 13, port: false);
                            break;
                          }
                        case 6:
                          stringBuilder.Append(" TCP ");
                          PrintIp(stringBuilder, at + 13, port: true);
                          break;
                        case 17:
                          stringBuilder.Append(" UDP ");
                          PrintIp(stringBuilder, at + 13, port: true);
                          break;
                        default:
                          stringBuilder.Append(" IPv4");
                          break;
                      }
                    break;
                  }
                case 128:
                  if (ARR.getb(data, at + 1) == 33)
                    stringBuilder.Append(" ICMP");
                  break;
                case 192:
                  {
                    // For 192 the second byte selects LCP (33) or PAP (35); for LCP the code byte
                    // at at+2, from 1 to 11, is named.
                    switch (ARR.getb(data, at + 1))
                    {
                      case 33:
                        stringBuilder.Append(" LCP");
                        switch (ARR.getb(data, at + 2))
                        {
                          case 1:
                            stringBuilder.Append(" Config Req");
                            break;
                          case 2:
                            stringBuilder.Append(" Config Ack");
                            break;
                          case 3:
                            stringBuilder.Append(" Config Nak");
                            break;
                          case 4:
                            stringBuilder.Append(" Config Reject");
                            break;
                          case 5:
                            stringBuilder.Append(" Terminate Req");
                            break;
                          case 6:
                            stringBuilder.Append(" Terminate Ack");
                            break;
                          case 7:
                            stringBuilder.Append(" Code Reject");
                            break;
                          case 8:
                            stringBuilder.Append(" Protocol Reject");
                            break;
                          case 9:
                            stringBuilder.Append(" Echo Request");
                            break;
                          case 10:
                            stringBuilder.Append(" Echo Ack");
                            break;
                          case 11:
                            stringBuilder.Append(" Disconnect");
                            break;
                        }
                        break;
                      case 35:
                        stringBuilder.Append(" PAP");
                        break;
                    }
                    break;
                  }
              }
              showText = false;
              break;
            }
          case 90:
            {
              stringBuilder.Append("GPRS-CTX");
              // The context number keeps the low 20 bits of a 3-byte read. With no bytes after it,
              // only a non-zero context is printed; otherwise technology, band, signed signal,
              // area code and a 4-byte cell id follow.
              uint context = ARR.big3u(data, at) & 0xFFFFF;
              at += 3;
              if (at >= data.Length)
              {
                if (context != 0)
                  stringBuilder.AppendFormat(" {0:D}", context);
              }
              else
              {
                byte tech = ARR.getb(data, at++);
                byte band = ARR.getb(data, at++);
                sbyte rssi = (sbyte)ARR.getb(data, at++);
                ushort lac = ARR.bigw(data, at);
                uint cell = ARR.bigu(data, at + 2);
                // Moves past the 2-byte area code and the 4-byte cell id, which were read at fixed
                // offsets without moving `at`.
                at += 6;
                stringBuilder.AppendFormat(FormatProvider, " {0}@{1:D2} {2,6} {3:X4}:{4:X7} {5,4:D}dBm", GsmTechString(tech), band, context, lac, cell, rssi);
              }
              break;
            }
          case 91:
            stringBuilder.Append("GPRS-RST");
            gsmState = true;
            showHex = false;
            break;
          case 92:
            stringBuilder.Append("GPRS-EVT");
            gsmState = true;
            showHex = false;
            break;
          case 100:
            // Codes 100 to 203 below return at once, so they skip the status block and the tail
            // bytes.
            return stringBuilder.AppendFormat(FormatProvider, "TIME-SYNC {0:yyyy-MM-dd HH:mm:ss}", Packet.ConvertP2Time(ARR.bigu(data, at))).ToString();
          case 101:
            return stringBuilder.Append("SYSCLR").ToString();
          case 211:
            // Each signed angle byte is worth 1.40625 degrees, e.g. 64 prints 90 and -32 prints
            // -45.
            return stringBuilder.AppendFormat(FormatProvider, "ICS {0,4:F0}°/{1,4:F0}° [{2,4:D}:{3,4:D}]", (sbyte)ARR.getb(data, at) * 1.40625, (sbyte)ARR.getb(data, at + 1) * 1.40625, ARR.geti(data, at + 2), ARR.geti(data, at + 6)).ToString();
          case 210:
          case 102:
            {
              // The position comes from the six bytes at at+25 and is stored in `position`, so the
              // IPos members report it from here on. The second angle is the wrapped difference of
              // the first two bytes, e.g. 250 then 4 gives (sbyte)(-246) = 10, i.e. about 14°;
              // bits 4 and 5 of the third byte pick a character from the lookup string and its low
              // nibble follows it.
              position = new Position(data, at + 25, time);
              return stringBuilder.AppendFormat(FormatProvider, "ROT {0,4:F0}°/{1,2:+0;-0}° {2}{3} {6,5:+0.0;-0.0} {7,6:+0.0;-0.0}° @{8,4:F1} {9,5:F1}° [{4,4:D}:{5,4:D}; {10,4:D}:{11,4:D}:{12,4:D}] {13,10:F6}°{14,11:F6}°", (sbyte)ARR.getb(data, at) * 1.40625, (sbyte)(ARR.getb(data, at + 1) - ARR.getb(data, at)) * 1.40625, "DLAR"[(ARR.getb(data, at + 2) >> 4) & 3], ARR.getb(data, at + 2) & 0xF, ARR.geti(data, at + 3), ARR.geti(data, at + 7), (short)ARR.getw(data, at + 11) * 0.036, (short)ARR.getw(data, at + 13) * 0.01, ARR.getw(data, at + 15) * 0.036, ARR.getw(data, at + 17) * 0.01, (short)ARR.getw(data, at + 19), (short)ARR.getw(data, at + 21), (short)ARR.getw(data, at + 23), position.Latitude, position.Longitude).ToString();
            }
          case 198:
            return stringBuilder.Append("REC-IN-REC").ToString();
          case 199:
            return stringBuilder.Append("100 REC WDT").ToString();
          case 200:
            return stringBuilder.Append("XLP-FAIL").ToString();
          case 201:
            return stringBuilder.AppendFormat(FormatProvider, "ACT-BAD-OID @{0:X4}:{1:X2}", ARR.bigw(data, at), ARR.getb(data, at + 2)).ToString();
          case 202:
            return stringBuilder.AppendFormat(FormatProvider, "BAD-OBJ-REF @{0:X4}:{1:X4} OID:{2:X2}", ARR.bigw(data, at), ARR.bigw(data, at + 2), ARR.getb(data, at + 4)).ToString();
          case 203:
            return stringBuilder.AppendFormat(FormatProvider, "BAD-BATT-REG: {0:X2}", ARR.getb(data, at)).ToString();
          // Unknown codes print a range prefix and the code in hex: below 20 "GPS-X..", below 50
          // "GSM-X..", below 100 "GPRS-X.." and otherwise only "X..", e.g. 65 gives "GPRS-X41" and
          // 150 gives "X96".
          default:
            if (code < 20)
              stringBuilder.Append("GPS");
            else if (code < 50)
              stringBuilder.Append("GSM");
            else if (code < 100)
              stringBuilder.Append("GPRS");
            else
            {
              stringBuilder.AppendFormat("X{0:X2}", code);
              break;
            }
            stringBuilder.AppendFormat("-X{0:X2}", code);
            break;
        }
        if (gsmState)
        {
          // With fewer than 12 bytes left, the status block cannot be decoded, so the bytes are
          // shown as plain hex with the ": " separator.
          if (at + 12 > data.Length)
          {
            showHex = true;
            showText = false;
            gsmState = false;
          }
          else
          {
            // First byte: high nibble is the major number and low nibble a sub value; the second
            // byte is the minor number; the third byte holds the SIM state in its high nibble and
            // the registration state in its low nibble.
            byte major = (byte)(data[at] >> 4);
            byte minor = data[at + 1];
            byte sub = (byte)(data[at] & 0xF);
            byte sim = (byte)(data[at + 2] >> 4);
            byte reg = (byte)(data[at + 2] & 0xF);
            // SIM state 1 replaces the registration text with "No SIM".
            if (sim == 1)
              stringBuilder.AppendFormat(FormatProvider, ": {0:D}.{1:D2} {2:D}/No SIM", major, minor, sub, sim);
            else
            {
              stringBuilder.AppendFormat(FormatProvider, ": {0:D}.{1:D2} {2:D}/{3:D}/", major, minor, sub, sim);
              stringBuilder.Append(Status.GsmRegStr(reg));
            }
            // Byte 3 prints as a number, bytes 4 and 5 print as nibble pairs, and two 3-byte
            // values at offsets 6 and 9 print as six hex digits each.
            stringBuilder.AppendFormat(FormatProvider, ":{0,2:D} {1:D}:{2:D}/{3:D}:{4:D} {5:X6}:{6:X6}", data[at + 3], data[at + 4] >> 4, data[at + 4] & 0xF, data[at + 5] >> 4, data[at + 5] & 0xF, ARR.big3u(data, at + 6), ARR.big3u(data, at + 9));
            at += 12;
            // Only codes 49, 91 and 92 have an event byte after the status block. Each case
            // advances `at` past the bytes it used, so the tail shows only the leftovers.
            if (code == 49 || code == 91 || code == 92)
            {
              switch (ARR.getb(data, at))
              {
                case 11:
                  stringBuilder.AppendFormat(FormatProvider, " BlackListed: {0:D}", ARR.bigu(data, at + 1));
                  at += 5;
                  break;
                case 12:
                  stringBuilder.AppendFormat(FormatProvider, " Operator: {0:D} (was {1:D})", ARR.bigu(data, at + 1), ARR.bigu(data, at + 5));
                  at += 9;
                  break;
                case 140:
                  stringBuilder.AppendFormat(FormatProvider, " Registration: {0:X4}:{1:X4} (was ", ARR.bigw(data, at + 2), ARR.bigw(data, at + 4));
                  stringBuilder.Append(Status.GsmRegStr(ARR.getb(data, at + 1)));
                  stringBuilder.Append(')');
                  at += 6;
                  break;
                case 141:
                  stringBuilder.AppendFormat(FormatProvider, " Registration: {0:X4}:{1:X7} {2}@{3:D2} (was ", ARR.bigw(data, at + 2), ARR.bigu(data, at + 4), GsmTechString(ARR.getb(data, at + 8)), ARR.getb(data, at + 9));
                  stringBuilder.Append(Status.GsmRegStr(ARR.getb(data, at + 1)));
                  stringBuilder.Append(')');
                  at += 10;
                  break;
                case 60:
                  stringBuilder.Append(" Bad Call State");
                  at++;
                  break;
                case 80:
                  stringBuilder.Append(" GPRS Off");
                  at++;
                  break;
                case 81:
                  stringBuilder.Append(" GPRS UxAct");
                  at++;
                  break;
                case 82:
                  stringBuilder.Append(" GPRS UxTrm");
                  at++;
                  break;
                case 92:
                  stringBuilder.Append(" GPRS CfgReset");
                  at++;
                  showHex = true;
                  break;
                case 136:
                  stringBuilder.Append(" New Reg.");
                  at++;
                  showHex = true;
                  break;
                case 160:
                  stringBuilder.Append(" Hang Call");
                  at++;
                  break;
                case 161:
                  stringBuilder.Append(" GPRS Hang");
                  at++;
                  break;
                case 172:
                  stringBuilder.Append(" APN Change");
                  at++;
                  break;
                case 173:
                  stringBuilder.Append(" GPRS Disabled");
                  at++;
                  break;
                case 176:
                  stringBuilder.Append(" Voice Call");
                  at++;
                  break;
                case 189:
                  stringBuilder.Append(" Data Call");
                  at++;
                  break;
                case 192:
                  stringBuilder.Append(" GPRS Closed");
                  at++;
                  break;
                case 193:
                  stringBuilder.Append(" GPRS RepClose");
                  at++;
                  break;
                case 202:
                  // `at` is first moved past the event byte; " No Carrier" is added only when the
                  // remaining text is not already "NO CARRIER" as judged by STR.EqualsOIC, in
                  // which case the tail text shows it.
                  if (++at >= data.Length || !STR.EqualsOIC(ARR.str(data, Encoding, at), "NO CARRIER"))
                    stringBuilder.Append(" No Carrier");
                  break;
                case 207:
                  stringBuilder.Append(" Call Error");
                  at++;
                  break;
                case 208:
                  {
                    // There are eight 4-byte slots. The forward loop lists operators until a zero
                    // slot, always printing the first slot. The backward loop lists entries from
                    // slot 7 down in parentheses and closes them at the first zero. E.g. slots
                    // A,B,0,0,0,0,F2,F1 print "A,B (F1,F2)".
                    stringBuilder.Append(" Operators: ");
                    at++;
                    int i;
                    for (i = 0; i < 8; i++)
                    {
                      uint oper = ARR.bigu(data, at + i * 4);
                      if (oper == 0 && i > 0)
                        break;
                      STR.add(STR.cond(stringBuilder, i > 0, ","), oper.ToString());
                    }
                    for (int j = 7; j > i; j--)
                    {
                      uint forbidden = ARR.bigu(data, at + j * 4);
                      if (forbidden == 0)
                      {
                        STR.cond(stringBuilder, j < 7, ")");
                        break;
                      }
                      STR.add(STR.cond(STR.cond(stringBuilder, j == 7, " ("), j < 7, ","), forbidden.ToString());
                    }
                    // All eight slots are skipped whatever the loops printed, so the tail starts
                    // after the 32-byte block.
                    at += 32;
                    break;
                  }
                case 225:
                  stringBuilder.Append(" Jamming Detector");
                  at++;
                  break;
                case 229:
                  stringBuilder.Append(" GPRS Event");
                  at++;
                  break;
                case 236:
                  stringBuilder.Append(" GPRS ExtReset");
                  at++;
                  break;
                case 240:
                  {
                    // Kinds -1 to -4 print a single letter; any other kind prints as a number and
                    // a slash before the 16-bit code, e.g. kind 5 and code 300 give "5/300".
                    sbyte errorKind = (sbyte)ARR.getb(data, ++at);
                    string kindText;
                    switch (errorKind)
                    {
                      default:
                        kindText = string.Format(FormatProvider, "{0}/", errorKind);
                        break;
                      case -1:
                        kindText = "T";
                        break;
                      case -2:
                        kindText = "G";
                        break;
                      case -3:
                        kindText = "E";
                        break;
                      case -4:
                        kindText = "S";
                        break;
                    }
                    stringBuilder.AppendFormat(FormatProvider, " SMS Send Error {0}{1}", kindText, ARR.bigw(data, ++at));
                    at += 2;
                    break;
                  }
                default:
                  // An unknown event byte prints as "#" plus two hex digits and forces the rest to
                  // hex.
                  stringBuilder.AppendFormat(FormatProvider, " #{0:X2}", ARR.getb(data, at++));
                  showHex = true;
                  break;
              }
            }
          }
        }
        if (at < data.Length && (showHex || showText))
        {
          // After a status block the tail follows a single space; otherwise it follows ": ". When
          // both views apply, hex comes first and the text follows after a space.
          stringBuilder.Append(gsmState ? " " : ": ");
          if (showHex)
          {
            stringBuilder.Append(ARR.hex(data, at));
            if (showText)
              stringBuilder.Append(" ");
          }
          if (showText)
            stringBuilder.Append(ARR.str(data, Encoding, at));
        }
        return stringBuilder.ToString();
      }

      /// <summary>
      /// `at` points at the source address, with the destination 4 bytes later and the two ports 8
      /// and 10 bytes after it. Without 8 bytes nothing is printed; without 12 the ports are
      /// dropped.
      /// </summary>
      private void PrintIp(StringBuilder sb, int at, bool port)
      {
        if (data.Length < at + 8)
          return;
        if (data.Length < at + 12)
          port = false;
        sb.AppendFormat("{0}.{1}.{2}.{3}", data[at], data[at + 1], data[at + 2], data[at + 3]);
        if (port)
          sb.AppendFormat(":{0}", ARR.bigw(data, at + 8));
        sb.AppendFormat(" -> {0}.{1}.{2}.{3}", data[at + 4], data[at + 5], data[at + 6], data[at + 7]);
        if (port)
          sb.AppendFormat(":{0}", ARR.bigw(data, at + 10));
      }

      /// <summary>
      /// Minimal IPos holder for the Debug position; Time and GpsTime both return the time passed
      /// to the constructor.
      /// </summary>
      protected class Position : IPos
      {
        public double lat;

        public double lon;

        public DateTime time;

        public DateTime gpsTime;

        public float alt;

        public bool valid;

        public double Latitude => lat;

        public double Longitude => lon;

        public bool ValidPosition => valid;

        public float Altitude => alt;

        public DateTime Time => time;

        public DateTime GpsTime => gpsTime;

        public Position(byte[] data, int at, DateTime time, float alt = float.NaN)
        {
          LatLon.ParseLatLonValid(data, at, out valid, out lat, out lon);
          gpsTime = (this.time = time);
          this.alt = alt;
        }
      }
    }

    /// <summary>
    /// Cell list record made of groups: a 3-byte signed operator word, a count byte, then count
    /// cells of 5 bytes each (2-byte area, 2-byte cell id, 1-byte signal). The groups repeat until
    /// the end of the data.
    /// </summary>
    public class BtsList : Record
    {
      public struct Info
      {
        public int oper;

        public Bts[] bts;

        /// <summary>
        /// The operator id is the low 20 bits; a negative operator word marks a forbidden operator.
        /// </summary>
        public int OperId => oper & 0xFFFFF;

        public bool Forbidden => oper < 0;
      }

      public struct Bts
      {
        public ushort lac;

        public ushort bts;

        public byte sig;
      }

      public Info[] list;

      public override void Parse(OPTS opts)
      {
        ParseHead(opts);
        int at = hdrlen;
        // An empty payload gives an empty array rather than null, so DataString prints "-".
        if (at == data.Length)
        {
          list = Solvario.TYPE<Info>.EmptyArray;
          return;
        }
        List<Info> infos = new List<Info>();
        while (at < data.Length)
        {
          int oper = ARR.big3i(data, at);
          at += 3;
          int btsCount = ARR.getb(data, at++);
          Bts[] cells = new Bts[btsCount];
          for (int i = 0; i < btsCount; i++)
          {
            ushort lac = ARR.bigw(data, at);
            at += 2;
            ushort bts = ARR.bigw(data, at);
            at += 2;
            byte sig = ARR.getb(data, at++);
            cells[i] = new Bts
            {
              lac = lac,
              bts = bts,
              sig = sig
            };
          }
          infos.Add(new Info
          {
            oper = oper,
            bts = cells
          });
        }
        this.list = infos.ToArray();
      }

      /// <summary>
      /// Output starts on a new line, and groups are separated by "; " and a line break. A group
      /// prints "id/" or "id!" for forbidden, then cells as AREA:CELL:signal; the area is omitted
      /// when it repeats, e.g. two cells in area 1A2B print "1A2B:0001:30,0002:25".
      /// </summary>
      public override string DataString()
      {
        if (list == null || list.Length == 0)
          return "-";
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine();
        for (int i = 0; i < list.Length; i++)
        {
          if (i > 0)
            stringBuilder.Append("; ").AppendLine();
          Info info = list[i];
          stringBuilder.AppendFormat(FormatProvider, info.Forbidden ? "{0}!" : "{0}/", info.OperId);
          int lastLac = -1;
          for (int j = 0; j < info.bts.Length; j++)
          {
            if (j > 0)
              stringBuilder.Append(',');
            stringBuilder.AppendFormat(FormatProvider, (info.bts[j].lac == lastLac) ? "{1:X4}:{2}" : "{0:X4}:{1:X4}:{2}", info.bts[j].lac, info.bts[j].bts, info.bts[j].sig);
            lastLac = info.bts[j].lac;
          }
        }
        return stringBuilder.ToString();
      }
    }

    /// <summary>
    /// Payload: up to 12 satellite id bytes, then 4-byte Status.GpsSatInfo entries copied raw from
    /// the bytes.
    /// </summary>
    public class SatList : Record
    {
      public byte[] sats;

      public Status.GpsSatInfo[] infos;

      public unsafe override void Parse(OPTS opts)
      {
        ParseHead(opts);
        int at = hdrlen;
        // An empty payload leaves sats null, and DataString prints "-".
        if (data.Length <= at)
          return;
        int count = Math.Min(12, data.Length - at);
        ARR.copy(data, at, sats = new byte[count], 0, count);
        // `at` moves a full 12 bytes even when fewer ids were present; the test below then finds
        // no entries and sets an empty array.
        at += 12;
        if (data.Length <= at)
        {
          infos = Solvario.TYPE<Status.GpsSatInfo>.EmptyArray;
          return;
        }
        // Whole 4-byte entries only: e.g. 10 bytes left gives 2 entries and the last 2 bytes are
        // ignored. The raw copy requires Status.GpsSatInfo to be exactly 4 bytes with no padding.
        count = (data.Length - at) >> 2;
        fixed (Status.GpsSatInfo* ptr = (infos = new Status.GpsSatInfo[count]))
          ARR.copy(data, at, ptr, count << 2);
      }

      public override string DataString()
      {
        if (sats == null || sats.Length == 0)
          return "-";
        StringBuilder stringBuilder = new StringBuilder();
        // Ids stop at the first zero byte.
        for (int i = 0; i < sats.Length && sats[i] != 0; i++)
        {
          if (i > 0)
            stringBuilder.Append(',');
          stringBuilder.AppendFormat(FormatProvider, "{0}", sats[i]);
        }
        if (infos != null && infos.Length != 0)
        {
          for (int j = 0; j < infos.Length; j++)
          {
            if (infos[j].id == 0)
              break;
            // A new line starts before every fourth entry. Each entry prints
            // id:elevation°/azimuth×2°:signal%, and a signal above 100 prints -1.
            if ((j & 3) == 0)
              stringBuilder.Append("; ").AppendLine();
            else
              stringBuilder.Append(", ");
            stringBuilder.AppendFormat(FormatProvider, "{0}:{1}°/{2}°:{3}%", infos[j].id, infos[j].ele, infos[j].azm * 2, (infos[j].sig <= 100) ? infos[j].sig : (-1));
          }
        }
        return stringBuilder.ToString();
      }
    }

    /// <summary>
    /// Position record of six bytes: two 24-bit values in units of 1/40000 degree (2.5e-5). Bit 23
    /// of the latitude word is a validity flag and bit 22 its sign, which is enough because 90° is
    /// 3,600,000 units and fits in 22 bits; longitude up to 180° is 7,200,000 units and needs all
    /// 24 bits as a signed value.
    /// </summary>
    public class LatLon : Record, IPos
    {
      /// <summary>
      /// With fewer than 6 bytes it returns false with NaN coordinates. valid is taken from the
      /// sign of the value ARR.big3i returns, and the latitude is then rebuilt from its low 23
      /// bits, sign-extended from bit 22. E.g. 50.0° valid is 2,000,000 | 0x800000: after masking
      /// 2,000,000 remains, giving 50.0.
      /// </summary>
      public static bool ParseLatLonValid(byte[] data, int at, out bool valid, out double lat, out double lon)
      {
        if (data.Length < at + 6)
        {
          valid = false;
          lat = double.NaN;
          lon = double.NaN;
          return false;
        }
        int latRaw = ARR.big3i(data, at);
        int lonRaw = ARR.big3i(data, at + 3);
        valid = latRaw < 0;
        latRaw = (((latRaw & 0x400000) != 0) ? (latRaw | -0x800000) : (latRaw & 0x7FFFFF));
        lat = latRaw * 2.5E-05;
        lon = lonRaw * 2.5E-05;
        return valid;
      }

      /// <summary>
      /// Out-of-range input writes six zero bytes. The (int) cast truncates toward zero, e.g.
      /// 50.0000249° becomes 2,000,000. Setting 0x800000 marks the value valid; an invalid position
      /// clears it but keeps bit 22 as the sign.
      /// </summary>
      public static void BuildLatLonValid(Stream s, bool valid, double lat, double lon)
      {
        if (lat >= -90.0 && lat <= 90.0 && lon >= -180.0 && lon <= 180.0)
        {
          int latRaw = (int)(lat * 40000.0) | 0x800000;
          int lonRaw = (int)(lon * 40000.0);
          if (!valid)
            latRaw &= 0x7FFFFF;
          ARR.big3(ARR.big3(s, (uint)latRaw), (uint)lonRaw);
        }
        else
          ARR.WriteZeros(s, 6);
      }

      /// <summary>
      /// Same decoding as the static version, but with fewer than 6 bytes it returns and leaves the
      /// fields as they were.
      /// </summary>
      protected void ParseLatLonValid(int at)
      {
        if (data.Length < at + 6)
          return;
        int latRaw = ARR.big3i(data, at);
        int lonRaw = ARR.big3i(data, at + 3);
        valid = latRaw < 0;
        latRaw = (((latRaw & 0x400000) != 0) ? (latRaw | -0x800000) : (latRaw & 0x7FFFFF));
        lat = latRaw * 2.5E-05;
        lon = lonRaw * 2.5E-05;
      }

      /// <summary>
      /// Same encoding as the static builder, without the range check.
      /// </summary>
      protected void BuildLatLonValid(Stream s)
      {
        int latRaw = (int)(lat * 40000.0) | 0x800000;
        int lonRaw = (int)(lon * 40000.0);
        if (!valid)
          latRaw &= 0x7FFFFF;
        ARR.big3(ARR.big3(s, (uint)latRaw), (uint)lonRaw);
      }

      public override void Parse(OPTS opts)
      {
        ParseHead(opts);
        ParseLatLonValid(hdrlen);
      }

      public static StringBuilder AppendLatLon(StringBuilder sb, bool valid, double lat, double lon)
      {
        // A valid position prints latitude and longitude with six decimals in 10 and 11 columns;
        // otherwise the NOGPS text is printed.
        if (valid)
          return sb.AppendFormat(FormatProvider, "{0,10:F6}°{1,11:F6}°", lat, lon);
        return sb.Append(NOGPS);
      }

      protected StringBuilder AppendLatLon(StringBuilder sb)
      {
        return AppendLatLon(sb, valid, lat, lon);
      }

      protected string LatLonDataString()
      {
        if (valid)
          return string.Format(FormatProvider, "{0,10:F6}°{1,11:F6}°", lat, lon);
        return "GPS position not valid!";
      }

      public override string DataString()
      {
        return LatLonDataString();
      }

      public bool valid;

      public double lat;

      public double lon;

      private static string NOGPS = "GPS position not valid!";

      public double Latitude => lat;

      public double Longitude => lon;

      public bool ValidPosition => valid;

      /// <summary>
      /// Defaults for records without altitude or their own GPS time: NaN, and the record time;
      /// subclasses override them.
      /// </summary>
      public virtual float Altitude => float.NaN;

      public virtual DateTime GpsTime => time;
    }

    /// <summary>
    /// Compact GPS record: a 4-byte packed GPS time, the 6-byte position, a speed byte and a course
    /// byte in 2-degree steps, 12 bytes in all. The nested record kinds extend this layout at
    /// offset 12 or replace it.
    /// </summary>
    public class Small : LatLon
    {
      /// <summary>
      /// Adds device readings at payload offsets 12 to 31 after the 12-byte Small part; ParseRecord
      /// chooses it for type 15 when the payload is longer than 12 bytes.
      /// </summary>
      public class Finder : Small
      {
        public float volts;

        public float temper;

        public float press;

        public float humid;

        public byte battperc;

        public byte gsmsig;

        public byte gsmreg;

        public byte sat;

        public byte invalid;

        public ushort lac;

        public ushort bts;

        public ushort alt;

        public ushort hdop;

        public uint oper;

        /// <summary>
        /// The low 6 bits are the signal level; bit 7 and bit 6 are flags that DataString prints as
        /// ':' or '!' and as " !gsm" or " !gprs".
        /// </summary>
        public byte signal => (byte)(gsmsig & 0x3F);

        public override float Altitude
        {
          get
          {
            if (alt != ushort.MaxValue)
              return alt;
            return float.NaN;
          }
        }

        public override void Parse(OPTS opts)
        {
          base.Parse(opts);
          byte voltsRaw = ARR.getb(data, hdrlen + 12);
          // Zero means no reading; otherwise volts are (raw + 200) / 100, e.g. 170 gives 3.70 V.
          volts = ((voltsRaw == 0) ? float.NaN : ((voltsRaw + 200) * 0.01f));
          sbyte temperRaw = (sbyte)ARR.getb(data, hdrlen + 13);
          // A signed byte in whole degrees; -128 marks no reading.
          temper = ((temperRaw == sbyte.MinValue) ? float.NaN : temperRaw);
          short pressRaw = (short)ARR.bigw(data, hdrlen + 14);
          // Pressure is stored as an offset from 100000 in 0.01 steps, e.g. raw 1325 gives 101325
          // × 0.01 = 1013.25; short.MinValue marks no reading.
          press = ((pressRaw == short.MinValue) ? float.NaN : ((pressRaw + 100000) * 0.01f));
          battperc = ARR.getb(data, hdrlen + 16);
          gsmsig = ARR.getb(data, hdrlen + 17);
          lac = ARR.bigw(data, hdrlen + 18);
          bts = ARR.bigw(data, hdrlen + 20);
          // Humidity spreads 0 to 255 over 0 to 100 %, e.g. 128 gives about 50.2 %.
          humid = (float)(ARR.getb(data, hdrlen + 22) * (100.0 / 255.0));
          // The 3-byte value carries the registration state in bits 20 to 23 and the operator in
          // the low 20 bits, e.g. 0x1059D9 gives state 1 and operator 23001.
          oper = ARR.big3u(data, hdrlen + 23);
          gsmreg = (byte)(oper >> 20);
          oper &= 0xFFFFFu;
          alt = ARR.bigw(data, hdrlen + 26);
          hdop = ARR.bigw(data, hdrlen + 28);
          sat = ARR.getb(data, hdrlen + 30);
          invalid = ARR.getb(data, hdrlen + 31);
          // Mask bits 0, 1 and 2 mark humidity, temperature and pressure as invalid and turn them
          // into NaN.
          if (invalid == 0)
            return;
          if ((invalid & 1) != 0)
            humid = float.NaN;
          if ((invalid & 2) != 0)
            temper = float.NaN;
          if ((invalid & 4) != 0)
            press = float.NaN;
        }

        public override string DataString()
        {
          StringBuilder stringBuilder = SmallBuilder();
          // An altitude of 0xFFFF prints "?", hdop is shown in hundredths, and volts that are NaN
          // print as 0.00. Argument {4} (volts) is placed before {3} (battery percent) in the
          // text.
          stringBuilder.AppendFormat(FormatProvider, " {0,4}m [{1,5:F2}/{2,2:D}] {4,4:F2}V/{3,3}% sq{5}{6,2}/{7} op:{8,-6} bts:{9:X4}:{10:X4}", (alt == ushort.MaxValue) ? "?" : ((object)alt), hdop * 0.01, sat, battperc, float.IsNaN(volts) ? 0f : volts, ((gsmsig & 0x80) == 0) ? ':' : '!', signal, Status.GsmRegStr(gsmreg), oper, lac, bts);
          if (!float.IsNaN(temper))
            stringBuilder.AppendFormat(FormatProvider, " {0,2:F0}°C", temper);
          if (!float.IsNaN(press))
            stringBuilder.AppendFormat(FormatProvider, " {0,7:F2}hPa", press);
          if (!float.IsNaN(humid))
            stringBuilder.AppendFormat(FormatProvider, " hum:{0,2:F0}%", humid);
          // Bit 7 prints " !gsm", otherwise bit 6 prints " !gprs".
          if ((gsmsig & 0xC0) != 0)
            stringBuilder.Append(((gsmsig & 0x80) == 0) ? " !gprs" : " !gsm");
          return AppendGpsTime(stringBuilder).ToString();
        }
      }

      /// <summary>
      /// Adds a second position fix at payload offsets 31 to 46: its GPS time, position, speed,
      /// course, hdop and satellite count.
      /// </summary>
      public class Finder2 : Finder
      {
        public byte active;

        public byte sat2;

        public ushort hdop2;

        public bool valid2;

        public double lat2;

        public double lon2;

        public DateTime gpsTime2;

        public float speed2;

        public float course2;

        public override void Parse(OPTS opts)
        {
          base.Parse(opts);
          active = ARR.getb(data, hdrlen + 31);
          gpsTime2 = Packet.ConvertP2Time(ARR.bigu(data, hdrlen + 32));
          LatLon.ParseLatLonValid(data, hdrlen + 36, out valid2, out lat2, out lon2);
          speed2 = ARR.getb(data, hdrlen + 42);
          course2 = ARR.getb(data, hdrlen + 43) << 1;
          hdop2 = ARR.bigw(data, hdrlen + 44);
          sat2 = ARR.getb(data, hdrlen + 46);
        }

        public override string DataString()
        {
          StringBuilder stringBuilder = SmallBuilder();
          // Unlike Finder, temperature, pressure and humidity are printed even when NaN. active
          // equal to 1 prints "EXT|INT", any other value "INT|EXT".
          stringBuilder.AppendFormat(FormatProvider, " {0,4}m [{1,5:F2}/{2,2:D} {15}{16,5:F2}/{17,2:D}] {4,4:F2}V/{3,3}% sq{5}{6,2}/{7} op:{8} bts:{9:X4}:{10:X4} {11,2:F0}°C {12,7:F2}hPa hum:{13,2:F0}%{14} [", (alt == ushort.MaxValue) ? "?" : ((object)alt), hdop * 0.01, sat, battperc, volts, ((gsmsig & 0x80) == 0) ? ':' : '!', signal, Status.GsmRegStr(gsmreg), oper, lac, bts, temper, press, humid, ((gsmsig & 0xC0) == 0) ? "" : (((gsmsig & 0x80) == 0) ? " !gprs" : " !gsm"), (active == 1) ? "EXT|INT" : "INT|EXT", hdop2 * 0.01, sat2);
          if (!valid2)
            stringBuilder.Append(NOGPS);
          else
            stringBuilder.AppendFormat(FormatProvider, "{0,10:F6}°{1,11:F6}° {2,3:F0} km/h {3,3:F0}°", lat2, lon2, speed2, course2);
          stringBuilder.Append(']');
          // Both fixes show their offset from the record time, always, e.g. 5 s after and 2 s
          // before gives " (+5s/-2s)".
          double delay = (gpsTime - time).TotalSeconds;
          stringBuilder.AppendFormat((delay > 0.0) ? " (+{0}" : " ({0}", FormatDelay(delay));
          delay = (gpsTime2 - time).TotalSeconds;
          stringBuilder.AppendFormat((delay > 0.0) ? "/+{0})" : "/{0})", FormatDelay(delay));
          return stringBuilder.ToString();
        }
      }

      /// <summary>
      /// Station record: two supply voltages in 0.01 V at payload offsets 12 and 14, then cell,
      /// signal, operator, altitude, hdop and satellite fields at their own offsets. It derives
      /// from Small, so these fields are separate from Finder's.
      /// </summary>
      public class StaPos : Small
      {
        public ushort pwr1;

        public ushort pwr2;

        public ushort lac;

        public ushort bts;

        public ushort alt;

        public ushort hdop;

        public uint oper;

        public byte gsmsig;

        public byte gsmreg;

        public byte sat;

        public byte signal => (byte)(gsmsig & 0x3F);

        public override float Altitude
        {
          get
          {
            if (alt != ushort.MaxValue)
              return alt;
            return float.NaN;
          }
        }

        public override void Parse(OPTS opts)
        {
          base.Parse(opts);
          pwr1 = ARR.bigw(data, hdrlen + 12);
          pwr2 = ARR.bigw(data, hdrlen + 14);
          lac = ARR.bigw(data, hdrlen + 16);
          bts = ARR.bigw(data, hdrlen + 18);
          gsmsig = ARR.getb(data, hdrlen + 20);
          oper = ARR.big3u(data, hdrlen + 21);
          gsmreg = (byte)(oper >> 20);
          oper &= 0xFFFFFu;
          alt = ARR.bigw(data, hdrlen + 24);
          hdop = ARR.bigw(data, hdrlen + 26);
          sat = ARR.getb(data, hdrlen + 28);
        }

        public override string DataString()
        {
          StringBuilder stringBuilder = SmallBuilder();
          stringBuilder.AppendFormat(FormatProvider, " {0,4}m [{1,5:F2}/{2,2:D}] {3,5:F2}V/{4,5:F2}V sq{5}{6,2}/{7} op:{8} bts:{9:X4}:{10:X4}{11}", (alt == ushort.MaxValue) ? "?" : ((object)alt), hdop * 0.01, sat, pwr1 * 0.01, pwr2 * 0.01, ((gsmsig & 0x80) == 0) ? ':' : '!', signal, Status.GsmRegStr(gsmreg), oper, lac, bts, ((gsmsig & 0xC0) == 0) ? "" : (((gsmsig & 0x80) == 0) ? " !gprs" : " !gsm"));
          return AppendGpsTime(stringBuilder).ToString();
        }
      }

      /// <summary>
      /// Finder layout whose bytes from payload offset 28 hold cell groups as in BtsList. The first
      /// group has no operator word and uses the operator Finder.Parse read at offsets 23 to 25;
      /// later groups start with their own 3-byte operator.
      /// </summary>
      public class GpsBts : Finder
      {
        public BtsList.Info[] list;

        public override void Parse(OPTS opts)
        {
          base.Parse(opts);
          // hdop and sat are zeroed because Finder.Parse read them from bytes that here belong to
          // the cell list.
          hdop = 0;
          sat = 0;
          int at = hdrlen + 28;
          if (at >= data.Length)
          {
            list = Solvario.TYPE<BtsList.Info>.EmptyArray;
            return;
          }
          List<BtsList.Info> infos = new List<BtsList.Info>();
          bool first = true;
          while (at < data.Length)
          {
            int operId;
            if (first)
            {
              operId = (int)oper;
              first = false;
            }
            else
            {
              operId = ARR.big3i(data, at);
              at += 3;
            }
            int btsCount = ARR.getb(data, at++);
            BtsList.Bts[] cells = new BtsList.Bts[btsCount];
            for (int i = 0; i < btsCount; i++)
            {
              ushort cellLac = ARR.bigw(data, at);
              at += 2;
              ushort cellBts = ARR.bigw(data, at);
              at += 2;
              byte sig = ARR.getb(data, at++);
              cells[i] = new BtsList.Bts
              {
                lac = cellLac,
                bts = cellBts,
                sig = sig
              };
            }
            infos.Add(new BtsList.Info
            {
              oper = operId,
              bts = cells
            });
          }
          this.list = infos.ToArray();
        }

        public override string DataString()
        {
          StringBuilder stringBuilder = SmallBuilder();
          stringBuilder.AppendFormat(FormatProvider, " {0,4}m B:{3,3}%/{4,5:F2}V sq{5}{6,2}/{7} op:{8} bts:{9:X4}:{10:X4} {11,2:F0}°C {12,7:F2}hPa hum:{13,2:F0}%{14}", (alt == ushort.MaxValue) ? "?" : ((object)alt), hdop, sat, battperc, volts, ((gsmsig & 0x80) == 0) ? ':' : '!', signal, Status.GsmRegStr(gsmreg), oper, lac, bts, temper, press, humid, ((gsmsig & 0xC0) == 0) ? "" : (((gsmsig & 0x80) == 0) ? " !gprs" : " !gsm"));
          // Without cell groups the text ends after the device readings; otherwise the groups
          // follow on new lines in the BtsList format.
          if (list == null || list.Length == 0)
            return stringBuilder.ToString();
          stringBuilder.Append(' ').AppendLine();
          for (int i = 0; i < list.Length; i++)
          {
            if (i > 0)
              stringBuilder.Append("; ").AppendLine();
            BtsList.Info info = list[i];
            stringBuilder.AppendFormat(FormatProvider, info.Forbidden ? "{0}!" : "{0}/", info.OperId);
            int lastLac = -1;
            for (int j = 0; j < info.bts.Length; j++)
            {
              if (j > 0)
                stringBuilder.Append(',');
              stringBuilder.AppendFormat(FormatProvider, (info.bts[j].lac == lastLac) ? "{1:X4}:{2}" : "{0:X4}:{1:X4}:{2}", info.bts[j].lac, info.bts[j].bts, info.bts[j].sig);
              lastLac = info.bts[j].lac;
            }
          }
          return stringBuilder.ToString();
        }
      }

      /// <summary>
      /// Different layout read in sequence through an ArrayBE reader: 4-byte latitude and longitude
      /// in 1e-7 degrees, then GPS details, cell details and sensor readings.
      /// </summary>
      public class Green : Small
      {
        public float alt;

        public float hdop;

        public float humid;

        public float temper;

        public float press;

        public float volts;

        public float volts2;

        public byte sat;

        public byte tech;

        public byte flags;

        public byte band;

        public byte inputs;

        public byte soc;

        public byte invalid;

        public sbyte rssi;

        public ushort lac;

        public uint bts;

        public uint oper;

        public override void Parse(OPTS opts)
        {
          ParseHead(opts);
          ArrayBE reader = new ArrayBE(data, hdrlen);
          int latRaw = reader.Int();
          int lonRaw = reader.Int();
          // The range check on the raw values is ±90° and ±180° expressed in 1e-7 degree units.
          valid = latRaw >= -900000000 && latRaw <= 900000000 && lonRaw >= -1800000000 && lonRaw <= 1800000000;
          if (!valid)
            reader.Skip(10);
          else
          {
            lat = latRaw * 1E-07;
            lon = lonRaw * 1E-07;
            alt = reader.Word();
            // Speed words are scaled by 0.036, e.g. 1000 gives 36, printed by SmallBuilder as
            // km/h.
            speed = reader.Word() * 0.036f;
            course = reader.Word() * 0.01f;
            hdop = reader.Word() * 0.01f;
            sat = reader.Byte();
            // The age byte sets gpsTime relative to the record time; see ConvertGpsAge.
            ConvertGpsAge(reader.Byte());
          }
          // One byte holds both: the radio technology in the low nibble and flags in the high
          // nibble.
          flags = (tech = reader.Byte());
          flags &= 240;
          tech &= 15;
          band = reader.Byte();
          rssi = reader.Sbyte();
          lac = reader.Word();
          bts = reader.Uint();
          oper = reader.Uint();
          inputs = reader.Byte();
          // Humidity is in 1/256 of 100 %, temperature in 1/256 °C (5760 gives 22.5), pressure in
          // 1/64 units that DataString multiplies by 0.01 (6,484,800 gives 101325, shown as 1013
          // hPa), and volts in mV.
          humid = reader.Byte() * 100f / 256f;
          temper = reader.Short() * 1f / 256f;
          press = (float)reader.Uint() * 1f / 64f;
          volts = reader.Word() * 0.001f;
          volts2 = reader.Word() * 0.001f;
          soc = reader.Byte();
          invalid = reader.Byte();
          if (invalid == 0)
            return;
          if ((invalid & 1) != 0)
            humid = float.NaN;
          if ((invalid & 2) != 0)
            temper = float.NaN;
          if ((invalid & 4) != 0)
            press = float.NaN;
        }

        public override string DataString()
        {
          StringBuilder stringBuilder = SmallBuilder();
          // Flag bit 7 replaces most separators in the cell part with '?', and bit 6 alone marks
          // only band and operator with '?'; with neither, spaces are used.
          stringBuilder.AppendFormat(FormatProvider, ((flags & 0x80) == 0) ? (((flags & 0x40) == 0) ? " {0}@{1:D2} {2,6} {3:X4}:{4:X7} {5,4:D}dBm {6:X2} {7:F0}% {8:F1}°C {9:F0}hPa {10:F2}V/{12}% {11:F2}V" : " {0}?{1:D2}?{2,6} {3:X4}:{4:X7} {5,4:D}dBm {6:X2} {7:F0}% {8:F1}°C {9:F0}hPa {10:F2}V/{12}% {11:F2}V") : " {0}?{1:D2}?{2,6}?{3:X4}:{4:X7}?{5,4:D}dBm?{6:X2} {7:F0}% {8:F1}°C {9:F0}hPa {10:F2}V/{12}% {11:F2}V", GsmTechString(tech), band, oper, lac, bts, rssi, inputs, humid, temper, press * 0.01, volts, volts2, soc);
          return AppendGpsTime(stringBuilder).ToString();
        }
      }

      public DateTime gpsTime;

      public float speed;

      public float course;

      /// <summary>
      /// Hides LatLon's message, so Small and its subclasses print this longer text when the
      /// position is invalid.
      /// </summary>
      private static string NOGPS = " ---  GPS position is not valid  --- ";

      public override DateTime GpsTime => gpsTime;

      /// <summary>
      /// Reads the 12-byte Small payload: packed GPS time, position, speed byte and course byte
      /// doubled into degrees.
      /// </summary>
      protected void ParseSmall(OPTS opts)
      {
        ParseHead(opts);
        gpsTime = Packet.ConvertP2Time(ARR.bigu(data, hdrlen));
        ParseLatLonValid(hdrlen + 4);
        speed = ARR.getb(data, hdrlen + 10);
        course = ARR.getb(data, hdrlen + 11) << 1;
      }

      public override void Parse(OPTS opts)
      {
        ParseSmall(opts);
      }

      /// <summary>
      /// Writes the 12-byte Small payload in the layout ParseSmall reads; course is halved back to
      /// 2-degree units and both values are converted to bytes by FireMath.b.
      /// </summary>
      protected override void BuildData(Stream s)
      {
        type = TYPE.GPS_SMALL;
        ARR.bigu(s, Packet.ConvertP2Time(gpsTime));
        BuildLatLonValid(s);
        ARR.b(ARR.b(s, Solvario.FireMath.b(speed)), Solvario.FireMath.b(course * 0.5f));
      }

      protected StringBuilder SmallBuilder()
      {
        StringBuilder stringBuilder = new StringBuilder();
        if (valid)
          return stringBuilder.AppendFormat(FormatProvider, "{0,10:F6}°{1,11:F6}° {2,3:F0} km/h {3,3:F0}°", lat, lon, speed, course);
        return stringBuilder.Append(NOGPS);
      }

      protected string SmallDataString()
      {
        return SmallBuilder().ToString();
      }

      /// <summary>
      /// Adds the GPS time offset only when it is at least one second, e.g. 90 s before prints "
      /// (-90s)" and 150 s after prints " (+2m30s)".
      /// </summary>
      protected StringBuilder AppendGpsTime(StringBuilder sb)
      {
        double delay = (gpsTime - time).TotalSeconds;
        if (Math.Abs(delay) >= 1.0)
          sb.AppendFormat((delay > 0.0) ? " (+{0})" : " ({0})", FormatDelay(delay));
        return sb;
      }

      protected StringBuilder AppendGpsTimeWithComma(StringBuilder sb)
      {
        double delay = (gpsTime - time).TotalSeconds;
        if (Math.Abs(delay) >= 1.0)
          sb.AppendFormat((delay > 0.0) ? ", +{0}" : ", {0}", FormatDelay(delay));
        return sb;
      }

      /// <summary>
      /// With text and gpsTime both true, the bits are written without "(keyon)" and the key state
      /// goes inside the delay parentheses instead; the delay itself only appears for a valid
      /// position that is at least one second off.
      /// </summary>
      protected StringBuilder AppendIo(StringBuilder sb, byte io, bool text = true, bool gpsTime = true)
      {
        SmallAndIo.AppendIo(sb, io, text && !gpsTime);
        if (gpsTime)
        {
          if (!text)
          {
            AppendGpsTime(sb);
          }
          else
          {
            string key = ((io & 1) != 0) ? "keyon" : "keyoff";
            double delay = (this.gpsTime - time).TotalSeconds;
            sb.AppendFormat((valid && Math.Abs(delay) >= 1.0) ? ((delay > 0.0) ? " (+{0}, {1})" : " ({0}, {1})") : " ({1})", FormatDelay(delay), key);
          }
        }
        return sb;
      }

      public override string DataString()
      {
        return AppendGpsTime(SmallBuilder()).ToString();
      }

      /// <summary>
      /// Maps the age byte to an offset before the record time: 0 to 120 are seconds; 121 to 240 go
      /// on in 2-second steps (121 gives -122 s, 240 gives -360 s); 241 to 249 are 7 to 15 minutes;
      /// 250 to 254 are 30 minutes and 1, 2, 4 and 8 hours. 255 gives a fixed date in 2000.
      /// </summary>
      protected void ConvertGpsAge(byte age)
      {
        if (age <= 120)
          gpsTime = time.AddSeconds(-age);
        else if (age <= 240)
          gpsTime = time.AddSeconds(120 - (age << 1));
        else if (age <= 249)
          gpsTime = time.AddMinutes(234 - age);
        else if (age == 250)
          gpsTime = time.AddHours(-0.5);
        else if (age == 251)
          gpsTime = time.AddHours(-1.0);
        else if (age == 252)
          gpsTime = time.AddHours(-2.0);
        else if (age == 253)
          gpsTime = time.AddHours(-4.0);
        else if (age == 254)
          gpsTime = time.AddHours(-8.0);
        else
          gpsTime = new DateTime(2000, 1, 1);
      }

      /// <summary>
      /// Relative layout: the 6-byte position, a speed byte at +6, a course byte at +7 in 2-degree
      /// steps and the age byte at +8.
      /// </summary>
      protected byte ParseRelative(OPTS opts)
      {
        ParseHead(opts);
        ParseLatLonValid(hdrlen);
        speed = ARR.getb(data, hdrlen + 6);
        course = ARR.getb(data, hdrlen + 7) << 1;
        byte age = ARR.getb(data, hdrlen + 8);
        ConvertGpsAge(age);
        return age;
      }

      /// <summary>
      /// Same idea with a different order: age at +6, course at +7 and a 2-byte speed at +8 scaled
      /// by 0.036.
      /// </summary>
      protected byte ParseRel2Gps(OPTS opts)
      {
        ParseHead(opts);
        ParseLatLonValid(hdrlen);
        byte age = ARR.getb(data, hdrlen + 6);
        course = ARR.getb(data, hdrlen + 7) << 1;
        speed = ARR.bigw(data, hdrlen + 8) * 0.036f;
        ConvertGpsAge(age);
        return age;
      }

      /// <summary>
      /// Builds a value from up to six bytes, least significant first, stopping early at the end of
      /// data, e.g. bytes 01 02 03 give 0x030201.
      /// </summary>
      protected long getbtn(int at)
      {
        long value = 0L;
        int shift = 0;
        for (int i = hdrlen + at; i < data.Length && shift < 48; i++, shift += 8)
          value |= (long)data[i] << shift;
        return value;
      }
    }

    /// <summary>
    /// Sensor record with inputs, alarms, defects, awake time, voltage, two temperatures, pressure
    /// and humidity in its first 17 payload bytes, followed by an optional cellular block from
    /// offset 17 to 33.
    /// </summary>
    public class MsData : Small
    {
      public byte inputs;

      public byte alarms;

      public ushort defects;

      public ushort awake;

      public ushort mvolts;

      public short temper;

      public short temper2;

      public uint apress;

      public byte humid;

      public byte sinr;

      public byte tech;

      public byte flags;

      public byte band;

      public sbyte rssi;

      public sbyte rsrp;

      public sbyte rsrq;

      public sbyte celevel;

      public ushort lac;

      public uint bts;

      public uint operId;

      /// <summary>
      /// True when the payload has at least 18 bytes, i.e. the cellular block has started.
      /// </summary>
      public bool hasGsm => hdrlen + 17 < data.Length;

      public bool hasGps => hdrlen + 34 < data.Length;

      public override void Parse(OPTS opts)
      {
        ParseHead(opts);
        inputs = ARR.getb(data, hdrlen);
        alarms = ARR.getb(data, hdrlen + 1);
        defects = ARR.bigw(data, hdrlen + 2);
        awake = ARR.bigw(data, hdrlen + 4);
        mvolts = ARR.bigw(data, hdrlen + 6);
        temper = (short)ARR.bigw(data, hdrlen + 8);
        temper2 = (short)ARR.bigw(data, hdrlen + 10);
        apress = ARR.bigu(data, hdrlen + 12);
        // All-ones pressure and humidity mean no reading and are stored as zero.
        if (apress == uint.MaxValue)
          apress = 0u;
        humid = ARR.getb(data, hdrlen + 16);
        if (humid == byte.MaxValue)
          humid = 0;
        // Short records stop here, leaving the cellular fields at their defaults.
        if (hdrlen + 17 >= data.Length)
          return;
        rssi = (sbyte)ARR.getb(data, hdrlen + 17);
        rsrp = (sbyte)ARR.getb(data, hdrlen + 18);
        sinr = ARR.getb(data, hdrlen + 19);
        rsrq = (sbyte)ARR.getb(data, hdrlen + 20);
        celevel = (sbyte)ARR.getb(data, hdrlen + 21);
        flags = (tech = ARR.getb(data, hdrlen + 22));
        flags &= 240;
        tech &= 15;
        band = ARR.getb(data, hdrlen + 23);
        lac = ARR.bigw(data, hdrlen + 24);
        bts = ARR.bigu(data, hdrlen + 26);
        operId = ARR.bigu(data, hdrlen + 30);
      }

      public override string DataString()
      {
        // Uses the invariant culture rather than FormatProvider. Temperature is in 1/256 °C,
        // pressure in 1/6400 hPa and humidity in 1/256 of 100 %, e.g. temper 5760 prints 22.5 °C.
        if (!hasGsm)
          return FormattableString.Invariant($"{inputs:X2}:{alarms:X2}:{defects:X4} {awake,2}s {mvolts * 0.001:F1}V {temper * 1.0 / 256.0,4:F1}°C {apress * 1.0 / 6400.0,7:F2}hPa {humid * 100.0 / 256.0:F0}%");
        // SINR is shown as raw × 0.2 − 20, e.g. 150 gives 10.0; the gsm and gprs values print the
        // inverted bits 7 and 6 of flags, so a clear bit shows as 1.
        return FormattableString.Invariant($"{inputs:X2}:{alarms:X2}:{defects:X4} {awake,2}s {mvolts * 0.001:F1}V {temper * 1.0 / 256.0,4:F1}°C {apress * 1.0 / 6400.0,7:F2}hPa {humid * 100.0 / 256.0:F0}%{rssi,4},{rsrp,4},{sinr * 0.2 - 20.0,5:F1},{rsrq,3},{celevel,2} {GsmTechString(tech)}@{band:D2} {lac:X4}:{bts:X7} {operId,6} [gsm:{(flags >> 7) ^ 1},gprs:{((flags >> 6) & 1) ^ 1}]");
      }
    }

    public partial class Blue : Relative
    {
      /// <summary>
      /// Relative record with a length byte at +9 for extra data that is skipped, followed by
      /// sensor entries up to the end of the data.
      /// </summary>
      public byte xdlen;

      public List<Sensor> sensors;

      public override void Parse(OPTS opts)
      {
        ParseRelative(opts);
        xdlen = ARR.getb(data, hdrlen + 9);
        int at = hdrlen + 10 + xdlen;
        if (at >= data.Length)
          return;
        sensors = new List<Sensor>();
        // The loop relies on the Sensor constructor advancing `at` past each entry it reads.
        while (at < data.Length)
          sensors.Add(new Sensor(data, ref at));
      }

      public override string DataString()
      {
        StringBuilder stringBuilder = AppendGpsTime(SmallBuilder());
        if (sensors?.Count > 0)
        {
          int index = 0;
          foreach (Sensor sensor in sensors)
          {
            stringBuilder.Append(' ');
            // Line breaks go before the 3rd, 8th, 13th and every fifth sensor after that.
            if (++index % 5 == 3)
              stringBuilder.AppendLine();
            stringBuilder.Append(sensor.ToString());
          }
        }
        return stringBuilder.ToString();
      }

      public partial class Sensor
      {
        public RawData raw;

        private static readonly StringBuilderCache sbc = new StringBuilderCache();

        /// <summary>
        /// Fixed 32-byte overlay of one sensor entry: 6-byte address, signed signal, type and data
        /// length, then 23 data bytes at offset 9. bat, temp, level, x, y, z, door and tamper share
        /// those data bytes as alternative readings of the same memory.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public unsafe struct RawData
        {
          [FieldOffset(0)]
          public fixed byte mac[6];

          [FieldOffset(6)]
          public sbyte rssi;

          [FieldOffset(7)]
          public byte type;

          [FieldOffset(8)]
          public byte dlen;

          [FieldOffset(9)]
          public fixed byte data[23];

          [FieldOffset(9)]
          public byte bat;

          [FieldOffset(10)]
          public short temp;

          [FieldOffset(12)]
          public ushort level;

          [FieldOffset(10)]
          public short x;

          [FieldOffset(12)]
          public short y;

          [FieldOffset(14)]
          public short z;

          [FieldOffset(10)]
          public byte door;

          [FieldOffset(11)]
          public byte tamper;
        }
      }
    }

    /// <summary>
    /// Full GPS record: time of day, latitude and longitude as degrees plus float minutes with
    /// hemisphere bytes, validity bytes, satellite count, hdop, altitude, geoid value, speed,
    /// course and date. Payload bytes 3 and 4 are not read.
    /// </summary>
    public class BigGps : Small
    {
      public float alt;

      public float geo;

      public float hdop;

      public byte numsat;

      public override float Altitude => alt;

      public override void Parse(OPTS opts)
      {
        ParseHead(opts);
        byte hour = ARR.getb(data, hdrlen);
        byte minute = ARR.getb(data, hdrlen + 1);
        byte second = ARR.getb(data, hdrlen + 2);
        byte latDegrees = ARR.getb(data, hdrlen + 5);
        float latMinutes = ARR.bigf(data, hdrlen + 6);
        // Degrees plus minutes divided by 60, e.g. 50 and 30.0 give 50.5; a hemisphere byte of 1
        // negates the value.
        lat = latDegrees + latMinutes * (1.0 / 60.0);
        if (ARR.getb(data, hdrlen + 10) == 1)
          lat = -lat;
        byte lonDegrees = ARR.getb(data, hdrlen + 11);
        float lonMinutes = ARR.bigf(data, hdrlen + 12);
        lon = lonDegrees + lonMinutes * (1.0 / 60.0);
        if (ARR.getb(data, hdrlen + 16) == 1)
          lon = -lon;
        // The position counts as valid only when both status bytes at +17 and +31 are non-zero.
        valid = ARR.getb(data, hdrlen + 17) != 0 && ARR.getb(data, hdrlen + 31) != 0;
        numsat = ARR.getb(data, hdrlen + 18);
        hdop = ARR.bigw(data, hdrlen + 19) * 0.01f;
        alt = ARR.bigf(data, hdrlen + 21);
        geo = ARR.bigf(data, hdrlen + 26);
        speed = ARR.bigw(data, hdrlen + 32) * 0.01852f;
        course = ARR.bigw(data, hdrlen + 34) * 0.01f;
        byte day = ARR.getb(data, hdrlen + 36);
        byte month = ARR.getb(data, hdrlen + 37);
        byte year = ARR.getb(data, hdrlen + 38);
        // Zero day and month become 1 so a missing date still builds; any other invalid
        // combination throws inside the try and falls back to Packet.Year2000.
        if (day == 0)
          day = 1;
        if (month == 0)
          month = 1;
        try
        {
          gpsTime = new DateTime(year + 2000, month, day, hour, minute, second, DateTimeKind.Utc);
        }
        catch
        {
          gpsTime = Packet.Year2000;
        }
      }
    }

    /// <summary>
    /// Small subclass that also keeps the raw age byte read by the relative layouts.
    /// </summary>
    public class Relative : Small
    {
      public byte age;

      /// <summary>
      /// These hide Small's methods with new, so the age is stored only when the call is made
      /// through a Relative or derived reference.
      /// </summary>
      protected new byte ParseRelative(OPTS opts)
      {
        age = base.ParseRelative(opts);
        return age;
      }

      protected new byte ParseRel2Gps(OPTS opts)
      {
        age = base.ParseRel2Gps(opts);
        return age;
      }

      /// <summary>
      /// Same table as ConvertGpsAge, but it starts from the record time, leaves times up to the
      /// year 2000 unchanged, and maps 255 to Packet.Year2000.
      /// </summary>
      protected void ApplyAge()
      {
        gpsTime = time;
        if (gpsTime.Year <= 2000)
          return;
        if (age <= 120)
          gpsTime = time.AddSeconds(-age);
        else if (age <= 240)
          gpsTime = time.AddSeconds(120 - 2 * age);
        else if (age <= 249)
          gpsTime = time.AddMinutes(-(age - 241 + 7));
        else
        {
          switch (age)
          {
            case 250:
              gpsTime = time.AddMinutes(-30.0);
              break;
            case 251:
              gpsTime = time.AddHours(-1.0);
              break;
            case 252:
              gpsTime = time.AddHours(-2.0);
              break;
            case 253:
              gpsTime = time.AddHours(-4.0);
              break;
            case 254:
              gpsTime = time.AddHours(-8.0);
              break;
            case byte.MaxValue:
              gpsTime = Packet.Year2000;
              break;
          }
        }
      }

      public override void Parse(OPTS opts)
      {
        ParseRelative(opts);
      }
    }

    /// <summary>
    /// Adds one input byte at payload offset 12 after the Small part.
    /// </summary>
    public class SmallAndIo : Small
    {
      public byte io;

      public override void Parse(OPTS opts)
      {
        base.Parse(opts);
        io = ARR.getb(data, hdrlen + 12);
      }

      /// <summary>
      /// Writes the eight bits lowest first, e.g. 0x05 gives "10100000". A null builder is replaced
      /// by a new one without the leading space. Both key labels are nine characters so columns
      /// stay aligned.
      /// </summary>
      public static StringBuilder AppendIo(StringBuilder sb, byte io, bool text = true)
      {
        if (sb == null)
        {
          sb = new StringBuilder();
        }
        else
          sb.Append(" ");
        for (byte bit = 1; bit != 0; bit <<= 1)
          sb.Append(((io & bit) != 0) ? '1' : '0', 1);
        if (text)
          sb.Append(((io & 1) != 0) ? " (keyon) " : " (keyoff)");
        return sb;
      }

      /// <summary>
      /// Same logic as Small.AppendIo but using this record's own io field.
      /// </summary>
      protected StringBuilder AppendIo(StringBuilder sb, bool text = true, bool gpsTime = true)
      {
        AppendIo(sb, io, text && !gpsTime);
        if (gpsTime)
        {
          if (!text)
          {
            AppendGpsTime(sb);
          }
          else
          {
            string key = ((io & 1) != 0) ? "keyon" : "keyoff";
            double delay = (this.gpsTime - time).TotalSeconds;
            sb.AppendFormat((valid && Math.Abs(delay) >= 1.0) ? ((delay > 0.0) ? " (+{0}, {1})" : " ({0}, {1})") : " ({1})", FormatDelay(delay), key);
          }
        }
        return sb;
      }

      public override string DataString()
      {
        return AppendIo(new StringBuilder(SmallDataString())).ToString();
      }
    }

    /// <summary>
    /// Adds a 4-byte odometer at payload offset 13; DataString prints it multiplied by 0.001 with
    /// three decimals, e.g. 123456 gives "123.456km".
    /// </summary>
    public class SmallIoTacho : SmallAndIo, IKey, IPos
    {
      public uint tacho;

      public byte IoState => io;

      public uint Odometer => tacho;

      public virtual long DriverId => 0L;

      public virtual string TachoId => null;

      public override void Parse(OPTS opts)
      {
        base.Parse(opts);
        tacho = ARR.bigu(data, hdrlen + 13);
      }

      public override string DataString()
      {
        return AppendIo(SmallBuilder()).AppendFormat(FormatProvider, "{0,11:F3}km", tacho * 0.001).ToString();
      }
    }

    /// <summary>
    /// Adds five 4-byte counters at payload offsets 17 to 36 after the odometer; DataString is
    /// inherited unchanged, so they are not printed.
    /// </summary>
    public class State : SmallIoTacho
    {
      public uint g;

      public uint c1;

      public uint c2;

      public uint c3;

      public uint c4;

      public override void Parse(OPTS opts)
      {
        base.Parse(opts);
        g = ARR.bigu(data, hdrlen + 17);
        c1 = ARR.bigu(data, hdrlen + 21);
        c2 = ARR.bigu(data, hdrlen + 25);
        c3 = ARR.bigu(data, hdrlen + 29);
        c4 = ARR.bigu(data, hdrlen + 33);
      }
    }

    /// <summary>
    /// After the odometer: two supply voltages in 0.01 V, two counters, then optional driver data
    /// from offset 29.
    /// </summary>
    public class State2 : SmallIoTacho
    {
      public ushort pwr1;

      public ushort pwr2;

      public uint c2;

      public uint c3;

      public long btn;

      public string drvid;

      public override long DriverId => btn;

      public override string TachoId => drvid;

      public override void Parse(OPTS opts)
      {
        base.Parse(opts);
        pwr1 = ARR.bigw(data, hdrlen + 17);
        pwr2 = ARR.bigw(data, hdrlen + 19);
        c2 = ARR.bigu(data, hdrlen + 21);
        c3 = ARR.bigu(data, hdrlen + 25);
        // Driver data of 8 bytes or fewer is read as a number with getbtn, which uses at most six
        // bytes; anything longer is read as a string.
        int rest = data.Length - hdrlen - 29;
        if (rest > 0)
        {
          if (rest <= 8)
            btn = getbtn(29);
          else
            drvid = ARR.str(data, hdrlen + 29);
        }
      }

      /// <summary>
      /// Writes the 29-byte layout that Parse reads: the Small part, then io, odometer, two
      /// voltages and two counters; no driver data is written.
      /// </summary>
      protected override void BuildData(Stream s)
      {
        type = TYPE.STATE2;
        ARR.bigu(s, Packet.ConvertP2Time(gpsTime));
        BuildLatLonValid(s);
        ARR.b(ARR.b(s, Solvario.FireMath.b(speed)), Solvario.FireMath.b(course * 0.5f));
        ARR.bigw(ARR.bigw(ARR.bigu(ARR.b(s, io), tacho), pwr1), pwr2);
        ARR.bigu(ARR.bigu(s, c2), c3);
      }

      public override string DataString()
      {
        StringBuilder stringBuilder = new StringBuilder(SmallDataString());
        stringBuilder.AppendFormat(FormatProvider, "{0,11:F3}km {1,5:F2}V,{2,5:F2}V", tacho * 0.001, pwr1 * 0.01, pwr2 * 0.01);
        AppendIo(stringBuilder);
        if (btn != 0L)
        {
          if (drvid == null)
            stringBuilder.AppendFormat(FormatProvider, " {0:X12}", btn);
          else
            stringBuilder.Append(" ").Append(drvid);
        }
        stringBuilder.AppendFormat(FormatProvider, " [{0},{1}]", c2, c3);
        return stringBuilder.ToString();
      }
    }

    /// <summary>
    /// Motion record: an unsigned magnitude and three signed axes, each scaled by 0.02 when
    /// printed, e.g. 50 prints 1.00.
    /// </summary>
    public class M3Dta : Record
    {
      public byte mg;

      public sbyte mx;

      public sbyte my;

      public sbyte mz;

      public override void Parse(OPTS opts)
      {
        ParseHead(opts);
        mg = ARR.getb(data, hdrlen);
        mx = (sbyte)ARR.getb(data, hdrlen + 1);
        my = (sbyte)ARR.getb(data, hdrlen + 2);
        mz = (sbyte)ARR.getb(data, hdrlen + 3);
      }

      public override string DataString()
      {
        return string.Format(FormatProvider, "{0:F2} {1:F2}:{2:F2}:{3:F2}", mg * 0.02, mx * 0.02, my * 0.02, mz * 0.02);
      }
    }

    /// <summary>
    /// Rel2Gps layout (10 bytes) followed by four motion bytes at payload offset 10.
    /// </summary>
    public class M3Gps : Relative
    {
      public byte mg;

      public sbyte mx;

      public sbyte my;

      public sbyte mz;

      /// <summary>
      /// The offset is relative to the payload, so callers pass the same numbers as the layout
      /// offsets.
      /// </summary>
      protected void ParseM3Data(int at)
      {
        at += hdrlen;
        mg = ARR.getb(data, at);
        mx = (sbyte)ARR.getb(data, at + 1);
        my = (sbyte)ARR.getb(data, at + 2);
        mz = (sbyte)ARR.getb(data, at + 3);
      }

      public override void Parse(OPTS opts)
      {
        ParseRel2Gps(opts);
        ParseM3Data(10);
      }

      protected StringBuilder AppendMotion(StringBuilder sb)
      {
        return Solvario.STR.space(sb).AppendFormat(FormatProvider, "3D:{0:F2};{1:F2}:{2:F2}:{3:F2}", mg * 0.02, mx * 0.02, my * 0.02, mz * 0.02);
      }

      protected string MotionDataString()
      {
        return AppendMotion(new StringBuilder()).ToString();
      }

      public override string DataString()
      {
        return AppendMotion(SmallBuilder()).ToString();
      }
    }

    /// <summary>
    /// Rel2Gps layout, then altitude at +10, motion at +12 to +15 and an input byte at +16.
    /// </summary>
    public class Gps3D : M3Gps
    {
      public ushort alt;

      public byte io;

      public override float Altitude
      {
        get
        {
          if (alt != ushort.MaxValue)
            return alt;
          return float.NaN;
        }
      }

      public override void Parse(OPTS opts)
      {
        ParseRel2Gps(opts);
        alt = ARR.bigw(data, hdrlen + 10);
        ParseM3Data(12);
        io = ARR.getb(data, hdrlen + 16);
      }

      public override string DataString()
      {
        StringBuilder stringBuilder = new StringBuilder(base.DataString());
        // The known-altitude format ends with a space that separates it from the bits; the unknown
        // format has none. The bits are written lowest first.
        stringBuilder.AppendFormat(FormatProvider, (alt == ushort.MaxValue) ? " alt: ?m" : " alt: {0}m ", alt);
        for (byte bit = 1; bit != 0; bit <<= 1)
          stringBuilder.Append(((io & bit) != 0) ? '1' : '0', 1);
        return stringBuilder.ToString();
      }
    }

    /// <summary>
    /// Motion data at +10, then odometer at +14, fuel total at +18 and fuel level at +22.
    /// </summary>
    public class FmsGps : M3Gps
    {
      public uint tacho;

      public uint fuelc;

      public byte fuell;

      public override void Parse(OPTS opts)
      {
        ParseRel2Gps(opts);
        ParseM3Data(10);
        tacho = ARR.bigu(data, hdrlen + 14);
        fuelc = ARR.bigu(data, hdrlen + 18);
        fuell = ARR.getb(data, hdrlen + 22);
      }

      public override string DataString()
      {
        // The fuel level byte prints two ways: × 0.4 as percent and its low 7 bits as litres, e.g.
        // 200 gives 80% and 72L.
        return AppendMotion(SmallBuilder().AppendFormat(FormatProvider, "{0,11:F3}km{1,11:F3}L{2,3:F0}%|{3,2:D}L", tacho * 0.001, fuelc * 0.001, fuell * 0.4, fuell & 0x7F)).ToString();
      }
    }

    /// <summary>
    /// Shared fields and IKey members for the key records built on the Rel2Gps layout; subclasses
    /// fill the fields in their own Parse.
    /// </summary>
    public abstract class M3KeyBase : M3Gps, IKey, IPos
    {
      public byte io;

      public uint tacho;

      public ushort pwr1;

      public ushort pwr2;

      public long btn;

      public string drvid;

      public byte IoState => io;

      public uint Odometer => tacho;

      public long DriverId => btn;

      public string TachoId => drvid;
    }

    /// <summary>
    /// Rel2Gps (10 bytes), then io, an extra byte, odometer and two voltages at +10 to +19, motion
    /// at +20 to +23 and optional driver data from +24.
    /// </summary>
    public class State3 : M3KeyBase
    {
      public byte g16;

      protected void ParseIoTachoPwr(int at)
      {
        at += hdrlen;
        io = ARR.getb(data, at);
        g16 = ARR.getb(data, at + 1);
        tacho = ARR.bigu(data, at + 2);
        pwr1 = ARR.bigw(data, at + 6);
        pwr2 = ARR.bigw(data, at + 8);
      }

      public override void Parse(OPTS opts)
      {
        ParseRel2Gps(opts);
        ParseIoTachoPwr(10);
        ParseM3Data(20);
        // Same rule as State2: up to 8 bytes are read as a number, more as a string.
        int rest = data.Length - hdrlen - 24;
        if (rest > 0)
        {
          if (rest <= 8)
            btn = getbtn(24);
          else
            drvid = ARR.str(data, hdrlen + 24);
        }
      }

      /// <summary>
      /// Shared prefix for key text: position, odometer in km and both voltages, optionally
      /// followed by the eight io bits.
      /// </summary>
      protected string DataStringUpToTacho(bool io = true)
      {
        StringBuilder stringBuilder = SmallBuilder().AppendFormat(FormatProvider, "{0,11:F3}km {1,5:F2}V,{2,5:F2}V", tacho * 0.001, pwr1 * 0.01, pwr2 * 0.01);
        if (io)
          SmallAndIo.AppendIo(stringBuilder, this.io);
        return stringBuilder.ToString();
      }

      public override string DataString()
      {
        if (btn == 0L)
          return DataStringUpToTacho();
        if (drvid != null)
          return string.Format(FormatProvider, "{0} {1}", DataStringUpToTacho(), drvid);
        return string.Format(FormatProvider, "{0} {1:X12}", DataStringUpToTacho(), btn);
      }
    }

    /// <summary>
    /// Three 4-byte data counters, printed as bytes/packets/contexts.
    /// </summary>
    public class GprsCnt : Record
    {
      public uint bytes;

      public uint pkts;

      public uint ctxs;

      public override void Parse(OPTS opts)
      {
        ParseHead(opts);
        bytes = ARR.bigu(data, hdrlen);
        pkts = ARR.bigu(data, hdrlen + 4);
        ctxs = ARR.bigu(data, hdrlen + 8);
      }

      public override string DataString()
      {
        return string.Format(FormatProvider, "{0}/{1}/{2}", bytes, pkts, ctxs);
      }
    }

    /// <summary>
    /// State3 layout with four counters and traffic totals inserted at +20 to +39, which moves
    /// motion to +40 and driver data to +44. Parse is written out in full rather than calling
    /// State3.Parse, because the offsets differ.
    /// </summary>
    public class State4 : State3
    {
      public uint c2;

      public uint c3;

      public uint bytes;

      public uint pkts;

      public uint ctxs;

      public override void Parse(OPTS opts)
      {
        ParseRel2Gps(opts);
        ParseIoTachoPwr(10);
        c2 = ARR.bigu(data, hdrlen + 20);
        c3 = ARR.bigu(data, hdrlen + 24);
        bytes = ARR.bigu(data, hdrlen + 28);
        pkts = ARR.bigu(data, hdrlen + 32);
        ctxs = ARR.bigu(data, hdrlen + 36);
        ParseM3Data(40);
        int rest = data.Length - hdrlen - 44;
        if (rest > 0)
        {
          if (rest <= 8)
            btn = getbtn(44);
          else
            drvid = ARR.str(data, hdrlen + 44);
        }
      }
    }

    /// <summary>
    /// State4 layout plus fuel total at +44 and fuel level at +48, so driver data starts at +49.
    /// </summary>
    public class FmsKey : State4
    {
      public uint fuelc;

      public byte fuell;

      public override void Parse(OPTS opts)
      {
        ParseRel2Gps(opts);
        ParseIoTachoPwr(10);
        c2 = ARR.bigu(data, hdrlen + 20);
        c3 = ARR.bigu(data, hdrlen + 24);
        bytes = ARR.bigu(data, hdrlen + 28);
        pkts = ARR.bigu(data, hdrlen + 32);
        ctxs = ARR.bigu(data, hdrlen + 36);
        ParseM3Data(40);
        fuelc = ARR.bigu(data, hdrlen + 44);
        fuell = ARR.getb(data, hdrlen + 48);
        int rest = data.Length - hdrlen - 49;
        if (rest > 0)
        {
          if (rest <= 8)
            btn = getbtn(49);
          else
            drvid = ARR.str(data, hdrlen + 49);
        }
      }

      public override string DataString()
      {
        StringBuilder stringBuilder = SmallBuilder().AppendFormat(FormatProvider, "{0,11:F3}km{1,11:F3}L{2,3:F0}%|{3,2:D}L {4,5:F2}V,{5,5:F2}V", tacho * 0.001, fuelc * 0.001, fuell * 0.4, fuell & 0x7F, pwr1 * 0.01, pwr2 * 0.01);
        // Calls Small.AppendIo with its defaults, so the key state appears inside the GPS time
        // parentheses.
        AppendIo(stringBuilder, io);
        // A driver string takes precedence over the numeric id.
        if (drvid != null)
          stringBuilder.Append(" ").Append(drvid);
        else if (btn != 0L)
          stringBuilder.AppendFormat(FormatProvider, " {0:X12}", btn);
        return stringBuilder.ToString();
      }
    }

    /// <summary>
    /// Gps3D layout followed by engine data from payload offset 17, then optional blocks that are
    /// counted in hasAlderio.
    /// </summary>
    public class Fms3D : Gps3D
    {
      public uint tacho;

      public uint fuelc;

      public byte fuell;

      public byte ccbits;

      public byte load;

      public float erpm;

      public float wspeed;

      public float pedal;

      public float ectemp;

      public float frate;

      public float fecon;

      public float oiltemp = float.NaN;

      public float airtemp = float.NaN;

      public float hours = float.NaN;

      public float zetBat = float.NaN;

      public byte hasAlderio;

      public byte alderio;

      public byte alderio2;

      public byte oilPress;

      public byte inPress;

      public byte inTemp;

      public byte dpfSoot;

      public byte dpfAsh;

      public byte hydraulic1;

      public byte hydraulic2;

      public byte hydraulic3;

      public byte hydraulic4;

      public byte ureaPress;

      public byte ureaTemp;

      public byte ureaRatio;

      public byte alderio3;

      public float rpto;

      public float fpto;

      public float btbz;

      public float docTemp1;

      public float docTemp2;

      public float srcTemp1;

      public float srcTemp2;

      public override void Parse(OPTS opts)
      {
        base.Parse(opts);
        hasAlderio = 0;
        fuell = ARR.getb(data, hdrlen + 17);
        // rpm in 1/8 steps (6400 gives 800); wheel speed in 1/256; pedal in 0.4 % steps, where a
        // raw value above 250 gives more than 100 and becomes NaN; coolant temperature with a
        // 40-degree offset.
        erpm = ARR.bigw(data, hdrlen + 18) * 0.125f;
        wspeed = ARR.bigw(data, hdrlen + 20) * 0.00390625f;
        ccbits = ARR.getb(data, hdrlen + 22);
        pedal = ARR.getb(data, hdrlen + 23) * 0.4f;
        if (pedal > 100f)
          pedal = float.NaN;
        load = ARR.getb(data, hdrlen + 24);
        ectemp = ARR.getb(data, hdrlen + 25) - 40f;
        frate = ARR.bigw(data, hdrlen + 26) * 0.05f;
        fecon = ARR.bigw(data, hdrlen + 28) * (1f / 512f);
        // Each optional block needs its full size. hasAlderio counts how many blocks were present,
        // from 0 to 3.
        if (hdrlen + 34 > data.Length)
          return;
        ushort oilRaw = ARR.bigw(data, hdrlen + 30);
        ushort airRaw = ARR.bigw(data, hdrlen + 32);
        // Temperatures are in 1/32 degree with a 273 offset, e.g. 9600 gives 27; 0 and 0xFFFF mean
        // no reading and leave NaN.
        switch (oilRaw)
        {
          case 0:
            break;
          case ushort.MaxValue:
            break;
          default:
            oiltemp = oilRaw * 0.03125f - 273f;
            break;
        }
        switch (airRaw)
        {
          case 0:
            break;
          case ushort.MaxValue:
            break;
          default:
            airtemp = airRaw * 0.03125f - 273f;
            break;
        }
        if (hdrlen + 40 > data.Length)
          return;
        // Level 1: PTO speeds in 1/8 steps and a percentage byte in 0.4 steps that becomes NaN
        // above 100.
        hasAlderio = 1;
        rpto = ARR.bigw(data, hdrlen + 34) * 0.125f;
        fpto = ARR.bigw(data, hdrlen + 36) * 0.125f;
        btbz = ARR.getb(data, hdrlen + 38) * 0.4f;
        if (btbz > 100f)
          btbz = float.NaN;
        alderio = ARR.getb(data, hdrlen + 39);
        if (data.Length <= hdrlen + 40)
          return;
        hasAlderio = 2;
        alderio2 = ARR.getb(data, hdrlen + 40);
        oilPress = ARR.getb(data, hdrlen + 41);
        inPress = ARR.getb(data, hdrlen + 42);
        inTemp = ARR.getb(data, hdrlen + 43);
        dpfSoot = ARR.getb(data, hdrlen + 44);
        dpfAsh = ARR.getb(data, hdrlen + 45);
        hydraulic1 = ARR.getb(data, hdrlen + 46);
        hydraulic2 = ARR.getb(data, hdrlen + 47);
        hydraulic3 = ARR.getb(data, hdrlen + 48);
        hydraulic4 = ARR.getb(data, hdrlen + 49);
        ureaPress = ARR.getb(data, hdrlen + 50);
        ureaTemp = ARR.getb(data, hdrlen + 51);
        ureaRatio = ARR.getb(data, hdrlen + 52);
        alderio3 = ARR.getb(data, hdrlen + 53);
        // The four aftertreatment temperatures are reset to NaN first, so a 0 or 0xFFFF raw value
        // leaves them NaN.
        docTemp1 = float.NaN;
        docTemp2 = float.NaN;
        srcTemp1 = float.NaN;
        srcTemp2 = float.NaN;
        ushort docRaw1 = ARR.bigw(data, hdrlen + 54);
        ushort docRaw2 = ARR.bigw(data, hdrlen + 56);
        ushort srcRaw1 = ARR.bigw(data, hdrlen + 58);
        ushort srcRaw2 = ARR.bigw(data, hdrlen + 60);
        switch (docRaw1)
        {
          case 0:
            break;
          case ushort.MaxValue:
            break;
          default:
            docTemp1 = docRaw1 * 0.03125f - 273f;
            break;
        }
        switch (docRaw2)
        {
          case 0:
            break;
          case ushort.MaxValue:
            break;
          default:
            docTemp2 = docRaw2 * 0.03125f - 273f;
            break;
        }
        switch (srcRaw1)
        {
          case 0:
            break;
          case ushort.MaxValue:
            break;
          default:
            srcTemp1 = srcRaw1 * 0.03125f - 273f;
            break;
        }
        switch (srcRaw2)
        {
          case 0:
            break;
          case ushort.MaxValue:
            break;
          default:
            srcTemp2 = srcRaw2 * 0.03125f - 273f;
            break;
        }
        zetBat = float.NaN;
        if (data.Length <= hdrlen + 62)
          return;
        zetBat = ARR.bigw(data, hdrlen + 62) * 0.05f;
        // hours, in 0.05 steps, is only read, and level 3 only reached, when more than 64 payload
        // bytes exist.
        hours = float.NaN;
        if (data.Length > hdrlen + 64)
        {
          hasAlderio = 3;
          hours = (float)ARR.bigu(data, hdrlen + 64) * 0.05f;
        }
      }

      public override string DataString()
      {
        string text = string.Format(FormatProvider, (float.IsNaN(oiltemp) && float.IsNaN(airtemp)) ? "{0}{1,11:F3}km{2,11:F3}L{3,3:F0}%|{4,2:D}L" : "{0}{1,11:F3}km{2,11:F3}L{3,3:F0}%|{4,2:D}L [oil: {5:F2}°; air: {6:F2}°]", base.DataString(), tacho * 0.001, fuelc * 0.001, fuell * 0.4, fuell & 0x7F, oiltemp, airtemp);
        if (hasAlderio > 0)
        {
          // Level 1 and above adds a second line starting with "\r\n".
          text = string.Format(FormatProvider, "{0} \r\npto: R={1:F1},F={2:F1} btbz: {3:F0}% zet:{4:X2}", text, rpto, fpto, btbz, alderio);
          if (hasAlderio > 1)
            text = string.Format(FormatProvider, "{0},{1:X2}{2:X2} {3}kPa {4}kPa {5}°C dpf:{6}%,{7}%; hydr:{8},{9},{10},{11}; urea:{12}kPa {13}°C {14:F1}% tmp:{15:F1},{16:F1},{17:F1},{18:F1} bat:{19:F2} hours:{20:F2}", text, alderio2, alderio3, oilPress * 4, inPress * 2, inTemp - 40, dpfSoot, dpfAsh, hydraulic1, hydraulic2, hydraulic3, hydraulic4, ureaPress * 8, ureaTemp - 40, ureaRatio * 0.25f, docTemp1, docTemp2, srcTemp1, srcTemp2, zetBat, hours);
        }
        return text;
      }
    }

    /// <summary>
    /// Rel2Gps, then io and fuel level at +10 and +11, motion at +12, voltages, odometer, fuel
    /// total and hours in 0.05 steps, and driver data from +32.
    /// </summary>
    public class CanKey : M3KeyBase
    {
      public byte fuell;

      public uint fuelc;

      public float hours;

      public override void Parse(OPTS opts)
      {
        ParseRel2Gps(opts);
        io = ARR.getb(data, hdrlen + 10);
        fuell = ARR.getb(data, hdrlen + 11);
        ParseM3Data(12);
        pwr1 = ARR.bigw(data, hdrlen + 16);
        pwr2 = ARR.bigw(data, hdrlen + 18);
        tacho = ARR.bigu(data, hdrlen + 20);
        fuelc = ARR.bigu(data, hdrlen + 24);
        hours = (float)ARR.bigu(data, hdrlen + 28) * 0.05f;
        int rest = data.Length - hdrlen - 32;
        if (rest > 0)
        {
          if (rest <= 8)
            btn = getbtn(32);
          else
            drvid = ARR.str(data, hdrlen + 32);
        }
      }
    }

    /// <summary>
    /// Rel2Gps, then io, fuel, weight, rpm, voltages, odometer, fuel total, hours, seven 16-bit
    /// counters at +32 to +45, an up-to-six-byte id at +46, and six byte histograms from +52 to
    /// +121.
    /// </summary>
    public class CanHist : Relative, IKey, IPos
    {
      public byte io;

      public byte fuell;

      public float weight;

      public float erpm;

      public ushort pwr1;

      public ushort pwr2;

      public uint tacho;

      public uint fuelc;

      public float hours;

      public ushort moving;

      public ushort inload;

      public ushort parking;

      public ushort braking;

      public ushort neutral;

      public ushort intempo;

      public ushort taccel;

      public long btn;

      /// <summary>
      /// Each histogram is a view over data rather than a copy; the properties create a new Segment
      /// on every access.
      /// </summary>
      public Solvario.Segment<byte> hspeed => new Solvario.Segment<byte>(data, hdrlen + 52, 10);

      public Solvario.Segment<byte> hpedal => new Solvario.Segment<byte>(data, hdrlen + 62, 10);

      public Solvario.Segment<byte> hbrake => new Solvario.Segment<byte>(data, hdrlen + 72, 10);

      public Solvario.Segment<byte> herpm => new Solvario.Segment<byte>(data, hdrlen + 82, 16);

      public Solvario.Segment<byte> hdecg => new Solvario.Segment<byte>(data, hdrlen + 98, 12);

      public Solvario.Segment<byte> hdecx => new Solvario.Segment<byte>(data, hdrlen + 110, 12);

      public override void Parse(OPTS opts)
      {
        ParseRel2Gps(opts);
        // Rescales the speed that ParseRel2Gps already multiplied by 0.036.
        speed *= 0.10850695f;
        io = ARR.getb(data, hdrlen + 10);
        fuell = ARR.getb(data, hdrlen + 11);
        // Weight in 10 kg steps, printed in kg.
        weight = ARR.bigw(data, hdrlen + 12) * 10f;
        erpm = ARR.bigw(data, hdrlen + 14) * 0.125f;
        pwr1 = ARR.bigw(data, hdrlen + 16);
        pwr2 = ARR.bigw(data, hdrlen + 18);
        tacho = ARR.bigu(data, hdrlen + 20);
        fuelc = ARR.bigu(data, hdrlen + 24);
        hours = (float)ARR.bigu(data, hdrlen + 28) * 0.05f;
        moving = ARR.bigw(data, hdrlen + 32);
        inload = ARR.bigw(data, hdrlen + 34);
        parking = ARR.bigw(data, hdrlen + 36);
        braking = ARR.bigw(data, hdrlen + 38);
        neutral = ARR.bigw(data, hdrlen + 40);
        intempo = ARR.bigw(data, hdrlen + 42);
        taccel = ARR.bigw(data, hdrlen + 44);
        btn = getbtn(46);
      }

      public override string DataString()
      {
        StringBuilder stringBuilder = SmallBuilder().AppendFormat(FormatProvider, "{0,11:F3}km{1,11:F3}L{2,3:F0}%|{3,2:D}L {4,5:F2}V,{5,5:F2}V", tacho * 0.001, fuelc * 0.001, fuell * 0.4, fuell & 0x7F, pwr1 * 0.01, pwr2 * 0.01);
        SmallAndIo.AppendIo(stringBuilder, io);
        stringBuilder.AppendFormat(FormatProvider, " {0:F0}kg", weight);
        if (btn != 0L)
          stringBuilder.AppendFormat(" {0:X12}", btn);
        stringBuilder.AppendFormat(FormatProvider, " [{0:D},{1:D},{2:D},{3:D},{4:D},{5:D},{6:D}]", moving, inload, parking, braking, neutral, intempo, taccel);
        return stringBuilder.ToString();
      }

      public byte IoState => io;

      public uint Odometer => tacho;

      public long DriverId => btn;

      public string TachoId => null;
    }

    /// <summary>
    /// LatLon position, then course at +6, io at +7, wheel speed in 1/256, rpm in 1/8, fuel rate in
    /// 0.05 steps, torque with a 125 offset and load and pedal in 0.4 % steps.
    /// </summary>
    public class Alderio : LatLon
    {
      public float course;

      public float wspeed;

      public float erpm;

      public float frate;

      public float torque;

      public float load;

      public float pedal;

      public byte io;

      public override void Parse(OPTS opts)
      {
        base.Parse(opts);
        course = ARR.getb(data, hdrlen + 6) << 1;
        io = ARR.getb(data, hdrlen + 7);
        wspeed = ARR.bigw(data, hdrlen + 8) * 0.00390625f;
        erpm = ARR.bigw(data, hdrlen + 10) * 0.125f;
        frate = ARR.bigw(data, hdrlen + 12) * 0.05f;
        torque = ARR.getb(data, hdrlen + 14) - 125;
        load = ARR.getb(data, hdrlen + 15) * 0.4f;
        pedal = ARR.getb(data, hdrlen + 16) * 0.4f;
      }

      public override string DataString()
      {
        return string.Format(FormatProvider, "{0} {1,3:F0} km/h {2,3:F0}° {3,4:F0} rpm {4,5:F2} L/h T:{5,4:F0}%,L:{6,2:F0}%,P:{7,2:F0}%", LatLonDataString(), wspeed, course, erpm, frate, torque, load, pedal);
      }
    }

    /// <summary>
    /// Environment and power readings with optional current fields; the NaN markers match Finder's,
    /// except that humidity 0 means no reading here.
    /// </summary>
    public class Measure : Record
    {
      public float temper;

      public float humid;

      public float press;

      public float volts;

      public float mamps;

      public float mamps2;

      public float volts2;

      public byte battperc;

      public override void Parse(OPTS opts)
      {
        ParseHead(opts);
        sbyte temperRaw = (sbyte)ARR.getb(data, hdrlen);
        temper = ((temperRaw == sbyte.MinValue) ? float.NaN : temperRaw);
        byte humidRaw = ARR.getb(data, hdrlen + 1);
        humid = ((humidRaw == 0) ? float.NaN : (float)(humidRaw * (100.0 / 255.0)));
        short pressRaw = (short)ARR.bigw(data, hdrlen + 2);
        press = ((pressRaw == short.MinValue) ? float.NaN : ((pressRaw + 100000) * 0.01f));
        byte voltsRaw = ARR.getb(data, hdrlen + 4);
        volts = ((voltsRaw == 0) ? float.NaN : ((voltsRaw + 200) * 0.01f));
        battperc = ARR.getb(data, hdrlen + 5);
        mamps = float.NaN;
        mamps2 = float.NaN;
        // The first current needs at least 8 payload bytes; the second current and volts2 in mV
        // need 12. Without them the currents stay NaN and volts2 keeps its previous value.
        if (data.Length >= hdrlen + 8)
        {
          mamps = (short)ARR.bigw(data, hdrlen + 6);
          if (data.Length >= hdrlen + 12)
          {
            mamps2 = (short)ARR.bigw(data, hdrlen + 8);
            volts2 = (short)ARR.bigw(data, hdrlen + 10) * 0.001f;
          }
        }
      }

      public override string DataString()
      {
        StringBuilder stringBuilder = new StringBuilder();
        if (!float.IsNaN(temper))
          stringBuilder.AppendFormat(FormatProvider, "{0,2:F0}°C", temper);
        if (!float.IsNaN(humid))
          STR.cs(stringBuilder).AppendFormat(FormatProvider, "{0:F0}%", humid);
        if (!float.IsNaN(press))
          STR.cs(stringBuilder).AppendFormat(FormatProvider, "{0,7:F2}hPa", press);
        // The voltage part is separated from the environment values by ", " only when at least one
        // of them was printed.
        if (stringBuilder.Length > 0)
          stringBuilder.Append(", ");
        stringBuilder.AppendFormat(FormatProvider, "{0,4:F2}V/{1,3}%", float.IsNaN(volts) ? 0f : volts, battperc);
        if (!float.IsNaN(mamps))
        {
          stringBuilder.AppendFormat(FormatProvider, "{0,3}mA", mamps);
          if (!float.IsNaN(mamps2))
            stringBuilder.AppendFormat(FormatProvider, "{0,5:F2}V{1,3}mA", volts2, mamps2);
        }
        return stringBuilder.ToString();
      }
    }

    /// <summary>
    /// Ride event: LatLon position, then the event byte at +6. Events up to 49 also carry a start
    /// time at +7 and a start position at +11 to +16; DataString then shows the duration and
    /// distance of the event.
    /// </summary>
    public class RideEvt : LatLon
    {
      public enum EVT : byte
      {
        BRAKE,
        IDLE,
        ERPM,
        CLUTCH,
        ACCEL,
        SPEED,
        NRIDE,
        PROT = 49,
        DECCEL1,
        DECCEL2,
        DECCEL3,
        ACCEL1,
        ACCEL2,
        ACCEL3,
        LEFT1,
        LEFT2,
        LEFT3,
        RIGHT1,
        RIGHT2,
        RIGHT3,
        BUMP,
        SDECC1,
        SDECC2,
        SACC1,
        SACC2,
        SACC3,
        SDECC3,
        HIGHG = 70,
        HORIZ1 = 77,
        HORIZ2,
        HORIZ3,
        TACHO = 100,
        RTRD,
        START,
        DRVID,
        MEYE1,
        MEYE2,
        MEYE3,
        DM1,
        SWV,
        DM2,
        DM4,
        CHG,
        DM1OVR,
        AZCS
      }

      /// <summary>
      /// Inserts a speed byte and a course byte at +6 and +7, which moves the event byte to +8 and
      /// the start fields 2 bytes later; events up to 49 also carry a start speed and course at +19
      /// and +20.
      /// </summary>
      public class V2 : RideEvt
      {
        public float speed;

        public float course;

        public float sSpeed;

        public float sCourse;

        public override void Parse(OPTS opts)
        {
          ParseHead(opts);
          ParseLatLonValid(hdrlen);
          speed = ARR.getb(data, hdrlen + 6);
          course = ARR.getb(data, hdrlen + 7) << 1;
          evt = (EVT)ARR.getb(data, hdrlen + 8);
          svalid = false;
          start = time;
          if ((byte)evt <= 49)
          {
            start = Packet.ConvertP2Time(ARR.bigu(data, hdrlen + 9));
            int latRaw = ARR.big3i(data, hdrlen + 13);
            int lonRaw = ARR.big3i(data, hdrlen + 16);
            svalid = latRaw < 0;
            // When valid is taken from a negative value, a set bit 22 leaves the latitude negative
            // as it should be; a clear bit 22 drops the flag bit so the positive value remains.
            if (svalid && (latRaw & 0x400000) == 0)
              latRaw &= 0x7FFFFF;
            slat = latRaw * 2.5E-05;
            slon = lonRaw * 2.5E-05;
            sSpeed = ARR.getb(data, hdrlen + 19);
            sCourse = ARR.getb(data, hdrlen + 20) << 1;
          }
        }
      }

      public bool svalid;

      public EVT evt;

      public DateTime start;

      public double slat;

      public double slon;

      public override void Parse(OPTS opts)
      {
        base.Parse(opts);
        evt = (EVT)ARR.getb(data, hdrlen + 6);
        svalid = false;
        start = time;
        if ((byte)evt <= 49)
        {
          start = Packet.ConvertP2Time(ARR.bigu(data, hdrlen + 7));
          int latRaw = ARR.big3i(data, hdrlen + 11);
          int lonRaw = ARR.big3i(data, hdrlen + 14);
          svalid = latRaw < 0;
          if (svalid && (latRaw & 0x400000) == 0)
            latRaw &= 0x7FFFFF;
          slat = latRaw * 2.5E-05;
          slon = lonRaw * 2.5E-05;
        }
      }

      public override string DataString()
      {
        StringBuilder stringBuilder = AppendLatLon(new StringBuilder(), valid, lat, lon);
        stringBuilder.AppendFormat(FormatProvider, " {0:D2}/{1}", (byte)evt, evt);
        // V2 records shift every later offset by 2; inside the ride-event branch they shift by 2
        // more so extra bytes are looked for after the start speed and course.
        int at = hdrlen;
        if (this is V2)
          at += 2;
        if ((byte)evt <= 49)
        {
          // Duration from start to record time, e.g. 125 s prints "2m5s".
          stringBuilder.AppendFormat(FormatProvider, " {0,4}", FormatDelay((time - start).TotalSeconds));
          if (!svalid)
            stringBuilder.Append(" !GPS!");
          else
          {
            // The distance is printed only when the current position is valid too; GeoDistance
            // returns km, which FormatDistance formats.
            if (valid)
              stringBuilder.AppendFormat(FormatProvider, " {0,5}", FormatDistance(GeoDistance(lat, lon, slat, slon)));
            stringBuilder.AppendFormat(FormatProvider, " {0,9:F6}° {1,9:F6}°", slat, slon);
          }
          if (this is V2)
            at += 2;
          if (data.Length - at > 17)
          {
            switch (evt)
            {
              case EVT.ERPM:
                // rpm is the word divided by 8, e.g. 6400 gives 800.
                stringBuilder.AppendFormat(FormatProvider, " [{0:D} rpm]", ARR.bigw(data, at + 17) >> 3);
                break;
              case EVT.SPEED:
                stringBuilder.AppendFormat(FormatProvider, " [{0:D} km/h]", ARR.getb(data, at + 17));
                break;
            }
          }
        }
        else if ((byte)evt < 100)
        {
          // Events 50 to 99 print four signed bytes in 0.02 steps; HIGHG uses 0.04 steps and reads
          // its last byte as unsigned.
          if (evt != EVT.HIGHG)
            stringBuilder.AppendFormat(FormatProvider, " [{0:F2}:{1:F2}:{2:F2}; {3:F2}]", (sbyte)ARR.getb(data, at + 7) * 0.02, (sbyte)ARR.getb(data, at + 8) * 0.02, (sbyte)ARR.getb(data, at + 9) * 0.02, (sbyte)ARR.getb(data, at + 10) * 0.02);
          else
            stringBuilder.AppendFormat(FormatProvider, " [{0:F2}:{1:F2};{2:F2}; {3:F2}]", (sbyte)ARR.getb(data, at + 7) * 0.04, (sbyte)ARR.getb(data, at + 8) * 0.04, (sbyte)ARR.getb(data, at + 9) * 0.04, ARR.getb(data, at + 10) * 0.04);
        }
        else if (data.Length - at > 7)
        {
          switch (evt)
          {
            case EVT.TACHO:
              {
                // Bits 0 to 2 of the activity byte belong to driver 1 and bits 3 to 5 to driver 2.
                // Each state byte gives a limit code in its low nibble and card presence in bits 4
                // and 5, where 1 prints ':' and any other value '?'.
                byte activities = ARR.getb(data, at + 7);
                byte state1 = ARR.getb(data, at + 8);
                byte state2 = ARR.getb(data, at + 9);
                byte activity1 = (byte)(activities & 7);
                byte activity2 = (byte)((activities >> 3) & 7);
                byte limit1 = (byte)(state1 & 0xF);
                byte limit2 = (byte)(state2 & 0xF);
                byte card1 = (byte)((state1 >> 4) & 3);
                byte card2 = (byte)((state2 >> 4) & 3);
                stringBuilder.Append((card1 == 1) ? " D1: " : " D1? ");
                switch (activity1)
                {
                  case 0:
                    stringBuilder.Append("rest ");
                    break;
                  case 1:
                    stringBuilder.Append("avail");
                    break;
                  case 2:
                    stringBuilder.Append("work ");
                    break;
                  case 3:
                    stringBuilder.Append("drive");
                    break;
                  case 6:
                    stringBuilder.Append("error");
                    break;
                  case 7:
                    stringBuilder.Append(" N/A ");
                    break;
                  default:
                    stringBuilder.AppendFormat(FormatProvider, "?!{0:D}!?", activity1);
                    break;
                }
                switch (limit1)
                {
                  case 1:
                    stringBuilder.Append(" <4,5h");
                    break;
                  case 2:
                    stringBuilder.Append(" >4,5h");
                    break;
                  case 3:
                    stringBuilder.Append(" <9h");
                    break;
                  case 4:
                    stringBuilder.Append(" >9h");
                    break;
                  case 5:
                    stringBuilder.Append(" <16h");
                    break;
                  case 6:
                    stringBuilder.Append(" >16h");
                    break;
                  case 14:
                    stringBuilder.Append(" error");
                    break;
                  default:
                    stringBuilder.AppendFormat(FormatProvider, " ??{0:D}?", limit1);
                    break;
                  case 0:
                  case 15:
                    break;
                }
                // Driver 2 is skipped when no card is present and the activity is 7.
                if (card2 == 1 || activity2 != 7)
                {
                  stringBuilder.Append((card2 == 1) ? " D2: " : " D2? ");
                  switch (activity2)
                  {
                    case 0:
                      stringBuilder.Append("rest ");
                      break;
                    case 1:
                      stringBuilder.Append("avail");
                      break;
                    case 2:
                      stringBuilder.Append("work ");
                      break;
                    case 3:
                      stringBuilder.Append("drive");
                      break;
                    case 6:
                      stringBuilder.Append("error");
                      break;
                    case 7:
                      stringBuilder.Append(" N/A ");
                      break;
                    default:
                      stringBuilder.AppendFormat(FormatProvider, "?!{0:D}!?", activity2);
                      break;
                  }
                  switch (limit2)
                  {
                    case 0:
                    case 15:
                      break;
                    case 1:
                      stringBuilder.Append(" <4,5h");
                      break;
                    case 2:
                      stringBuilder.Append(" >4,5h");
                      break;
                    case 3:
                      stringBuilder.Append(" <9h");
                      break;
                    case 4:
                      stringBuilder.Append(" >9h");
                      break;
                    case 5:
                      stringBuilder.Append(" <16h");
                      break;
                    case 6:
                      stringBuilder.Append(" >16h");
                      break;
                    case 14:
                      stringBuilder.Append(" error");
                      break;
                    default:
                      stringBuilder.AppendFormat(FormatProvider, " ??{0:D}?", limit2);
                      break;
                  }
                }
                // The odometer needs 15 bytes from `at`; names follow from at+15.
                if (data.Length >= at + 15)
                {
                  stringBuilder.AppendFormat(FormatProvider, " tacho={0:F3}km", ARR.bigu(data, at + 11) * 0.001);
                  if (data.Length > at + 15)
                  {
                    string driver1 = ARR.str(data, Text.Encoding, at + 15, data.Length - at - 15);
                    // The second name is read one byte past the first, which lands right when each
                    // character of the first name took one byte and a single separator byte
                    // follows it.
                    string driver2 = ARR.str(data, Text.Encoding, at + 16 + driver1.Length, data.Length - at - 16 - driver1.Length);
                    if (driver1.Length == 0 && driver2.Length == 0)
                      STR.add(stringBuilder, " -");
                    else if (driver1.Length > 0)
                    {
                      STR.add(STR.add(stringBuilder, ' '), driver1);
                      if (driver2.Length > 0)
                        STR.add(STR.add(stringBuilder, ' '), driver2);
                    }
                    else
                      STR.add(STR.add(stringBuilder, " - "), driver2);
                  }
                }
                break;
              }
            case EVT.RTRD:
              {
                // Mode is the low nibble and brake assist bits 4 and 5; any text starts at at+15.
                byte mode = ARR.getb(data, at + 7);
                byte brakeAssist = (byte)((mode >> 4) & 3);
                mode &= 15;
                stringBuilder.AppendFormat(FormatProvider, " mode={0:D} brake-assist={1:D}", mode, brakeAssist);
                if (data.Length > at + 15)
                  STR.add(STR.add(stringBuilder, ' '), ARR.str(data, Text.Encoding, at + 15, data.Length - at - 15));
                break;
              }
            case EVT.START:
              {
                // Gear is a signed byte and the pedal is in 0.4 % steps; rpm (÷8), odometer and
                // text follow only when present.
                stringBuilder.AppendFormat(FormatProvider, " gear={0:D} pedal={1:F0}", (sbyte)ARR.getb(data, at + 7), ARR.getb(data, at + 8) * 0.4);
                if (data.Length > at + 9)
                {
                  stringBuilder.AppendFormat(FormatProvider, " erpm={0:D} tacho={1:F0}km", ARR.bigw(data, at + 9) >> 3, ARR.bigu(data, at + 11) * 0.001);
                  if (data.Length > at + 15)
                    STR.add(STR.add(stringBuilder, ' '), ARR.str(data, Text.Encoding, at + 15, data.Length - at - 15));
                }
                break;
              }
            case EVT.DRVID:
              {
                string driver1 = ARR.str(data, Text.Encoding, at + 7, data.Length - at - 7);
                string driver2 = ARR.str(data, Text.Encoding, at + 8 + driver1.Length, data.Length - at - 8 - driver1.Length);
                if (driver1.Length == 0 && driver2.Length == 0)
                  STR.add(stringBuilder, " -");
                else if (driver1.Length > 0)
                {
                  STR.add(STR.add(stringBuilder, ' '), driver1);
                  if (driver2.Length > 0)
                    STR.add(STR.add(stringBuilder, ' '), driver2);
                }
                else
                  STR.add(STR.add(stringBuilder, " - "), driver2);
                break;
              }
            case EVT.DM1:
            case EVT.DM1OVR:
              {
                // '!' after the first byte marks DM1OVR; the bytes from at+11 follow as 4-byte hex
                // groups.
                STR.add(stringBuilder, " {0:X2}{1}L{2:D3} {3:X2}:{4:X2}", ARR.getb(data, at + 7), (evt == EVT.DM1) ? ' ' : '!', ARR.getb(data, at + 8), ARR.getb(data, at + 9), ARR.getb(data, at + 10));
                for (int i = at + 11; i < data.Length; i += 4)
                  STR.add(STR.add(stringBuilder, ' '), ARR.hex(data, i, 4));
                break;
              }
            case EVT.SWV:
              {
                // The whole rest prints as hex; unless the first byte is ASCII '#' (35), text from
                // at+9 follows, leaving out a final '*' (42).
                STR.add(STR.add(stringBuilder, " {0:X2} ", ARR.getb(data, at + 7)), ARR.hex(data, at + 8, data.Length - at - 8));
                if (ARR.getb(data, at + 7) != 35)
                  STR.add(STR.add(stringBuilder, ' '), ARR.str(data, at + 9, data.Length - at - ((ARR.getb(data, data.Length - 1) == 42) ? 10 : 9)));
                break;
              }
            case EVT.DM2:
            case EVT.DM4:
              {
                STR.add(stringBuilder, " {0:X2} {1:D}/{2:D} ", ARR.getb(data, at + 7), ARR.getb(data, at + 8), ARR.getb(data, at + 9));
                STR.add(stringBuilder, ARR.hex(data, at + 10, data.Length - at - 10));
                break;
              }
            default:
              STR.add(STR.add(stringBuilder, ' '), ARR.hex(data, at + 7, data.Length - at - 7));
              break;
          }
        }
        return stringBuilder.ToString();
      }
    }

    /// <summary>
    /// Accelerometer samples: a precision byte, a rate byte, a sample word, then x, y, z per
    /// sample. Precision values of 4 and above use two bytes per axis, high byte first, otherwise
    /// one byte that becomes the high byte. Parse also works out the magnitude of each sample and
    /// the minimum and maximum of every series.
    /// </summary>
    public class AccmSamples : Record
    {
      public MotionState.P prec;

      public MotionState.R rate;

      public ushort sample;

      public short[] x;

      public short[] y;

      public short[] z;

      public ushort[] g;

      public short minX;

      public short maxX;

      public short minY;

      public short maxY;

      public short minZ;

      public short maxZ;

      public ushort minG;

      public ushort maxG;

      private const double f1 = 7.8125E-05;

      private const double f2 = 6.103515625E-05;

      private const double f4 = 0.0001220703125;

      private const double f8 = 0.000244140625;

      public override void Parse(OPTS opts)
      {
        ParseHead(opts);
        prec = (MotionState.P)ARR.getb(data, hdrlen);
        rate = (MotionState.R)ARR.getb(data, hdrlen + 1);
        sample = ARR.getw(data, hdrlen + 2);
        // Three bytes per sample, halved for two-byte axes, e.g. 18 data bytes give 6 narrow or 3
        // wide samples; no samples leave the arrays null.
        int count = (data.Length - hdrlen - 4) / 3;
        bool wide = false;
        if ((int)prec >= 4)
        {
          wide = true;
          count /= 2;
        }
        if (count <= 0)
          return;
        x = new short[count];
        y = new short[count];
        z = new short[count];
        g = new ushort[count];
        int i = 0;
        int at = hdrlen + 4;
        for (; i < count; i++)
        {
          // A single byte is shifted into the high byte, e.g. 0x40 gives 16384 and 0xC0 gives
          // -16384.
          x[i] = (short)(ARR.getb(data, at++) << 8);
          if (wide)
            x[i] |= ARR.getb(data, at++);
          y[i] = (short)(ARR.getb(data, at++) << 8);
          if (wide)
            y[i] |= ARR.getb(data, at++);
          z[i] = (short)(ARR.getb(data, at++) << 8);
          if (wide)
            z[i] |= ARR.getb(data, at++);
          g[i] = (ushort)Math.Round(Math.Sqrt(x[i] * x[i] + y[i] * y[i] + z[i] * z[i]));
        }
        // Minimum and maximum start from the first sample, so the loop can begin at index 0
        // without changing the result.
        maxX = (minX = x[0]);
        maxY = (minY = y[0]);
        maxZ = (minZ = z[0]);
        maxG = (minG = g[0]);
        for (int j = 0; j < count; j++)
        {
          if (x[j] > maxX)
            maxX = x[j];
          if (y[j] > maxY)
            maxY = y[j];
          if (z[j] > maxZ)
            maxZ = z[j];
          if (g[j] > maxG)
            maxG = g[j];
          if (x[j] < minX)
            minX = x[j];
          if (y[j] < minY)
            minY = y[j];
          if (z[j] < minZ)
            minZ = z[j];
          if (g[j] < minG)
            minG = g[j];
        }
      }

      public override string DataString()
      {
        // The scale turns raw units into output units for the precision in use, e.g. with G2_16 a
        // raw 16384 prints as 1.000.
        double scale = ((prec == MotionState.P.G4_12 || prec == MotionState.P.G4_16) ? f4 : ((prec == MotionState.P.G2_8) ? f1 : ((prec != MotionState.P.G2_16) ? f8 : f2)));
        return Format("{0,6:F3}/{1,6:F3},{2,6:F3}/{3,6:F3},{4,6:F3}/{5,6:F3}; {6,6:F3}/{7,6:F3}", maxX * scale, minX * scale, maxY * scale, minY * scale, maxZ * scale, minZ * scale, maxG * scale, minG * scale);
      }
    }

    /// <summary>
    /// Position and time members shared by the GPS record kinds and Debug.
    /// </summary>
    public interface IPos
    {
      DateTime Time { get; }

      DateTime GpsTime { get; }

      double Latitude { get; }

      double Longitude { get; }

      bool ValidPosition { get; }

      float Altitude { get; }
    }

    /// <summary>
    /// Adds io, odometer and driver identity for the key record kinds.
    /// </summary>
    public interface IKey : IPos
    {
      byte IoState { get; }

      uint Odometer { get; }

      long DriverId { get; }

      string TachoId { get; }
    }

    public uint Offset => offset;

    /// <summary>
    /// Size counts the whole record including the header, so EndOff, Top and TopOffset all give the
    /// offset just past the record.
    /// </summary>
    public uint Size => (uint)data.Length;

    public uint EndOff => Offset + Size;

    public uint Top => Offset + Size;

    public uint TopOffset => Offset + Size;

    public DateTime Time => time;

    public TYPE Type => type;

    public string Data => DataString();

    [Browsable(false)]
    public byte[] RawData => data;

    /// <summary>
    /// Uses only time and offset, both of which Equals also compares, so equal records get equal
    /// hash codes.
    /// </summary>
    public override int GetHashCode()
    {
      return time.GetHashCode() ^ (int)offset;
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as Record);
    }

    public bool Equals(Record other)
    {
      // Records match when offset, time and bytes agree; the same array reference skips the byte
      // comparison.
      return other != null && other.offset == offset && other.time == time && (other.data == data || (other.data.Length == data.Length && ARR.same(other.data, 0, data, 0, data.Length)));
    }

    /// <summary>
    /// Single-slot builder pool. GetBuilder takes the builder out atomically, so two threads never
    /// get the same one and the second gets a new builder; RetBuilder clears it and stores it back,
    /// replacing whatever builder is there.
    /// </summary>
    private static StringBuilder _builder;

    protected static StringBuilder GetBuilder()
    {
      return Interlocked.Exchange(ref _builder, null) ?? new StringBuilder();
    }

    protected static string RetBuilder(StringBuilder sb)
    {
      // The text is taken before the builder is cleared and handed back, so the caller must not
      // use the builder afterwards.
      string result = sb.ToString();
      sb.Length = 0;
      Interlocked.Exchange(ref _builder, sb);
      return result;
    }

    private static Dictionary<TYPE, Type> LoadTypes()
    {
      // Types not listed, such as CALL, SMS_IN, IO, FILE, ORDER and PWR, are parsed as a plain
      // Record.
      return new Dictionary<TYPE, Type>
      {
        [TYPE.EVT] = typeof(Text),
        [TYPE.RESET] = typeof(Reset),
        [TYPE.HOST] = typeof(Text),
        [TYPE.GPS_BIG] = typeof(BigGps),
        [TYPE.GPS_SMALL] = typeof(Small),
        [TYPE.GPS_REL] = typeof(Relative),
        [TYPE.LATLON] = typeof(LatLon),
        [TYPE.GPS_IO] = typeof(SmallAndIo),
        [TYPE.GPS_IoTacho] = typeof(SmallIoTacho),
        [TYPE.STATE] = typeof(State),
        [TYPE.STATE2] = typeof(State2),
        [TYPE.M3DTA] = typeof(M3Dta),
        [TYPE.M3GPS] = typeof(M3Gps),
        [TYPE.STATE3] = typeof(State3),
        [TYPE.GPRSCNT] = typeof(GprsCnt),
        [TYPE.STATE4] = typeof(State4),
        [TYPE.FMSKEY] = typeof(FmsKey),
        [TYPE.FMSGPS] = typeof(FmsGps),
        [TYPE.GPS3D] = typeof(Gps3D),
        [TYPE.FMS3D] = typeof(Fms3D),
        [TYPE.CANKEY] = typeof(CanKey),
        [TYPE.CANHIST] = typeof(CanHist),
        [TYPE.RDEVT] = typeof(RideEvt),
        [TYPE.TFPOS] = typeof(Small.Finder),
        [TYPE.STPOS] = typeof(Small.StaPos),
        [TYPE.MEASURE] = typeof(Measure),
        [TYPE.ACCMSMPL] = typeof(AccmSamples),
        [TYPE.GPSBTS] = typeof(Small.GpsBts),
        [TYPE.RDE2] = typeof(RideEvt.V2),
        [TYPE.ALDERIO] = typeof(Alderio),
        [TYPE.TFPOS2] = typeof(Small.Finder2),
        [TYPE.MSDATA] = typeof(MsData),
        [TYPE.BLUE] = typeof(Blue),
        [TYPE.GREEN] = typeof(Small.Green),
        [TYPE.TXTMSG] = typeof(Text.Message),
        [TYPE.BTSLIST] = typeof(BtsList),
        [TYPE.SILENT] = typeof(Text),
        [TYPE.TXTMSGD] = typeof(Text.Message),
        [TYPE.SATLIST] = typeof(SatList),
        [TYPE.MDBG] = typeof(Debug),
        [TYPE.DBG] = typeof(Debug),
        [TYPE.SYS] = typeof(Backup),
        [TYPE.MSS] = typeof(Backup.MS)
      };
    }

    private static Dictionary<TYPE, string> LoadNames()
    {
      // ORDER, ORDERD and CFG have no label and print an empty name.
      return new Dictionary<TYPE, string>
      {
        [TYPE.EVT] = "EVT:",
        [TYPE.CALL] = "CALL",
        [TYPE.SMS_SENT] = "SMS>",
        [TYPE.SMS_ERR] = "SMS!",
        [TYPE.RESET] = "RST!",
        [TYPE.SMS_IN] = "SMS:",
        [TYPE.SMS_CTL] = "CTL:",
        [TYPE.HOST] = "HOST",
        [TYPE.GPS_BIG] = "GPS:",
        [TYPE.GPS_SMALL] = "GPS:",
        [TYPE.IO] = "IO: ",
        [TYPE.FILE] = "FILE",
        [TYPE.GPS_REL] = "GPS:",
        [TYPE.LATLON] = "GPS:",
        [TYPE.GPS_IO] = "GPS:",
        [TYPE.GPS_IoTacho] = "KEY:",
        [TYPE.STATE] = "KEY:",
        [TYPE.STATE2] = "KEY:",
        [TYPE.M3DTA] = "M3D:",
        [TYPE.M3GPS] = "GPS:",
        [TYPE.STATE3] = "KEY:",
        [TYPE.GPRSCNT] = "GPRS",
        [TYPE.STATE4] = "KEY:",
        [TYPE.FMSKEY] = "KEY:",
        [TYPE.FMSGPS] = "GPS:",
        [TYPE.GPS3D] = "GPS:",
        [TYPE.FMS3D] = "FMS:",
        [TYPE.CANKEY] = "KEY:",
        [TYPE.CANHIST] = "KEY:",
        [TYPE.RDEVT] = "RDE:",
        [TYPE.TFPOS] = "GPS:",
        [TYPE.STPOS] = "GPS:",
        [TYPE.MEASURE] = "VAL:",
        [TYPE.ACCMSMPL] = "ACCM",
        [TYPE.GPSBTS] = "GPS:",
        [TYPE.RDE2] = "RDE:",
        [TYPE.ALDERIO] = "FMS:",
        [TYPE.TFPOS2] = "GPS:",
        [TYPE.MSDATA] = "MSDT",
        [TYPE.BLUE] = "BLUE",
        [TYPE.GREEN] = "GPS:",
        [TYPE.TXTMSG] = "MSG:",
        [TYPE.BTSLIST] = "BTS:",
        [TYPE.SILENT] = "SEVT",
        [TYPE.TXTMSGD] = "MSG*",
        [TYPE.SATLIST] = "SAT:",
        [TYPE.MDBG] = "DBG!",
        [TYPE.DBG] = "DBG!",
        [TYPE.SYS] = "SYS:",
        [TYPE.MSS] = "SYS:",
        [TYPE.FMT] = "FMT!",
        [TYPE.PWR] = "PWR!",
        [TYPE.ASPENTA] = "USD:"
      };
    }

    public static Record ParseRecord(byte[] data, int i)
    {
      return ParseRecord(data, i, data.Length - i);
    }

    public static Record ParseRecord(byte[] data, int i, int n)
    {
      return ParseRecord(data, i, n, DefaultOpts);
    }

    /// <summary>
    /// Returns null when at most one byte is left, when the length byte is zero, or when length + 1
    /// bytes do not fit in n. Otherwise it copies exactly length + 1 bytes, e.g. a length byte of
    /// 20 copies 21 bytes even when n is 100. The new record's offset is not set.
    /// </summary>
    public static Record ParseRecord(byte[] data, int i, int n, OPTS opts)
    {
      if (n <= 1)
        return null;
      int length = data[i];
      if (length == 0)
        return null;
      if (++length > n)
        return null;
      if (n > length)
        n = length;
      byte[] recordData = new byte[n];
      ARR.copy(data, i, recordData, 0, n);
      byte typeCode = ARR.getb(recordData, 1);
      Type recordType;
      // Type 15 is chosen by payload size: total minus a 6- or 8-byte header, e.g. 38 bytes with
      // 6-byte header leaves 32 > 12, giving Finder.
      if (typeCode == 15)
        recordType = n - (((opts & OPTS.BIGTIME) != 0) ? 8 : 6) > 12 ? typeof(Small.Finder) : typeof(Small);
      else if (!Types.TryGetValue((TYPE)typeCode, out recordType))
        recordType = typeof(Record);
      Record record = (Record)Solvario.TYPE.New(recordType);
      record.data = recordData;
      record.Parse(opts);
      return record;
    }

    public void Parse()
    {
      Parse(DefaultOpts);
    }

    public virtual void Parse(OPTS opts)
    {
      ParseHead(opts);
    }

    /// <summary>
    /// Resets hdrlen, len and type first, so a record too short for a header keeps hdrlen 0 and
    /// prints CORRUPTED.
    /// </summary>
    protected void ParseHead(OPTS opts)
    {
      hdrlen = (hdrlen2 = 0);
      len = 0;
      type = TYPE.EVT;
      if (data == null || data.Length < 2)
        return;
      len = data[0];
      type = (TYPE)data[1];
      // With BIGTIME but fewer than 8 bytes, hdrlen stays 0 and time becomes 1 January 2000.
      // Invalid date bytes such as day 0 make the DateTime constructor throw
      // ArgumentOutOfRangeException.
      if ((opts & OPTS.BIGTIME) == OPTS.BIGTIME)
      {
        int year = 2000;
        int month = 1;
        int day = 1;
        int hour = 0;
        int minute = 0;
        int second = 0;
        if (data.Length >= 8)
        {
          hdrlen = (hdrlen2 = 8);
          day = data[2];
          month = data[3];
          year = 2000 + data[4];
          hour = data[5];
          minute = data[6];
          second = data[7];
        }
        time = new DateTime(year, month, day, hour, minute, second);
      }
      else if (data.Length >= 6)
      {
        // With fewer than 6 bytes the time is left as it was.
        hdrlen = (hdrlen2 = 6);
        time = Packet.ConvertP2Time(ARR.bigu(data, 2));
      }
    }

    public void Build()
    {
      Build(DefaultOpts);
    }

    /// <summary>
    /// Writes a placeholder length, the type and the header, then BuildData, and finally patches
    /// the length byte to total − 1, e.g. 6 + 12 bytes gives 17. The byte cast keeps only the low 8
    /// bits, so records must stay within 256 bytes.
    /// </summary>
    public void Build(OPTS opts)
    {
      MemoryStream memoryStream = new MemoryStream();
      ARR.b(ARR.b(memoryStream, 0), (byte)type);
      if ((opts & OPTS.BIGTIME) == OPTS.BIGTIME)
      {
        hdrlen = (hdrlen2 = 8);
        ARR.b(ARR.b(ARR.b(ARR.b(ARR.b(ARR.b(memoryStream, time.Day), time.Month), time.Year % 100), time.Hour), time.Minute), time.Second);
      }
      else
      {
        hdrlen = (hdrlen2 = 6);
        ARR.bigu(memoryStream, Packet.ConvertP2Time(time));
      }
      BuildData(memoryStream);
      data = memoryStream.ToArray();
      data[0] = (len = (byte)(data.Length - 1));
    }

    protected virtual void BuildData(Stream s)
    {
    }

    public static string Format(string fmt, params object[] args)
    {
      return string.Format(FormatProvider, fmt, args);
    }

    /// <summary>
    /// Times up to the year 2000 are returned as they are. With TimeToLocal set, later times are
    /// converted to local; otherwise local-kind times become UTC and the rest are returned
    /// unchanged.
    /// </summary>
    public static DateTime AdjustTime(DateTime time)
    {
      if (time.Year > 2000)
      {
        if (!TimeToLocal)
        {
          if (time.Kind != DateTimeKind.Local)
            return time;
          return time.ToUniversalTime();
        }
        return time.ToLocalTime();
      }
      return time;
    }

    public static string TimeString(DateTime time)
    {
      DateTime shown = ((TimeToLocal && time.Year > 2000) ? time.ToLocalTime() : time);
      // The year test uses the original time, so placeholder times print with Y2KFormat and are
      // not converted.
      return shown.ToString((time.Year <= 2000) ? Y2KFormat : TimeFormat, FormatProvider);
    }

    public string TimeString()
    {
      return TimeString(time);
    }

    public string TypeString()
    {
      return ((byte)type).ToString(TypeFormat, FormatProvider);
    }

    public string TypeName()
    {
      string value;
      if (!Names.TryGetValue(type, out value))
        return string.Empty;
      return value;
    }

    /// <summary>
    /// Types below 13 and FMT are shown as text and every other type as hex of the payload. With
    /// HidePasswords, SMS_CTL text loses its second word and the space after it when that word is 4
    /// to 16 characters long, e.g. "SET 1234 APN=x" becomes "SET APN=x", unless it is "fire" alone
    /// or followed by a single digit.
    /// </summary>
    public virtual string DataString()
    {
      if (hdrlen == 0)
        return "CORRUPTED";
      if ((byte)type < 13 || type == TYPE.FMT)
      {
        string text = ARR.str(data, hdrlen);
        if (HidePasswords && type == TYPE.SMS_CTL)
        {
          int start = text.IndexOf(' ');
          if (start < 0)
            return text;
          int end = text.IndexOf(' ', ++start);
          if (end < 0)
            return text;
          int length = end - start;
          if (length < 4 || length > 16)
            return text;
          string password = text.Substring(start, length);
          if (password.StartsWith("fire") && (password.Length == 4 || (password.Length == 5 && char.IsDigit(password, 4))))
            return text;
          text = text.Remove(start, length + 1);
        }
        return text;
      }
      return ARR.hex(data, hdrlen);
    }

    public override string ToString()
    {
      if (hdrlen == 0)
        return "CORRUPTED";
      if (!Names.TryGetValue(type, out var value))
        value = string.Empty;
      return string.Format(FormatProvider, FullFormat, TimeString(), TypeString(), value, DataString());
    }

    /// <summary>
    /// Binary search over the records from `at` to at + sz, which must be sorted by offset. It
    /// returns the index of an exact match or the insertion point, e.g. offsets 0, 20, 50 and off
    /// 30 give 2. The unsigned shift keeps lo + hi from overflowing.
    /// </summary>
    public static int FindByOffset(Record[] arr, int at, int sz, uint off)
    {
      int lo = at;
      int hi = at + sz;
      while (lo < hi)
      {
        int mid = (int)((uint)(lo + hi) >> 1);
        uint midOff = arr[mid].offset;
        if (midOff == off)
          return mid;
        if (midOff > off)
          hi = mid;
        else
          lo = mid + 1;
      }
      return lo;
    }

    /// <summary>
    /// On a miss it steps back to the record before the insertion point when that point is inside
    /// the range, or when it is past the end and the last record's EndOff still covers off. E.g.
    /// offsets 0, 20, 50 and off 30 give 1; off 70 with a last record ending at 80 gives 2; off 90
    /// gives 3.
    /// </summary>
    public static int FindByOffLo(Record[] arr, int at, int sz, uint off)
    {
      int lo = at;
      int hi = at + sz;
      while (lo < hi)
      {
        int mid = (int)((uint)(lo + hi) >> 1);
        uint midOff = arr[mid].offset;
        if (midOff == off)
          return mid;
        if (midOff > off)
          hi = mid;
        else
          lo = mid + 1;
      }
      if (lo > at && (lo < at + sz || arr[lo - 1].EndOff > off))
        lo--;
      return lo;
    }

    /// <summary>
    /// An index past the range returns the end of the last record, which requires sz to be at least
    /// 1.
    /// </summary>
    public static uint OffsetOf(Record[] arr, int at, int sz, int idx)
    {
      if (idx < at + sz)
        return arr[idx].offset;
      Record record = arr[at + sz - 1];
      return record.offset + record.Size;
    }

    /// <summary>
    /// Same search as the ranged overload, over the whole array.
    /// </summary>
    public static int FindByOffset(Record[] arr, uint off)
    {
      int lo = 0;
      int hi = arr.Length;
      while (lo < hi)
      {
        int mid = (int)((uint)(lo + hi) >> 1);
        uint midOff = arr[mid].offset;
        if (midOff == off)
          return mid;
        if (midOff > off)
          hi = mid;
        else
          lo = mid + 1;
      }
      return lo;
    }

    /// <summary>
    /// Same step-back rule as the ranged FindByOffLo, over the whole array.
    /// </summary>
    public static int FindByOffLo(Record[] arr, uint off)
    {
      int lo = 0;
      int hi = arr.Length;
      while (lo < hi)
      {
        int mid = (int)((uint)(lo + hi) >> 1);
        uint midOff = arr[mid].offset;
        if (midOff == off)
          return mid;
        if (midOff > off)
          hi = mid;
        else
          lo = mid + 1;
      }
      if (lo > 0 && (lo < arr.Length || arr[lo - 1].EndOff > off))
        lo--;
      return lo;
    }

    /// <summary>
    /// An index past the end returns the end of the last record; the array must not be empty.
    /// </summary>
    public static uint OffsetOf(Record[] arr, int idx)
    {
      if (idx < arr.Length)
        return arr[idx].offset;
      Record record = arr[arr.Length - 1];
      return record.offset + record.Size;
    }

    /// <summary>
    /// Same search over any IList; the list must be sorted by offset.
    /// </summary>
    public static int FindByOffset(IList<Record> list, uint off)
    {
      int lo = 0;
      int hi = list.Count;
      while (lo < hi)
      {
        int mid = (int)((uint)(lo + hi) >> 1);
        uint midOff = list[mid].offset;
        if (midOff == off)
          return mid;
        if (midOff > off)
          hi = mid;
        else
          lo = mid + 1;
      }
      return lo;
    }

    /// <summary>
    /// Same step-back rule as the array version, applied to a list.
    /// </summary>
    public static int FindByOffLo(IList<Record> list, uint off)
    {
      int lo = 0;
      int hi = list.Count;
      while (lo < hi)
      {
        int mid = (int)((uint)(lo + hi) >> 1);
        uint midOff = list[mid].offset;
        if (midOff == off)
          return mid;
        if (midOff > off)
          hi = mid;
        else
          lo = mid + 1;
      }
      if (lo > 0 && (lo < list.Count || list[lo - 1].EndOff > off))
        lo--;
      return lo;
    }

    public static uint OffsetOf(IList<Record> list, int idx)
    {
      if (idx < list.Count)
        return list[idx].offset;
      Record record = list[list.Count - 1];
      return record.offset + record.Size;
    }

    /// <summary>
    /// Flat-earth approximation: the latitude difference times the radius, and the longitude
    /// difference times the radius scaled by the cosine of the mean latitude. The result is in km,
    /// e.g. one degree of latitude gives about 111.32.
    /// </summary>
    public static double GeoDistance(double lat, double lon, double lat2, double lon2)
    {
      double dLat = Math.Abs(lat - lat2) * rbase * radk;
      double radius = rbase * Math.Cos((lat + lat2) * 0.5 * radk);
      double dLon = Math.Abs(lon - lon2) * radius * radk;
      return Math.Sqrt(dLat * dLat + dLon * dLon) * 0.001;
    }

    /// <summary>
    /// Picks a unit by size: up to 99 in seconds, up to 5400 in minutes, up to 115200 in hours, and
    /// days beyond that, e.g. 100 gives "1m40s" and 200000 gives "2d7h33m20s". int.MinValue is
    /// handled before negation, which would overflow.
    /// </summary>
    public static string FormatDelay(int seconds)
    {
      if (seconds >= 0)
      {
        if (seconds == int.MaxValue)
          return "+inf";
        if (seconds <= 99)
          return STR.Invariant("{0:D}s", seconds);
        if (seconds <= 5400)
          return STR.Invariant("{0:D}m{1:D}s", seconds / 60, seconds % 60);
        if (seconds <= 115200)
          return STR.Invariant("{0:D}h{1:D}m{2:D}s", seconds / 3600, (seconds / 60) % 60, seconds % 60);
        return STR.Invariant("{0:D}d{1:D}h{2:D}m{3:D}s", seconds / 86400, (seconds / 3600) % 24, (seconds / 60) % 60, seconds % 60);
      }
      if (seconds == int.MinValue)
      {
        return "-inf";
      }
      seconds = -seconds;
      if (seconds <= 99)
        return STR.Invariant("-{0:D}s", seconds);
      if (seconds <= 5400)
        return STR.Invariant("-{0:D}m{1:D}s", seconds / 60, seconds % 60);
      if (seconds <= 115200)
        return STR.Invariant("-{0:D}h{1:D}m{2:D}s", seconds / 3600, (seconds / 60) % 60, seconds % 60);
      return STR.Invariant("-{0:D}d{1:D}h{2:D}m{3:D}s", seconds / 86400, (seconds / 3600) % 24, (seconds / 60) % 60, seconds % 60);
    }

    /// <summary>
    /// Values within 0.001 of a whole number, or larger than 99 in size, go through the integer
    /// version after truncation toward zero, e.g. 150.7 gives "2m30s"; other values print with two
    /// decimals, e.g. 2.5 gives "2.50s".
    /// </summary>
    public static string FormatDelay(double seconds)
    {
      if (Math.Abs(seconds - Math.Round(seconds)) <= 0.001 || Math.Abs(seconds) > 99.0)
        return FormatDelay((int)seconds);
      return STR.Invariant("{0:F2}s", seconds);
    }

    public static string FormatDelay(TimeSpan span)
    {
      return FormatDelay(span.TotalSeconds);
    }

    /// <summary>
    /// Takes km and drops the sign; below 10 km it prints metres, e.g. 0.25 gives "250m", then two,
    /// one and no decimals at the 100 and 1000 km steps.
    /// </summary>
    public static string FormatDistance(double dist)
    {
      dist = Math.Abs(dist);
      if (dist < 10.0)
        return STR.Invariant("{0:F0}m", dist * 1000.0);
      if (dist < 100.0)
        return STR.Invariant("{0:F2}km", dist);
      if (dist < 1000.0)
        return STR.Invariant("{0:F1}km", dist);
      return STR.Invariant("{0:F0}km", dist);
    }

    /// <summary>
    /// Technology codes 1 to 3 map to short labels; any other value prints "??".
    /// </summary>
    public static string GsmTechString(byte tech)
    {
      switch (tech)
      {
        case 3:
          return "NB";
        case 2:
          return "M1";
        case 1:
          return "2G";
        default:
          return "??";
      }
    }
  }
}
