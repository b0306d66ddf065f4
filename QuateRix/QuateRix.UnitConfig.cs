/*
 * Handles one unit's configuration transfers and a few direct device actions. It writes and reads
 * the main configuration, writes and reads the display configuration, writes and reads the
 * internal configuration, sets groups, outputs and counters, and runs two accelerometer
 * calibrations. Every handler reports through ctrl.update (200 while busy, 1000 plus a percentage
 * during chunked transfers, -3 on failure), logs to DLOG and posts user messages to EVTBAR. Write
 * handlers take their input from fields they copy and clear under a lock, and they end with
 * WriteFinished on the matching bar. Read handlers pass their result, or null on failure, to the
 * bar's ReadFinished, carried in the reply's tag. The calibration handlers share the _cal3d
 * counters and two wait handles: they bump _cal3d_ok or _cal3d_err, then signal _cal3d_gw.
 */
using System;
using System.IO;
using System.Threading;
using Solvario;
using Level;

public partial class QuateRix : FireForm, ILangAware, System.Windows.Forms.IMessageFilter
{
    internal partial class Unit : OnlineReceiver
    {
        /// <summary>
        /// Writes the pending main configuration. It first checks the file against the device's
        /// type, memory size and firmware. It then sends CfgOpen, a chain of write steps and a
        /// close step, each built by CreateNext from the previous one. It stops at the first reply
        /// that is missing or not Good.
        /// </summary>
        internal void cfgw(object sender, EventArgs e)
        {
            bool asNew, small, likeInit;
            C7.FwVersion minFw;
            int token;
            CfgFile file;
            // Copies the pending request and clears cfgFile and cfgHandler in one locked step, so
            // each queued write is taken by exactly one run.
            lock (cfgLock) {
                asNew = asnew;
                small = wrsmall;
                minFw = cfgMinFw;
                token = cfgToken;
                file = cfgFile;
                likeInit = cfgLikeInit;
                cfgFile = null;
                cfgHandler = null;
            }
            ctrl.update(200, "cfg");
            Versions version = ver;
            // With likeInit the version is always queried fresh. Otherwise the cached ver is used,
            // and getver runs only when nothing is cached, with active raised around the call.
            if (likeInit) {
                version = base.Send(SERVICE.version)?.Payload as Versions;
            } else if (version == null) {
                active = true;
                getver(sender, e);
                active = false;
                version = ver;
            }

            // Without a version nothing is sent. The user message is suppressed once an earlier
            // write on C7BAR has set writeOk.
            if (version == null) {
                if (!QuateRix.C7BAR.writeOk) {
                    QuateRix.EVTBAR.push(-1, Solvario.Lang.cz ? "{0:D8}: Nepodařilo se získat verzi rozhraní" : "{0:D8}: Could not query interface version from", base.DeviceId);
                }
            } else if (!file.AcceptedBy(version)) {
                QuateRix.EVTBAR.push(-1, Solvario.Lang.cz ? "{0:D8}: Konfigurace neodpovídá typu zařízení" : "{0:D8}: Configuration is not for this device", base.DeviceId);
                // A PTID of 192 or more is logged in hex; lower values are logged in decimal.
                QuateRix.DLOG.Print(this, -1, (byte)version.ptid >= 192 ? "{0:D8}: Config not for this device (CFG: {1}, PTID: {2:X2})" : "{0:D8}: Config not for this device (CFG: {1}, PTID: {2:D2})", base.DeviceId, QuateRix.C7BAR.it.UnitType, version.ptid);
                ctrl.update(-3, "cfg: ver");
            } else if (!file.AcceptedSize(version)) {
                QuateRix.EVTBAR.push(-1, Solvario.Lang.cz ? "{0:D8}: Konfigurace je větší než paměť zařízení" : "{0:D8}: Configuration is bigger than memory of the device", base.DeviceId);
                QuateRix.DLOG.Print(this, -1, (byte)version.ptid >= 192 ? "{0:D8}: Config not for this device (SZ: {1}, PTID: {2:X2})" : "{0:D8}: Config not for this device (SZ: {1}, PTID: {2:D2})", base.DeviceId, file.ExtSize, version.ptid);
                ctrl.update(-3, "cfg: size");
            } else if (minFw.ver > version.fwmajor * 100 + version.fwminor
                && (version.fwmajor != 5 || version.fwminor != 23 || !minFw.allow523)) {
                QuateRix.EVTBAR.push(-1, Solvario.Lang.cz ? "{0:D8}: Konfigurace vyžaduje novější firmware (min. {1}.{2:D2})" : "{0:D8}: Configuration needs newer firmware (min. {1}.{2:D2})", base.DeviceId, minFw.major, minFw.minor);
                QuateRix.DLOG.Print(this, -1, "{0:D8}: Config not for this firmware (CFG needs {1}.{2:D2}, FW is {3})", base.DeviceId, minFw.major, minFw.minor, version.FirmVerStr());
                ctrl.update(-3, "cfg: firm");
            } else {
                // The loop advances only on good replies and ends after the reply to the close
                // step.
                CfgTx tx = new CfgOpen(file);
                bool showProgress = QuateRix.UNITS.open == 1;
                bool failed = false;
                while (true) {
                    Packet reply;
                    CfgClose close = tx as CfgClose;
                    if (close == null) {
                        // In small mode every non-close step is cut to 48 bytes. Non-close steps
                        // pass 30 as the third Send argument; the close step passes 60.
                        if (small) {
                            tx.Length = 48;
                        }
                        reply = base.Send(tx, DefaultTimeout, 30);
                    } else {
                        // The asnew flag is applied only to the close step, where it goes out with
                        // the final commit.
                        if (asNew) {
                            close.asnew = true;
                        }
                        reply = base.Send(tx, DefaultTimeout, 60);
                    }
                    // A null reply is logged with code -1. The failing step is named from its
                    // packet type. Raising binCritical and cfgInhibit marks the unit after a
                    // broken write.
                    if (reply == null || !reply.Good) {
                        int code = reply == null ? -1 : (int)reply.ConfCode;
                        QuateRix.DLOG.Print(this, -1, "{0:D8}: Config {1} Error (conf: {2})", base.DeviceId, tx is CfgWrite ? "Write" : tx is CfgOpen ? "Open" : "Close", code);
                        ctrl.update(-3, "cfg");
                        QuateRix.EVTBAR.push(-1, Solvario.Lang.cz ? "Chyba zápisu konfigurace do {0:D8} (kód {1})" : "Configuration not written to {0:D8} (code {1})", base.DeviceId, code);
                        binCritical = true;
                        cfgInhibit = true;
                        failed = true;
                        break;
                    }
                    CfgWriteExtended chunk = tx as CfgWriteExtended;
                    // Extended write chunks report 1000 + Offset*100/ExtSize; for example, offset
                    // 4096 of a 16384-byte file gives 1025. All other steps report 200.
                    ctrl.update((int)(chunk == null ? 200u : 1000u + chunk.Offset * 100u / file.ExtSize), "cfg");
                    // The percentage under token is fed only while exactly one unit is open. Once
                    // that changes, -1 is sent once and the bar is not updated again during this
                    // write.
                    if (showProgress && chunk != null) {
                        if (QuateRix.UNITS.open == 1) {
                            QuateRix.EVTBAR.Update(token, (int)(chunk.Offset * 100u / file.ExtSize));
                        } else {
                            showProgress = false;
                            QuateRix.EVTBAR.Update(token, -1);
                        }
                    }
                    // Each good reply pushes C7BAR.enableWrite 60 further out, so it fires only if
                    // the transfer stops making progress.
                    Scheduler.It.Reschedule(60d, QuateRix.C7BAR.enableWrite, QuateRix.C7BAR);
                    if (tx is CfgClose) {
                        break;
                    }
                    tx = tx.CreateNext();
                }
                if (!failed) {
                    updText1 = true;
                    QuateRix.C7BAR.writeOk = true;
                    QuateRix.DLOG.Print(this, 1, "{0:D8}: Config Written", base.DeviceId);
                    QuateRix.EVTBAR.push(1, Solvario.Lang.cz ? "{0:D8}: Konfigurace zapsána" : "{0:D8}: Configuration written", base.DeviceId);
                }
            }
            // Reached on every path, including version, size and firmware refusals and failed
            // steps, so C7BAR is always told the write ended.
            QuateRix.C7BAR.WriteFinished();
        }

        /// <summary>
        /// Reads the main configuration in two phases. Regular CfgRead chunks run until a short
        /// chunk arrives. Extended CfgReadEx chunks then run up to a size found in the first
        /// extended chunk. Both streams reach C7BAR.ReadFinished in the tag of the last reply.
        /// </summary>
        internal void cfgr(object sender, EventArgs e)
        {
            ctrl.update(200, "cfg");
            LevelSecurity security = ((ILevelSecurityProvider)mylink).GetLevelSecurity(base.DeviceId);
            // The chunk is 256 bytes when rdsmall is set, 512 for the Stream or GB060 protocol,
            // and 1024 otherwise.
            ushort chunk = (ushort)(rdsmall ? 256 : security.Protocol == PROTOCOL.Stream || security.Protocol == PROTOCOL.GB060 ? 512 : 1024);
            MemoryStream config = new MemoryStream();
            ushort offset = 0;
            CfgRead read;
            // A chunk shorter than requested ends the regular phase. For example, 2500 bytes read
            // in 1024-byte chunks arrive as 1024, 1024 and 452.
            do {
                Packet reply = base.Send(new CfgRead { offset = offset, length = chunk }, DefaultTimeout, 15);
                read = PacketUtils.GetPayload(reply) as CfgRead;
                // Any missing or wrong payload aborts the whole read, and ReadFinished gets a null
                // packet.
                if (read == null) {
                    QuateRix.DLOG.Print(this, -1, "{0:D8}: Config Read Error (conf: {1}, at: {2:X4})", base.DeviceId, reply == null ? -1 : (int)reply.ConfCode, offset);
                    ctrl.update(-3, "cfg");
                    QuateRix.EVTBAR.push(-1, Solvario.Lang.cz ? "Chyba čtení konfigurace z {0:D8}" : "Configuration not read from {0:D8}", base.DeviceId);
                    QuateRix.C7BAR.Invoke(new Packet.Event(QuateRix.C7BAR.ReadFinished), this, null);
                    return;
                }
                ctrl.update(200, "cfg");
                config.Write(read.data, 0, (int)read.length);
                offset += chunk;
                Scheduler.It.Reschedule(60d, QuateRix.C7BAR.enableRead, QuateRix.C7BAR);
            } while (read.length == chunk);

            MemoryStream extra = new MemoryStream();
            offset = 0;
            // 32768 serves only as a placeholder until the first extended chunk supplies the real
            // total.
            uint total = 32768u;
            Packet last;
            do {
                last = base.Send(new CfgReadEx { offset = offset, length = chunk }, DefaultTimeout, 15);
                CfgRead part = PacketUtils.GetPayload(last) as CfgRead;
                if (part == null) {
                    QuateRix.DLOG.Print(this, -1, "{0:D8}: Config Read Error (conf: {1}, at: {2:X4})", base.DeviceId, last == null ? -1 : (int)last.ConfCode, offset);
                    ctrl.update(-3, "cfg");
                    QuateRix.C7BAR.Invoke(new Packet.Event(QuateRix.C7BAR.ReadFinished), this, null);
                    return;
                }
                // The first chunk reports 200. Later chunks report 1000 + offset*100/total; for
                // example, offset 2048 of 8192 gives 1025.
                ctrl.update((int)(offset == 0 ? 200u : 1000u + (uint)(offset * 100) / total), "cfg");
                if (offset == 0) {
                    // The total is the word at byte 16 of the first extended chunk minus 256; for
                    // example, 8448 gives 8192.
                    total = ARR.getw(part.data, 16) - 256u;
                }
                extra.Write(part.data, 0, (int)part.length);
                offset += chunk;
                Scheduler.It.Reschedule(30d, QuateRix.C7BAR.enableRead, QuateRix.C7BAR);
                // A short chunk ends the extended phase, whatever total says.
                if (chunk != part.length) {
                    break;
                }
                // The last request is trimmed so reading stops at total. With total 2500 and
                // 1024-byte chunks, the reads are 1024, 1024, then 452. The offset then equals
                // total, the chunk becomes 0 and the loop exits.
                if (offset + chunk > total) {
                    chunk = (ushort)(total - offset);
                }
            } while (chunk > 0);
            // The pair holds the regular area first and the extended area second. Both streams are
            // rewound so the receiver reads from the start.
            last.tag = new Pair<Stream, Stream>(config, extra);
            config.Position = 0;
            extra.Position = 0;
            QuateRix.DLOG.Print(this, 1, "{0:D8}: Config Read Succesful", base.DeviceId);
            QuateRix.C7BAR.Invoke(new EventHandler<Packet>(QuateRix.C7BAR.ReadFinished), this, last);
        }

        /// <summary>
        /// Writes the pending display configuration as XfOpen, XfWrite chunks and XfClose,
        /// following the same step chain as cfgw but without version checks. The result goes to
        /// D7BAR.
        /// </summary>
        internal void xfw(object sender, EventArgs e)
        {
            XtraFile file;
            int token;
            // Takes the pending display file and clears it under dispLock, so each request is
            // written once.
            lock (dispLock) {
                token = dispToken;
                file = dispFile;
                dispFile = null;
            }
            ctrl.update(200, "disp");
            bool showProgress = QuateRix.UNITS.open == 1;
            XtraTx tx = new XfOpen(file);
            bool failed = false;
            while (true) {
                Packet reply = base.Send(tx, DefaultTimeout, 30);
                XfWrite write = tx as XfWrite;
                if (reply == null || !reply.Good) {
                    QuateRix.DLOG.Print(this, -1, "{0:D8}: Disp. Config {1} Error (conf: {2})", base.DeviceId, write != null ? "Write" : tx is XfOpen ? "Open" : "Close", reply == null ? -1 : (int)reply.ConfCode);
                    ctrl.update(-3, "disp");
                    QuateRix.EVTBAR.push(-1, Solvario.Lang.cz ? "Chyba zápisu konfigurace zobrazení do {0:D8}" : "Display configuration not written to {0:D8}", base.DeviceId);
                    failed = true;
                    break;
                }
                // The close reply exits before the progress and reschedule steps, so a successful
                // run's final progress code is the 1100 below.
                if (tx is XfClose) {
                    break;
                }
                // Write chunks report 1000 + Offset*100/Size; for example, offset 512 of 2048
                // gives 1025.
                ctrl.update((int)(write == null ? 200u : 1000u + write.Offset * 100u / file.Size), "disp");
                if (showProgress && write != null) {
                    if (QuateRix.UNITS.open == 1) {
                        QuateRix.EVTBAR.Update(token, (int)(write.Offset * 100u / file.Size));
                    } else {
                        showProgress = false;
                        QuateRix.EVTBAR.Update(token, -1);
                    }
                }
                Scheduler.It.Reschedule(60d, QuateRix.D7BAR.enableWrite, QuateRix.D7BAR);
                tx = tx.CreateNext();
            }
            // On success, afterWrite and a UTC writeTime record when the display configuration was
            // changed.
            if (!failed) {
                ctrl.update(1100, "disp");
                QuateRix.D7BAR.writeOk = true;
                QuateRix.DLOG.Print(this, 1, "{0:D8}: Disp. Config Written", base.DeviceId);
                QuateRix.EVTBAR.push(1, Solvario.Lang.cz ? "Konfigurace zobrazení zapsána do {0:D8}" : "Display Configuration written to {0:D8}", base.DeviceId);
                afterWrite = true;
                writeTime = DateTime.UtcNow;
            }
            // Called on both success and failure, so D7BAR always learns the write ended.
            QuateRix.D7BAR.WriteFinished();
        }

        /// <summary>
        /// Reads the display configuration in chunks until a reply is shorter than the request. The
        /// collected stream goes to D7BAR.ReadFinished as the tag of the last reply.
        /// </summary>
        internal void xfr(object sender, EventArgs e)
        {
            ctrl.update(200, "disp");
            MemoryStream data = new MemoryStream();
            LevelSecurity security = ((ILevelSecurityProvider)mylink).GetLevelSecurity(base.DeviceId);
            // Unlike cfgr, there is no small mode here: 512 bytes for Stream or GB060, else 1024.
            ushort chunk = (ushort)(security.Protocol == PROTOCOL.Stream || security.Protocol == PROTOCOL.GB060 ? 512 : 1024);
            ushort offset = 0;
            Packet reply;
            XfRead read;
            do {
                reply = base.Send(new XfRead(offset, chunk), DefaultTimeout, 15);
                read = PacketUtils.GetPayload(reply) as XfRead;
                if (read == null) {
                    // A PacketCode.False reply means the device holds no display configuration.
                    // This is logged and shown at level 1 rather than as an error, yet the handler
                    // still reports -3 and passes null.
                    bool empty = reply != null && reply.ConfCode == PacketCode.False;
                    if (empty) {
                        QuateRix.DLOG.Print(this, 1, "{0:D8}: Disp. Config Empty", base.DeviceId);
                    } else {
                        QuateRix.DLOG.Print(this, -1, "{0:D8}: Disp. Config Read Error (conf: {1}, at: {2:X4})", base.DeviceId, reply == null ? -1 : (int)reply.ConfCode, offset);
                    }
                    QuateRix.EVTBAR.push(empty ? 1 : -1, Solvario.Lang.cz
                        ? empty ? "{0:D8} neobsahuje konfiguraci zobrazení" : "Chyba čtení konfigurace zobrazení z {0:D8}"
                        : empty ? "{0:D8} does not contain display configuration" : "Display configuration not read from {0:D8}", base.DeviceId);
                    ctrl.update(-3, "disp");
                    QuateRix.D7BAR.Invoke(new Packet.Event(QuateRix.D7BAR.ReadFinished), this, null);
                    return;
                }
                ctrl.update(200, "disp");
                // read.sz, not the requested length, decides how many bytes are kept and whether
                // another chunk follows.
                data.Write(read.data, 0, (int)read.sz);
                offset += chunk;
                Scheduler.It.Reschedule(60d, QuateRix.D7BAR.enableRead, QuateRix.D7BAR);
            } while (read.sz == chunk);
            reply.tag = data;
            data.Position = 0;
            QuateRix.DLOG.Print(this, 1, "{0:D8}: Disp. Config Read Succesful", base.DeviceId);
            QuateRix.D7BAR.Invoke(new Packet.Event(QuateRix.D7BAR.ReadFinished), this, reply);
        }

        /// <summary>
        /// Sends the prepared icfgWrite packet once. Only a good reply sets ICBAR.writeOk, and
        /// WriteFinished runs either way.
        /// </summary>
        internal void icfgw(object sender, EventArgs e)
        {
            ctrl.update(200, "icfg");
            Packet reply = base.Send(icfgWrite, DefaultTimeout, 10);
            if (reply == null || !reply.Good) {
                QuateRix.DLOG.Print(this, -1, "{0:D8}: Int. Config Write Error (conf: {1})", base.DeviceId, reply == null ? -1 : (int)reply.ConfCode);
                ctrl.update(-3, "icfg");
                QuateRix.EVTBAR.push(-1, Solvario.Lang.cz ? "Chyba zápisu interní konfigurace do {0:D8}" : "Internal configuration not written to {0:D8}", base.DeviceId);
            } else {
                QuateRix.EVTBAR.push(1, Solvario.Lang.cz ? "Interní konfigurace zapsána do {0:D8}" : "Internal Configuration written to {0:D8}", base.DeviceId);
                QuateRix.DLOG.Print(this, 1, "{0:D8}: Int. Config Written", base.DeviceId);
                QuateRix.ICBAR.writeOk = true;
            }
            QuateRix.ICBAR.WriteFinished();
        }

        /// <summary>
        /// Requests the internal configuration with a single GetFile. The reply counts only if it
        /// is Good and its payload is a GetFile.
        /// </summary>
        internal void icfgr(object sender, EventArgs e)
        {
            ctrl.update(200, "icfg");
            Packet reply = base.Send(new GetFile(uint.MaxValue, 0u, 256u), DefaultTimeout, 10);
            if (reply == null || !reply.Good || !(reply.Payload is GetFile)) {
                // PacketCode.False means no internal configuration exists. That case is logged at
                // -2 and its reply is passed to ReadFinished, so the receiver can tell "empty"
                // (packet) from "error" (null).
                bool empty = reply != null && reply.ConfCode == PacketCode.False;
                QuateRix.DLOG.Print(this, empty ? -2 : -1, "{0:D8}: Int. Config Read Error (conf: {1})", base.DeviceId, reply == null ? -1 : (int)reply.ConfCode);
                ctrl.update(-3, empty ? "icfg: none" : "icfg: err");
                QuateRix.EVTBAR.push(empty ? 1 : -1, Solvario.Lang.cz
                    ? empty ? "{0:D8} neobsahuje interní konfiguraci" : "Chyba čtení interní konfigurace z {0:D8}"
                    : empty ? "{0:D8} does not contain internal configuration" : "Internal configuration not read from {0:D8}", base.DeviceId);
                QuateRix.ICBAR.Invoke(new Packet.Event(QuateRix.ICBAR.ReadFinished), this, empty ? reply : null);
                return;
            }
            QuateRix.DLOG.Print(this, 1, "{0:D8}: Int. Config Read Succesful", base.DeviceId);
            QuateRix.ICBAR.Invoke(new Packet.Event(QuateRix.ICBAR.ReadFinished), this, reply);
        }

        /// <summary>
        /// Sends setGrpIdx and setGrpVal. Only failure changes the reported state; success leaves
        /// it at 200.
        /// </summary>
        internal void setGrp(object sender, EventArgs e)
        {
            ctrl.update(200, "set grp");
            Packet reply = base.Send(new SetGroup(setGrpIdx, setGrpVal));
            if (reply == null || !reply.Good) {
                ctrl.update(-3, "set grp");
            }
        }

        /// <summary>
        /// Indices below 8 change one bit of the hardware output mask. Indices from 128 up go out
        /// as a text command. Indices 8 to 127 send nothing.
        /// </summary>
        internal void setOut(object sender, EventArgs e)
        {
            ctrl.update(200, "set out");
            int index = setOutIdx;
            bool value = setOutVal;
            if (index < 8) {
                IoState state = PacketUtils.GetPayload(base.Send(SERVICE.getIO)) as IoState;
                if (state == null) {
                    ctrl.update(-3, "set out");
                    return;
                }
                // Read-modify-write of the current mask keeps the other outputs unchanged. For
                // example, with hw 0x05 and index 3, setting gives 0x0D and clearing leaves 0x05.
                Packet reply = base.Send(new SetIo((byte)(value ? state.hw | 1 << index : state.hw & ~(1 << index))));
                if (reply == null || !reply.Good) {
                    ctrl.update(-3, "set out");
                    return;
                }
            } else if (index >= 128) {
                // The command number is the low seven bits plus one; for example, index 130 with
                // value true sends "^dex3 1".
                Packet reply = base.Send(STR.Invariant("^dex{0} {1}", (index & 127) + 1, value ? 1 : 0));
                if (reply == null || !reply.Good) {
                    ctrl.update(-3, "set out");
                }
            }
        }

        /// <summary>
        /// Sends setCntrIdx and setCntrVal. Only a failed reply is reported.
        /// </summary>
        internal void setCntr(object sender, EventArgs e)
        {
            ctrl.update(200, "set cntr");
            Packet reply = base.Send(new SetCounter(setCntrIdx, setCntrVal));
            if (reply == null || !reply.Good) {
                ctrl.update(-3, "set cntr");
            }
        }

        /// <summary>
        /// Fetches one 3D sensor sample. Status is re-queried when none is cached or the cached one
        /// has fw508 set. An fw508 status supplies m3d directly; otherwise CanState is queried and
        /// cached in can. On failure, the last reply's code is logged and m3d is default.
        /// </summary>
        private bool get3d(out Status.M3D m3d)
        {
            Packet reply = null;
            bool haveStatus = true;
            if (sta == null || sta.fw508) {
                Status status = PacketUtils.GetPayload(reply = base.Send(SERVICE.status)) as Status;
                if (status == null) {
                    haveStatus = false;
                } else {
                    sta = status;
                }
            }
            if (haveStatus) {
                if (sta.fw508) {
                    m3d = sta.m3d;
                    return true;
                }
                CanState state = PacketUtils.GetPayload(reply = base.Send(SERVICE.canState)) as CanState;
                if (state != null) {
                    can = state;
                    m3d = state.m3d;
                    return true;
                }
            }
            QuateRix.DLOG.Print(this, -1, "{0:D8}: 3D Sensor Data Read Error (conf: {1})", base.DeviceId, reply == null ? -1 : (int)reply.ConfCode);
            m3d = default(Status.M3D);
            return false;
        }

        /// <summary>
        /// Runs a two-position accelerometer calibration. After each stage it bumps _cal3d_ok,
        /// signals _cal3d_gw and waits on _cal3d_uw. It stops if _cal3d_err is non-zero. The
        /// resulting offsets and scale are written to the internal configuration and kept in
        /// _cal3d_ix7... in _cal3d_ic7.
        /// </summary>
        internal void calib3d(object sender, EventArgs e)
        {
            ctrl.update(200, "cal3d: icfg");
            Packet reply = base.Send(new GetFile(uint.MaxValue, 0u, 256u));
            // A PacketCode.False reply is accepted as "no internal configuration yet", and
            // calibration starts from a fresh IntCfg7.
            if (reply == null || reply.ConfCode != PacketCode.False && (!reply.Good || !(reply.Payload is GetFile))) {
                QuateRix.DLOG.Print(this, -1, "{0:D8}: Int. Config Read Error (conf: {1})", base.DeviceId, reply == null ? -1 : (int)reply.ConfCode);
                ctrl.update(-3, "icfg: err");
                _cal3d_err++;
                _cal3d_gw.Set();
                return;
            }
            IntCfg7 cfg = new IntCfg7();
            if (reply.ConfCode != PacketCode.False) {
                cfg.Packed = ((GetFile)reply.Payload).data;
                if (cfg.M3Mode == IntCfg7.M3M.LIS3DH) {
                    QuateRix.DLOG.Print(this, 0, "{0:D8}: Original calibration values: {1}, {2}, {3}; {4:F3}", base.DeviceId, cfg.M3Xc, cfg.M3Yc, cfg.M3Zc, cfg.M3Scale);
                }
                // Non-zero stored angles are cleared and written back before measuring. A 500 ms
                // pause follows that write.
                if (cfg.M3Roll != 0f || cfg.M3Pitch != 0f || cfg.M3Yaw != 0f) {
                    ctrl.update(200, "cal3d: zero");
                    cfg.M3Roll = 0f;
                    cfg.M3Pitch = 0f;
                    cfg.M3Yaw = 0f;
                    reply = base.Send(new IntCfgWrite(cfg));
                    if (reply == null || !reply.Good) {
                        QuateRix.DLOG.Print(this, -1, "{0:D8}: Int. Config Write Error (conf: {1})", base.DeviceId, reply == null ? -1 : (int)reply.ConfCode);
                        ctrl.update(-3, "calZ: err");
                        _cal3d_err++;
                        _cal3d_gw.Set();
                        return;
                    }
                    Thread.Sleep(500);
                }
            }
            // Checkpoint: this stage is reported done, then the handler waits for _cal3d_uw. Any
            // error counted by then ends the run quietly.
            _cal3d_ok++;
            _cal3d_gw.Set();
            _cal3d_uw.WaitOne();
            if (_cal3d_err > 0) {
                return;
            }

            ctrl.update(200, "cal3d: 1st");
            Status.M3D current = default(Status.M3D);
            Status.M3D previous = default(Status.M3D);
            // Both counters advance each pass, and a change of more than 1 on any axis resets
            // stable. The loop ends after three steady readings or 30 tries, whichever comes
            // first. For example, readings (0,0,64), (0,1,64), (0,1,63) end it on the third pass.
            for (int stable = 0, tries = 0; stable < 3 && tries < 30; stable++, tries++) {
                if (tries > 0) {
                    Thread.Sleep(100);
                }
                if (!get3d(out current)) {
                    ctrl.update(-3, "cal3d: err");
                    _cal3d_err++;
                    _cal3d_gw.Set();
                    return;
                }
                if (tries > 0) {
                    if (Math.Abs(current.mx - previous.mx) > 1 || Math.Abs(current.my - previous.my) > 1 || Math.Abs(current.mz - previous.mz) > 1) {
                        stable = 0;
                    }
                }
                previous = current;
            }
            // The first position needs |mx| and |my| of at most 20 and |mz| of at least 30. For
            // example, (5,-3,64) passes and (5,-3,10) fails.
            if (current.mx > 20 || current.mx < -20 || current.my > 20 || current.my < -20 || current.mz < 30 && current.mz > -30) {
                QuateRix.DLOG.Print(this, -1, "{0:D8}: First pass values: {1}, {2}, {3} are out of expected range", base.DeviceId, current.mx, current.my, current.mz);
                ctrl.update(-3, "cal3d: bad");
                _cal3d_err++;
                _cal3d_gw.Set();
                return;
            }
            QuateRix.DLOG.Print(this, 0, "{0:D8}: First pass values: {1}, {2}, {3}", base.DeviceId, current.mx, current.my, current.mz);
            _cal3d_ok++;
            _cal3d_gw.Set();
            _cal3d_uw.WaitOne();
            if (_cal3d_err > 0) {
                return;
            }

            Status.M3D first = current;
            ctrl.update(200, "cal3d: 2nd");
            int count = 0;
            // The count restarts on any reading whose mz has the same sign as the first pass or is
            // out of range. Past 10, any axis change over 1 drops it back to 10, so exit needs a
            // run of steady, turned-over readings. Unlike the first pass, there is no try limit
            // here.
            while (count <= 15) {
                if (!get3d(out current)) {
                    ctrl.update(-3, "cal3d: err");
                    _cal3d_err++;
                    _cal3d_gw.Set();
                    return;
                }
                if (Math.Sign(current.mz) == Math.Sign(first.mz) || current.mx > 20 || current.mx < -20 || current.my > 20 || current.my < -20 || current.mz < 30 && current.mz > -30) {
                    count = 0;
                }
                if (count > 10) {
                    if (Math.Abs(current.mx - previous.mx) > 1 || Math.Abs(current.my - previous.my) > 1 || Math.Abs(current.mz - previous.mz) > 1) {
                        count = 10;
                    }
                }
                count++;
                previous = current;
            }
            QuateRix.DLOG.Print(this, 0, "{0:D8}: Second pass values: {1}, {2}, {3}", base.DeviceId, current.mx, current.my, current.mz);

            cfg.M3Mode = IntCfg7.M3M.LIS3DH;
            // Each offset is reduced by the mean of the two readings, rounded down by the shift.
            // For example, mz 64 then -60 gives (4)>>1 = 2, while mx of -3 total gives -2.
            cfg.M3Xc -= (sbyte)(current.mx + first.mx >> 1);
            cfg.M3Yc -= (sbyte)(current.my + first.my >> 1);
            cfg.M3Zc -= (sbyte)(current.mz + first.mz >> 1);
            // A stored scale of zero is treated as 1 so the new scale is not zero.
            float scale = cfg.M3Scale;
            if (scale == 0f) {
                scale = 1f;
            }
            // The new scale is scale*100/(|mz1|+|mz2|); for example, 64 and 60 give 100/124 ≈
            // 0.806. Both magnitudes are at least 30, so the divisor is never zero.
            cfg.M3Scale = scale * 100f / (Math.Abs(current.mz) + Math.Abs(first.mz));
            QuateRix.DLOG.Print(this, 1, "{0:D8}: New calibration values: {1}, {2}, {3}; {4:F3}", base.DeviceId, cfg.M3Xc, cfg.M3Yc, cfg.M3Zc, cfg.M3Scale);

            ctrl.update(200, "cal3d: write");
            reply = base.Send(new IntCfgWrite(cfg));
            if (reply == null || !reply.Good) {
                QuateRix.DLOG.Print(this, -1, "{0:D8}: Int. Config Write Error (conf: {1})", base.DeviceId, reply == null ? -1 : (int)reply.ConfCode);
                ctrl.update(-3, "cal3d: err");
                _cal3d_err++;
                _cal3d_gw.Set();
                return;
            }
            // The written configuration is kept for whoever waits on _cal3d_gw.
            _cal3d_ic7 = cfg;
            _cal3d_ok++;
            _cal3d_gw.Set();
        }

        /// <summary>
        /// Measures the mounting tilt. It clears any stored angles, takes readings until three are
        /// steady or 30 tries pass, and computes roll and pitch from the final reading. These are
        /// written back with mode LIS3DH. Unlike calib3d, it signals _cal3d_gw only at the end or
        /// on failure and never waits on _cal3d_uw.
        /// </summary>
        internal void calibZ(object sender, EventArgs e)
        {
            ctrl.update(200, "calZ: icfg");
            Packet reply = base.Send(new GetFile(uint.MaxValue, 0u, 256u));
            if (reply == null || reply.ConfCode != PacketCode.False && (!reply.Good || !(reply.Payload is GetFile))) {
                QuateRix.DLOG.Print(this, -1, "{0:D8}: Int. Config Read Error (conf: {1})", base.DeviceId, reply == null ? -1 : (int)reply.ConfCode);
                ctrl.update(-3, "icfg: err");
                _cal3d_err++;
                _cal3d_gw.Set();
                return;
            }
            IntCfg7 cfg = new IntCfg7();
            if (reply.ConfCode != PacketCode.False) {
                cfg.Packed = ((GetFile)reply.Payload).data;
                if (cfg.M3Roll != 0f || cfg.M3Pitch != 0f || cfg.M3Yaw != 0f) {
                    QuateRix.DLOG.Print(this, 0, "{0:D8}: Original angles: {1:F0}°, {2:F0}°, {3:F0}°", base.DeviceId, cfg.M3Roll, cfg.M3Pitch, cfg.M3Yaw);
                    ctrl.update(200, "calZ: zero");
                    cfg.M3Roll = 0f;
                    cfg.M3Pitch = 0f;
                    cfg.M3Yaw = 0f;
                    reply = base.Send(new IntCfgWrite(cfg));
                    if (reply == null || !reply.Good) {
                        QuateRix.DLOG.Print(this, -1, "{0:D8}: Int. Config Write Error (conf: {1})", base.DeviceId, reply == null ? -1 : (int)reply.ConfCode);
                        ctrl.update(-3, "calZ: err");
                        _cal3d_err++;
                        _cal3d_gw.Set();
                        return;
                    }
                    Thread.Sleep(500);
                }
            }

            ctrl.update(200, "calZ: get");
            double roll = 0d;
            double pitch = 0d;
            Status.M3D current = default(Status.M3D);
            Status.M3D previous = default(Status.M3D);
            int stable = 0;
            int tries = 0;
            // Roll and pitch are recomputed every pass. The last pass's values are written even
            // when 30 tries run out without three steady readings.
            while (stable < 3 && tries < 30) {
                if (tries > 0) {
                    Thread.Sleep(100);
                }
                if (!get3d(out current)) {
                    ctrl.update(-3, "calZ: err");
                    _cal3d_err++;
                    _cal3d_gw.Set();
                    return;
                }
                if (tries > 0) {
                    if (Math.Abs(current.mx - previous.mx) > 1 || Math.Abs(current.my - previous.my) > 1 || Math.Abs(current.mz - previous.mz) > 1) {
                        stable = 0;
                    }
                }
                // Roll comes from -my and -mz. Pitch then uses mx against the component rotated by
                // that roll, still in radians, before both are converted to degrees by 180/π.
                roll = FireMath.atan(-current.my, -current.mz, 9d, 2d);
                pitch = FireMath.atan(current.mx, -(current.mz * Math.Cos(roll) + current.my * Math.Sin(roll)), 9d, 2d);
                roll *= 57.29577951308232;
                pitch *= 57.29577951308232;
                // The pass where stable is 2 completes three steady readings, so it is logged at
                // level 1 and the earlier passes at level 0.
                QuateRix.DLOG.Print(this, stable == 2 ? 1 : 0, "{0:D8}: 3D Sensor values: {1}, {2}, {3}; Angles: {4:F0}°, {5:F0}° [pass: {6}]", base.DeviceId, current.mx, current.my, current.mz, roll, pitch, stable + 1);
                stable++;
                tries++;
                previous = current;
            }

            ctrl.update(200, "calZ: write");
            cfg.M3Mode = IntCfg7.M3M.LIS3DH;
            cfg.M3Roll = (float)roll;
            cfg.M3Pitch = (float)pitch;
            reply = base.Send(new IntCfgWrite(cfg));
            if (reply == null || !reply.Good) {
                QuateRix.DLOG.Print(this, -1, "{0:D8}: Int. Config Write Error (conf: {1})", base.DeviceId, reply == null ? -1 : (int)reply.ConfCode);
                ctrl.update(-3, "calZ: err");
                _cal3d_err++;
                _cal3d_gw.Set();
                return;
            }
            _cal3d_ic7 = cfg;
            _cal3d_ok++;
            _cal3d_gw.Set();
        }
    }
}
