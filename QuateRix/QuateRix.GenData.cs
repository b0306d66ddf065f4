public partial class QuateRix {
    public partial class GenData {
        /// <summary>
        /// Builds a two-column string: a power state word, then a tab and the position. A missing
        /// version or missing status gives "?", while product id 55 gives "-" before status is
        /// looked at. The position comes from the status block when it reports GPS, and otherwise
        /// from the unit's separate GPS block. When neither source is present, only the state word
        /// is returned.
        /// </summary>
        [Solvario.DisplayAttribute("GPS Sleep Mode", "Spotřeba GPS")]
        public string GpsSleep {
            get {
                // The null-conditional turns a missing unit into the same "?" result as a missing
                // version record.
                Level.Versions version = unit?.ver;
                if ((object)version == null) {
                    return "?";
                }
                // This check comes before the status lookup, so a unit with product id 55 shows
                // "-" even when it has no status.
                if ((byte)version.ptid == 55) {
                    return "-";
                }
                Level.Status status = unit?.sta;
                if ((object)status == null) {
                    return "?";
                }
                // All getters in this class write into the one shared builder, so each one clears
                // it before appending and returns a fresh string through ToString.
                sb.Length = 0;
                // The order of the tests sets the priority. When the S[1] flag is set, the result
                // is "Disabled" even if bit value 2 of slp is also set. Only when S[1] is clear
                // does that slp bit select "Sleeping", and otherwise the state is "Running".
                sb.Append(status.S[1u] ? (Solvario.Lang.Cz ? "Vypnuto" : "Disabled")
                    : (status.slp & 2) != 0 ? (Solvario.Lang.Cz ? "Snížená" : "Sleeping")
                    : (Solvario.Lang.Cz ? "Normální" : "Running"));
                // A status that reports GPS always wins over the separate GPS block, even if that
                // block also exists. With an invalid last fix, the method returns at once with the
                // "not valid" marker and no coordinates.
                if (status.hasGps) {
                    if (!status.gpsLast.vld) {
                        return sb.Append(Solvario.Lang.Cz ? "\t(neplatná pozice)" : "\t(position not valid)").ToString();
                    }
                    // F6 prints six decimals, so a latitude of 50.5 and a longitude of -3.25 give
                    // "\t50.500000° -3.250000°" after the state word.
                    sb.AppendFormat("\t{0:F6}° {1:F6}°", (object)status.gpsLast.Latitude, (object)status.gpsLast.Longitude);
                    return sb.ToString();
                }
                // No null-conditional is needed on unit here: reaching this line means unit?.sta
                // was non-null, so unit is non-null too.
                Level.GPS gps = unit.gps;
                if ((object)gps != null) {
                    // The block is cast to GpsSmall to read valid, lat and lon. Any other GPS type
                    // in unit.gps would make this cast throw InvalidCastException.
                    if (!((Level.GpsSmall)gps).valid) {
                        sb.Append(Solvario.Lang.Cz ? "\t(neplatná pozice)" : "\t(position not valid)");
                    } else {
                        sb.AppendFormat("\t{0:F6}° {1:F6}°", (object)((Level.GpsSmall)gps).lat, (object)((Level.GpsSmall)gps).lon);
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Shows how old the position is, followed by fix quality. The status path adds fix,
        /// satellite count, HDOP and PDOP, with both DOP values stored in hundredths. The fallback
        /// path reads the separate GPS block: it computes the age from the creation time of the
        /// packet carrying that block and prints HDOP unscaled, with no PDOP.
        /// </summary>
        [Solvario.DisplayAttribute("Position Age", "Stáří pozice")]
        [Solvario.GridAttribute(Odd = false)]
        public string GpsAge {
            get {
                Level.Versions version = unit?.ver;
                if ((object)version == null) {
                    return "?";
                }
                if ((byte)version.ptid == 55) {
                    return "-";
                }
                Level.Status status = unit?.sta;
                // A missing status does not end the method here; it falls through to the separate
                // GPS block, and only that block's absence gives "?".
                if ((object)status != null && status.hasGps) {
                    if (!status.gpsLast.Valid) {
                        return "-";
                    }
                    sb.Length = 0;
                    // The stored time difference is cast to int before FormatDelay, so any
                    // fraction of a second is dropped.
                    sb.Append(Level.Record.FormatDelay((int)status.GpsLastTimeDiff));
                    sb.Append(Solvario.Lang.Cz ? "\tKvalita: " : "\tQuality: ");
                    // D needs an integral value, and the literal "D" after it turns a fix of 3
                    // into "3D;  ".
                    sb.AppendFormat("{0:D}D;  ", (object)status.gpsLast.fix);
                    sb.Append(Solvario.Lang.Cz ? "Satelitů: " : "Sattelites: ");
                    sb.AppendFormat("{0:D}", (object)status.gpsLast.sat);
                    sb.Append(";  HDOP: ");
                    // HDOP and PDOP are held in hundredths, so a stored 125 prints as "1.25".
                    sb.AppendFormat("{0:F2}", (object)(status.gpsLast.hdop * 0.01));
                    sb.Append(";  PDOP: ");
                    sb.AppendFormat("{0:F2}", (object)(status.gpsLast.pdop * 0.01));
                    return sb.ToString();
                }
                Level.GPS gps = unit?.gps;
                if ((object)gps == null) {
                    return "?";
                }
                if (!((Level.GpsSmall)gps).valid) {
                    return "-";
                }
                // The age is the packet's creation time minus the GPS time, in seconds. A gap of
                // 90.7 s becomes 90 because the int cast truncates.
                System.DateTime created = ((Level.Payload)gps).Packet.Created;
                sb.Length = 0;
                sb.Append(Level.Record.FormatDelay((int)(created - ((Level.GpsSmall)gps).time).TotalSeconds));
                sb.Append(Solvario.Lang.Cz ? "\tKvalita: " : "\tQuality: ");
                sb.AppendFormat("{0:D}D;  ", (object)gps.fix);
                sb.Append(Solvario.Lang.Cz ? "Satelitů: " : "Sattelites: ");
                sb.AppendFormat("{0:D}", (object)gps.sat);
                sb.Append(";  HDOP: ");
                // Unlike the status path, this HDOP is printed without the 0.01 scaling, and no
                // PDOP follows.
                sb.AppendFormat("{0:F2}", (object)gps.hdop);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Builds the GSM power state, then appends signal, GPRS state and data use, each only when
        /// its source exists. A missing status gives "?" on its own. A missing GSM block stops
        /// after the state word, and a missing version stops after the signal.
        /// </summary>
        [Solvario.DisplayAttribute("GSM Sleep Mode", "Spotřeba GSM")]
        public string GsmSleep {
            get {
                Level.Status status = unit?.sta;
                Level.GetGsm gsm = unit?.gsm;
                if ((object)status == null) {
                    return "?";
                }
                sb.Length = 0;
                // "Starting" (staGsm equal to 2) is tested first, so it shows even when status.gsm
                // is 0. Next comes power off, then the sleep bit with value 4 in slp, and finally
                // "Running".
                sb.Append(gsm?.staGsm == 2 ? (Solvario.Lang.Cz ? "Startuje" : "Starting")
                    : status.gsm == 0 ? (Solvario.Lang.Cz ? "Vypnuto" : "Power Off")
                    : (status.slp & 4) != 0 ? (Solvario.Lang.Cz ? "Snížená" : "Sleeping")
                    : (Solvario.Lang.Cz ? "Normální" : "Running"));
                if ((object)gsm == null) {
                    return sb.ToString();
                }
                // The signal text is built by Lfmt first, and the resulting string is then passed
                // to AppendFormat as the format.
                sb.AppendFormat(Solvario.Lang.Lfmt(Solvario.Lang.Cz ? "\tSignál: {0:D}" : "\tSignal: {0:D}", new object[] { gsm.signal }));
                // unit is known to be non-null here because status came from it, so plain member
                // access is enough.
                if ((object)unit.ver == null) {
                    return sb.ToString();
                }
                sb.Append("; GPRS: ");
                sb.Append(QuateRix.GsmData.GprsStaStr(status.gprs));
                sb.Append(", LIM: ");
                // When neither the status nor the GSM block carries a data limit, 5242880 bytes (5
                // × 1024 × 1024) is used. As an example, 1048576 bytes used against that default
                // shows "1048576 ~ 20%". The percentage is computed in ulong arithmetic, so it
                // truncates toward zero.
                uint limit = status.glimit != 0u ? status.glimit : gsm.glimit != 0u ? gsm.glimit : 5242880u;
                // Casting to ulong before the multiplication matters. With uint arithmetic,
                // 50,000,000 bytes × 100 = 5,000,000,000 would overflow past 4,294,967,295 and
                // give a wrong percentage.
                sb.AppendFormat("{0:D} ~ {1:D}%", (object)status.bytes, (object)((ulong)status.bytes * 100u / limit));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Shows the operator id and name, then a tab and the registration state, then the SIM
        /// state. Each later part needs one more record: the registration state needs the status,
        /// and the SIM state also needs the version. A missing GSM block gives "?".
        /// </summary>
        [Solvario.DisplayAttribute("GSM Operator", "Operátor sítě")]
        [Solvario.GridAttribute(Odd = false)]
        public string GsmOperator {
            get {
                Level.GetGsm gsm = unit?.gsm;
                if ((object)gsm == null) {
                    return "?";
                }
                sb.Length = 0;
                sb.AppendFormat(Solvario.Lang.Lfmt("{0:D} {1}", new object[] { gsm.operId, gsm.operName }));
                Level.Status status = unit?.sta;
                if ((object)status == null) {
                    return sb.ToString();
                }
                sb.Append('\t');
                sb.Append(QuateRix.GsmData.RegStaStr(status.reg));
                Level.Versions version = unit.ver;
                if ((object)version == null) {
                    return sb.ToString();
                }
                sb.Append(";  SIM: ");
                // The second argument is true only when the firmware is at least 5.3 and bit value
                // 2 of gsm.ind is set. The && short-circuit means the ind bit is never read for
                // older firmware.
                sb.Append(QuateRix.GsmData.SimStaStr(status.sim, version.AtLeast(5, 3) && (gsm.ind & 2u) != 0u));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Carries no value of its own. The Header grid flag and the display name let this property
        /// act as a section title row above the time rows.
        /// </summary>
        [Solvario.DisplayAttribute("Date and Time", "Datum a čas")]
        [Solvario.GridAttribute(Header = true)]
        public string _TIME {
            get {
                return "";
            }
        }

        [Solvario.DisplayAttribute("Local Time", "Lokální čas")]
        public string LocalTime {
            get {
                Level.Status status = unit?.sta;
                // A local time equal to DateTime.MinValue is treated as not yet known and gives
                // "?", just like a missing status.
                if ((object)status != null && !(status.local == System.DateTime.MinValue)) {
                    // The second column is the run time since start: runsec is passed to
                    // FormatDelay as a double.
                    return Solvario.Lang.Lfmt(Solvario.Lang.Cz ? "{0:yyyy-MM-dd HH:mm:ss}\tOd startu: {1}" : "{0:yyyy-MM-dd HH:mm:ss}\tFrom Start: {1}",
                        new object[] { status.local, Level.Record.FormatDelay((double)status.runsec) });
                }
                return "?";
            }
        }

        [Solvario.DisplayAttribute("Internal Time (UTC)", "Vnitřní čas (UTC)")]
        public string InternalTime {
            get {
                Level.Status status = unit?.sta;
                if ((object)status == null) {
                    return "?";
                }
                // A delta of 0 or 100 means no clock correction is shown, and the percentage shown
                // otherwise is delta minus 100. For example, delta 103 gives "Correction: 3% " and
                // delta 97 gives "-3% ". When warning bits 2 or 4 are set, a trailing tab is added
                // so the warning suffix lands in the second column. Formats without {1} simply
                // ignore the extra argument.
                string format = status.delta == 0u || status.delta == 100u
                    ? ((status.warn & 6) == 0 ? "{0:yyyy-MM-dd HH:mm:ss}" : "{0:yyyy-MM-dd HH:mm:ss}\t ")
                    : (Solvario.Lang.Cz ? "{0:yyyy-MM-dd HH:mm:ss}\tKorekce: {1:D}% " : "{0:yyyy-MM-dd HH:mm:ss}\tCorrection: {1:D}% ");
                string text = Solvario.Lang.Lfmt(format, new object[] { status.time, (int)status.delta - 100 });
                // Only one warning is appended. Bit value 4 ("no RTC") takes priority over bit
                // value 2 ("crystal defect?").
                if ((status.warn & 4) != 0) {
                    text += Solvario.Lang.Cz ? "(bez RTC)" : "(no RTC)";
                } else if ((status.warn & 2) != 0) {
                    text += Solvario.Lang.Cz ? "(defekt krystalu?)" : "(crystal defect?)";
                }
                return text;
            }
        }

        [Solvario.DisplayAttribute("GPS Time (UTC)", "GPS čas (UTC)")]
        public string GpsTime {
            get {
                Level.Status status = unit?.sta;
                // The status path shows the current GPS time, then in parentheses the time of the
                // last fix and that fix's time flag text.
                if ((object)status != null && status.hasGps) {
                    return Solvario.Lang.Lfmt("{0:yyyy-MM-dd HH:mm:ss}\t({1:yyyy-MM-dd HH:mm:ss}; {2})",
                        new object[] { status.gpsCurr.Time, status.gpsLast.Time, status.gpsLast.TimeFlagStr });
                }
                Level.GPS gps = unit?.gps;
                if ((object)gps != null) {
                    // The fallback shows only the time of the separate GPS block and, like other
                    // readers of that block, relies on it being a GpsSmall.
                    return Solvario.Lang.Lfmt("{0:yyyy-MM-dd HH:mm:ss}", new object[] { ((Level.GpsSmall)gps).time });
                }
                return "?";
            }
        }

        /// <summary>
        /// Empty grid row with a blank display name, used as a spacer before the identification
        /// section.
        /// </summary>
        [Solvario.GridAttribute(Empty = true)]
        [Solvario.DisplayAttribute(" ")]
        public string _DALLAS_ {
            get {
                return "";
            }
        }

        [Solvario.DisplayAttribute("Identification (iButton, nRF, Driver ID)", "Identifikace (klíčenky a karty)")]
        [Solvario.GridAttribute(Header = true)]
        public string _DALLAS {
            get {
                return "";
            }
        }

        /// <summary>
        /// Prints a 64-bit chip address as the low byte in two hex digits, a slash, the middle 48
        /// bits in twelve hex digits, an asterisk and the top byte. For example, 0x2A0000012345670C
        /// prints as "0C/000001234567*2A ", followed by the chip's name or "-" when the name is
        /// empty or null. The address comes from the status block when fw510 is set, and from
        /// unit.key otherwise; without either source the result is "?".
        /// </summary>
        [Solvario.DisplayAttribute("Logged-in Chip", "Přihlášený čip")]
        public string CurrChip {
            get {
                Level.Status status = unit?.sta;
                if ((object)status != null && status.fw510) {
                    sb.Length = 0;
                    sb.AppendFormat("{0:X2}/{1:X12}*{2:X2} ", (object)(byte)status.currBtn.addr, (object)(status.currBtn.addr >> 8 & 0xFFFFFFFFFFFFul), (object)(byte)(status.currBtn.addr >> 56));
                    sb.Append(Solvario.STR.IsEmptyOrNull(status.currBtn.name) ? "-" : status.currBtn.name);
                    return sb.ToString();
                }
                Level.DallasKeys keys = unit?.key;
                if ((object)keys == null) {
                    return "?";
                }
                sb.Length = 0;
                sb.AppendFormat("{0:X2}/{1:X12}*{2:X2} ", (object)(byte)keys.curr.addr, (object)(keys.curr.addr >> 8 & 0xFFFFFFFFFFFFul), (object)(byte)(keys.curr.addr >> 56));
                sb.Append(Solvario.STR.IsEmptyOrNull(keys.curr.name) ? "-" : keys.curr.name);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Same address layout and source choice as CurrChip, reading lastBtn from the status block
        /// or last from the key block.
        /// </summary>
        [Solvario.DisplayAttribute("Last Chip", "Poslední čip")]
        public string LastChip {
            get {
                Level.Status status = unit?.sta;
                if ((object)status != null && status.fw510) {
                    sb.Length = 0;
                    sb.AppendFormat("{0:X2}/{1:X12}*{2:X2} ", (object)(byte)status.lastBtn.addr, (object)(status.lastBtn.addr >> 8 & 0xFFFFFFFFFFFFul), (object)(byte)(status.lastBtn.addr >> 56));
                    sb.Append(Solvario.STR.IsEmptyOrNull(status.lastBtn.name) ? "-" : status.lastBtn.name);
                    return sb.ToString();
                }
                Level.DallasKeys keys = unit?.key;
                if ((object)keys == null) {
                    return "?";
                }
                sb.Length = 0;
                sb.AppendFormat("{0:X2}/{1:X12}*{2:X2} ", (object)(byte)keys.last.addr, (object)(keys.last.addr >> 8 & 0xFFFFFFFFFFFFul), (object)(byte)(keys.last.addr >> 56));
                sb.Append(Solvario.STR.IsEmptyOrNull(keys.last.name) ? "-" : keys.last.name);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Same address layout and source choice as CurrChip, reading prevBtn from the status block
        /// or prev from the key block.
        /// </summary>
        [Solvario.DisplayAttribute("Previous Chip", "Předchozí čip")]
        public string PrevChip {
            get {
                Level.Status status = unit?.sta;
                if ((object)status != null && status.fw510) {
                    sb.Length = 0;
                    sb.AppendFormat("{0:X2}/{1:X12}*{2:X2} ", (object)(byte)status.prevBtn.addr, (object)(status.prevBtn.addr >> 8 & 0xFFFFFFFFFFFFul), (object)(byte)(status.prevBtn.addr >> 56));
                    sb.Append(Solvario.STR.IsEmptyOrNull(status.prevBtn.name) ? "-" : status.prevBtn.name);
                    return sb.ToString();
                }
                Level.DallasKeys keys = unit?.key;
                if ((object)keys == null) {
                    return "?";
                }
                sb.Length = 0;
                sb.AppendFormat("{0:X2}/{1:X12}*{2:X2} ", (object)(byte)keys.prev.addr, (object)(keys.prev.addr >> 8 & 0xFFFFFFFFFFFFul), (object)(byte)(keys.prev.addr >> 56));
                sb.Append(Solvario.STR.IsEmptyOrNull(keys.prev.name) ? "-" : keys.prev.name);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Same address layout and source choice as CurrChip, reading connBtn from the status block
        /// or conn from the key block.
        /// </summary>
        [Solvario.DisplayAttribute("Connected Chip", "Přiložený čip")]
        public string ConnChip {
            get {
                Level.Status status = unit?.sta;
                if ((object)status != null && status.fw510) {
                    sb.Length = 0;
                    sb.AppendFormat("{0:X2}/{1:X12}*{2:X2} ", (object)(byte)status.connBtn.addr, (object)(status.connBtn.addr >> 8 & 0xFFFFFFFFFFFFul), (object)(byte)(status.connBtn.addr >> 56));
                    sb.Append(Solvario.STR.IsEmptyOrNull(status.connBtn.name) ? "-" : status.connBtn.name);
                    return sb.ToString();
                }
                Level.DallasKeys keys = unit?.key;
                if ((object)keys == null) {
                    return "?";
                }
                sb.Length = 0;
                sb.AppendFormat("{0:X2}/{1:X12}*{2:X2} ", (object)(byte)keys.conn.addr, (object)(keys.conn.addr >> 8 & 0xFFFFFFFFFFFFul), (object)(byte)(keys.conn.addr >> 56));
                sb.Append(Solvario.STR.IsEmptyOrNull(keys.conn.name) ? "-" : keys.conn.name);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Shows two driver ids separated by a space, each shown as "-" when empty. Only product
        /// ids 0 and 197 are handled, and all others give "-". With a CAN-capable status, a CAN
        /// mode below 12 gives "-". Otherwise the separate CAN state is used: it must report fw506
        /// or the result is "?", and its configured mode must be 12 or more.
        /// </summary>
        [Solvario.DisplayAttribute("Drivers (FMS)", "Řidiči (FMS)")]
        public string Drivers {
            get {
                Level.Versions version = unit?.ver;
                if ((object)version == null) {
                    return "?";
                }
                if ((byte)version.ptid != 0 && (byte)version.ptid != 197) {
                    return "-";
                }
                Level.Status status = unit?.sta;
                if ((object)status != null && status.hasCan) {
                    if (status.can.mode >= 12) {
                        return Solvario.Lang.Lfmt("{0} {1}", new object[] {
                            Solvario.STR.IsEmptyOrNull(status.drvid1) ? "-" : status.drvid1,
                            Solvario.STR.IsEmptyOrNull(status.drvid2) ? "-" : status.drvid2 });
                    }
                    return "-";
                }
                Level.CanState can = unit?.can;
                if ((object)can == null || !can.fw506) {
                    return "?";
                }
                if (can.cfg.mode < 12) {
                    return "-";
                }
                return Solvario.Lang.Lfmt("{0} {1}", new object[] {
                    Solvario.STR.IsEmptyOrNull(can.drvid1) ? "-" : can.drvid1,
                    Solvario.STR.IsEmptyOrNull(can.drvid2) ? "-" : can.drvid2 });
            }
        }

        [Solvario.DisplayAttribute("CAN Bus, GPS and Motion Sensor", "CAN Bus, GPS a senzor pohybu")]
        [Solvario.GridAttribute(Header = true)]
        public string _CAN_GPS_3D {
            get {
                return "";
            }
        }

        /// <summary>
        /// Shows engine revolutions, with a raw value of 65535 meaning no reading and shown as "-".
        /// The raw value is scaled by 0.125 through FireMath.xmul. A tab then adds the CAN speed
        /// setting and mode names, converted from the enums Level.C7.CS and Level.C7.CM. In the
        /// fallback path, those names appear only when the CAN state reports fw506.
        /// </summary>
        [Solvario.DisplayAttribute("Revolutions", "Otáčky")]
        [Solvario.GridAttribute(Odd = false)]
        public string Engine {
            get {
                Level.Versions version = unit?.ver;
                if ((object)version == null) {
                    return "?";
                }
                if ((byte)version.ptid != 0 && (byte)version.ptid != 197) {
                    return "-";
                }
                // unit is non-null here because its version was read above, so no null-conditional
                // is needed.
                Level.Status status = unit.sta;
                if ((object)status != null && status.hasCan) {
                    sb.Length = 0;
                    // In the status path, a missing CAN data flag or a zero rate also hides the
                    // revolutions, not just the 65535 marker. The mode text is still appended
                    // after the "-".
                    if (!status.hasCanData || status.can.rate == 0 || status.erpm == 65535) {
                        sb.Append("-");
                    } else {
                        sb.AppendFormat("{0:F0}/min", (object)Solvario.FireMath.xmul(status.erpm, 0.125));
                    }
                    sb.AppendFormat(Solvario.Lang.Cz ? "\tRežim: {0} {1}" : "\tMode: {0} {1}",
                        (object)Solvario.FireEnum.Convert((Level.C7.CS)status.can.rate),
                        (object)Solvario.FireEnum.Convert((Level.C7.CM)status.can.mode));
                    return sb.ToString();
                }
                Level.CanState can = unit.can;
                if ((object)can == null) {
                    return "?";
                }
                sb.Length = 0;
                if (can.erpm == 65535) {
                    sb.Append("-");
                } else {
                    sb.AppendFormat("{0:F0}/min", (object)Solvario.FireMath.xmul(can.erpm, 0.125));
                }
                if (can.fw506) {
                    sb.AppendFormat(Solvario.Lang.Cz ? "\tRežim: {0} {1}" : "\tMode: {0} {1}",
                        (object)Solvario.FireEnum.Convert((Level.C7.CS)can.cfg.rate),
                        (object)Solvario.FireEnum.Convert((Level.C7.CM)can.cfg.mode));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// The first column is the CAN odometer and the tab-separated second column is the GPS
        /// odometer. Products other than 0 and 197 get "-" for the CAN part but can still show the
        /// GPS part. Both CAN and status GPS values are in metres and scaled to km, so 123456789
        /// prints "123456.789 km". When no GPS source exists, the string ends after the CAN part.
        /// </summary>
        [Solvario.DisplayAttribute("Odometer", "Tachometr")]
        public string Tacho {
            get {
                Level.Versions version = unit?.ver;
                if ((object)version == null) {
                    return "?";
                }
                Level.Status status = unit?.sta;
                sb.Length = 0;
                if ((byte)version.ptid != 0 && (byte)version.ptid != 197) {
                    sb.Append("-");
                } else if ((object)status != null && status.hasCan) {
                    if (!status.hasCanData || status.can.rate == 0) {
                        sb.Append("-");
                    } else {
                        sb.AppendFormat("{0:F3} km", (object)(status.canTacho * 0.001));
                    }
                } else {
                    Level.CanState can = unit?.can;
                    if ((object)can == null) {
                        sb.Append("?");
                    } else {
                        sb.AppendFormat("{0:F3} km", (object)(can.tacho * 0.001));
                    }
                }
                if ((object)status != null && status.hasGps) {
                    sb.AppendFormat("\tGPS: {0:F3} km", (object)(status.gpsTacho * 0.001));
                    return sb.ToString();
                }
                Level.GPS gps = unit?.gps;
                if ((object)gps == null) {
                    return sb.ToString();
                }
                // Unlike status.gpsTacho, the separate GPS block's tacho is printed without the
                // 0.001 scaling.
                sb.AppendFormat("\tGPS: {0:F3} km", (object)gps.tacho);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Follows the same source order as Tacho. The CAN speed is stored in 1/256 km/h units, so
        /// a raw 12800 × 0.00390625 prints "50.0 km/h". The GPS speed after the tab is printed
        /// without scaling.
        /// </summary>
        [Solvario.DisplayAttribute("Speed", "Rychlost")]
        public string Speed {
            get {
                Level.Versions version = unit?.ver;
                if ((object)version == null) {
                    return "?";
                }
                Level.Status status = unit?.sta;
                sb.Length = 0;
                Level.GPS gps;
                if ((byte)version.ptid != 0 && (byte)version.ptid != 197) {
                    sb.Append("-");
                } else if ((object)status != null && status.hasCan) {
                    if (!status.hasCanData || status.can.rate == 0) {
                        sb.Append("-");
                    } else {
                        sb.AppendFormat("{0:F1} km/h", (object)(status.speed * 0.00390625));
                    }
                } else {
                    Level.CanState can = unit?.can;
                    if ((object)can == null) {
                        sb.Append("?");
                    } else {
                        sb.AppendFormat("{0:F1} km/h", (object)(can.speed * 0.00390625));
                    }
                }
                if ((object)status != null && status.hasGps) {
                    sb.AppendFormat("\tGPS: {0:F1} km/h", (object)status.gpsLast.Speed);
                    return sb.ToString();
                }
                gps = unit?.gps;
                if ((object)gps == null) {
                    return sb.ToString();
                }
                sb.AppendFormat("\tGPS: {0:F1} km/h", (object)((Level.GpsSmall)gps).speed);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Shows the fuel level, consumed fuel and current economy. The level is printed as fuell ×
        /// 0.4 percent followed by the same raw value with "L". For example, fuell 200 gives "80.0%
        /// / 200L", except in CAN modes 2 and 10, which print only "200L".
        /// </summary>
        [Solvario.DisplayAttribute("Fuel Tank", "Nádrž")]
        public string Tank {
            get {
                Level.Versions version = unit?.ver;
                if ((object)version == null) {
                    return "?";
                }
                sb.Length = 0;
                if ((byte)version.ptid != 0 && (byte)version.ptid != 197) {
                    return "-";
                }
                Level.Status status = unit?.sta;
                if ((object)status != null && status.hasCan) {
                    if (!status.hasCanData || status.can.rate == 0) {
                        return "-";
                    }
                    sb.Length = 0;
                    // Both format strings take the same two arguments; the "{1:D}L" form simply
                    // ignores the percentage argument.
                    sb.AppendFormat(status.can.mode == 2 || status.can.mode == 10 ? "{1:D}L" : "{0:F1}% / {1:D}L", (object)(status.fuell * 0.4), (object)status.fuell);
                    sb.Append(Solvario.Lang.Cz ? "\tSpotřebováno: " : "\tConsumed: ");
                    sb.AppendFormat("{0:F3} L", (object)(status.fuelc * 0.001));
                    sb.Append(Solvario.Lang.Cz ? ",  Aktuální: " : ",  Economy: ");
                    // frate counts 0.05 L/h, so 300 gives 15.0 L/h, and fecon counts 1/512 km/L.
                    // L/100km is 100 ÷ (fecon/512), which is 51200/fecon: fecon 4096 gives 8.00
                    // km/L and 12.5 L/100km. A zero fecon prints 0 rather than dividing by zero,
                    // which would give infinity.
                    sb.AppendFormat("{0:F1} L/h, {1:F2} km/L, {2:F1} L/100km", (object)(status.frate * 0.05), (object)(status.fecon * 0.001953125), (object)(status.fecon != 0 ? 51200d / status.fecon : 0d));
                    return sb.ToString();
                }
                Level.CanState can = unit?.can;
                if ((object)can == null) {
                    return "?";
                }
                sb.Length = 0;
                // Without fw506 the configured mode is unknown and taken as 0, so the percentage
                // form is used.
                byte mode = (byte)(can.fw506 ? can.cfg.mode : 0);
                sb.AppendFormat(mode == 2 || mode == 10 ? "{1:D}L" : "{0:F1}% / {1:D}L", (object)(can.fuell * 0.4), (object)can.fuell);
                sb.Append(Solvario.Lang.Cz ? "\tSpotřebováno: " : "\tConsumed: ");
                sb.AppendFormat("{0:F3} L", (object)(can.fuelc * 0.001));
                sb.Append(Solvario.Lang.Cz ? ",  Aktuální: " : ",  Economy: ");
                sb.AppendFormat("{0:F1} L/h, {1:F2} km/L, {2:F1} L/100km", (object)(can.frate * 0.05), (object)(can.fecon * 0.001953125), (object)(can.fecon != 0 ? 51200d / can.fecon : 0d));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Product ids 2 through 74 give "-". A missing unit or version yields id 0, so the method
        /// still goes on. The 3D data comes from the status block when fw510 is set, and otherwise
        /// from the CAN state, with "?" when neither exists. The overall magnitude uses a 0.02
        /// scale, so mg 50 prints "G: 1.00 [50]". The three axes follow, then roll, pitch and yaw
        /// in degrees.
        /// </summary>
        [Solvario.DisplayAttribute("Motion Sensor (3D)", "Senzor pohybu (3D)")]
        public string Motion {
            get {
                System.Nullable<Level.Versions.ProductId> productId = unit?.ver?.ptid;
                byte ptid = productId.HasValue ? (byte)productId.GetValueOrDefault() : (byte)0;
                if (ptid > 1 && ptid < 75) {
                    return "-";
                }
                Level.Status.M3D motion;
                Level.Status status = unit?.sta;
                if ((object)status != null && status.fw510) {
                    motion = status.m3d;
                } else {
                    Level.CanState can = unit?.can;
                    if ((object)can == null) {
                        return "?";
                    }
                    motion = can.m3d;
                }
                sb.Length = 0;
                sb.AppendFormat("G: {0,4:F2} [{1:D}]", (object)(motion.mg * 0.02), (object)motion.mg);
                AppendAxis("  X: ", motion.mx);
                AppendAxis("  Y: ", motion.my);
                AppendAxis("  Z: ", motion.mz);
                // The angles are computed from the raw axis values and converted to degrees with
                // 180/π. A reading of x 0, y 0, z -50 gives roll atan2(0, 50) = 0, pitch atan2(0,
                // 50) = 0 and yaw atan2(0, 0) = 0, printed as "(0°,0°,0°)". Negating an sbyte
                // promotes it to int, so -(-128) is 128 with no overflow.
                double roll = System.Math.Atan2((double)(-motion.my), (double)(-motion.mz));
                double pitch = System.Math.Atan2((double)motion.mx, -motion.mz * System.Math.Cos(roll) - motion.my * System.Math.Sin(roll));
                double yaw = System.Math.Atan2((double)(-motion.my), (double)motion.mx);
                sb.AppendFormat("   ({0:F0}°,{1:F0}°,{2:F0}°)", (object)(roll * 57.29577951308232), (object)(pitch * 57.29577951308232), (object)(yaw * 57.29577951308232));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Appends one axis as a sign character and a magnitude scaled by 0.02, then the raw
        /// magnitude in brackets. The sign is a space for zero, so v = -25 gives "-0.50 [-25]" and
        /// v = 0 gives " 0.00 [ 0]". The int cast before Math.Abs matters because Math.Abs on an
        /// sbyte of -128 throws OverflowException.
        /// </summary>
        private void AppendAxis(string hdr, sbyte v) {
            char sign = v >= 0 ? (v == 0 ? ' ' : '+') : '-';
            sb.Append(hdr);
            sb.AppendFormat("{0}{1,4:F2} ", (object)sign, (object)System.Math.Abs(v * 0.02));
            sb.AppendFormat("[{0}{1,2:D}]", (object)sign, (object)System.Math.Abs((int)v));
        }

        /// <summary>
        /// A single builder is reused by every getter in GenData. Each user must set Length to 0
        /// before appending.
        /// </summary>
        private System.Text.StringBuilder sb = new System.Text.StringBuilder();
    }

    [Solvario.DisplayAttribute("GPS State", "Stav GPS")]
    public partial class GpsData : QuateRix.IStateView {
        /// <summary>
        /// The reason argument is not used: every row under PROPS.Root is refreshed, whatever
        /// triggered the call.
        /// </summary>
        public void RefreshView(QuateRix.StateViewRefresh reason) {
            foreach (Solvario.Grid.Row row in QuateRix.PROPS.Root) {
                row.RefreshValue();
            }
        }

        /// <summary>
        /// Always resolves to the last entry of UNITS at the moment of the call. Every accessor
        /// below goes through it, so values can come from a different unit after that list changes.
        /// </summary>
        internal QuateRix.Unit unit {
            get {
                return QuateRix.UNITS.Last;
            }
        }

        /// <summary>
        /// Like the other "no" flags below, nover and nosta are true both when the unit is missing
        /// and when its record is missing.
        /// </summary>
        internal Level.Versions ver {
            get {
                return unit?.ver;
            }
        }

        internal bool nover {
            get {
                return (object)unit?.ver == null;
            }
        }

        internal Level.Status sta {
            get {
                return unit?.sta;
            }
        }

        internal bool nosta {
            get {
                return (object)unit?.sta == null;
            }
        }

        /// <summary>
        /// Is false, not null, when the unit or status is missing, so callers can branch on it
        /// directly.
        /// </summary>
        internal bool hasGps {
            get {
                return unit?.sta?.hasGps == true;
            }
        }

        /// <summary>
        /// last, curr, gps and igps dereference unit without null checks. Callers test hasGps,
        /// nogps or noigps first, as Tacho, Time and Latitude do.
        /// </summary>
        internal Level.Status.GpsData last {
            get {
                return unit.sta.gpsLast;
            }
        }

        internal Level.Status.GpsData curr {
            get {
                return unit.sta.gpsCurr;
            }
        }

        internal Level.GPS gps {
            get {
                return unit.gps;
            }
        }

        internal bool nogps {
            get {
                return (object)unit?.gps == null;
            }
        }

        internal Level.IGPS igps {
            get {
                return unit.igps;
            }
        }

        internal bool noigps {
            get {
                return (object)unit?.igps == null;
            }
        }

        /// <summary>
        /// Reports false when no status is present.
        /// </summary>
        internal bool dual {
            get {
                return sta?.gpsDual ?? false;
            }
        }

        /// <summary>
        /// Maps the GPS filter status to text. A missing status or 0 gives "-", any other value of
        /// 1 or below means an invalid position, and 2, 3 and 4 name specific filters. Every other
        /// value is shown as an unknown filter.
        /// </summary>
        private string fltstr {
            get {
                if (nosta || sta.gpsFltSta == 0) {
                    return "-";
                }
                if (sta.gpsFltSta <= 1) {
                    return Solvario.Lang.Cz ? "pozice neplatná" : "position not valid";
                }
                if (sta.gpsFltSta == 2) {
                    return Solvario.Lang.Cz ? "filtrováno konfigurací" : "filtered by configuration";
                }
                if (sta.gpsFltSta == 3) {
                    return Solvario.Lang.Cz ? "filtr prvních 10ti pozic" : "first 10 positions filtered";
                }
                if (sta.gpsFltSta == 4) {
                    return Solvario.Lang.Cz ? "rychlostní filtr" : "speed filter";
                }
                return Solvario.Lang.Cz ? "neznámý filtr" : "unknown filter";
            }
        }

        /// <summary>
        /// The filter text is added only when the filter status is non-zero and the GPS is neither
        /// disabled nor sleeping. While sleeping, a GpsMode of -2 is shown as a temporary wakeup.
        /// From firmware major 6 on, the antenna bits (mask 192) can add a suffix: bit value 128
        /// means an external antenna, and otherwise bit value 64 means a shorted antenna.
        /// </summary>
        [Solvario.DisplayAttribute("State", "Stav")]
        public string Power {
            get {
                string text = nosta ? "?" : Solvario.Lang.lfmt(
                    sta.gpsFltSta == 0 || sta.S[1u] || (sta.slp & 2) != 0 ? "{0}" : "{0}, {1}",
                    new object[] {
                        sta.S[1u] ? (Solvario.Lang.Cz ? "Vypnuto" : "Disabled")
                        : (sta.slp & 2) != 0
                            ? ((int)sta.GpsMode == -2 ? (Solvario.Lang.Cz ? "Dočasně vzbuzena" : "Temporary Wakeup") : (Solvario.Lang.Cz ? "Snížená spotřeba" : "Sleeping"))
                            : (Solvario.Lang.Cz ? "Normální spotřeba" : "Running"),
                        fltstr });
                // The order of these tests matters. nover is checked before ver.fwmajor and nosta
                // before sta.gpsDrvSta, so the short-circuit never reads a member of a null
                // record.
                if (nover || nosta || ver.fwmajor < 6 || (sta.gpsDrvSta & 192) == 0) {
                    return text;
                }
                return text + ((sta.gpsDrvSta & 128) != 0
                    ? (Solvario.Lang.Cz ? ", Externí anténa" : ", External antenna")
                    : (Solvario.Lang.Cz ? ", Zkrat antény" : ", Antenna shorted"));
            }
        }

        /// <summary>
        /// With a GPS-reporting status, a firmware string is used when present. Otherwise a
        /// hardware major of 0 gives "-", and any other version is printed as software/hardware
        /// with two-digit minors. The fallback splits the packed 16-bit values in ver, so gpsSw
        /// 0x0203 and gpsHw 0x0110 give "2.03/1.16".
        /// </summary>
        [Solvario.DisplayAttribute("Module Version", "Verze modulu")]
        public string Version {
            get {
                string text = hasGps
                    ? (sta.gpsFwStr != null ? sta.gpsFwStr
                        : sta.gpsHwMajor == 0 ? "-"
                        : Solvario.Lang.lfmt("{0:D}.{1:D2}/{2:D}.{3:D2}", new object[] { sta.gpsSwMajor, sta.gpsSwMinor, sta.gpsHwMajor, sta.gpsHwMinor }))
                    : nover || nogps ? "?"
                    : ver.gpsHw == 0 ? "-"
                    : Solvario.Lang.lfmt("{0:D}.{1:D2}/{2:D}.{3:D2}", new object[] { ver.gpsSw >> 8, ver.gpsSw & 255, ver.gpsHw >> 8, ver.gpsHw & 255 });
                // A second firmware string, when the status has one, is joined with " + ". Because
                // of sta?., this also works when there is no status.
                string second = sta?.gpsFwStr2;
                if (second != null) {
                    return text + " + " + second;
                }
                return text;
            }
        }

        /// <summary>
        /// The status value is in metres and is scaled to km. The separate GPS block's tacho is
        /// printed as stored, and "?" appears only when neither source exists.
        /// </summary>
        [Solvario.DisplayAttribute("Odometer", "Tachometr")]
        public string Tacho {
            get {
                if (!hasGps) {
                    if (!nogps) {
                        return Solvario.Lang.Lfmt("{0:F3} km", new object[] { gps.tacho });
                    }
                    return "?";
                }
                return Solvario.Lang.Lfmt("{0:F3} km", new object[] { sta.gpsTacho * 0.001 });
            }
        }

        /// <summary>
        /// Blank spacer row that separates the section above from the last-valid-data header.
        /// </summary>
        [Solvario.GridAttribute(Empty = true)]
        [Solvario.DisplayAttribute(" ")]
        public string _LAST_ {
            get {
                return "";
            }
        }

        /// <summary>
        /// Header row for the last valid GPS fix; the rows that follow read last or the separate
        /// GPS block.
        /// </summary>
        [Solvario.DisplayAttribute("Last Valid GPS Data", "Poslední platná GPS data")]
        [Solvario.GridAttribute(Header = true)]
        public string _LAST {
            get {
                return "";
            }
        }

        /// <summary>
        /// Shows the fix time and, in parentheses, its age. The age is the creation time of the
        /// packet carrying the data minus the fix time, truncated to whole seconds. When the fix is
        /// not valid, the age is replaced by "-". The status path also appends the fix's time flag
        /// text.
        /// </summary>
        [Solvario.DisplayAttribute("Time", "Čas")]
        public string Time {
            get {
                if (!hasGps) {
                    if (!nogps) {
                        return Solvario.Lang.lfmt("{0:HH:mm:ss dd. MM. yyyy} ({1})", new object[] {
                            ((Level.GpsSmall)gps).time,
                            !((Level.GpsSmall)gps).valid ? "-" : Level.Record.FormatDelay((int)(((Level.Payload)gps).Packet.Created - ((Level.GpsSmall)gps).time).TotalSeconds) });
                    }
                    return "?";
                }
                return Solvario.Lang.lfmt("{0:HH:mm:ss dd. MM. yyyy} ({1}, {2})", new object[] {
                    last.Time,
                    !last.vld ? "-" : Level.Record.FormatDelay((int)(((Level.Payload)sta).Packet.Created - last.Time).TotalSeconds),
                    last.TimeFlagStr });
            }
        }

        /// <summary>
        /// Prints the absolute latitude with a hemisphere word, so -33.5 gives "33.500000° South"
        /// and 0 counts as North. In the status path, the value comes from last.Latitude but the
        /// hemisphere is chosen from the sign of last.lat.
        /// </summary>
        [Solvario.DisplayAttribute("Latitude", "Zeměpisná šířka")]
        public string Latitude {
            get {
                if (!hasGps) {
                    if (!nogps) {
                        return Solvario.Lang.lfmt("{0:F6}° {1}", new object[] {
                            System.Math.Abs(((Level.GpsSmall)gps).lat),
                            ((Level.GpsSmall)gps).lat >= 0d ? (Solvario.Lang.Cz ? "Severní" : "North") : (Solvario.Lang.Cz ? "Jižní" : "South") });
                    }
                    return "?";
                }
                return Solvario.Lang.lfmt("{0:F6}° {1}", new object[] {
                    System.Math.Abs(last.Latitude),
                    last.lat >= 0 ? (Solvario.Lang.Cz ? "Severní" : "North") : (Solvario.Lang.Cz ? "Jižní" : "South") });
            }
        }
    }
}
