/*
 * Supplies the property grid with reference choices and expandable sub-properties for objects in
 * the C7 configuration model. GetStandardValues finds the root C7 through the edited instance and
 * picks a source list according to the converter's kind value. It filters that list where needed
 * and puts an empty first slot ahead of the results. GetProperties builds the sub-properties for
 * list-like values: the descriptors from PropsAttribute come first, followed by one descriptor per
 * item. Several of these arrays, and the phone and IP lists on the book, are built once and stored
 * in fields that are only rebuilt while they are null. The nested descriptor classes read and
 * write single entries such as group numbers, button addresses, MAC ranges and analog function
 * nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Threading;

using Solvario;
using static Solvario.Notifying;

namespace Level {
	public partial class C7 : WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7 {
		public partial class RefConverter : FireConverter {
			/// <summary>
			/// Returns null when there is no context, when the instance is not an IC7, or when it
			/// has no Root. Otherwise the collection is chosen by kind.
			/// </summary>
			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
				if (context == null) return null;
				IC7 inst = context.Instance as IC7;
				if (inst == null) return null;
				C7 C7 = inst.Root;
				if (C7 == null) return null;
				ICollection coll;
				switch (kind) {
				case K.Text: coll = C7.texts; break;
				case K.Phone:
					// The phone list is cached on the book and rebuilt from the book entries whose
					// IsPhone is set only while the cache is null.
					coll = C7.book.phns;
					if (coll == null) {
						FireList<PhoneBase> phns = new FireList<PhoneBase>();
						foreach (PhoneBase b in C7.book) if (b.IsPhone) phns.Add(b);
						C7.book.phns = (PhoneBase[])(coll = phns.ToArray());
					}
					break;
				// Same as Phone, except the book's local entries come first and the book phones
				// follow them. It uses its own cache field, phns2.
				case K.PhoneEx:
					coll = C7.book.phns2;
					if (coll == null) {
						FireList<PhoneBase> phns = new FireList<PhoneBase>();
						phns.AddRange(C7.book.local);
						foreach (PhoneBase b in C7.book) if (b.IsPhone) phns.Add(b);
						C7.book.phns2 = (PhoneBase[])(coll = phns.ToArray());
					}
					break;
				case K.IpAddr:
					// Two arrays are filled together while ips is null. ips holds the servers
					// followed by the IP entries of the book, and sips holds only those book IP
					// entries.
					coll = C7.book.ips;
					if (coll == null) {
						FireList<GsmAddr> ips = new FireList<GsmAddr>();
						FireList<GsmAddr> sips = new FireList<GsmAddr>();
						ips.AddRange(C7.book.srvs);
						foreach (PhoneBase b in C7.book) {
							GsmAddr ip = b as GsmAddr;
							if (ip != null && ip.IsIp) {
								ips.Add(ip);
								sips.Add(ip);
							}
						}
						C7.book.ips = (GsmAddr[])(coll = ips.ToArray());
						C7.book.sips = sips.ToArray();
					}
					// When the root's own "Server" property is being edited, the choices are
					// narrowed to sips, which leaves out the srvs entries.
					if (context.Instance == C7) {
						if (context.PropertyDescriptor?.Name == "Server")
							coll = C7.book.sips;
					}
					break;
				// Unlike the phone and IP lists, the sender list is not cached and is rebuilt on
				// every call.
				case K.Sender:
					FireList<Named> send = new FireList<Named>();
					foreach (Named b in C7.book) if (b is Sender) send.Add(b);
					coll = send;
					break;
				case K.Action: coll = C7.acts; break;
				case K.Command:
					RunAction ract = inst as RunAction;
					// For a RunAction without its own Action, the parent is cast to Program and
					// its commands are offered.
					if (ract != null) coll = (ract.Action ?? (Program)ract.Parent).Commands;
					else {
						EnableObject eo = inst as EnableObject;
						if (eo != null) {
							// An EnableObject with no Action has nothing to choose from, so no
							// list is returned.
							if (eo.Action == null) return null;
							coll = eo.Action.Commands;
						}
						else coll = C7.acts;
					}
					break;
				case K.Input:
					FireList<InOut> hwins = new FireList<InOut>();
					foreach (InOut io in C7.io) if (io is HwIn) hwins.Add(io);
					// A CntMon gets the hardware inputs directly, without the leading empty slot
					// that the other kinds receive at the end.
					if (inst is CntMon)
						return new StandardValuesCollection(hwins);
					coll = hwins;
					break;
				case K.Output:
					// When the property carries a DirectAttribute, outputs that are already
					// referenced are hidden, but the property's current value is always kept in
					// the list.
					RefOutput.DirectAttribute oattr =
						(RefOutput.DirectAttribute)context.PropertyDescriptor?.Attributes[typeof(RefOutput.DirectAttribute)];
					FireList<InOut> outs = new FireList<InOut>();
					foreach (InOut io in C7.io) {
						if (oattr != null && io != context.PropertyDescriptor.GetValue(context.Instance)) {
							// If Direct is true, both command and direct references count;
							// otherwise only direct references do. For example, an output with
							// cmdRefs 2 and dirRefs 0 is hidden when Direct is true and listed
							// when it is false.
							int refs = oattr.Direct ? io.cmdRefs + io.dirRefs : io.dirRefs;
							if (refs > 0) continue;
						}
						// Only HwOut2 outputs are offered, together with the expander channels
						// whose mode is not Input.
						if (io is HwOut2) outs.Add(io);
						else if (io is IoExpander)
							foreach (ExtIo ex in (IoExpander)io)
								if (ex.mode != ExtIo.MODE.Input) outs.Add((InOut)ex);
					}
					coll = outs;
					break;
				case K.ExtIo:
					FireList<InOut> exts = new FireList<InOut>();
					foreach (InOut io in C7.io) if (io is IoExpander)
							foreach (ExtIo ex in (IoExpander)io) exts.Add((InOut)ex);
					coll = exts;
					break;
				case K.IoExpander:
					FireList<InOut> iex = new FireList<InOut>();
					foreach (InOut io in C7.io) if (io is IoExpander) iex.Add(io);
					coll = iex;
					break;
				case K.Logic:
					FireList<InOut> logs = new FireList<InOut>();
					foreach (InOut io in C7.io) if (io is LogicInput) logs.Add(io);
					coll = logs;
					break;
				case K.GpsObj: coll = C7.gps; break;
				case K.Point:
					FireList<GpsObject> pts = new FireList<GpsObject>();
					foreach (GpsObject g in C7.gps) if (g is GpsPoint) pts.Add(g);
					coll = pts;
					break;
				case K.Timer:
					FireList<Named> tms = new FireList<Named>();
					foreach (Named t in C7.timers) if (t is Timer) tms.Add(t);
					coll = tms;
					break;
				case K.Blinker:
					FireList<Named> blks = new FireList<Named>();
					foreach (Named t in C7.timers) if (t is Blinker) blks.Add(t);
					coll = blks;
					break;
				case K.TimeSwitch:
					FireList<Named> tsw = new FireList<Named>();
					foreach (Named t in C7.timers) if (t is TimeSwitch) tsw.Add(t);
					coll = tsw;
					break;
				case K.Device: coll = C7.devs; break;
				case K.Analog: coll = C7.ains.global; break;
				case K.FreeValue: coll = C7.ains.free; break;
				case K.Monitor: coll = C7.mons; break;
				case K.AinMon:
					FireList<Named> amons = new FireList<Named>();
					foreach (Named m in C7.mons) if (m is AinMon) amons.Add(m);
					coll = amons;
					break;
				case K.CntMon:
					FireList<Named> cmons = new FireList<Named>();
					foreach (Named m in C7.mons) if (m is CntMon) cmons.Add(m);
					coll = cmons;
					break;
				case K.IButton:
				case K.MButton:
					FireList<Device> btns = new FireList<Device>();
					foreach (Device d in C7.devs)
						if (d is IdButton && (kind != K.MButton || d is IdButton.Multi)) btns.Add(d);
					coll = btns;
					break;
				case K.BleFilter:
					FireList<Device> bles = new FireList<Device>();
					foreach (Device d in C7.devs) if (d is BleFilter) bles.Add(d);
					coll = bles;
					break;
				// Kinds with no case here, such as Other, PhoneGroup, Schedule, ThermoSched,
				// SysAins, Beacons, AFnNode and SetANode, offer no list.
				default: return null;
				}
				// Index 0 is left null and the items are copied from index 1, so three items give
				// four values with the null one first.
				Array arr = new object[coll.Count + 1];
				coll.CopyTo(arr, 1);
				return new StandardValuesCollection(arr);
			}

			public static bool StandardValuesAreExclusive = true;
			/// <summary>
			/// Expansion is reported for every kind; kinds that GetProperties does not handle fall
			/// back to PropsAttribute.GetProps.
			/// </summary>
			public override bool GetPropertiesSupported(ITypeDescriptorContext context) { return true; }
			public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes) {
				switch (kind) {
				case K.Command:
					// A command value that is a Program expands like an action; anything else uses
					// the default properties.
					if (!(value is Program)) goto default;
					goto case K.Action;
				case K.Action:
					Program prg = (Program)value;
					CmdList ds = prg.cmds;
					// The combined array is cached on the command list and rebuilt only while
					// props is null.
					if (ds.props == null) {
						PropertyDescriptor[] attrs = PropsAttribute.GetDescs(prg.GetType());
						// With no commands, the attribute array itself is stored. For example, 3
						// attributes and 2 commands give an array of 5, with CmdDesc entries for
						// commands 0 and 1 at indexes 3 and 4.
						if (ds.Count == 0) ds.props = attrs;
						else {
							PropertyDescriptor[] arr = new PropertyDescriptor[attrs.Length + ds.Count];
							ARR.CopyTo(attrs, arr);
							for (int i = 0, j = attrs.Length; j < arr.Length; ++i, ++j) arr[j] = new CmdDesc(ds, i);
							ds.props = arr;
						}
					}
					return new PropertyDescriptorCollection(ds.props);
				case K.Device: return ((Device)value).GetProperties();
				case K.IoExpander:
					IoExpander iox = (IoExpander)value;
					var dsx = PropsAttribute.GetDescs(iox.GetType());
					int xlen = dsx.Length;
					// Non-analog expanders drop the last three attribute descriptors, since
					// Array.Copy takes only the first xlen entries. For example, 10 attributes and
					// 8 channels give xlen 7 and 15 entries. This array is rebuilt on every call.
					if (iox.Kind != IoExpander.K.Analog) xlen -= 3;
					PropertyDescriptor[] odx = new PropertyDescriptor[xlen + (iox.Kind == IoExpander.K.Analog ? 1 : iox.Count)];
					Array.Copy(dsx, odx, xlen);
					// An analog expander gets one fixed entry for item 0, shown as "8.". The array
					// has room for just that one entry after the attributes.
					if (iox.Kind == IoExpander.K.Analog) odx[xlen] = new Desc.ExtA8(iox);
					else for (int i = 0, j = xlen; j < odx.Length; ++i, ++j) odx[j] = new Desc.Fixed(iox, i);
					return new PropertyDescriptorCollection(odx);
				case K.SysAins:
					SysAins pc = (SysAins)value;
					if (pc.props == null) {
						var attrs = PropsAttribute.GetDescs(pc.GetType());
						var arr = new PropertyDescriptor[attrs.Length + pc.Count];
						ARR.CopyTo(attrs, arr);
						// Each SysAins entry gets a list descriptor that is given its index and
						// the item at that index.
						for (int i = 0, j = attrs.Length; j < arr.Length; ++i, ++j) arr[j] = new NListConverter.Desc(pc, i, pc[i]);
						pc.props = arr;
					}
					return new PropertyDescriptorCollection(pc.props);
				case K.AFnNode:
					// The node array is not cached; it is built on every call. A value that is not
					// a Binary falls through to the default properties.
					AnalogFunc.Binary<AnalogFunc> bx0 = value as AnalogFunc.Binary<AnalogFunc>;
					if (bx0 == null) goto default;
					var nds0 = bx0.nodes;
					PropertyDescriptor[] attrs0 = PropsAttribute.GetDescs(bx0.GetType());
					// With no nodes, only the attribute descriptors are returned.
					if (nds0.Count == 0) return new PropertyDescriptorCollection(attrs0);
					else {
						PropertyDescriptor[] arr0 = new PropertyDescriptor[attrs0.Length + nds0.Count];
						ARR.CopyTo(attrs0, arr0);
						for (int i = 0, j = attrs0.Length; j < arr0.Length; ++i, ++j) arr0[j] = new AFnNodeDesc<AnalogFunc>(nds0, i);
						return new PropertyDescriptorCollection(arr0);
					}
				case K.SetANode:
					AnalogFunc.Binary<SetAnalog> bx1 = value as AnalogFunc.Binary<SetAnalog>;
					if (bx1 == null) goto default;
					var nds1 = bx1.nodes;
					PropertyDescriptor[] attrs1 = PropsAttribute.GetDescs(bx1.GetType());
					if (nds1.Count == 0) return new PropertyDescriptorCollection(attrs1);
					else {
						PropertyDescriptor[] arr1 = new PropertyDescriptor[attrs1.Length + nds1.Count];
						ARR.CopyTo(attrs1, arr1);
						for (int i = 0, j = attrs1.Length; j < arr1.Length; ++i, ++j) arr1[j] = new AFnNodeDesc<SetAnalog>(nds1, i);
						return new PropertyDescriptorCollection(arr1);
					}
				case K.Phone:
				case K.PhoneEx:
					// Under the phone kinds, only a PhoneGroup value is expanded into its numbers.
					if (!(value is PhoneGroup)) goto default;
					goto case K.PhoneGroup;
				case K.PhoneGroup:
					PhoneGroup phg = (PhoneGroup)value;
					if (phg.props == null) {
						var attrs = PropsAttribute.GetDescs(phg.GetType());
						var arr = new PropertyDescriptor[attrs.Length + phg.Count];
						ARR.CopyTo(attrs, arr);
						for (int i = 0, j = attrs.Length; j < arr.Length; ++i, ++j) arr[j] = new PhgDesc(phg, i);
						phg.props = arr;
					}
					return new PropertyDescriptorCollection(phg.props);
				case K.MButton:
					// The value must be an IdButton.Multi, because the cast throws otherwise.
					IdButton.Multi mb = (IdButton.Multi)value;
					if (mb.props == null) {
						PropertyDescriptor[] attrs = PropsAttribute.GetDescs(mb.GetType());
						PropertyDescriptor[] arr0 = new PropertyDescriptor[attrs.Length + mb.Count];
						ARR.CopyTo(attrs, arr0);
						for (int i = 0, j = attrs.Length; j < arr0.Length; ++i, ++j) arr0[j] = new MbaDesc(mb, i);
						mb.props = arr0;
					}
					return new PropertyDescriptorCollection(mb.props);
				case K.Beacons:
					// Beacons and BleFilter both use BleDesc, which takes an IBleMacs, so both
					// value types supply a Macs array.
					BleBeacons bms = (BleBeacons)value;
					if (bms.props == null) {
						PropertyDescriptor[] attrs = PropsAttribute.GetDescs(bms.GetType());
						PropertyDescriptor[] arr0 = new PropertyDescriptor[attrs.Length + bms.Count];
						ARR.CopyTo(attrs, arr0);
						for (int i = 0, j = attrs.Length; j < arr0.Length; ++i, ++j) arr0[j] = new BleDesc(bms, i);
						bms.props = arr0;
					}
					return new PropertyDescriptorCollection(bms.props);
				case K.BleFilter:
					BleFilter bms2 = (BleFilter)value;
					if (bms2.props == null) {
						PropertyDescriptor[] attrs = PropsAttribute.GetDescs(bms2.GetType());
						PropertyDescriptor[] arr0 = new PropertyDescriptor[attrs.Length + bms2.Count];
						ARR.CopyTo(attrs, arr0);
						for (int i = 0, j = attrs.Length; j < arr0.Length; ++i, ++j) arr0[j] = new BleDesc(bms2, i);
						bms2.props = arr0;
					}
					return new PropertyDescriptorCollection(bms2.props);
				default: return PropsAttribute.GetProps(value.GetType());
				}
			}

			/// <summary>
			/// A descriptor for one entry of an IList. Its label is the one-based position, a tab
			/// and the entry's long name, so idx 0 is shown as "1." followed by the name.
			/// </summary>
			public class Desc : NListConverter.Desc {
				public Desc(IList list, int idx) : base(list, idx, (Named)list[idx]) { }
				public override bool IsMovable { get { return true; } }
				public override string DisplayName { get { return STR.Invariant("{0}. \t{1}", idx + 1, TYPE.GetLongName(list[idx])); } }

				/// <summary>
				/// Fixed entries cannot be moved or deleted; expander channels use them.
				/// </summary>
				public class Fixed : Desc {
					public Fixed(IList list, int idx) : base(list, idx) { }
					public override bool IsMovable { get { return false; } }
					public override bool CanDelete { get { return false; } }
				}
				/// <summary>
				/// Always wraps item 0 of the expander and labels it "8." in place of its position.
				/// </summary>
				public class ExtA8 : Fixed {
					public ExtA8(IoExpander dex) : base(dex, 0) { }
					public override string DisplayName { get { return "8. \t" + TYPE.GetLongName(list[idx]); } }
				}
			}
			/// <summary>
			/// Labels a command by its Info text instead of its long name.
			/// </summary>
			public class CmdDesc : Desc, IDescriptor {
				public CmdDesc(IList list, int idx) : base(list, idx) { }
				public override string DisplayName { get { return STR.Invariant("{0}. \t{1}", idx + 1, ((Command)list[idx]).Info); } }
			}

			[DebuggerDisplay("{Group.Name}.{Name}")]
			public class PhgDesc : PropertyDescriptor {
				protected PhoneGroup phg;
				protected int idx;
				public PhgDesc(PhoneGroup phg, int idx) : base((idx + 1).ToString(), null) {
					this.phg = phg;
					this.idx = idx;
				}
				public PhoneGroup Group { get { return phg; } }
				public int Index { get { return idx; } }
				public string Number {
					get { return phg.Numbers[idx]; }
					set {
						// Null becomes empty, and the value is cut to 16 characters before the
						// pattern check. A value that fails PATTERN is dropped without any change.
						if (value == null) value = "";
						if (value.Length > 16) value = value.Substring(0, 16);
						if (!PhoneGroup.PATTERN.IsMatch(value)) return;
						// A leading "00" is replaced by "+", so "00420123" is stored as "+420123".
						if (value.StartsWith("00")) value = "+" + value.Substring(2);
						// The group is notified only when the stored number actually changes.
						if (phg.Numbers[idx] == value) return;
						phg.Numbers[idx] = value;
						phg.Notify("Numbers");
					}
				}

				public override bool IsReadOnly { get { return false; } }
				public override bool CanResetValue(object component) { return true; }
				public override Type ComponentType { get { return phg.GetType(); } }
				public override Type PropertyType { get { return typeof(string); } }
				public override object GetValue(object component) { return Number; }
				public override void SetValue(object component, object value) { Number = (string)value; }
				public override void ResetValue(object component) { Number = ""; }
				/// <summary>
				/// Empty slots are not serialized.
				/// </summary>
				public override bool ShouldSerializeValue(object component) { return !STR.IsEmptyOrNull(Number); }
			}
			[DebuggerDisplay("{Button.Name}.{Name}")]
			public class MbaDesc : PropertyDescriptor {
				protected IdButton.Multi mb;
				protected int idx;
				public MbaDesc(IdButton.Multi mb, int idx) : base((idx + 1).ToString(), null) {
					this.mb = mb;
					this.idx = idx;
				}
				public IdButton.Multi Button { get { return mb; } }
				public int Index { get { return idx; } }
				public string Value {
					get { return Dallas.AddressConverter.Convert(mb.Addresses[idx]); }
					set {
						ulong v0 = Dallas.AddressConverter.Convert(value, 1);
						// The string is parsed before the comparison, so input that parses to the
						// stored address causes no notification.
						if (mb.Addresses[idx] == v0) return;
						mb.Addresses[idx] = v0;
						mb.Notify("Addresses");
					}
				}

				public override bool IsReadOnly { get { return false; } }
				public override bool CanResetValue(object component) { return true; }
				public override Type ComponentType { get { return mb.GetType(); } }
				public override Type PropertyType { get { return typeof(string); } }
				public override object GetValue(object component) { return Value; }
				public override void SetValue(object component, object value) { Value = (string)value; }
				public override void ResetValue(object component) { Value = ""; }
				public override bool ShouldSerializeValue(object component) { return !STR.IsEmptyOrNull(Value); }
			}
			/// <summary>
			/// Implemented by objects that hold a MacRange array, so that BleDesc can edit one
			/// entry by index.
			/// </summary>
			internal interface IBleMacs : IC7 { MacRange[] Macs { get; set; } }
			public class BleDesc : PropertyDescriptor {
				internal IBleMacs bs;
				protected int idx;
				internal BleDesc(IBleMacs bs, int idx) : base((idx + 1).ToString(), null) {
					this.bs = bs;
					this.idx = idx;
				}
				public int Index { get { return idx; } }
				public string Value {
					get { return bs.Macs[idx].ToString(); }
					set {
						// The text is parsed into a MacRange, and Macs is notified only when the
						// result differs under ==.
						MacRange v0 = new MacRange(value);
						if (bs.Macs[idx] == v0) return;
						bs.Macs[idx] = v0;
						bs.Notify("Macs");
					}
				}

				public override bool IsReadOnly { get { return false; } }
				public override bool CanResetValue(object component) { return true; }
				public override Type ComponentType { get { return bs.GetType(); } }
				public override Type PropertyType { get { return typeof(string); } }
				public override object GetValue(object component) { return Value; }
				public override void SetValue(object component, object value) { Value = (string)value; }
				public override void ResetValue(object component) { Value = ""; }
				public override bool ShouldSerializeValue(object component) { return !STR.IsEmptyOrNull(Value); }
			}
			/// <summary>
			/// A read-only descriptor that shows one node of a binary analog function as an
			/// expandable value. At construction it records the node count and the node itself.
			/// </summary>
			public class AFnNodeDesc<Owner> : PropertyDescriptor where Owner : Obj {
				internal AnalogFunc.Binary<Owner>.NodeList list;
				protected int idx;
				protected int num;
				protected AnalogFunc.Node<Owner> item;
				internal AFnNodeDesc(AnalogFunc.Binary<Owner>.NodeList list, int idx) : base((idx + 1).ToString(), null) { this.list = list; this.idx = idx; num = list.Count; item = list[idx]; }

				public override bool Equals(object obj) {
					if (obj == this) return true;
					AFnNodeDesc<Owner> d = obj as AFnNodeDesc<Owner>;
					if (d == null) return false;
					// The two-node check is part of equality because the label switches between
					// the "First/Second" form and the numbered form when the count is 2.
					return list == d.list && idx == d.idx && item == d.Item && (num == 2) == (d.num == 2);
				}
				/// <summary>
				/// Equal descriptors share both the list and the index, so they also get the same
				/// hash.
				/// </summary>
				public override int GetHashCode() { return list.GetHashCode() ^ idx * 433494437; }

				public IList List { get { return list; } }
				public int Index { get { return idx; } }
				/// <summary>
				/// Reads the list live, not the item captured at construction.
				/// </summary>
				public AnalogFunc.Node<Owner> Item { get { return list[idx]; } }

				public override bool IsReadOnly { get { return true; } }
				public override bool CanResetValue(object component) { return false; }
				public override Type ComponentType { get { return list.GetType(); } }
				public override object GetValue(object component) { return Item; }
				public override Type PropertyType { get { return Item.GetType(); } }

				/// <summary>
				/// The descriptor is read-only; resetting or setting a value throws.
				/// </summary>
				public override void ResetValue(object component) { throw new NotSupportedException(); }
				public override void SetValue(object component, object value) { throw new NotSupportedException(); }
				public override bool ShouldSerializeValue(object component) { return false; }
				public override string DisplayName {
					get {
						// With exactly two nodes the labels are First and Second; otherwise they
						// are numbered, so three nodes give "3. Value" for idx 2. Lang.cz switches
						// the text to Czech.
						if (list.Count == 2) {
							if (idx != 0) return Lang.cz ? "Druhá hodnota" : "Second Value";
							else return Lang.cz ? "První hodnota" : "First Value";
						}
						return STR.Invariant("{0}. {1}", idx + 1, Lang.cz ? "hodnota" : "Value");
					}
				}
			}
			/// <summary>
			/// A RefConverter whose only change is the none text. For the IP address kind under the
			/// two listed culture LCIDs it returns a Czech string; all other cases use the base
			/// text.
			/// </summary>
			public class Server : RefConverter {
				public Server(Type type) : base(type) { }
				protected override string GetNoneString(CultureInfo culture) {
					if (kind == K.IpAddr && culture != null)
						if (culture.LCID == 0x405 || culture.LCID == 0x41B) return "[Žádný]";
					return base.GetNoneString(culture);
				}
			}
			/// <summary>
			/// Stored as a byte and numbered from 0 in the order declared here. It selects both the
			/// choice list and the expansion behaviour, and values with no case in either method
			/// take the null or default path.
			/// </summary>
			public enum K:byte {
				Other = 0,
				Text,
				Phone,
				PhoneEx,
				IpAddr,
				Sender,
				PhoneGroup,
				Action,
				Command,
				Input,
				Output,
				Logic,
				Timer,
				Blinker,
				Schedule,
				TimeSwitch,
				ThermoSched,
				Device,
				SysAins,
				Analog,
				FreeValue,
				IButton,
				MButton,
				Beacons,
				BleFilter,
				IoExpander,
				ExtIo,
				GpsObj,
				Point,
				Monitor,
				CntMon,
				AinMon,
				AFnNode,
				SetANode,
			};
		}

		[XmlRoot("text")]
		[DisplayAttribute("User Text", "Uživatelský text", EnNew = "[New User Text]", CzNew = "[Nový text]")]
		[HelpAttribute("New text can be created by typing $ or the new text (must not start with $ in that case and that feature must be enabled in settings: Create Object by New Name).", "Nový text vytvoříte zadáním $ nebo přímo nového textu (pak ale nesmí začínat $ a tato funkce musí být povolena v nastavení: Vytváření objektů novým jménem).")]
		public partial class UserText : Obj, ILongNamed, IXmlSerializable {
			[XmlA("id")]
			[Browsable(false)]
			public string Name { get { return STR.Invariant("${0}", Idx); } set { } }
			protected byte size;
			/// <summary>
			/// Adds the text to the name, so Idx 5 with text "Hello" gives "$5 Hello".
			/// </summary>
			public string GetLongName() { return STR.Invariant("${0} {1}", Idx, text); }
		}
	}
}
