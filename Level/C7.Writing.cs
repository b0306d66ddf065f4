/*
 * Serializes a unit's configuration into two streams and manages the object that holds it. _write
 * first asks Prepare for a write context and the list of objects to place. It then writes the
 * fixed parameter block to b field by field, and the variable data area to x: tables, objects at
 * precomputed offsets, the offset list, the user command and the extension. The constructors build
 * every sub-object before Clear resets them. The Update flag suppresses property notifications and
 * propagates to nested IMassUpdate fields during batch changes.
 */
using System;
using System.IO;
using System.Data;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using Solvario;
using static Solvario.Notifying;

namespace Level
{
	public partial class C7 : WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7
	{
		/// <summary>
		/// The order of every write call defines the binary layout, so inserting, removing or
		/// resizing a field shifts every later field in b or x.
		/// </summary>
		private void _write(Stream b, Stream x)
		{
			var wrctx = new WriteContext(this);
			// Prepare must run before any header field that uses context values (extoff, minver,
			// the fst* first-object offsets), and it supplies the objects written into x further
			// down.
			var vals = Prepare(wrctx);
			b.w(26277).w((ushort) 12);
			b.str(pin, 8).str(psw, 16);
			// The crash flag byte is 2 when ex.crd is set and 0 otherwise.
			b.b(!ex.crd ? 0 : 2).b(0xff).w(ex.crdInt).f(ex.crdLow).str(ex.crdCmd, 16);              //paramCrashing, or paramCrashingRound(), or not seted
			b.str(apn, 48).str(gusr, 48).str(gpsw, 48);                                             //gprsAccess
			b.U(key.k0).U(key.k1).U(key.k2).U(key.k3);                                              //serverKey
			// Transmit mode is 3 when proto.fire() is true, else 1 for teltonika, else 2. fire is
			// tested first, so it wins if both report true.
			b.b(!proto.fire() ? !proto.teltonika() ? 2 : 1 : 3);                                    //transmitMode
			b.b(1).b(1).b(1);                                                                       //gprsValueEnable, gprsModeChoice, gpsLBS, irqDiskInit, 
			b.w(orTime);                                                                    //orGlobal
			server.Write(b);                                                                        //orServer1
			b.u(orLimit);
			// The I/O block always holds seven entries. For the listed unit types, each of the
			// first entries is written with the mode of a paired output further down io.
			switch (utype)
			{
                case UT.SD8EX:
                case UT.OpenCan:
					// SD8EX and OpenCan pair io[i] with io[7+i] for i below 5, so io[2] takes
					// io[9]'s mode. Entry 5 is Analog on OpenCan but Input on SD8EX, and entry 6
					// is Input.
					for (int i=0; i<7; ++i)
                        ((HwInOut) io[i]).Write(b, i < 5 ? ((HwOut2) io[7 + i]).mode : 
							i == 5 && utype == UT.OpenCan ? HwInOut.MODE.Analog :
							HwInOut.MODE.Input);
                    break;
				// CM4G pairs io[i] with io[6+i] for i from 0 to 5 and writes entry 6 as Disabled.
				case UT.CM4G:
					for (int i=0; i<7; ++i)
						((HwInOut) io[i]).Write(b, i < 6 ? ((HwOut2) io[6 + i]).mode :
							HwInOut.MODE.Disabled);
					break;
                // OpenCan2 pairs io[i] with io[5+i] for i from 0 to 4, and entries 5 and 6 are
                // Disabled.
                case UT.OpenCan2:
                    for (int i = 0; i < 7; ++i)
                        ((HwInOut)io[i]).Write(b, i < 5 ? ((HwOut2) io[5 + i]).mode :
                            HwInOut.MODE.Disabled);
                    break;
                // Other unit types write each entry through its own Write, with no paired mode.
                default:
					for (int i=0; i<7; ++i)
                        io[i].Write(b);
					break;
			}
			b.b(ex.minFix).b(ex.minSat).w(ex.maxDop).w(ex.maxAcc).w(_out55names);
			// The century byte comes from the clock at write time: a four-digit year divided by
			// 100 keeps its first two digits, so identical configurations can serialize
			// differently across centuries.
			b.w(f1).b((byte)(DateTime.UtcNow.Year/100)).b(opts.ras);               		     //paramHomeCountry, paramHomeCenturyFirstDigit, paramCurrentPlace (roaming attribute)
			b.i(logLimit).i(logModulo);			
			b.w(adcInt).w(pwr1lo).w(pwr1ok).w(pwr2lo).w(pwr2ok);
			sysact.Write(b);
			b.b(ex.volumeIn).b(ex.volumeOut).b(outs);
            // The device count word adds 2 to xtab.devs whenever the context holds an extension
            // offset.
            b.b((byte)io.DexCount).w(wrctx.extoff != 0 ? xtab.devs + 2 : xtab.devs);
            // Clears bit 31 of S (mask 0x7FFFFFFF) on the field itself, not only on the written
            // copy.
            S &= (SF)2147483647U; // vyMASKing flag mktc
            b.u(G).u(M).u((uint)S).u((uint)F);
            sysact.badPing.Write(b);
            sysact.pingOk.Write(b);
            sysact.oper.Write(b);
            sysact.bts.Write(b);
            // Each first-object offset falls back to 0 when the context has no such object.
            b.str(upsw, 16).str(ex.crdPfx, 32).w(wrctx.fstLogic?.off ?? 0).w(wrctx.fstSender?.off ?? 0).w(wrctx.fstPoly?.off ?? 0);
            //for paramMagicOilMode..paramMagicOilValCrankcase
            sysact.beOnRoad.Write(b);  // old Magic20
            b.b(m3mode).b(m3cval).b(m3ctime).b(m3gval);
            //stable size
            b.w(ringTmo);
            sysact.ring.Write(b);
			b.b((byte)m3xc).b((byte)m3yc).b((byte)m3zc).b((byte)m3gc).b(canbus).b(canmde).w((canflg));
			sysact.gsmGood.Write(b);
			sysact.gsmBad.Write(b);
			sysact.gprsAtt.Write(b);
			sysact.gprsDet.Write(b);
            b.u(gprsLimit).u(glRdAmount).w(glRdTime10s);
            sysact.gprsLim.Write(b);
			b.w(glHomeCtx).w(glVipCtx).w(glRoamCtx);
			b.b(glWarnMark).b(glGoodMark).w(glResetMin);
			sysact.gprsWarn.Write(b);
			sysact.gprsGood.Write(b);
			sysact.gprsNoLim.Write(b);
			b.u(glResetDec);
			b.b(iqOpBadVal).b(iqOpSysInc).w(iqOpMinRun).w(iqOpIncTmo).w(iqOpDearm).w(iqOpClean);
			sysact.badOper.Write(b);
			sysact.voiceCon.Write(b);
			sysact.voiceDis.Write(b);
			if (wrctx.fstNrfCard != null)
				b.w(wrctx.fstNrfCard.off);
			else
				b.w((ushort)0);
			sysact.nrfBeat.Write(b);
			sysact.nrfReset.Write(b);
			sysact.nrfAdded.Write(b);
			b.w(batOk).w(batChrg).w(batOn).w(batOff).b(wiegand).b(llsGra).w(llsMax);
			b.b(deBrakeTime).b(deBrakeSpd).b(deIdleTime).b(deHighRpm).b(deRpmTime).b(deRpmDelay);
			b.b(deClutchTm).b(deMinAccel).b(deAccelRpm).b(deAccelTime).b(deAccelDelay).b(deHiSpeed);
			b.b(deSpeedTime).b(deSpeedDelay).b(geDelay).b(geFallTime).b(geMinSpeed);
			b.b(geBrake1).b(geBrake2).b(geBrake3).b(geAccel1).b(geAccel2).b(geAccel3);
			b.b(geLeft1).b(geLeft2).b(geLeft3).b(geRight1).b(geRight2).b(geRight3);
			b.b(geProtMag).b(geProtTm).b(geFlags);
			sysact.deBrake.Write(b);
			sysact.deIdle.Write(b);
			sysact.deHighRpm.Write(b);
			sysact.deClutch.Write(b);
			sysact.deAccel.Write(b);
			sysact.deSpeed.Write(b);
			sysact.geBrake1.Write(b);
			sysact.geBrake2.Write(b);
			sysact.geBrake3.Write(b);
			sysact.geAccel1.Write(b);
			sysact.geAccel2.Write(b);
			sysact.geAccel3.Write(b);
			sysact.geLeft1.Write(b);
			sysact.geLeft2.Write(b);
			sysact.geLeft3.Write(b);
			sysact.geRight1.Write(b);
			sysact.geRight2.Write(b);
			sysact.geRight3.Write(b);
			sysact.geZProt.Write(b);
			sysact.obdCode.Write(b);
			sysact.batChOff.Write(b);
			sysact.batChrg.Write(b);
			sysact.batOn.Write(b);
			sysact.batOff.Write(b);
			sysact.batCon.Write(b);
			sysact.batDis.Write(b);

			b.u(crIp).w(crPort).w(crPktSize).w(crBadSize).b(crBadAfter).b(0);
			crHomeConfig.Write(b);
			crVipConfig.Write(b);
			crRoamConfig.Write(b);
			sysact.crSent.Write(b);
			sysact.crConf.Write(b);
			
			b.u(tco1mask).w(srcF004).w(srcFEC1).w(srcFEFC).w(srcFEE9).w(srcFEF1).w(srcF001);
			b.w(srcF003).w(srcFEF2).w(srcFEE5).w(srcFE70).w(srcFEEE).w(srcF005).w(srcFE6C);
            b.w(srcF000).u(erc1lo).u(erc1hi);

			sysact.wizfi.Write(b);
			b.b(deStartSpeed).b(deStopSpeed);
			b.b(deStartTime).b(deStopTime);
			sysact.deStart.Write(b);
			sysact.deStop.Write(b);

			b.b(deNrStSpeed).b(deNrSpSpeed);
			b.b(deNrStTime).b(deNrSpTime);
			sysact.deNrStart.Write(b);
			sysact.deNrStop.Write(b);

			b.b(deHiRpmPedal).b(0).b(geZHi).b(geZLo);
			sysact.geZBump.Write(b);

			b.b(highG).b(lowG).b(highG2).b(lowG2);
			sysact.highG.Write(b);
			sysact.highG2.Write(b);
			
			b.w(srcFEF5).w(_ucmdoff).u(bcrIp).w(bcrPort).b(bcrAfter); //GP-4 buffered messages
			//buffered speed explanation config
			b.b(sdNoSpeed).b(sdHiSpeed).b(sdLoSpeed);
			b.b(sdHiDecc1).b(sdHiDecc2).b(sdHiAcc1).b(sdHiAcc2);
			b.b(sdMiDecc1).b(sdMiDecc2).b(sdMiAcc1).b(sdMiAcc2);
			b.b(sdLoDecc1).b(sdLoDecc2).b(sdLoAcc1).b(sdLoAcc2);
			sysact.sdDecc1.Write(b);
			sysact.sdDecc2.Write(b);
			sysact.sdAcc1.Write(b);
			sysact.sdAcc2.Write(b);
			
			b.b(timeOff).b((byte)timeDst).str(interPfx, 8).str(localPfx, 7).b(nroamNum);
			sysact.natRoam.Write(b);
			sysact.noNatRoam.Write(b);
			crNatConfig.Write(b);
			b.w(srcFE43).w(srcFE44).w(srcFE45).w(srcFFE0).w(srcFFE2);
			
			sysact.smsSending.Write(b);
			sysact.smsSent.Write(b);
			sysact.smsError.Write(b);
			b.w(wrctx.minver);
			b.b((byte)utype).b(0);
			// bsoff is written with sb, a signed byte, unlike the surrounding fields.
			b.b(bswake).sb(bsoff);
			sysact.gotCredit.Write(b);
			sysact.usbPwr.Write(b);
			sysact.usbOff.Write(b);
			sysact.usbOpen.Write(b);
			sysact.usbClose.Write(b);
			
			b.b((byte)ex.dlsm).b(bsmSnap); //GP4 big messages
			sysact.motWake.Write(b);
			sysact.nrfFirst.Write(b);
			sysact.nrfSecond.Write(b);
			sysact.nrfLost.Write(b);
			
			b.w(bsRandom);
			// The four cr configs wrote their blocks earlier. Their first values follow here, then
			// their maximal values, each in home, vip, roam, nat order.
			b.u(crHomeConfig.first).u(crVipConfig.first).u(crRoamConfig.first).u(crNatConfig.first);
			b.u(crHomeConfig.maximal).u(crVipConfig.maximal).u(crRoamConfig.maximal).u(crNatConfig.maximal);
			sysact.canBusOn.Write(b);
			sysact.canBusOff.Write(b);
			sysact.canBusWarn.Write(b);
			b.b(canforce).b((byte)udpRoamFlg);
			b.u(me700lo).u(me700hi);
			b.u(me760lo).u(me760hi);
			b.u(me727lo).u(me727hi);
			sysact.drvIdChg.Write(b);
			sysact.drvId1Chg.Write(b);
			sysact.drvId2Chg.Write(b);
			sysact.writeReset.Write(b);

			// Seven more first-object offsets, each 0 when absent, followed by one reserved zero
			// word.
			b.w(wrctx.fstBeacon?.off ?? 0).w(wrctx.fstBleDoor?.off ?? 0).w(wrctx.fstBleTemp?.off ?? 0).w(wrctx.fstBleFuel?.off ?? 0).w(wrctx.fstEyeSensor?.off ?? 0).w(wrctx.fstLvlSensor?.off ?? 0).w(wrctx.fstBleFilter?.off ?? 0);
			b.w(0); // reserve offset

			// x opens with the table header: counts and offsets for texts, devices, actions and
			// phones, the end offset and the VIP count, then each VIP number as 32 bits.
			x.w(xtab.ntext).w(xtab.texts).w(xtab.ndev).w(xtab.devs).w(xtab.nact).w(xtab.acts).w(xtab.nphn).w(xtab.phns).w(xtab.xend).w(xtab.nvip);
			foreach( uint v in vips)
				x.u(v);
			// Names of io entries from BasicCount up to StableCount are written at width 9 only
			// when _out55names is positive.
			if (_out55names > 0)
				for( int i=io.BasicCount; i<io.StableCount; ++i)
                    x.str(io[i].name, 9);
			// Link all objects in class data space
			texts.WriteObjs(x); if ((x.Position & 1) != 0) x.b(0); texts.WriteTab(x);
			// Each list writes its objects, pads x to an even position, then writes its table, as
			// texts does above and acts below.
			book.WriteObjs(x); if ((x.Position & 1) != 0) x.b(0); book.WriteTab(x);
			acts.WriteObjs(x); if ((x.Position & 1) != 0) x.b(0); acts.WriteTab(x);

			foreach (Obj obj in vals)
			{
				// off is measured from a base 256 bytes before x's start, and the gap is
				// zero-filled. For example, off 300 with x at position 40 pads 300-40-256 = 4
				// bytes. If x is already past the target, left is negative and nothing is padded.
				int left = obj.off - (int) x.Position - 256;
				while (left-- > 0) x.b(0);
				obj.Write(x);
				// SysAins with free entries writes its free block directly after its own payload.
				if (obj == devs.SysAins && devs.SysAins.FreeCount > 0)
					devs.SysAins.WriteFree(x);
			}
			// Write extoffset
			if ((x.Position & 1) != 0) x.b(0);
			// The offset list begins with extoff when an extension exists. Then comes each
			// object's offset in vals order, with SysAins's freeOff inserted right after its own
			// offset when it has free entries.
			if (wrctx.extoff != 0)
				x.w(wrctx.extoff);
			foreach (var obj in vals) {
				x.w(obj.off);
				if (obj == devs.SysAins && devs.SysAins.FreeCount > 0)
					x.w(devs.SysAins.freeOff);
			}

			// Write ucmd
			if (_ucmdoff > 0) {
				// The user command is written with width Length+1, one more than its text, and
				// only when _ucmdoff is positive.
				x.str(ucmd, ucmd.Length + 1);
			}

			if (wrctx.extoff != 0)
			{
				// The extension is placed at extoff using the same 256-based zero padding as the
				// objects.
				int left = wrctx.extoff - (int)x.Position - 256;
				while (left-- > 0) x.b(0);
				ext.Write(this, x);
			}
			// The instance field wrctx must still refer to this call's context at the end.
			// Otherwise the write throws instead of clearing it.
			if (this.wrctx != wrctx) throw new InvalidOperationException("Parallel execution detected");
			this.wrctx = null;
        }

        /// <summary>
        /// Lookups ignore case ordinally, so names differing only in case collide.
        /// </summary>
        readonly Dictionary<string, Named> space = new Dictionary<string, Named>(StringComparer.OrdinalIgnoreCase); // Symbolic space of all names
        readonly Dictionary<int, Obj> offs = new Dictionary<int, Obj>(); // Offset map of all objects
        readonly FireList<uint> vips = new FireList<uint>(); // Vip numbers list
        readonly StringBuilderCache sbCache = new StringBuilderCache(); // Builders cache

        /// <summary>
        /// _updating starts true and is excluded from serialization.
        /// </summary>
        [NonSerialized]
        bool _updating = true;

        /// <summary>
        /// The bool from Read is discarded, so a failed load leaves the defaults set by the
        /// parameterless constructor.
        /// </summary>
        public C7(Embedded which) : this()
        {
            Read(which);
        }

		/// <summary>
		/// The resource name is "Level.Embedded." plus the lowercase invariant name of which plus
		/// ".gc7". Any exception while opening or reading is swallowed and reported as false.
		/// </summary>
		public bool Read(Embedded which)
		{
            try
            {
                using (Stream s = Assembly.GetAssembly(typeof(C7)).GetManifestResourceStream("Level.Embedded." + which.ToInvariantString().ToLowerInvariant() + ".gc7"))
                {
                    Read(s);
                    return true;
                }
            }
            catch { }
            return false;
		}

        public void Apply(UniProfile uniProfile)
        {
            uniProfile.ApplyTo(this);
        }

		/// <summary>
		/// The setter ignores assignments, and the getter derives the name through
		/// TYPE.GetDisplayName.
		/// </summary>
		string INamed.Name {
			get { return TYPE.GetDisplayName(this); }
			set { }
		}

        /// <summary>
        /// Update stays on during Read so loading raises no property notifications, and the loaded
        /// state starts clean.
        /// </summary>
        public C7(Stream s) : this()
        {
            _updating = true;
            Read(s);
            IsDirty = false;
            _updating = false;
        }

		/// <summary>
		/// Sub-objects must exist before Clear runs, because Clear resets ex, opts, grps and every
		/// IClearable field. Since _updating is true here, the final OnPropertyChanged in Clear is
		/// dropped.
		/// </summary>
		public C7()
		{
			_updating = true;
			server = new RefIp(this, "Server");
			sysact = new SystemActions(this);
			opts = new SysOpts(this);
			can = new CanParams(this);
			ex = new ExParams(this);
			ains = new SysAins(this);
			grps = new GroupList(this);
			acts = new ActList(this);
			book = new Book(this);
			texts = new TextList(this);
			io = new IOList(this);
			timers = new TimerList(this);
			gps = new GpsList(this);
			devs = new DeviceList(this);
			mons = new MonitorList(this);

			Clear();
			IsDirty=false;
			_updating = false;
		}

		#region IMassUpdate implementation
		[ XmlNo, Browsable(false) ]
		public bool Update
		{
			get { return _updating; }
			set { SetUpdate(value); }
		}

		/// <summary>
		/// Every serialized IMassUpdate field receives the same value. A size change recorded
		/// during the batch, with both flags set, raises DynamicSizeChange once and clears the
		/// pending mark.
		/// </summary>
		protected virtual void SetUpdate(bool value)
		{
			_updating = value;
			foreach ( var fi in TYPE.SerializedFields<IMassUpdate>(GetType() ))
			{
				var ci = (IMassUpdate) fi.GetValue(this);
				ci.Update = value;
			}
            if (_dirtySizeWhenUpdating && _dirtySize) { _dirtySizeWhenUpdating = false; DynamicSizeChange.SafeInvoke(this, EventArgs.Empty); }
		}

		/// <summary>
		/// While _updating is true, notifications are dropped, not queued.
		/// </summary>
		protected override void OnPropertyChanged(string prop)
		{
			if (_updating)
				return;
			base.OnPropertyChanged(prop);
		}
		#endregion IMassUpdate implementation

        #region IClearable implementation
        /// <summary>
        /// Restores the defaults. orLimit and orTime are assigned twice, and the later values 8 and
        /// 180 are the ones kept.
        /// </summary>
        public void Clear()
		{
			LoadedMinVer=0;
			utype = UT.SD4;
			wrctx = null;
			pin = "1234";
			psw = "picola";
			ucmd = upsw = apn = gusr = gpsw = "";
			key = new Key128();
			proto = PROTOCOL.NG;
			orTime = 60;
			orLimit = 0;
			logLimit=-5120;
			// 12*30*256 = 92160.
			logModulo=12*30*256;
            orLimit = 8;
			orTime = 180;
			ex.maxDop = 0;
			ex.maxAcc = 1000;
			outs = 120; //10 min active out state after ign. off
			opts.ras = RAS.Home;
			ex.minFix = 2;
			ex.minSat = 3;
            f1 = F1.AccessPsw | F1.SyncTime | F1.PackTime | F1.BigPkts;
            G = 0xFFFFFFFF;
			M=0;
			S = 0;
			F = F2.Swap25|F2.PrecAinMon|F2.BsMinMode;
			adcInt=1;
			pwr1lo = pwr2lo = 800;
			pwr1ok = pwr2ok = 1000;
			ringTmo = 0;
			m3mode = 0;
            m3cval = 5;
            m3ctime = 50;
            m3gval = 15;
            m3xc = m3yc = m3zc = m3gc = 0;

			canbus=0;
			canmde=0;
			canflg = 0;

			iqOpBadVal=50;
            iqOpSysInc = 10;
			// The products give 300 here, 900 for iqOpDearm and 1440 for iqOpClean.
			iqOpMinRun=30*10;
			iqOpIncTmo=10;
			iqOpDearm=90*10;
			iqOpClean=2*60*12;

			deBrakeTime = 15;
			deBrakeSpd = 30;
			deIdleTime = 30;
			deHighRpm = 32;
			deRpmTime = 5;
			deRpmDelay = 50;
			deClutchTm = 10;
			deMinAccel = 225;
			deAccelRpm = 28;
			deAccelTime = 5;
			deAccelDelay = 50;
			deHiSpeed = 85;
			deSpeedTime = 5;
			deSpeedDelay = 50;
			geDelay = 5;
			geFallTime = 30;
			geMinSpeed = 10;
			geBrake1 = 20;
			geBrake2 = 25;
			geBrake3 = 30;
			geAccel1 = -17;
			geAccel2 = -21;
			geAccel3 = -25;
			geLeft1 = 30;
			geLeft2 = 37;
			geLeft3 = 45;
			geRight1 = -30;
			geRight2 = -37;
			geRight3 = -45;
			geProtMag = 20;
			geProtTm = 10;
			geZHi = -20;
			geZLo = -80;

			CrClear(true);

			space.Clear();

			grps.Clear();
            sdHiSpeed = 100;
            sdLoSpeed = 60;
            sdNoSpeed = 20;
            sdHiDecc1 = sdLoAcc1 = sdMiAcc1 = sdHiAcc1 = sdLoDecc1 = sdMiDecc1 = 0;
            sdHiDecc2 = sdLoAcc2 = sdMiAcc2 = sdHiAcc2 = sdLoDecc2 = sdMiDecc2 = 0;
			timeDst = TimeDst.Off;
			timeOff = 0;
			nroamNum = 0;
			localPfx = "";
			interPfx = "";
			udpRoamFlg = RoamFlag.Home;
			Params.ClearMe(this);
            ext.Clear();
			forceExt = false;
            // Every serialized IClearable field is cleared after the explicit resets. The empty
            // property name at the end is the usual signal that all properties changed.
            foreach (var fi in TYPE.SerializedFields<IClearable>(GetType()))
			{
				var ci = (IClearable) fi.GetValue(this);
				ci.Clear();
			}
			ClearErrors();
            MarkSizeDirty(true);
            OnPropertyChanged("");
		}
		#endregion IClearable implementation

		#region IDeserializationCallback implementation
		/// <summary>
		/// Forwards to each serialized IDeserializationCallback field that is not null, passing
		/// this as sender.
		/// </summary>
		public virtual void OnDeserialization(object sender)
		{
            foreach (var fi in TYPE.SerializedFields<IDeserializationCallback>(GetType()))
			{
				var ci = (IDeserializationCallback) fi.GetValue(this);
                if (ci != null) ci.OnDeserialization(this);
			}
		}
		#endregion IDeserializationCallback implementation

		#region Device type
		[ Default(UT.SD4), XmlA("utype"), 
			Grid(Refresh = "MinimalFirmware,DynamicSizeStr"),
			Display("Unit Type", "Typ jednotky") ]
		public UT UnitType {
			get { return utype; }
			// Only when Set reports a change are io and ains given both the new and the old type.
			set { var old = utype; if (Set("UnitType", ref utype, value))
				{
					io.xutype(value,old);
					ains.xutype(value,old);
				}
			}
		}

		public bool AcceptedBy(Versions ver)
		{
			// A null version is never accepted.
			return ver != null && ver.CompatibleWith(utype);
		}

		[ XmlNo, Display("Minimal Firmware", "Minimální firmware") ]
		public string MinimalFirmware {
			get
			{
				ushort v = MinimalVersion;
                // The major part is v/100 and the minor part is v%100 padded to two digits, so 612
                // gives "6.12". With allow523 and v in 524..605, "/5.23" is appended, so 540 gives
                // "5.40/5.23".
                return STR.Invariant(allow523 && v > 523 && v <= 605 ? "{0}.{1:D2}/5.23" : "{0}.{1:D2}", v/100, v%100);
			}
		}

		[ XmlNo, Browsable(false) ]
		public bool AllowFw523
		{
			get
			{
				// Unlike the display string, this does not require v above 523.
				return MinimalVersion <= 605 && allow523;
			}
		}

		public FwVersion GetMinimalVersion()
		{
			ushort v=MinimalVersion;
			// Uses the same split as the display string: 612 gives major 6 and minor 12.
			return new FwVersion { ver=v, major=(byte)(v/100), minor=(byte)(v%100), allow523=allow523 };
		}

		[ XmlNo, Browsable(false) ]
		public ushort LoadedMinVer { get; set; }
		#endregion Device type
	}
}
