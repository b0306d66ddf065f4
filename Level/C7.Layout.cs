/*
 * Converts a configuration between a binary image and in-memory lists of objects (io, timers,
 * monitors, devices, GPS objects, texts, phone book, actions). ReadExt reads a header table of
 * counts and offsets, then seeks to each offset and builds one node per device-table entry,
 * sorting it into a list by its object ID. Prepare does the reverse layout pass: it assigns every
 * object an offset and fills the same header fields, and DynamicSize runs it on demand. Write runs
 * the layout and serialisation under a lock and wraps the two resulting buffers with an
 * eight-character tag, a version word and length prefixes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Solvario;
using static Solvario.Notifying;

namespace Level
{
public partial class C7 : WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7
{
    /// <summary>
    /// Reads the layout that Prepare produces; the stream is expected to hold the whole image,
    /// since every section is reached by seeking to an absolute offset from the header.
    /// </summary>
    protected void ReadExt(Stream s)
    {
        // Header words come in count/offset pairs per section, then the end offset and the vip
        // count; this order must match what the writer emits.
        xtab.ntext = s.w();
        xtab.texts = s.w();
        xtab.ndev = s.w();
        xtab.devs = s.w();
        xtab.nact = s.w();
        xtab.acts = s.w();
        xtab.nphn = s.w();
        xtab.phns = s.w();
        xtab.xend = s.w();
        xtab.nvip = s.w();

        // Vip entries are 32-bit values, which is why Prepare reserves four bytes each after
        // 0x0114.
        for (int i = 0; i < xtab.nvip; i++) vips.Add(s.u());

        acts.Read(s, xtab.nact, xtab.acts);
        book.Read(s, xtab.nphn, xtab.phns);
        texts.Read(s, xtab.ntext, xtab.texts);

        // The device table is one 16-bit object offset per entry; all are read first so the loop
        // below can seek freely.
        s.Position = xtab.devs;
        ushort[] xdevs = new ushort[xtab.ndev];
        for (int i = 0; i < xdevs.Length; i++) xdevs[i] = s.w();

        // Offsets below 0x0114 lie inside the fixed header, so they mean "no names block"; 0 is
        // what Prepare stores when there is none. Names are fixed 9-byte fields for the non-basic
        // io entries only.
        if (!utype.IsStd() && (_out55names >= 0x0114 && _out55names < xtab.xend))
        {
            s.Position = _out55names;
            for (int i = io.BasicCount; i < io.Count; i++) io[i].Name = s.str(9);
        }

        // Runs after the names are assigned so each node sees its final name.
        foreach (InOut oi in io) oi.UpdateNode();
        if ((_ucmdoff >= 0x0114)) { s.Position = _ucmdoff; ucmd = s.str(); }

        // Used only to name the previous entry in the bad-ID message.
        Named mprev = null;
        foreach (ushort xoff in xdevs)
        {
            s.Position = xoff;
            Named node = null;
            // Every object body starts with a one-byte object ID that selects the class to create.
            var oid = (OID)s.b();
            switch (oid)
            {
                case OID.DEX: node = new IoExpander(); break;
                case OID.LOGIC: node = Logic.Create(s); break;
                case OID.TIMER: node = new Timer(); break;
                case OID.PTIMER: node = new Timer(Timer.MODE.Precise); break;
                case OID.SECTMR: node = new Timer(Timer.MODE.Big); break;
                case OID.RTS: node = new Schedule(); break;
                case OID.BLINKER: node = new Blinker(); break;
                case OID.TSWITCH: node = new TimeSwitch(); break;
                case OID.TSCHED: node = new ThermoSched(); break;
                case OID.SUN_RISE: node = new SunRise(); break;
                case OID.DPT: node = new GpsPoint(); break;
                case OID.GPSMON: node = new GpsMonitor(); break;
                case OID.XTR: node = new GpsTracer(); break;
                case OID.POLY: node = new GpsPoly(); break;
                // The system analog inputs object already exists, so it is read in place rather
                // than created.
                case OID.SYSAINS: node = ains; break;
                // Free analog inputs are extra data of the existing object, not a node, so nothing
                // is registered or listed.
                case OID.FREEAINS: ains.ReadFree(s); continue;
                case OID.NRFCARD: node = new NrfCard(); break;
                case OID.NRFSENSOR: node = new NrfSensor(); break;
                case OID.BLE_S4: node = new BleDoor(); break;
                case OID.BEACONS: node = new BleBeacons(); break;
                case OID.BLE_TEMP: node = new BleThermo(); break;
                case OID.BLE_FUEL: node = new BleFuel(); break;
                case OID.EYE_SENSOR: node = new EyeSensor(); break;
                case OID.BLE_MS: node = new BleMultiSense(); break;
                case OID.BLE_FILTER: node = new BleFilter(); break;
                case OID.IBTN: node = new IdButton(); break;
                case OID.MBUTTON: node = new IdButton.Multi(); break;
                case OID.THRM_B:
                case OID.THRM_S: node = new Thermo(); break;
                case OID.QAIN: node = new QuadAnalog(); break;
                case OID.BATMON: node = new BatteryMonitor(); break;
                case OID.FCM: node = new FlowMeter(); break;
                case OID.AINMON: node = new AinMon(); break;
                case OID.CNTMON: node = new CntMon(); break;
                case OID.COMPARE: node = new Comparator(); break;
                case OID.ASWITCH: node = new AnalogSwitch(); break;
                case OID.AFUNC: node = new AnalogFunc(); break;
                case OID.PIDREG: node = new PidRegul(); break;
                case OID.FILTER: node = new Filter(); break;
                case OID.CFGEXT:
                    // Skips one byte before the extension block; forceExt makes Prepare keep the
                    // extension entry even if its contents are default.
                    s.b(); ext.Read(this, s);
                    forceExt = true; continue;

                default:
                    // Includes the ID, its offset and the previous object's name to locate where
                    // the table went off track.
                    Throw.IO("Bad Object ID: {0:X2}@{1:X4} (Prev: {2})", (byte)oid, xoff, mprev?.Name ?? "[none]");
                    continue;
            }
            node.Read(s);
            // offs maps an object's image offset to the object, so other objects can resolve
            // references by offset.
            offs[node.off = xoff] = (Obj)node;
            // Sorts the node into the list whose order Prepare later writes back out.
            switch (oid)
            {
                case OID.DEX:
                case OID.LOGIC: io.Add((InOut)node); break;

                case OID.THRM_B:
                case OID.THRM_S:
                case OID.QAIN:
                case OID.IBTN:
                case OID.NRFCARD:
                case OID.BATMON:
                case OID.MBUTTON:
                case OID.NRFSENSOR:
                case OID.BLE_S4:
                case OID.BEACONS:
                case OID.BLE_TEMP:
                case OID.BLE_FUEL:
                case OID.EYE_SENSOR:
                case OID.BLE_MS:
                case OID.BLE_FILTER:
                    devs.Add((Device)node); break;

                case OID.AINMON:
                case OID.CNTMON:
                case OID.COMPARE:
                case OID.ASWITCH:
                case OID.AFUNC: mons.Add(node); break;

                case OID.RTS:
                case OID.TIMER:
                case OID.SECTMR:
                case OID.FCM:
                case OID.BLINKER:
                case OID.TSWITCH:
                case OID.TSCHED:
                case OID.PIDREG:
                case OID.FILTER:
                case OID.PTIMER:
                case OID.SUN_RISE: timers.Add(node); break;

                case OID.GPSMON:
                case OID.XTR:
                case OID.DPT:
                case OID.POLY: gps.Add((GpsObject)node); break;

                case OID.SYSAINS: node = ains; break;
                case OID.FREEAINS: ains.ReadFree(s); continue;
            }
            mprev = node;
        }

        // The dynamic region starts at 0x100, so its size is the end offset minus 0x100; the
        // freshly read layout is known to be current.
        ains.global.Reset();
        _dynaSize = (ushort)(xtab.xend - 0x100);
        MarkSizeDirty(false);
    }

    /// <summary>
    /// Recomputes the layout only when marked dirty, clearing the write context afterwards even if
    /// Prepare throws.
    /// </summary>
    [XmlNo, Browsable(false)]
    public ushort DynamicSize
    {
        get {
            if (_dirtySize) lock (this) try { Prepare(new WriteContext(this)); } finally { wrctx = null; }
            return _dynaSize; 
        }
    }
    public event EventHandler DynamicSizeChange;
    /// <summary>
    /// Raises DynamicSizeChange only on a clean-to-dirty transition; during a mass update the state
    /// is stored for later instead of raising the event.
    /// </summary>
    internal void MarkSizeDirty(bool dirty = true)
    {
        if (_dirtySize == dirty) return;
        _dirtySize = dirty;
        if (_updating) { _dirtySizeWhenUpdating = dirty; return; }
        if (dirty) DynamicSizeChange.SafeInvoke(this, EventArgs.Empty);
    }
    /// <summary>
    /// File layout: tag, version word 12, then each buffer preceded by its 32-bit length.
    /// </summary>
    public void Write(string path)
    {
        var b = new MemoryStream(); var x = new MemoryStream();
        Write(b, x);
        using (var s = new FileStream(path, FileMode.Create, FileAccess.Write))
        {
            s.str("GC072-12", 8).w(12);
            s.u((uint)b.Length); s.Write(b.ToArray(), 0, (int)b.Length);
            s.u((uint)x.Length); s.Write(x.ToArray(), 0, (int)x.Length);
        }
    }
    /// <summary>
    /// Same framing as the file overload, written to a caller-supplied stream.
    /// </summary>
    public void Write(Stream s)
    {
        var b = new MemoryStream(); var x = new MemoryStream();
        Write(b, x);
        s.str("GC072-12", 8).w(12);
        s.u((uint)b.Length); s.Write(b.ToArray(), 0, (int)b.Length);
        s.u((uint)x.Length); s.Write(x.ToArray(), 0, (int)x.Length);
    }

    void Write(Stream b, Stream x)
    {
        // The lock keeps concurrent writers from sharing wrctx; it is reset in every case.
        lock (this) try { _write(b, x); } finally { wrctx = null; }
    }

    /// <summary>
    /// Assigns offsets to every section and object and fills xtab, returning the objects in
    /// device-table order.
    /// </summary>
    System.Collections.Generic.List<Obj> Prepare(WriteContext wrctx)
    {
        this.wrctx = wrctx;
        offs.Clear();
        ains.global.Reset();
        var objs = new System.Collections.Generic.List<Obj>();

        int off;
        // Hardware io and the system analog inputs inside devs are skipped here; ains gets a fixed
        // slot after timers.
        foreach (var o in io) if (!(o is HwInOut)) objs.Add((Obj)o);
        foreach (var o in timers) objs.Add((Obj)o);
        objs.Add((Obj)ains);
        foreach (var o in gps) objs.Add((Obj)o);
        foreach (var o in devs) if (o != devs.SysAins) objs.Add((Obj)o);
        foreach (var o in mons) objs.Add((Obj)o);

        xtab.nvip = (ushort)vips.Count;
        // E.g. two vips: 0x0114 + 8 = 0x011C.
        off = 0x0114 + (xtab.nvip << 2);

        _out55names = 0;
        // Three extended names add 27 bytes, moving 0x011C to 0x0137.
        if (io.HasExtended) { _out55names = (ushort)off; off += io.ExtendedCount * 9; }

        texts.Prepare(ref off);
        // Rounds an odd offset up to even, e.g. 0x0137 to 0x0138, so the 16-bit offset table is
        // word aligned.
        off += off & 1;
        xtab.texts = (ushort)off;
        off += (xtab.ntext = (ushort)texts.Count) << 1;
        book.Prepare(ref off);
        off += off & 1;
        xtab.phns = (ushort)off;
        off += (xtab.nphn = (ushort)book.Count) << 1;
        acts.Prepare(ref off);
        off += off & 1;
        xtab.acts = (ushort)off;
        off += (xtab.nact = (ushort)acts.Count) << 1;

        foreach (var o in objs)
        {
            // Each object's Prepare advances off by its own size; the free analog inputs block
            // follows the system object directly.
            o.off = off;
            o.Prepare(ref off);
            offs[o.off] = o;
            if (o == devs.SysAins && devs.SysAins.FreeCount > 0) devs.SysAins.PrepareFree(ref off);
        }

        off += off & 1;
        xtab.devs = (ushort)off;
        off += (xtab.ndev = (ushort)objs.Count) << 1;
        // One extra table entry each for the free analog inputs and the extension block, matching
        // the entries ReadExt handles with continue.
        if (devs.SysAins.FreeCount > 0) { off += 2; xtab.ndev++; }
        // Zero means no NRF sensor was recorded during this pass.
        ext.nrfSensor = (ushort)(wrctx.fstNrfSensor == null ? 0 : wrctx.fstNrfSensor.off);
        bool hasx = forceExt || !ext.IsDefault(this);
        if (hasx) { off += 2; xtab.ndev++; }

        _ucmdoff = 0;
        // One extra byte for the string terminator.
        if (!ucmd.IsEmptyOrNull()) { _ucmdoff = (ushort)off; off += ucmd.Length + 1; }

        wrctx.extoff = 0;
        // Rounds up to a multiple of four, e.g. 0x013A becomes 0x013C.
        if (hasx) { off = (off + 3) & ~3; wrctx.extoff = (ushort)off; off += CFGEXT.SIZE; }

        xtab.xend = (ushort)(off);
        _dynaSize = (ushort)(off - 0x100);
        MarkSizeDirty(false);
        // Another Prepare replacing wrctx mid-run would leave offsets inconsistent, so this is
        // reported as an error.
        if (this.wrctx != wrctx) throw new InvalidOperationException("Parallel execution detected");
        return objs;
    }
}
}
