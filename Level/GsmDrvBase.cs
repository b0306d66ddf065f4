/*
 * Runs a GSM modem over AT commands on a worker thread, and converts text to and from the GSM
 * 03.38 alphabet named by EncodingName. GsmDrvBase.Start launches a thread that runs Run. Run
 * repeats Setup (identify the module, reset it, handle the SIM PIN) and then Core (poll stored
 * SMS, execute queued commands), sleeping for whatever millisecond delay each returns and ending
 * on a negative one. Other threads reach the worker only through the commands queue, and Stop
 * signals it by clearing the thread field, which every loop compares with the current thread.
 * GsmEncoding maps characters through fixed tables, writing some as an Escape byte plus a second
 * byte; its Encoding overrides validate arguments and then call unchecked pointer routines.
 */
using System;
using System.IO;
using System.Threading;
using Solvario;

namespace Level {

#pragma warning disable 1591

/// <summary>
/// Base for modem drivers whose subclasses override Setup, Core, OnError, OnNewSms or OnCmdDone;
/// module, model and sim are written by Setup and Parse on the worker and read through the public
/// properties.
/// </summary>
public class GsmDrvBase : AtCmdrBase
{
    public enum M : byte { Unknown = 0, Siemens, UBlox, Telit, Quectel, Level }
    /// <summary>
    /// Pic1 is set when the PIN counter shows one attempt or fewer; BadPin after the modem rejects
    /// a PIN, and neither is downgraded to Pin by a later PIN prompt.
    /// </summary>
    public enum Sim : byte { Unknown = 0, None, Ready, Pin, Puk, BadState, BadPin, Pic1 }
    public enum MX : ushort { Unknown = 0, IoT }

    protected Thread thread;
    /// <summary>
    /// Holds one of the run constants below or a step value from 10 to 20 naming the Setup or Core
    /// step most recently entered.
    /// </summary>
    protected int state;
    /// <summary>
    /// When set, Stop waits only 100 ms for the worker, and Core returns at once instead of
    /// draining the queued commands.
    /// </summary>
    protected bool fastShut;

    /// <summary>
    /// Stopped doubles as Run's initial delay of zero, meaning start Setup without sleeping.
    /// </summary>
    public const int Stopping     = -1;
    public const int Stopped      =  0;
    public const int Starting     =  1;
    public const int RestartSleep =  2;

    /// <summary>
    /// Milliseconds Core waits for a queued command before it polls the message list again.
    /// </summary>
    protected int ReadSleep     = 3000;
    /// <summary>
    /// Upper bound on commands run back to back before Core polls messages again.
    /// </summary>
    protected int MaxCmdChain   = 10;

    protected M module = M.Unknown;
    protected MX model = MX.Unknown;
    protected Sim sim = Sim.Unknown;

    /// <summary>
    /// Each item holds the command text (a), an optional handler (b) and its arguments (c); an item
    /// whose a and b are both null means "no command".
    /// </summary>
    protected BlockingQueue<Triplet<string, EventHandler, EventArgs>> commands =
        new BlockingQueue<Triplet<string, EventHandler, EventArgs>>();

    /// <summary>
    /// Step values written to state as Setup and Core advance, so State shows where setup stalled.
    /// </summary>
    public const int EchoEnable   = 10;
    public const int ModuleQuery  = 11;
    public const int BasicSettings= 12;
    public const int PinQuery     = 13;
    public const int PinInsCounter= 14;
    public const int PinInsert    = 15;
    public const int SimReady     = 16;
    public const int Running      = 20;


    protected GsmDrvBase() : base() { }
    protected GsmDrvBase(Stream com) : base(com) { }
    protected GsmDrvBase(int port) : this(new ComStream(port)) { }
    protected GsmDrvBase(Stream com, System.Text.Encoding enc) : base(com,enc) { }
    protected GsmDrvBase(int port, System.Text.Encoding enc) : this(new ComStream(port),enc) { }

    public IDebugLog DLOG { get { return ba; } set { ba=value; } }
    /// <summary>
    /// PIN sent with AT+CPIN when the SIM asks for one; while it is empty Setup retries every
    /// 300000 ms without sending anything.
    /// </summary>
    public string SimPin { get; set; }



    public int State {
        get { return state; }
    }

    /// <summary>
    /// Default worker is named "GsmDriver" and runs as a background thread, so it does not keep the
    /// process alive.
    /// </summary>
    protected void Start()
    {
        Start ("GsmDriver", true);
    }

    /// <summary>
    /// Any existing worker is stopped first, so only one thread can ever match the thread field.
    /// </summary>
    protected void Start(string name, bool background)
    {
        if (thread!=null) Stop();
        state = Starting;
        // The field is assigned before Start so that Run's first identity check already sees its
        // own thread.
        Thread th = thread = new Thread(Run);
        th.Name = name;
        th.IsBackground = background;
        th.Start();
    }

    /// <summary>
    /// Order matters: the thread field is cleared first so the worker's identity checks make it
    /// leave, then a sentinel wakes a blocked Pop, and only after the join is the stream closed.
    /// </summary>
    protected void Stop()
    {
        Thread th = thread;
        if (th==null) return;
        state = Stopping;
        thread = null;
        // Empty but non-null text: Core skips Exec, and OnCmdDone gets a null handler, so the only
        // effect is waking Pop.
        commands.Push(new Triplet<string, EventHandler, EventArgs>("", null, null));
        // Gives the worker 3333 ms (100 ms with fastShut) to finish its current command before it
        // is aborted.
        try { th.Join(fastShut?100:3333); } catch {}
        Stream s = com;
        com = null;
        try { if (th.ThreadState!=ThreadState.Stopped) th.Abort(); } catch {}
        if (s!=null) try { s.Close(); } catch {}
        state = Stopped;
    }

    /// <summary>
    /// The sleep value drives the loop: negative ends the thread, positive waits that many ms, and
    /// zero runs Setup at once; a zero result from Setup moves on to Core, whose return value
    /// becomes the next delay.
    /// </summary>
    protected void Run()
    {
        int sleep = Stopped;
        for (;;) {
          try {
            // A replaced or cleared thread field means Stop or a new Start took over, so this
            // worker exits.
            if (!ReferenceEquals(thread, Thread.CurrentThread)) return;
            if (sleep<0) return;
            if (sleep>0) Thread.Sleep(sleep);
            if ((sleep=Setup())!=0) continue;
            sleep = Core();
          } catch (Exception ex) {
            if (!ReferenceEquals(thread, Thread.CurrentThread)) return;
            // Exceptions become a delay from OnError (60000 ms by default); a negative value ends
            // the worker.
            sleep = OnError(ex);
            if (sleep>=0) continue;
            return;
          }
        }
    }

    public M Module { get { return module; } }
    public MX Model { get { return model; } }
    public Sim SimState { get { return sim; } }


    /// <summary>
    /// With numeric CME errors enabled, maps error code 10 to Sim.None, 11 to Sim.Pin (unless Pic1
    /// or BadPin is already recorded) and 12 to Sim.Puk.
    /// </summary>
    protected override AtResult Parse()
    {
        AtResult r = base.Parse();
        if (r==AtResult.CmeError) {
            switch (errc) {
                case 10: sim=Sim.None; break;
                case 11: if (sim!=Sim.Pic1 && sim!=Sim.BadPin) sim=Sim.Pin; break;
                case 12: sim=Sim.Puk; break;
            }
        }
        return result;
    }

    /// <summary>
    /// Returns 0 when the SIM is ready, -1 when the worker was replaced, 10000 after a failed
    /// command, 300000 when no PIN is set or the SIM needs PUK or is in an unexpected state, and
    /// 600000 when a PIN must not or cannot be retried.
    /// </summary>
    protected virtual int Setup()
    {// set initial state
        module = M.Unknown;
        model = MX.Unknown;
        sim = Sim.Unknown;

        echo = false;
        state = EchoEnable;
        Exec("ATE1");
        echo = true;
        state = ModuleQuery;
        // Checked before each step so that Stop can end setup between commands rather than after
        // all of them.
        if (!ReferenceEquals(thread, Thread.CurrentThread)) return -1;
        // AT+GMI is tried only when AT+CGMI fails; the first response item is then taken as the
        // manufacturer.
        if (Exec("AT+CGMI")!=AtResult.Ok && Exec("AT+GMI")!=AtResult.Ok) return 10000;
        if (size>=1) {
            string mfgr = items[0];
            // Exact string matches only; any other manufacturer leaves module Unknown, which later
            // skips the PIN counter query.
            if (mfgr=="SIEMENS" || mfgr=="Cinterion") module = M.Siemens;
            else if (mfgr=="u-blox") module = M.UBlox;
            else if (mfgr=="Telit") module = M.Telit;
            else if (mfgr=="Quectel_Ltd" || mfgr=="Quectel") module = M.Quectel;
            else if (mfgr=="LEVEL") module = M.Level;
            if (module==M.Quectel) {
                if (Exec("AT+CGMM") == AtResult.Ok && size>0) {
                    string name = items[0];
                    // Names starting with BC66 or BC68, as tested by STR.StartsWithOIC, mark the
                    // model as IoT, which changes the reset command and skips the message format
                    // command.
                    if (STR.StartsWithOIC(name, "BC66") || STR.StartsWithOIC(name, "BC68")) model = MX.IoT;
                }
            }
        }
        state = BasicSettings;
        if (!ReferenceEquals(thread, Thread.CurrentThread)) return -1;
        // IoT models get AT+CFUN=1 in place of ATZ.
        if (Exec(model==MX.IoT ? "AT+CFUN=1" : "ATZ")!=AtResult.Ok) return 10000;
        // Numeric error reporting is what lets Parse read errc and update sim.
        if (Exec("AT+CMEE=1")!=AtResult.Ok) return 10000;
        for (;;) {
            // LEVEL modules skip the PIN dialogue entirely.
            if (module == M.Level) break;
            state = PinQuery;
            if (!ReferenceEquals(thread, Thread.CurrentThread)) return -1;
            if (Exec("AT+CPIN?")!=AtResult.Ok) return 10000;
            if (answer=="+CPIN: READY") break;
            if (answer=="+CPIN: SIM PIN") {
                if (sim!=Sim.Pic1 && sim!=Sim.BadPin) sim=Sim.Pin;
                if (STR.IsEmptyOrNull(SimPin)) return 300000;
                // For an unknown module the counter query is skipped and the PIN is sent right
                // away.
                if (module!=M.Unknown) {
                    state = PinInsCounter;
                    if (!ReferenceEquals(thread, Thread.CurrentThread)) return -1;
                    // Each known module uses its own command to read remaining PIN attempts; any
                    // module not named here gets AT^SPIC.
                    if (Exec(module==M.UBlox ? "AT+UPINCNT" : module==M.Telit ? "AT#PCT" :
                        module==M.Quectel ? "AT+QTRPIN" : "AT^SPIC")!=AtResult.Ok) return 10000;
                    // Takes the text between the first ':' and the next ',' (or the end); e.g. "X:
                    // 3,10" yields " 3", which int.TryParse accepts as 3.
                    int idx = answer.IndexOf(':');
                    if (idx<0) return 10000;
                    int cne = answer.IndexOf(',',idx+1);
                    if (cne<0) cne=answer.Length;
                    int attempts;
                    if (!int.TryParse(answer.Substring(idx+1,cne-idx-1),out attempts)) return 10000;
                    // No PIN is sent when one attempt or fewer remains; setup waits 600000 ms
                    // instead.
                    if (attempts<=1) {
                        if (sim!=Sim.BadPin) sim=Sim.Pic1;
                        return 600000;
                    }
                }
                state = PinInsert;
                if (!ReferenceEquals(thread, Thread.CurrentThread)) return -1;
                // On success the loop ends; on rejection a known module goes around again,
                // re-reading +CPIN? and the counter before any new try.
                if (Exec("AT+CPIN={0}",SimPin)==AtResult.Ok) break;
                sim = Sim.BadPin;
                if (module==M.Unknown) return 600000;
            } else {
                // Any answer other than READY, SIM PIN or SIM PUK is recorded as BadState.
                if (answer == "+CPIN: SIM PUK") sim = Sim.Puk;
                else sim = Sim.BadState;
                return 300000;
            }
        }
        state = SimReady;
        sim = Sim.Ready;
        // AT+CMGF=0 selects PDU mode, matching Core's hex decoding of message lines; IoT models
        // skip it.
        if (model!=MX.IoT && Exec("AT+CMGF=0")!=AtResult.Ok) return 10000;
        return 0;
    }

    /// <summary>
    /// Queues work for the worker; an empty cmd runs only the handler on the worker thread after
    /// earlier queued commands.
    /// </summary>
    protected void AddCommand(string cmd, EventHandler eh)
    {
        commands.Push(new Triplet<string, EventHandler,EventArgs>(cmd,eh,EventArgs.Empty));
    }
    protected void AddCommand(string cmd, EventHandler eh, EventArgs e)
    {
        commands.Push(new Triplet<string, EventHandler,EventArgs>(cmd,eh,e));
    }
    /// <summary>
    /// The command text is built with STR.Invariant from cmd and args before queuing.
    /// </summary>
    protected void AddCommand(EventHandler eh, string cmd, params object[] args)
    {
        commands.Push(new Triplet<string, EventHandler,EventArgs>(STR.Invariant(cmd,args),eh,EventArgs.Empty));
    }
    protected void AddCommand(EventHandler eh, EventArgs e, string cmd, params object[] args)
    {
        commands.Push(new Triplet<string, EventHandler,EventArgs>(STR.Invariant(cmd,args),eh,e));
    }


    /// <summary>
    /// Each pass lists stored messages and hands status 0 or 1 ones to OnNewSms, then runs queued
    /// commands; once the thread field no longer matches, it stops polling and drains the queue,
    /// returning -1.
    /// </summary>
    protected unsafe virtual int Core()
    {
        state = Running;
        // Decoded PDU bytes are capped at 176; hex beyond that is ignored.
        byte* pdubuf = stackalloc byte[176];
        Sms.PDU* pdu = stackalloc Sms.PDU [1];
        bool wt = false;
        for (;;) {
            if (!ReferenceEquals(thread, Thread.CurrentThread)) {
                // Without fastShut the loop keeps going with wt set, so commands already queued
                // still run.
                if (fastShut) return -1;
                wt = true;
            } else {
                if (Exec("AT+CMGL=4")!=AtResult.Ok) return 10000;
                // Response items alternate header line and PDU line, hence the extra i++ inside
                // the loop header's step.
                for (int i=0; i<size; i++) {
                    ParseFrom(items[i++]);
                    // A header such as "+CMGL: 3,1,,25" yields index n=3 and status s=1; a
                    // non-+CMGL header aborts with a 10000 ms retry.
                    ParseTo(':');
                    if (part!="+CMGL") return 10000;
                    ParseTo(',');
                    int n;
                    Int32.TryParse(part, out n);
                    ParseTo(',');
                    int s;
                    Int32.TryParse(part, out s);
                    if (s<=1) {
                        line = items[i];
                        // Converts hex pairs to bytes: "0791" becomes 0x07, 0x91. It stops at the
                        // line end, at the 176-byte limit, at a character below '0', or at an odd
                        // trailing digit.
                        for (int a=0, p=0x00;;) {
                            if (a>=line.Length || p>=176) break;
                            char c = line[a++];
                            if (c<'0' || a>=line.Length) break;
                            byte v;
                            if (c<='9') v = (byte)(c-'0');
                            else {
                                // Clearing bit 5 upper-cases 'a'..'f' so one range check covers
                                // both cases.
                                c=(char)(c&0xFFDF);
                                // Non-hex characters are skipped, together with whatever was read
                                // in that step.
                                if (c<'A' || c>'F') continue;
                                v = (byte)(c-'A'+10);
                            }
                            c = line[a++];
                            v <<= 4;
                            if (c<'0') break;
                            if (c<='9') v |= (byte)(c-'0');
                            else {
                                c=(char)(c&0xFFDF);
                                if (c<'A' || c>'F') continue;
                                v |= (byte)(c-'A'+10);
                            }
                            pdubuf[p++] = v;
                        }
                        Sms.PDU.parse(pdu,pdubuf);
                        OnNewSms(n,s,pdu);
                    }
                }
            }
            // Waits up to ReadSleep ms for a command; while draining (wt) it does not wait.
            Triplet<string, EventHandler,EventArgs> cmd = commands.Pop(wt?0:ReadSleep);
            int chain = 0;
            for (;;) {
                if (fastShut && !ReferenceEquals(thread, Thread.CurrentThread)) return -1;
                // Empty text skips Exec, but OnCmdDone still runs the handler.
                if (!STR.IsEmptyOrNull(cmd.a)) Exec(cmd.a);
                if (cmd.a!=null || cmd.b!=null) OnCmdDone(cmd.a,cmd.b,cmd.c);
                else if (wt) return -1;
                if (++chain>=MaxCmdChain) break;
                cmd = commands.Pop(0);
                // An empty pop ends this chain, and Core returns to polling messages.
                if (cmd.a==null && cmd.b==null) break;
            }
            // While draining, reaching the chain limit leaves the queue possibly non-empty, so the
            // outer loop repeats without polling.
            if (wt && chain<MaxCmdChain) break;
        }
        return -1;
    }

    /// <summary>
    /// Default retry delay of one minute; OnCmdDone ignores the value returned here.
    /// </summary>
    protected virtual int OnError(Exception ex)
    {
        return 60000;
    }
    /// <summary>
    /// Called for each decoded message with its storage index and status; the default does nothing.
    /// </summary>
    protected virtual unsafe void OnNewSms(int idx, int sta, Sms.PDU* pdu)
    {}
    /// <summary>
    /// Handler exceptions are passed to OnError and do not stop the worker.
    /// </summary>
    protected virtual void OnCmdDone(string cmd, EventHandler eh, EventArgs e)
    {
        if (eh!=null) try {
            eh(this,e);
        } catch (Exception ex) {
            OnError(ex);
        }
    }
}


public partial class GsmEncoding : System.Text.Encoding
{
    /// <summary>
    /// Shared instance.
    /// </summary>
    public static readonly GsmEncoding GSM7 = new GsmEncoding();
    /// <summary>
    /// Unknown is produced for undecodable bytes, Escape prefixes two-byte codes, and Fallback is
    /// the code Encode returns for unmappable characters.
    /// </summary>
    public static readonly char Unknown     = '\uFFFD';
    public static readonly byte Escape      = 0x1B;
    public static readonly byte Fallback    = 0x3F;

    /// <summary>
    /// Indexed by a 7-bit code to give the character for a single byte.
    /// </summary>
    public static readonly string BasicTable =
        "@£$¥èéùìòç\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\u00A0ÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
    /// <summary>
    /// Indexed by the byte after Escape; unassigned entries hold Unknown.
    /// </summary>
    public static readonly string EscapeTable =
        "\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD" +
        "\u000C" +
        "\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD" +
        "^" +
        "\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD" +
        "{}" +
        "\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD" +
        "\\" +
        "\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD" +
        "[~]" +
        "\uFFFD" +
        "\u007C" +
        "\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD" +
        "\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD" +
        "\u20AC" +
        "\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD" +
        "\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD\uFFFD";
    /// <summary>
    /// Indexed by a character code below 256; entries of 128 or more mean the character is written
    /// as Escape followed by the entry's low seven bits.
    /// </summary>
    public static readonly string EncoderTable =
        "\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u000A\u003F\u008A\u000D\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u0020\u0021\u0022\u0023\u0002\u0025\u0026\u0027\u0028\u0029\u002A\u002B\u002C\u002D\u002E\u002F\u0030\u0031\u0032\u0033\u0034\u0035\u0036\u0037\u0038\u0039\u003A\u003B\u003C\u003D\u003E\u003F"+
        "\u0000\u0041\u0042\u0043\u0044\u0045\u0046\u0047\u0048\u0049\u004A\u004B\u004C\u004D\u004E\u004F\u0050\u0051\u0052\u0053\u0054\u0055\u0056\u0057\u0058\u0059\u005A\u00BC\u00AF\u00BE\u0094\u0011\u003F\u0061\u0062\u0063\u0064\u0065\u0066\u0067\u0068\u0069\u006A\u006B\u006C\u006D\u006E\u006F\u0070\u0071\u0072\u0073\u0074\u0075\u0076\u0077\u0078\u0079\u007A\u00A8\u00C0\u00A9\u00BD\u003F"+
        "\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u0040\u003F\u0001\u0024\u0003\u003F\u005F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u0060"+
        "\u003F\u003F\u003F\u003F\u005B\u000E\u001C\u003F\u003F\u001F\u003F\u003F\u003F\u003F\u003F\u003F\u003F\u005D\u003F\u003F\u003F\u003F\u005C\u003F\u000B\u003F\u003F\u003F\u005E\u003F\u003F\u001E\u007F\u003F\u003F\u003F\u007B\u000F\u001D\u0009\u0004\u0005\u003F\u003F\u0007\u003F\u003F\u003F\u003F\u007D\u0008\u003F\u003F\u003F\u007C\u003F\u000C\u0006\u003F\u003F\u007E\u003F\u003F\u003F";
    /// <summary>
    /// Indexed by the character code minus 915, for codes 915 to 937.
    /// </summary>
    public static readonly string GreekTable = "\u0013\u0010\u003F\u003F\u003F\u0019\u003F\u003F\u0014\u003F\u003F\u001A\u003F\u0016\u003F\u003F\u0018\u003F\u003F\u0012\u003F\u0017\u0015";


    /// <summary>
    /// Returns true for characters that take two bytes: form feed, '[' through '^', '{' through
    /// '~', and code 8364. For example 'A' gives false and '{' gives true.
    /// </summary>
    public static bool IsEscaped(char c)
    {
             if (c>'~') return c==8364;
        else if (c>='{') return true;
        else if (c>'^') return false;
        else if (c>='[') return true;
        else if (c<'\f') return false;
        else if (c>'\f') return false;
        return true;
    }
    /// <summary>
    /// Codes below 256 come from BasicTable, larger (escaped) codes from EscapeTable; both use only
    /// the low seven bits as index.
    /// </summary>
    public static char Decode(short b)
    {
        return (b<256 ? BasicTable : EscapeTable)[b & 0x7F];
    }
    /// <summary>
    /// Codes 915 to 937 go through GreekTable; 7013 is 128 or more, so UnsafeBytes writes it as an
    /// escape pair.
    /// </summary>
    public static short Encode(char c)
    {
        if (c<256) return (short)EncoderTable[c];
        if (c<915) return Fallback;
        if (c<=937) return (short)GreekTable[c-915];
        if (c!=8364) return Fallback;
        return 7013;
    }

    /// <summary>
    /// Byte length is the character count plus one per escaped character: "a{" gives 3.
    /// </summary>
    public static unsafe int UnsafeCount(char* chars, int count)
    {
        for (char* e=chars+count;chars<e;) if (IsEscaped(*chars++)) count++;
        return count;
    }
    /// <summary>
    /// Character count is the byte count minus one per Escape followed by another byte: {0x1B, x,
    /// 0x41} gives 2, and a lone trailing Escape counts as one character.
    /// </summary>
    public static unsafe int UnsafeCount(byte* bytes, int count)
    {
        for (byte* e=bytes+count;bytes<e;) if (*bytes++==Escape && bytes<e) { bytes++; count--; }
        return count;
    }

    /// <summary>
    /// Writes with no bounds check; callers must first size the buffer with UnsafeCount. Returns
    /// the number of bytes written.
    /// </summary>
    public static unsafe int UnsafeBytes(char* chars, int count, byte* bytes)
    {
        char* ee = chars+count;
        byte* be = bytes;
        while (chars<ee) {
            short c = Encode (*chars++);
            if (c>=128) {
                *be++ = Escape;
                c &= 127;
            }
            *be++=(byte) c;
        }
        return (int) (be-bytes);
    }
    /// <summary>
    /// Bytes of 128 or more decode to Unknown; a trailing Escape with no following byte is looked
    /// up in BasicTable itself.
    /// </summary>
    public static unsafe int UnsafeChars(byte* bytes, int count, char* chars)
    {
        byte* be = bytes+count;
        char* ce = chars;
        while (bytes<be) {
            byte b = *bytes++;
            char c = Unknown;
            if (b<128) {
                string tbl = BasicTable;
                if (b==Escape && bytes<be) {
                    b = *bytes++;
                    tbl = EscapeTable;
                }
                c = tbl[b];
            }
            *ce++ = c;
        }
        return (int) (ce-chars);
    }


    /// <summary>
    /// At most two bytes per character (Escape plus code).
    /// </summary>
    public override int GetMaxByteCount(int charCount)
    {
        if (charCount<0) throw new ArgumentOutOfRangeException("charCount");
        return charCount*2;
    }

    /// <summary>
    /// The Count overloads validate their arguments, pin the data with fixed, and delegate to
    /// UnsafeCount.
    /// </summary>
    public static unsafe int Count(string s)
    {
        if (s==null) throw new ArgumentNullException("s");
        fixed (char* chars = s) return UnsafeCount(chars, s.Length);
    }
    public override int GetByteCount(string s)
    {
        return Count(s);
    }

    public static unsafe int Count(char* chars, int count)
    {
        if (chars==null) throw new ArgumentNullException("chars");
        if (count<0) throw new ArgumentOutOfRangeException("count");
        return UnsafeCount(chars,count);
    }
    public override unsafe int GetByteCount(char* chars, int count)
    {
        return Count(chars,count);
    }

    public static unsafe int Count(char[] chars, int index, int count)
    {
        if (chars==null) throw new ArgumentNullException("chars");
        if (index<0 || index>chars.Length) throw new ArgumentOutOfRangeException("index");
        if (count<0 || count>chars.Length-index) throw new ArgumentOutOfRangeException("count");
        fixed (char* c = chars) return UnsafeCount(c+index,count);
    }
    public override int GetByteCount(char[] chars, int index, int count)
    {
        return Count(chars,index,count);
    }
    public static unsafe int Count(char[] chars)
    {
        if (chars==null) throw new ArgumentNullException("chars");
        fixed (char* c = chars) return UnsafeCount(c,chars.Length);
    }
    public override int GetByteCount(char[] chars)
    {
        return Count(chars);
    }

    public static unsafe int Count(string s, int index, int count)
    {
        if (s==null) throw new ArgumentNullException("s");
        if (index<0 || index>s.Length) throw new ArgumentOutOfRangeException("index");
        if (count<0 || count>s.Length-index) throw new ArgumentOutOfRangeException("count");
        fixed (char* chars = s) return UnsafeCount(chars+index, count);
    }
    public int GetByteCount(string s, int index, int count)
    {
        return Count(s,index,count);
    }

    /// <summary>
    /// Fails with ArgumentException before writing anything if the encoded length would exceed
    /// byteCount.
    /// </summary>
    public static unsafe int Bytes(char* chars, int charCount, byte* bytes, int byteCount)
    {
        if (chars==null) throw new ArgumentNullException("chars");
        if (bytes==null) throw new ArgumentNullException("bytes");
        if (charCount<0) throw new ArgumentOutOfRangeException("charCount");
        if (UnsafeCount(chars,charCount)>byteCount) throw new ArgumentException ("bytes array too small", "bytes");
        return UnsafeBytes(chars, charCount, bytes);
    }
    public override unsafe int GetBytes(char* chars, int charCount, byte* bytes, int byteCount)
    {
        return Bytes(chars,charCount,bytes,byteCount);
    }

    /// <summary>
    /// The required length is measured from byteIndex, so the check covers the remaining space in
    /// bytes.
    /// </summary>
    public static unsafe int Bytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
    {
        if (chars==null) throw new ArgumentNullException("chars");
        if (bytes==null) throw new ArgumentNullException("bytes");
        if (charIndex<0 || charIndex>chars.Length) throw new ArgumentOutOfRangeException("charIndex");
        if (charCount<0 || charCount>chars.Length-charIndex) throw new ArgumentOutOfRangeException("charCount");
        if (byteIndex<0 || byteIndex>bytes.Length) throw new ArgumentOutOfRangeException("byteIndex");
        fixed (char* c = chars) {
            if (byteIndex+UnsafeCount(c+charIndex,charCount)>bytes.Length) throw new ArgumentException ("bytes array too small", "bytes");
            fixed (byte* b = bytes) return UnsafeBytes(c+charIndex, charCount, b+byteIndex);
        }
    }
    public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
    {
        return Bytes(chars,charIndex,charCount,bytes,byteIndex);
    }

    public static unsafe int Bytes(string s, int charIndex, int charCount, byte[] bytes, int byteIndex)
    {
        if (s==null) throw new ArgumentNullException("chars");
        if (bytes==null) throw new ArgumentNullException("bytes");
        if (charIndex<0 || charIndex>s.Length) throw new ArgumentOutOfRangeException("charIndex");
        if (charCount<0 || charCount>s.Length-charIndex) throw new ArgumentOutOfRangeException("charCount");
        if (byteIndex<0 || byteIndex>bytes.Length) throw new ArgumentOutOfRangeException("byteIndex");
        fixed (char* c = s) {
            if (byteIndex+UnsafeCount(c+charIndex,charCount)>bytes.Length) throw new ArgumentException ("bytes array too small", "bytes");
            fixed (byte* b = bytes) return UnsafeBytes(c+charIndex, charCount, b+byteIndex);
        }
    }
    public override int GetBytes(string s, int charIndex, int charCount, byte[] bytes, int byteIndex)
    {
        return Bytes(s,charIndex,charCount,bytes,byteIndex);
    }



    /// <summary>
    /// Each byte decodes to at most one character.
    /// </summary>
    public override int GetMaxCharCount(int byteCount)
    {
        if (byteCount<0) throw new ArgumentOutOfRangeException("byteCount");
        return byteCount;
    }

    public static unsafe int Count(byte* bytes, int count)
    {
        if (bytes==null) throw new ArgumentNullException("bytes");
        if (count<0) throw new ArgumentOutOfRangeException("count");
        return UnsafeCount(bytes,count);
    }
    public override unsafe int GetCharCount(byte* bytes, int count)
    {
        return Count(bytes,count);
    }

    public static unsafe int Count(byte[] bytes, int index, int count)
    {
        if (bytes==null) throw new ArgumentNullException("bytes");
        if (index<0 || index>bytes.Length) throw new ArgumentOutOfRangeException("index");
        if (count<0 || count>bytes.Length-index) throw new ArgumentOutOfRangeException("count");
        fixed (byte* b = bytes) return UnsafeCount(b+index,count);
    }
    public override int GetCharCount(byte[] bytes, int index, int count)
    {
        return Count(bytes,index,count);
    }
    public static unsafe int Count(byte[] bytes)
    {
        if (bytes==null) throw new ArgumentNullException("bytes");
        fixed (byte* b = bytes) return UnsafeCount(b, bytes.Length);
    }

    /// <summary>
    /// Sizes the output with Count before decoding, so a short chars buffer is rejected rather than
    /// overrun.
    /// </summary>
    public static unsafe int Chars(byte* bytes, int byteCount, char* chars, int charCount)
    {
        if (bytes==null) throw new ArgumentNullException("bytes");
        if (chars==null) throw new ArgumentNullException("chars");
        if (byteCount<0) throw new ArgumentOutOfRangeException("byteCount");
        if (Count(bytes,byteCount)>charCount) throw new ArgumentException ("chars array too small", "chars");
        return UnsafeChars(bytes, byteCount, chars);
    }
    public override unsafe int GetChars(byte* bytes, int byteCount, char* chars, int charCount)
    {
        return Chars(bytes,byteCount,chars,charCount);
    }

    /// <summary>
    /// Checks that charIndex plus the decoded length fits within chars before writing.
    /// </summary>
    public static unsafe int Chars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
    {
        if (bytes==null) throw new ArgumentNullException("bytes");
        if (chars==null) throw new ArgumentNullException("chars");
        if (byteIndex<0 || byteIndex>bytes.Length) throw new ArgumentOutOfRangeException("byteIndex");
        if (byteCount<0 || byteCount>bytes.Length-byteIndex) throw new ArgumentOutOfRangeException("byteCount");
        if (charIndex<0 || charIndex>chars.Length) throw new ArgumentOutOfRangeException("charIndex");
        fixed (byte* b = bytes) {
            if (charIndex+UnsafeCount(b+byteIndex,byteCount)>chars.Length) throw new ArgumentException ("chars array too small", "chars");
            fixed (char* c = chars) return UnsafeChars(b+byteIndex, byteCount, c+charIndex);
        }
    }
    public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
    {
        return Chars(bytes,byteIndex,byteCount,chars,charIndex);
    }


    /// <summary>
    /// Builds a string from the characters that Chars decodes from the whole array.
    /// </summary>
    public static string String(byte[] bytes)
    {
        return new string(Chars(bytes));
    }
    public static string String(byte[] bytes, int index, int count)
    {
        return new string(Chars(bytes,index,count));
    }

    public override string EncodingName { get { return "GSM-03.38"; } }
}

#pragma warning restore 1591

}
