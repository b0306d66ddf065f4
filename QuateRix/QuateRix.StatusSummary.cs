/*
 * Builds a rich-text status summary for every unit in UNITS that has version data, and loads it
 * into the SMEMO control. RefreshView clears the shared state builder and writes the document
 * header on the first reporting unit. For each unit it adds only the sections whose sub-records
 * are present: identity, memory, power, GSM, time, GPS, CAN, 3D sensor and chips. The wid flag
 * chooses between one-value-per-label lines and several values packed onto one line, and Lang.cz
 * chooses the Czech or English text. Only at the end is the closing brace added, the text escaped,
 * and SMEMO updated. stateFirst carries across calls so that only the first filled refresh moves
 * the caret to the start.
 */
using Solvario;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
    public partial class QuateRix : FireForm, ILangAware, IMessageFilter
    {
        // ------------------------------------------------
        // type IdeTree : IdeTreeBase, ILangAware, IStateView
        // ------------------------------------------------
        partial class IdeTree : IdeTreeBase, ILangAware, IStateView
        {
            /// <summary>
            /// Rebuilds the whole text on every call. The reason argument is not read in the body,
            /// so every refresh produces the same output for the same unit data.
            /// </summary>
            public unsafe void RefreshView(StateViewRefresh reason)
            {
                // The state builder is reused between refreshes, so it is emptied here. Its length
                // is later the only sign of whether any unit produced output.
                state.Length = 0;

                // Becomes true after the blank-line separator before the second unit has been
                // written, so that third and later units get a single newline instead.
                Boolean fixstat = false;

                // Wide layout puts each value under its own label. It starts from the user
                // setting, but it is switched off for good once a second unit is reached or more
                // than one unit is open.
                Boolean wid = UISTT.LongStateForSingle;

                foreach (Unit unit in UNITS)
                    if (unit.ver != null)
                    {
                        // Local copies of the unit's sub-records. Any of them except ver can be
                        // null, and each null one skips its section below.
                        Level.Versions ver = unit.ver;
                        String text1 = unit.text1;
                        Level.Status sta = unit.sta;
                        Level.GetGsm gsm = unit.gsm;
                        Level.GPS gps = unit.gps;
                        Level.IGPS igps = unit.igps;
                        Level.CanState can = unit.can;
                        Level.IoState io = unit.io;
                        Level.AnalogValues ains = unit.ains;
                        Level.RunLog run = unit.run;
                        Level.MemoryState mem = unit.mem;
                        Level.DallasKeys key = unit.key;

                        // The first unit to report opens the RTF document. Font 0 is MenuFont and
                        // font 1 is MonoFont. Colour 1 is the grey used when the form is not
                        // connected.
                        if (state.Length == 0)
                            state.Add("{\\rtf1\\ansi\\tx2000\\deff0{\\fonttbl{\\f0\\fnil ", MenuFont.Name, ";}{\\f1\\fmodern ", MonoFont.Name, ";}}{\\colortbl;\\red96\\green96\\blue96;}\\n\\n");
                        else if (fixstat) state.Add('\n');
                        else
                        {
                            // The second unit is separated by a blank line and forces compact
                            // layout for itself and for every later unit.
                            state.Add("\n\n");
                            fixstat = true;
                            wid = false;
                        }

                        // Opens a large bold group for the unit title. It is grey (cf1) when
                        // CONNECTED is false, and it is closed by the '}' added after the device
                        // id or product type.
                        state.Add(CONNECTED ? "\\f0\\fs20{\\fs28\\b " : "\\f0\\fs20{\\fs28\\b\\cf1 ");

                        // With more than one unit open, even the first unit uses the compact
                        // layout.
                        if (wid && UNITS.open > 1)
                            wid = false;

                        // Without v21 only the device id is shown, padded to eight digits, so 1234
                        // becomes "00001234". The firmware, boot, hardware, GPS and GSM version
                        // details are not printed.
                        if (!ver.v21)
                        {
                            state.Add("{0:D8}", unit.DeviceId);
                            state.Add('}');
                        }
                        else
                        {
                            ver.FormatProductType(state);
                            state.Add('}');
                            staLabel("VÝROBNÍ Č.", "SERIAL No.");
                            staBold("{0:D8}", unit.DeviceId);

                            // Wide layout gives firmware and boot/face their own labels. Compact
                            // layout folds boot and face into parentheses after the bold firmware
                            // string.
                            if (wid)
                            {
                                staLabel("FIRMWARE"); staBold(ver.FirmVerStr());
                                staLabel("BOOT").Add("{0:D}.{1:D2}; FACE: {2:D}.{3:D2}.{4:D2}", ver.bootmajor, ver.bootminor, ver.face, ver.cfg, ver.cfgex);
                            }
                            else
                                staLabel("FIRWARE").Add("\\b {0} \\b0 (BOOT: {1:D}.{2:D2}; FACE: {3:D}.{4:D2}.{5:D2})", ver.FirmVerStr(), ver.bootmajor, ver.bootminor, ver.face, ver.cfg, ver.cfgex);

                            staLabel("HARDWARE").Add("{0:D4}.{1:D2}", ver.hwmajor, ver.hwminor);

                            // A zero gpsHw hides the GPS version entirely.
                            if (ver.gpsHw != 0)
                            {
                                if (wid) staLabel("GPS");
                                else inlLabel("; ", "GPS");
                                // Each 16-bit version holds the major number in the high byte and
                                // the minor in the low byte. For example, 0x0312 prints as "3.18".
                                state.Add("{0:D}.{1:D2}/{2:D}.{3:D2}", ver.gpsSw >> 8, ver.gpsSw & 255, ver.gpsHw >> 8, ver.gpsHw & 255);
                                // The third GPS version part is appended only when it is nonzero.
                                if (ver.gpsEx != 0) state.Add("/{0:D}.{1:D2}", ver.gpsEx >> 8, ver.gpsEx & 255);
                            }

                            if (gsm != null)
                            {
                                if (wid) staLabel("GSM");
                                else inlLabel("; ", "GSM");
                                state.Add("{0} {1} {2}", gsm.gmi, gsm.gmm, gsm.gmr);
                            }
                        }

                        // The memory section needs mem. text1, if set, is shown in bold right
                        // after the configuration number.
                        if (mem != null)
                        {
                            staLabel("Paměť", "Memory").Add("{0:D}", mem.size);

                            if (wid) staLabel("Konfigurace", "Configuration");
                            else inlLabel(", ", "CFG");
                            state.Add("{0:D}", mem.cfg);

                            if (text1 != null) staBold(" {0}", text1);

                            if (wid) staLabel("Report");
                            else inlLabel(", ", "LOG");
                            // The second figure is the distance between the log buffer's begin and
                            // end positions. For example, begin 100 and end 400 give 300.
                            state.Add("{0:D} / {1:D}", mem.report, mem.buf.end - mem.buf.begin);

                            // Error counters appear only when at least one of the four is
                            // positive, printed as read+write/read-failure+write-failure counts.
                            if (sta != null && (sta.eep_rerr > 0 || sta.eep_werr > 0 || sta.eep_rfer > 0 || sta.eep_wfer > 0))
                            {
                                if (wid) staLabel("Chyby", "Errors");
                                else inlLabel("; ", "Chyby", "Errors", " ");
                                state.Add("{0:D}+{1:D}/{2:D}+{3:D}", sta.eep_rerr, sta.eep_werr, sta.eep_rfer, sta.eep_wfer);
                            }
                        }
                        // The power and sleep block needs sta. In wide layout it starts on a new
                        // line.
                        if (sta != null)
                        {
                            if (wid) state.ln();

                            // The Power line needs at least two analog values. This guard also
                            // protects the ains[0] and ains[1] reads below.
                            if (ains != null && ains.ains != null && ains.ains.Length >= 2)
                            {
                                staLabel("Napájení", "Power");

                                // GC055 units with eight or more analog inputs show only input 7.
                                // All others show input 0 as power and input 1 as battery.
                                if (ver.ptid == PTID.GC055 && ains.ains.Length >= 8)
                                    state.Add("{0:F2} V", ains.ains[7]);
                                else
                                    state.Add(Lang.cz ? "{0:F2} V; Baterie: {1:F2} V" : "{0:F2} V; Battery: {1:F2} V", ains.ains[0], ains.ains[1]);
                            }

                            // Bit 0x80 is checked first, so it wins. For example, 0xE0 shows
                            // "Sleeping", 0x60 shows "Delayed Sleep", and 0x40 shows "Full Run"
                            // because both 0x20 and 0x40 must be set for the delayed state.
                            staLabel("Spotřeba", "Sleep Mode").Add((sta.slp & 0x80) != 0 ? Lang.cz ? "Snížená" : "Sleeping"
                                : (sta.slp & 0x60) == 0x60 ? Lang.cz ? "Usínání" : "Delayed Sleep"
                                : Lang.cz ? "Normální" : "Full Run");

                            // The GPS sleep item appears when the status reports GPS or a GPS
                            // record exists.
                            if (sta.hasGps || gps != null)
                            {
                                if (wid) staLabel("Spotřeba GPS", "GPS Sleep Mode");
                                else inlLabel("; ", "GPS");
                                // A set S[1] shows bold "Disabled" whatever the value of sleep bit
                                // 0x02.
                                state.Add(sta.S[1] ? (Lang.cz ? "{\\b Vypnuto}" : "{\\b Disabled}") : (sta.slp & 0x02) != 0 ? Lang.cz ? "Snížená" : "Sleeping" : Lang.cz ? "Normální" : "Running");
                            }

                            if (wid) staLabel("Spotřeba GSM", "GSM Sleep Mode");
                            else inlLabel("; ", "GSM");
                            // The GSM sleep item is always shown here. S[2] forces "Disabled";
                            // otherwise bit 0x04 of slp chooses between sleeping and running.
                            state.Add(sta.S[2] ? (Lang.cz ? "{\\b Vypnuto}" : "{\\b Disabled}") : (sta.slp & 0x04) != 0 ? Lang.cz ? "Snížená" : "Sleeping" : Lang.cz ? "Normální" : "Running");


                            // The battery item appears only when pwr bit 0x02 is set. Bit 0x01
                            // clear then gives "Running From", otherwise bit 0x08 gives
                            // "Charging", and otherwise "OK".
                            if ((sta.pwr & 0x02) != 0)
                            {
                                if (wid) staLabel("Baterie", "Battery");
                                else inlLabel("; ", "Baterie", "Battery", " ");

                                state.Add((sta.pwr & 0x01) == 0 ? Lang.cz ? "Běží z" : "Running From"
                                    : (sta.pwr & 0x08) != 0 ? Lang.cz ? "Nabíjím" : "Charging"
                                    : "OK");
                            }
                        }

                        if (sta != null)
                        {
                            state.ln();

                            // Maps sta.gsm values as follows: 1 is Ready, 2 is Ringing, 3 is
                            // Dialing, 4 is Connected, and any other value at or below 2 is OFF.
                            // Values above 4 print as their number, so 7 shows "7".
                            staLabel("GSM modul", "GSM Module").Add(sta.gsm > 0x04 ? sta.gsm.ToInvariantString()
                                : sta.gsm <= 0x02 ? (sta.gsm == 0x01 ? Lang.cz ? "Připraven" : "Ready" : sta.gsm == 0x02 ? Lang.cz ? "Vyzvání" : "Ringing" : Lang.cz ? "Vypnut" : "OFF")
                                : sta.gsm == 0x03 ? Lang.cz ? "Spojuje" : "Dialing" : Lang.cz ? "Spojen" : "Connected");

                            if (wid) staLabel("SIM");
                            else inlLabel("; ", "SIM");
                            // The second argument is true only for firmware 5.3 or newer with a
                            // GSM record whose ind bit 0x02 is set.
                            state.Add(GsmData.SimStaStr(sta.sim, ver != null && ver.AtLeast(5, 3) && gsm != null && (gsm.ind & 0x02) != 0));

                            if (wid) staLabel("GPRS");
                            else inlLabel("; ", "GPRS");
                            state.Add(GsmData.GprsStaStr(sta.gprs));

                            if (wid) staLabel("GPRS Limit");
                            else inlLabel("; ", "LIM");
                            // The usage percentage uses sta.glimit if nonzero, else gsm.glimit if
                            // nonzero, else the built-in constant. The byte count is widened to
                            // ulong before multiplying by 100 so the product cannot wrap. For
                            // example, 1000 bytes against a limit of 4000 gives "1000 ~ 25%".
                            state.Add("{0:D} ~ {1:D}%", sta.bytes, (ulong)sta.bytes * 100u / (sta.glimit != 0 ? sta.glimit : gsm != null && gsm.glimit != 0 ? gsm.glimit : 5242880u));

                            if (gsm != null)
                            {
                                // Compact layout wraps the driver stage and state numbers in
                                // "[STA: ...]". The closing bracket is added after the numbers.
                                if (wid) staLabel("Stav GSM driveru", "GSM Driver State");
                                else state.Add(" [STA: ");
                                state.Add("{0:D}.{1:D2} {2:D}/{3:D}/{4:D}", gsm.mstg, gsm.sstg, gsm.staGsm, gsm.staSim, gsm.staReg);
                                if (!wid) state.Add(']');
                            }
                        }

                        if (gsm != null)
                        {
                            // When the status block above was skipped, wide layout still needs its
                            // line break before the network lines.
                            if (sta == null && wid) state.ln();

                            staLabel("GSM síť", "GSM Network").Add("{0:D} {1}", gsm.operId, gsm.operName);
                            // The registration state in parentheses needs sta, so it is missing
                            // when only the GSM record exists.
                            if (sta != null) state.Add(" ({0})", GsmData.RegStaStr(sta.reg));

                            if (wid) staLabel("LAC+BTS");
                            else inlLabel("; ", "BTS");
                            // Each argument is printed twice, first as four hex digits and then in
                            // decimal. For example, lac 0x1A2B shows as "1A2B" and later "6699".
                            state.Add("{0:X4}:{1:X4} ({0:D}:{1:D})", gsm.lac, gsm.bts);

                            if (wid) staLabel("Síla signálu", "Signal Strenght");
                            else inlLabel("; ", "Síla signálu", "Signal Strenght", " ");
                            state.Add("{0}", gsm.signal);

                            if (wid) state.ln();
                            staLabel("IMEI").Add("{0}", gsm.imei);
                            if (wid) staLabel("IMSI");
                            else inlLabel("; ", "IMSI");
                            state.Add("{0}", gsm.imsi);
                            if (wid) staLabel("ICCID");
                            else inlLabel("; ", "ICCID");
                            state.Add("{0}", gsm.scid);

                            // In compact layout the traffic gets a "GPRS data" label with an
                            // inline UDP tag. Wide layout labels it "GPRS UDP" directly.
                            if (wid) staLabel("GPRS UDP", "GPRS UDP");
                            else
                            {
                                staLabel("GPRS data", "GPRS Traffic");
                                inlLabel("", "UDP");
                            }
                            // Byte counts carry a "B" suffix and packet counts a "p" suffix, with
                            // sent before received.
                            state.Add("{0:D}B+{1:D}B, {2:D}p+{3:D}p", gsm.udpTx, gsm.udpRx, gsm.pktTx, gsm.pktRx);

                            if (wid) staLabel("GPRS PPP");
                            else inlLabel("; ", "PPP");
                            state.Add("{0:D}p+{1:D}p", gsm.pppTx, gsm.pppRx);

                            // The context counters are always placed inline after the PPP figures,
                            // even in wide layout.
                            inlLabel("; ", "CTX").Add("{0:D}+{1:D}", gsm.ctxGood, gsm.ctxBad);

                            // A zero IP hides the address line.
                            if (gsm.ip != 0)
                            {
                                if (wid) staLabel("GPRS IP Adresa", "GPRS IP Address");
                                else inlLabel("; ", "IP");
                                // Prints the highest byte first. The three lower bytes are cut to
                                // a byte each after shifting, so each part stays in the range 0 to
                                // 255.
                                state.Add("{0:D}.{1:D}.{2:D}.{3:D}", gsm.ip >> 24, (byte)(gsm.ip >> 16), (byte)(gsm.ip >> 8), (byte)gsm.ip);
                            }
                        }

                        // Status times are used only when sta.local holds a real value. Otherwise
                        // the run log's p2time is converted instead, and the line ends with "; ".
                        if (sta != null && sta.local != DateTime.MinValue)
                        {
                            state.ln();

                            // Wide layout shows the time since start before the dates. Compact
                            // layout appends it after the local time, on the last line of this
                            // block.
                            if (wid) staLabel("Od startu", "From start").Add(Level.Record.FormatDelay(sta.runsec));
                            staLabel("Datum a čas", "Date and Time").Add("{0:yyyy-MM-dd HH:mm:ss}", sta.time);
                            if (wid) staLabel("Lokální", "Local");
                            else inlLabel("; ", "Lokální", "Local", " ");
                            state.Add("{0:yyyy-MM-dd HH:mm:ss}", sta.local);
                            if (!wid) inlLabel("; ", "Od startu", "From start", " ").Add(Level.Record.FormatDelay(sta.runsec));
                        }
                        else if (run != null)
                        {
                            staLabel("Datum a čas", "Date and Time").Add("{0:yyyy-MM-dd HH:mm:ss}; ", Level.Packet.ConvertP2Time(run.p2time));
                        }

                        // A full GPS record takes priority. The status GPS fields are used only
                        // when that record is missing and sta.hasGps is set.
                        if (gps != null)
                        {
                            staLabel("GPS čas", "GPS Time").Add("{0:yyyy-MM-dd HH:mm:ss}", gps.time);
                            // Breaks the line in wide layout only if a valid position from either
                            // source will follow.
                            if (wid && (gps.valid || (igps != null && igps.sol.fix > 0 && igps.utc.flg >= 3))) state.ln();

                            staLabel("Poslední pozice", "Last Position");
                            if (!gps.valid) state.Add(Lang.cz ? "Neplatná" : "Invalid");
                            else
                            {
                                // The GPS record values are printed as they are, with latitude and
                                // longitude to six decimals and both heights rounded to whole
                                // metres.
                                state.Add("{0:F6}° {1:F6}° {2:0} m ({3:0} m)", gps.lat, gps.lon, gps.alt, gps.geo);
                                if (wid) staLabel("Kvalita", "Quality");
                                else inlLabel("; ", "Kvalita", "Quality", " ");
                                state.Add("{0:D}D", gps.fix);

                                inlLabel("; ", "Satelitů", "Sattelites", " ").Add(" {0:D}", gps.sat);
                                inlLabel("; ", "HDOP").Add("{0:F2}", gps.hdop);
                            }

                            if (igps != null)
                            {
                                staLabel("Aktuální pozice", "Current Position");
                                // The current position counts as invalid when there is no fix or
                                // when utc.flg is below 3.
                                if (igps.sol.fix == 0 || igps.utc.flg < 3) state.Add(Lang.cz ? "Neplatná" : "Invalid");
                                else
                                {
                                    // Raw integer values are scaled here. Latitude and longitude
                                    // are multiplied by 1e-7, so 500000000 becomes 50.000000. Both
                                    // heights are multiplied by 1e-3, so 250000 becomes 250.
                                    state.Add("{0:F6}° {1:F6}° {2:0} m ({3:0} m)", igps.pos.lat * 1e-7, igps.pos.lon * 1e-7, igps.pos.alt * 1e-3, igps.pos.geo * 1e-3);
                                    if (wid) staLabel("Kvalita", "Quality");
                                    else inlLabel("; ", "Kvalita", "Quality", " ");
                                    state.Add("{0:D}D", igps.sol.fix);

                                    inlLabel("; ", "Satelitů", "Sattelites", " ").Add(" {0:D}", igps.sol.sat);
                                    // The DOP and accuracy values are stored in hundredths. For
                                    // example, h = 120 prints as 1.20.
                                    inlLabel("; ", "HDOP").Add("{0:F2}", igps.dop.h * .01);
                                    inlLabel("; ", "PDOP").Add("{0:F2}", igps.dop.p * .01);
                                    inlLabel("; ", "PACC").Add("{0:F2}", igps.sol.pacc * .01);
                                }
                            }

                            // In wide layout the odometer starts a new line only when a CAN block
                            // with a nonzero rate will follow.
                            if (wid && can != null && can.rate != 0) state.ln();
                            staLabel("GPS tachometr", "GPS Odometer").Add("{0:F3} km", gps.tacho);
                            // Speed and course are shown only with a valid last position.
                            if (gps.valid)
                            {
                                inlLabel("; ", "Rychlost", "Speed", " ").Add("{0:F1} km/h", gps.speed);
                                inlLabel("; ", "Směr", "Course", " ").Add(" {0:0}°", gps.course);
                            }
                        }
                        else if (sta != null && sta.hasGps)
                        {
                            // Shows both current and last GPS times from the status, then each
                            // position with the same invalid handling as above.
                            staLabel("GPS čas", "GPS Time").Add("{0:yyyy-MM-dd HH:mm:ss}", sta.gpsCurr.Time);
                            inlLabel("; ", "Poslední", "Last", " ").Add("{0:yyyy-MM-dd HH:mm:ss}", sta.gpsLast.Time);
                            if (wid && (sta.gpsLast.Valid || sta.gpsCurr.Valid)) state.ln();

                            staLabel("Poslední pozice", "Last Position");
                            if (!sta.gpsLast.Valid) state.Add(Lang.cz ? "Neplatná" : "Invalid");
                            else
                            {
                                state.Add("{0:F6}° {1:F6}° {2:0} m ({3:0} m)", sta.gpsLast.Latitude, sta.gpsLast.Longitude, sta.gpsLast.alt, sta.gpsLast.geo);
                                if (wid) staLabel("Kvalita", "Quality");
                                else inlLabel("; ", "Kvalita", "Quality", " ");
                                state.Add("{0:D}D", sta.gpsLast.fix);

                                inlLabel("; ", "Satelitů", "Sattelites", " ").Add(" {0:D}", sta.gpsLast.sat);
                                // HDOP and horizontal accuracy are scaled by 0.01. For example,
                                // 150 and 320 print as "1.50d/3.20m".
                                inlLabel("; ", "2D").Add("{0:F2}d/{1:F2}m", sta.gpsLast.hdop * .01, sta.gpsLast.hacc * .01);
                                inlLabel("; ", "3D").Add("{0:F2}d/{1:F2}m", sta.gpsLast.pdop * .01, sta.gpsLast.pacc * .01);
                            }

                            staLabel("Aktuální pozice", "Current Position");
                            if (!sta.gpsCurr.Valid) state.Add(Lang.cz ? "Neplatná" : "Invalid");
                            else
                            {
                                state.Add("{0:F6}° {1:F6}° {2:0} m ({3:0} m)", sta.gpsCurr.Latitude, sta.gpsCurr.Longitude, sta.gpsCurr.alt, sta.gpsCurr.geo);
                                if (wid) staLabel("Kvalita", "Quality");
                                else inlLabel("; ", "Kvalita", "Quality", " ");
                                state.Add("{0:D}D", sta.gpsCurr.fix);

                                inlLabel("; ", "Satelitů", "Sattelites", " ").Add(" {0:D}", sta.gpsCurr.sat);
                                inlLabel("; ", "2D").Add("{0:F2}d/{1:F2}m", sta.gpsCurr.hdop * .01, sta.gpsCurr.hacc * .01);
                                inlLabel("; ", "3D").Add("{0:F2}d/{1:F2}m", sta.gpsCurr.pdop * .01, sta.gpsCurr.pacc * .01);
                            }

                            if (wid && can != null && can.rate != 0) state.ln();
                            // The status odometer is scaled by 0.001, so 12345 prints as "12.345
                            // km".
                            staLabel("GPS tachometr", "GPS Odometer").Add("{0:F3} km", sta.gpsTacho * .001);
                            if (sta.gpsLast.Valid)
                            {
                                inlLabel("; ", "Rychlost", "Speed", " ").Add("{0:F1} km/h", sta.gpsLast.Speed);
                                inlLabel("; ", "Směr", "Course", " ").Add(" {0:0}°", sta.gpsLast.Course);
                            }
                        }


                        // The CAN block appears only when the CAN record exists and its rate is
                        // nonzero.
                        if (can != null && can.rate != 0)
                        {
                            staLabel("CAN tachometr", "CAN Odometer").Add("{0:F3} km", can.tacho * .001);
                            // Speed is scaled by 0.00390625, so a raw value of 25600 shows as
                            // 100.0 km/h.
                            inlLabel("; ", "Rychlost", "Speed", " ").Add("{0:F1} km/h", can.speed * +0.00390625);
                            inlLabel("; ", "Otáčky", "Revolutions", " ").Add("{0:F0}", FireMath.xmul(can.erpm, .125, 65534));
                            inlLabel("; ", "Zátěž", "Load", " ").Add("{0:D}%", can.load);

                            staLabel("CAN palivo", "CAN Fuel").Add("{0:F3} L", can.fuelc * .001);
                            // The tank level is printed both as the raw percentage and multiplied
                            // by 0.4. For example, 50 gives "50%/20.0L".
                            inlLabel("; ", "Nádrž ", "Level", " ").Add("{0:D}%/{1:F1}L", can.fuell, can.fuell * .4);

                            // The fuel rate is scaled by 0.05, so 200 gives 10.0 L/h. A fecon of
                            // 5120 gives 10.00 km/L and 51200/5120 = 10.0 L/100km. A zero fecon
                            // prints 0 instead of dividing by zero.
                            inlLabel("; ", "Spotřeba", "Economy", " ").Add("{0:F1} L/h, {1:F2} km/L, {2:F1} L/100km", can.frate * .05, can.fecon * .001953125, can.fecon != 0 ? 51200.0 / can.fecon : 0);

                            // Engine hours use 0.05 per step, so 2000 prints as 100.00 h.
                            staLabel("CAN motohodiny", "CAN Hours").Add("{0:F2} h", can.hours * .05);

                            inlLabel("; ", "Váha", "Weight", " ").Add("{0:D} kg", can.weight * 10);

                            // The coolant value is offset by 40, so a raw 130 shows as 90 °C.
                            inlLabel("; ", "Chladič", "Coolant", " ").Add("{0:D} °C", can.ectemp - 40);

                            // Pedal and brake positions use 0.4 per step, so 250 prints as 100.0%.
                            staLabel("CAN plyn. pedál", "CAN Acc. Pedal").Add("{0:F1}%", can.pedal * .4);
                            inlLabel("; ", "Brzda", "Brake", " ").Add("{0:F1}%", can.brake * .4);
                            inlLabel("; ", "Stupeň", "Gear", " ").Add("{0:D}", can.gear);

                        }

                        // Firmware with fw510 takes the sensor values from the status. Otherwise
                        // they come from the CAN record, if there is one.
                        if (sta != null && sta.fw510)
                        {
                            staLabel("3D senzor", "3D Sensor", @"\tx2000\tx3000\tx4000\tx5000\tx6000\tx7000");

                            // Each axis value is multiplied by 0.02, so a raw 50 becomes 1.00. The
                            // bracket at the end repeats the raw values.
                            inlLabel("", "G").Add("{0,4:F2}", sta.mg * .02);

                            inlLabel(";\t", "X").Add("{0}", CanData.AxisRealStr(sta.mx * .02));
                            inlLabel(";\t", "Y").Add("{0}", CanData.AxisRealStr(sta.my * .02));
                            inlLabel(";\t", "Z").Add("{0}", CanData.AxisRealStr(sta.mz * .02));
                            state.Add(";\t[{0,2:D}:{1};{2};{3}]", sta.mg, CanData.AxisByteStr(sta.mx), CanData.AxisByteStr(sta.my), CanData.AxisByteStr(sta.mz)).Add('}');
                        }
                        else if (can != null)
                        {
                            staLabel("3D senzor", "3D Sensor", @"\tx2000\tx3000\tx4000\tx5000\tx6000\tx7000");

                            inlLabel("", "G").Add("{0,4:F2}", can.mg * .02);

                            inlLabel(";\t", "X").Add("{0}", CanData.AxisRealStr(can.mx * .02));
                            inlLabel(";\t", "Y").Add("{0}", CanData.AxisRealStr(can.my * .02));
                            inlLabel(";\t", "Z").Add("{0}", CanData.AxisRealStr(can.mz * .02));
                            state.Add(";\t[{0,2:D}:{1};{2};{3}]", can.mg, CanData.AxisByteStr(can.mx), CanData.AxisByteStr(can.my), CanData.AxisByteStr(can.mz)).Add('}');
                        }

                        // The chip list also prefers the fw510 status over the separate key
                        // record. Only this branch lists the BLE detections.
                        if (sta != null && sta.fw510)
                        {
                            if (wid) state.ln();
                            // The third argument opens a brace group with its own tab stops, which
                            // the '}' after the connected chip closes. The low byte, the middle 48
                            // bits and the top byte of addr are printed apart. For example,
                            // 0x2A0000000012AB01 prints as "01/0000000012AB*2A". An empty name
                            // prints "-".
                            staLabel("Přihlášený čip", "Logged-in Chip", @"{\tx2000\tx4900\tx6400").Add("{0:X2}/{1:X12}*{2:X2} ", (byte)sta.currBtn.addr, sta.currBtn.addr >> 8 & 0xFFFFFFFFFFFF, (byte)(sta.currBtn.addr >> 56)).Add(sta.currBtn.name.IsEmptyOrNull() ? "-" : sta.currBtn.name);
                            if (wid) staLabel("Poslední čip", "Last Chip");
                            else inlLabel(";\t", "Poslední", @"{\b Last:}", "\t");
                            state.Add("{0:X2}/{1:X12}*{2:X2} ", (byte)sta.lastBtn.addr, sta.lastBtn.addr >> 8 & 0xFFFFFFFFFFFF, (byte)(sta.lastBtn.addr >> 56)).Add(sta.lastBtn.name.IsEmptyOrNull() ? "-" : sta.lastBtn.name);
                            staLabel("Předchozí čip", "Previous Chip").Add("{0:X2}/{1:X12}*{2:X2} ", (byte)sta.prevBtn.addr, sta.prevBtn.addr >> 8 & 0xFFFFFFFFFFFF, (byte)(sta.prevBtn.addr >> 56)).Add(sta.prevBtn.name.IsEmptyOrNull() ? "-" : sta.prevBtn.name);
                            if (wid) staLabel("Přiložený čip", "Connected Chip");
                            else inlLabel(";\t", "Přiložený", "Connected", "\t");
                            state.Add("{0:X2}/{1:X12}*{2:X2} ", (byte)sta.connBtn.addr, sta.connBtn.addr >> 8 & 0xFFFFFFFFFFFF, (byte)(sta.connBtn.addr >> 56)).Add(sta.connBtn.name.IsEmptyOrNull() ? "-" : sta.connBtn.name).Add('}');

                            Level.Status.BleDetect[] detec = unit.bledet;

                            if (detec != null && detec.Length > 0)
                            {
                                if (wid) state.ln();

                                // Each detection goes on its own line, with the MAC printed from
                                // mac[5] down to mac[0] and then the RSSI and type after a tab.
                                foreach (Level.Status.BleDetect b in detec)
                                    state.ln().Add("{5:X2}:{4:X2}:{3:X2}:{2:X2}:{1:X2}:{0:X2}\t{6:D} {7}", b.mac[0], b.mac[1], b.mac[2], b.mac[3], b.mac[4], b.mac[5], b.rssi, b.type);
                            }
                        }
                        else if (key != null)
                        {
                            if (wid) state.ln();
                            staLabel("Přihlášený čip", "Logged-in Chip", @"{\tx2000\tx4900\tx6400").Add("{0:X2}/{1:X12}*{2:X2} ", (byte)key.curr.addr, key.curr.addr >> 8 & 0xFFFFFFFFFFFF, (byte)(key.curr.addr >> 56)).Add(key.curr.name.IsEmptyOrNull() ? "-" : key.curr.name);
                            if (wid) staLabel("Poslední čip", "Last Chip");
                            else inlLabel(";\t", "Poslední", @"{\b Last:}", "\t");
                            state.Add("{0:X2}/{1:X12}*{2:X2} ", (byte)key.last.addr, key.last.addr >> 8 & 0xFFFFFFFFFFFF, (byte)(key.last.addr >> 56)).Add(key.last.name.IsEmptyOrNull() ? "-" : key.last.name);
                            staLabel("Předchozí čip", "Previous Chip").Add("{0:X2}/{1:X12}*{2:X2} ", (byte)key.prev.addr, key.prev.addr >> 8 & 0xFFFFFFFFFFFF, (byte)(key.prev.addr >> 56)).Add(key.prev.name.IsEmptyOrNull() ? "-" : key.prev.name);
                            if (wid) staLabel("Přiložený čip", "Connected Chip");
                            else inlLabel(";\t", "Přiložený", "Connected", "\t");
                            state.Add("{0:X2}/{1:X12}*{2:X2} ", (byte)key.conn.addr, key.conn.addr >> 8 & 0xFFFFFFFFFFFF, (byte)(key.conn.addr >> 56)).Add(key.conn.name.IsEmptyOrNull() ? "-" : key.conn.name).Add('}');
                        }

                        // Ends each unit's block, so the next unit's separator starts on a fresh
                        // line.
                        state.ln();
                    }

                // No unit had version data. The control gets an empty RTF document, and stateFirst
                // is set so the next filled refresh moves the caret to the start again.
                if (state.Length == 0)
                {
                    SMEMO.Rtf = "{\\rtf1\\ansi}";
                    stateFirst = true;
                    return;
                }

                // The closing brace ends the \rtf1 group opened by the header, and only then is
                // the whole text passed through Escape4Rtf.
                String rtf = STR.Escape4Rtf(state.Add('}').ToString());

                // The control is set read-only and its Font is cleared before assigning the text,
                // so the fonts named in the RTF font table are used.
                SMEMO.BeginUpdate();
                SMEMO.ReadOnly = true;
                SMEMO.Font = null;
                SMEMO.Rtf = rtf;
                // Only the first refresh after an empty or initial state moves the caret to the
                // start. EndUpdate receives true on every later refresh.
                if (stateFirst) SMEMO.Select(0, 0);
                SMEMO.EndUpdate(!stateFirst);
                stateFirst = false;
            }

            /// <summary>
            /// Always reports false.
            /// </summary>
            public Boolean LangRecursiveNotify { get { return false; } }
        }
    }
