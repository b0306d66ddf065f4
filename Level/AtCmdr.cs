/*
 * Drives an AT-command modem over a Stream. Each command is encoded and written with a trailing
 * CR, and the replies are read back line by line. Parse classifies every reply into an AtResult
 * and keeps the lines that are not result codes in the inherited string list. ReadLine keeps
 * unread bytes in rxb between calls, tracked by index and count. Send and Receive each consume one
 * line, Exec repeats Receive until a result is reached, and the shared result field changes how
 * the next Send behaves after a ">" prompt. AtCmdr exposes these operations publicly and shows the
 * collected lines as a read-only collection.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Threading;


using Solvario;

namespace Level
{
    /// <summary>
    /// None is what Parse returns for any line it does not recognise; such lines are collected
    /// rather than ending a command.
    /// </summary>
    public enum AtResult : sbyte { None, Ok, Error, CmeError, CmsError, Busy, NoAnswer, NoDial, NoCarrier, Connect, Prompt }

    public abstract class AtCmdrBase : ListCore<string>
    {
        // init
        protected Stream com;
        protected Encoding enc;
        protected IDebugLog ba;
        // auto
        protected string line;
        /// <summary>
        /// Set by Parse when a result is reached: the single collected line if exactly one came
        /// before it, otherwise null.
        /// </summary>
        protected string answer;
        /// <summary>
        /// Both are UTC; lastRx is stamped on every parsed line, lastOk only on an "OK" line.
        /// </summary>
        protected DateTime lastOk, lastRx;
        /// <summary>
        /// Numeric code after "+CME ERROR:" or "+CMS ERROR:"; each Parse resets it to 0, and it
        /// stays 0 when the number does not parse.
        /// </summary>
        protected int errc;

        /// <summary>
        /// rxb keeps received bytes between ReadLine calls, so a line longer than 1024 bytes is cut
        /// short; txb receives the encoded command and its CR.
        /// </summary>
        private byte[] rxb = new byte[1024];
        private byte[] txb = new byte[1024];
        /// <summary>
        /// Outcome of the last Parse; Send checks it for Prompt before it validates and writes.
        /// </summary>
        protected AtResult result;

        protected bool echo;

        /// <summary>
        /// index is the scan position in rxb and count the number of valid bytes; index &gt;= count
        /// means the next ReadLine must read from the stream first.
        /// </summary>
        private int index, count;

        /// <summary>
        /// These constructors leave com null, so it must be assigned before ReadLine or Send.
        /// </summary>
        protected AtCmdrBase() { enc = new ASCIIEncoding(); }
        protected AtCmdrBase(Encoding enc) { this.enc = enc; }
        protected AtCmdrBase(Stream com) { this.com = com; enc = new ASCIIEncoding(); }
        protected AtCmdrBase(Stream com, Encoding enc) { this.com = com; this.enc = enc; }
        protected AtCmdrBase(int port) : this(new ComStream(port)) { }
        protected AtCmdrBase(int port, Encoding enc) : this(new ComStream(port), enc) { }

        /// <summary>
        /// The call is skipped when no log is set; kinds used here are 1 for a sent command, 2 for
        /// a raw received line, 0 for Ok, Error or CmeError lines and -1 for every other parsed
        /// line.
        /// </summary>
        protected void Print(int kind, string fmt, params object[] args)
        {
            IDebugLog lg = ba;
            if (lg != null) lg.Print(this, kind, fmt, args);
        }

        /// <summary>
        /// Returns the next non-blank line without its terminator and also stores it in line. Blank
        /// lines and leading whitespace are skipped. It returns null when Read or ReadByte gives a
        /// negative value, and polls every 100 ms while Read returns 0.
        /// </summary>
        protected string ReadLine()
        {
            int c; int b = -1;
            bool read = index >= count;
            for (;;)
            {
                if (read)
                {
                    // New bytes land at index, which equals count here, so they follow the bytes
                    // still waiting to be scanned.
                    while ((c = com.Read(rxb, index, rxb.Length - index)) <= 0)
                    {
                        if (c < 0) return line = null;
                        Thread.Sleep(100);
                    }
                    count += c;
                }
                read = true;
                if (b < 0)
                {
                    // пропуск пробелов и пустых строк
                    while (rxb[index] <= 32 && ++index < count) { }
                    // Everything buffered was whitespace, so the buffer is reset and refilled; b
                    // stays -1 and skipping resumes on the new data.
                    if (index >= count) { index = count = 0; continue; }
                    b = index;
                }
                bool more = false;
                while (rxb[index] != 10 && rxb[index] != 13)
                {
                    // A line beginning "> " ends at the space and comes back as ">", with no CR or
                    // LF needed.
                    if ((index - b == 1) && (rxb[b] == '>') && (rxb[index] == ' ')) break;
                    if (++index < count) continue;
                    // The line is incomplete but rxb has room, so more bytes are read and scanning
                    // resumes at index; b still marks the line start.
                    if (count < rxb.Length) { more = true; break; }
                    // rxb is full but the line does not start at 0. For example, b=1000 and
                    // count=1024 moves 24 bytes to 0..23, and reading resumes at 24.
                    if (b > 0)
                    {
                        Array.Copy(rxb, b, rxb, 0, count -= b);
                        index = count; b = 0; more = true; break;
                    }
                    // буфер заполнен: остаток строки отбрасывается
                    while ((c = com.ReadByte()) != 10 && c != 13)
                    {
                        if (c < 0) return line = null;
                        if (c == 0) Thread.Sleep(100);
                    }
                    // The line fills all of rxb, so stream bytes up to the next CR or LF are
                    // thrown away and the first 1024 bytes are returned.
                    break;
                }
                if (more) continue;
                // index then steps over the terminator; any bytes after it stay buffered for the
                // next call, and the buffer resets only once index runs off its end.
                line = enc.GetString(rxb, b, index - b);
                if (++index >= rxb.Length) count = index = 0;
                return line;
            }
        }

        /// <summary> Простая команда </summary>
        protected AtResult Send(string cmd)
        {
            Print(1, cmd);
            // Unless the last result was Prompt, only text starting "AT" and ending in a visible
            // character is written. For example, "at+cgmi" or "AT " writes nothing and returns the
            // previous result.
            if ((result != AtResult.Prompt) && (cmd.Length < 2 || cmd[0] != 'A' || cmd[1] != 'T' || cmd[cmd.Length - 1] <= ' '))
                return result == AtResult.Prompt ? AtResult.Error : result;
            int n = enc.GetBytes(cmd, 0, cmd.Length, txb, 0);
            txb[n] = 13;
            // After a prompt the CR is left off, so the text is sent exactly as given.
            com.Write(txb, 0, result == AtResult.Prompt ? n : n + 1);
            ReadLine(); Print(2, line);
            // With echo on, lines are read until one equals the command, and the line after it is
            // parsed as the first reply; this is skipped after a prompt.
            if (echo && (result != AtResult.Prompt))
            {
                while (line != cmd) { ReadLine(); Print(2, line); }
                ReadLine();
            }
            // Echo lines never reach Parse, and clearing here means the list holds only this
            // command's reply lines.
            ClearCore();
            return Parse();
        }

        /// <summary> Ожидание </summary>
        protected AtResult Receive() { ReadLine(); return Parse(); }

        /// <summary> Выполненяяет команду и возвращает результат без сохранения строк ответа </summary>
        protected AtResult Exec(string cmd)
        {
            // Every intermediate line is added by Parse and can be read through AtCmdr afterwards.
            // The loop ends on any result other than None, including Prompt and Connect.
            for (Send(cmd); result == AtResult.None;) Receive();
            return result;
        }

        /// <summary> Разборка ответа </summary>
        protected virtual AtResult Parse()
        {
            // The line is never empty here, because ReadLine only returns lines that hold at least
            // one non-whitespace byte.
            result = AtResult.None; errc = 0; lastRx = DateTime.UtcNow;
            if (line[0] != '+')
            {
                if (line == "OK")
                {
                    result = AtResult.Ok; lastOk = lastRx;
                }
                else if (line == "BUSY") result = AtResult.Busy;
                else if (line.StartsWith("ERROR")) result = AtResult.Error;
                else if (line.StartsWith("CONNECT")) result = AtResult.Connect;
                else if (line.StartsWith("NO "))
                {
                    // For example, "NO ANSWER" stays NoAnswer, "NO CARRIER" becomes NoCarrier and
                    // "NO DIALTONE" becomes NoDial, decided by the fourth character.
                    result = AtResult.NoAnswer;
                    if ((line.Length > 3))
                    {
                        if (line[3] == 'C') result = AtResult.NoCarrier;
                        else if (line[3] == 'D') result = AtResult.NoDial;
                    }
                }
                else if (line == ">") result = AtResult.Prompt;
            }
            else if (line.Length > 11 && line[1] == 'C' && line[2] == 'M')
            {
                // "+CME ERROR: 10" gives CmeError with errc 10; the text after the first 11
                // characters is parsed, and its leading space is accepted.
                if (line.StartsWith("+CME ERROR:"))
                { int.TryParse(line.Substring(11), out errc); result = AtResult.CmeError; }
                else if (line.StartsWith("+CMS ERROR:"))
                { int.TryParse(line.Substring(11), out errc); result = AtResult.CmsError; }
            }
            // Intermediate lines accumulate until a result is reached, and answer is then taken
            // from them.
            if (result == AtResult.None) AddCore(line);
            else answer = size == 1 ? items[0] : null;
            Print((result > 0 && result <= AtResult.CmeError) ? 0 : -1, line);
            return result;
        }

        protected AtResult Send(string cmd, params object[] args) { return Send(STR.Invariant(cmd, args)); }

        protected AtResult Exec(string cmd, params object[] args) { return Exec(STR.Invariant(cmd, args)); }

        /// <summary>
        /// part is the field last cut by ParseTo; partEnd is where the next field starts.
        /// </summary>
        protected string part; // выделенный фрагмент
        protected int partEnd; // конец фрагмента

        /// <summary> Начинает "извлечение" фрагментов в строки с 0. </summary>
        /// <param name="line">Строка </param>
        protected void ParseFrom(string line) { this.line = line; part = null; partEnd = 0; return; }

        /// <summary> Начинает "извлечение" фрагментов в строку. </summary>
        /// <param name="line">Строка </param>
        /// <param name="from">Индекс первого читаемого фрагмента </param>
        protected void ParseFrom(string line, int from) { this.line = line; part = null; partEnd = from; return; }

        /// <summary> Выделяет очередной фрагмент до разделителя </summary>
        protected string ParseTo(char delim)
        {
            // Example: "+CSQ: 15,99" with a start of 6. ParseTo(',') returns "15" with partEnd 9,
            // and a second call finds no comma and returns "99" with partEnd 11.
            int l = line.Length;
            int e = line.IndexOf(delim, partEnd); if (e < 0) e = l;
            part = line.Substring(partEnd, e - partEnd);
            // Steps over the delimiter and any following whitespace or control bytes, so the next
            // field starts at visible text.
            if (e < l) e++;
            while ((e < l) && (line[e] <= ' ')) e++;
            partEnd = e;
            return part;
        }
    }

    /// <summary>Синхронный общий экземпляр исполнителя </summary>
    public class AtCmdr : AtCmdrBase, IEnumerable<string>, ICollection<string>, ICollection
    {
        /// <summary>
        /// The port overloads wrap the number in a ComStream.
        /// </summary>
        public AtCmdr(int port) : base(port) { }
        public AtCmdr(int port, Encoding enc) : base(port, enc) { }
        public AtCmdr(Stream com) : base(com) { }
        public AtCmdr(Stream com, Encoding enc) : base(com, enc) { }
        public AtResult Send(string cmd) { return base.Send(cmd); }
        public AtResult Receive() { return base.Receive(); }
        public AtResult Exec(string cmd) { return base.Exec(cmd); }
        public AtResult Send(string cmd, params object[] args) { return base.Send(cmd, args); }
        public AtResult Exec(string cmd, params object[] args) { return base.Exec(cmd, args); }

        public Stream Stream { get { return com; } }
        public Encoding Encoding
        {
            get { return enc; }
            set { enc = value; }
        }
        public bool WaitForEcho
        {
            get { return echo; }
            set { echo = value; }
        }
        public DateTime LastOkTime
        {
            get { return lastOk; } }
        public DateTime LastRxTime
        {
            get { return lastRx; } }
        public IDebugLog DLOG
        {
            get { return ba; }
            set { ba = value; }
        }
        /// <summary>
        /// Number of lines Parse collected since the last Send.
        /// </summary>
        public int Count
        {
            get { return size; }
        }
        public string this[int index]
        {
            get { return GetCore(index); }
        }
        public IEnumerator<string> GetEnumerator() { return GetEnumeratorCore(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumeratorCore(); }
        public bool Contains(string line) { return ContainsCore(line); }
        public void CopyTo(Array array, int index) { CopyToCore(array, index); }
        public void CopyTo(string[] array, int arrayIndex) { CopyToCore(array, arrayIndex); }

        /// <summary>
        /// The collection is a read-only view: Add, Remove and Clear throw NotSupportedException.
        /// </summary>
        bool ICollection<string>.IsReadOnly { get { return true; } }
        bool ICollection.IsSynchronized { get { return false; } }
        /// <summary>
        /// Not synchronized, and the instance itself is the SyncRoot.
        /// </summary>
        object ICollection.SyncRoot { get { return this; } }
        void ICollection<string>.Clear() { throw new NotSupportedException(); }
        bool ICollection<string>.Remove(string item) { throw new NotSupportedException(); }
        void ICollection<string>.Add(string item) { throw new NotSupportedException(); }
    }


}
