/*
 * Objects are linked through references that are kept as a target object, a pending name or a
 * numeric offset, and are resolved once loading ends. Ref<T> holds one link; its Hook step adds
 * the owner and property to the target's RefList and subscribes to the target's Disposed and
 * Morphed events, so the link clears or retargets itself when the target goes away or changes
 * type. RefList drops entries when their owner is disposed. NameConverter shows a target's
 * back-references as read-only grid rows. RefConverter turns links to and from text, picks a kind
 * from the target type, and creates new objects for unknown names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.PropertyGridInternal;
using System.Xml.Serialization;
using Solvario;
using static Solvario.Notifying;

namespace Level {
	public partial class C7: WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7 {

		public partial struct CrConfig {
			public partial class Editor: UITypeEditor {

				private partial class EditBox: System.Windows.Forms.Control {

					/// <summary>
					/// The height is eight rows, each the text box height plus 6, plus 12 for
					/// margins: a text box 20 high gives 26*8+12 = 220. This must match the row
					/// count used in OnLayout.
					/// </summary>
					public override Size GetPreferredSize (Size proposedSize) {
						return new Size (
							proposedSize.Width,
							(bytes.GetPreferredSize (Size.Empty).Height + 6) *8 + 12
						);
					}
					/// <summary>
					/// Seven full-width rows are stacked inside a 6 px margin, and the eighth row
					/// holds two 95 px buttons at x=6 and x=105.
					/// </summary>
					protected override void OnLayout (LayoutEventArgs levent) {
						var px = Size;
						var h = bytes.GetPreferredSize (Size.Empty).Height + 6;
						var w = px.Width - 12;
						bytes.SetBounds (6, 6, w, h);
						delay.SetBounds (6, 6 + h, w, h);
						linear.SetBounds (6, 6 + h *2, w, h);
						quadratic.SetBounds (6, 6 + h *3, w, h);
						first.SetBounds (6, 6 + h *4, w, h);
						maximal.SetBounds (6, 6 + h *5, w, h);
						output.SetBounds (6, 6 + h *6, w, h);
						bset.SetBounds (6, 6 + h *7, 95, h);
						bnot.SetBounds (105, 6 + h *7, 95, h);
						base.OnLayout (levent);
					}
					/// <summary>
					/// Only the bset button sets accept; any other sender leaves it false before
					/// the drop-down is closed through win.
					/// </summary>
					private void ButtonClick (object sender, EventArgs args) {
						accept = (sender == bset);
						win.CloseDropDown ();
					}
					public override string ToString() {
						return cfg.ToString();
					}

    	    	}
			}
		}
		/// <summary>
		/// Passes two versions of the same help text, English then Czech, to HelpAttribute.
		/// </summary>
		public class CrHelp: HelpAttribute {
			public CrHelp() : base (
				"First value specifies minimal data size, 0B disables sending in this group. " +
				"For description of other values and sequence of delays see dropdown editor.",
				"První hodnota určuje minimální velikost dat, 0B vypne odesílání v této skupině. " +
				"Popis dalších hodnot a sekvence prodlev viz. rozbalovací editor."
			) { }
		}
		public partial class Ref<T>: IClearable, IDeserializationCallback, INamed, IC7, IRef where T: Obj {

			/// <summary>
			/// The object that holds this link; its Notify receives change notices and its Disposed
			/// event clears the link.
			/// </summary>
			internal readonly IC7 owner;
			/// <summary>
			/// The owner's property name, used both for notifications and as the key in the
			/// target's RefList.
			/// </summary>
			internal string prop;
			/// <summary>
			/// A name read from XML, kept until OnDeserialization resolves it; Set clears it.
			/// </summary>
			internal string name;
			internal T obj;
			/// <summary>
			/// A numeric offset used while no target is set; Read fills it and OnDeserialization
			/// looks it up in root.offs.
			/// </summary>
			protected int off;

			/// <summary>
			/// An owner that is an IComponent is watched, so ObjDisposed clears the link when the
			/// owner itself is disposed.
			/// </summary>
			internal Ref(IC7 owner, string prop) {
				this.prop = prop;
				if ((this.owner = owner) is IComponent obj) {
					obj.Disposed += ObjDisposed;
				}
			}
			public C7 Root => owner.Root;
			void IC7.Notify (string prop) { Notify (prop); }
			void IC7.Deleting (IC7 obj, string prop) { }
			/// <summary>
			/// A sub-property is reported as a dotted path: prop "Out" with "Name" notifies
			/// "Out.Name".
			/// </summary>
			internal void Notify (string prop = null) {
				owner.Notify (prop == null ? this.prop : STR.Invariant ("{0}.{1}", this.prop, prop));
			}
			public bool IsEmpty => obj == null;
			public virtual ushort MinimalVersion => obj?.MinimalVersion ?? 0;
			public T Obj {
				set => Set (value);
				get {
					// A target whose root differs from this link's root is dropped. Set(null) runs
					// first so that Unhook removes the Disposed handler before the object is
					// disposed.
					if (obj != null && obj.root != this.Root) {		// needs for subprograms
						var o = obj;
						Set (null);
						o.Dispose();
					}
					return obj;
				}
			}
			Obj IRef.GetTarget() { return Obj; }
			protected virtual bool Valid (T value) => true;
			/// <summary>
			/// Returns false without side effects when the value is already the target or Valid
			/// rejects it. Otherwise it unhooks the old target, clears name and offset, hooks the
			/// new one and notifies the owner; null is accepted unless Valid refuses it.
			/// </summary>
			public virtual bool Set (T value) {
				if (obj == value || !Valid (value)) {
					return false;
				}
				Unhook ();
				name = null;
				obj = value;
				off = 0;
				Hook ();
				owner.Notify (prop);
				return true;
			}
			public void From (Ref<T> other) {
				// The offset is copied after Set, because Set zeroes it.
				Set (other.Obj);
				off = other.off;
			}
			public int Off {
				// While a target exists, the target's own off is returned; the setter only changes
				// the local offset, which is used when the link is empty.
				get => Obj != null ? obj.off : off;
				set { off = value; }
			}

			[XmlA ("obj")]
			[Default (""), Browsable (false), EditorBrowsable (EditorBrowsableState.Never)]
			public string Name {
				// An empty link yields the pending name or "". A Command yields "Program.Command",
				// with its parent cast to Program. Other Named targets give their name, and
				// anything else gives its long type name.
				get => obj == null ? (name ?? "") :
					     obj is Named nd ? (nd is Command cm ? ((Program)cm.Parent).Name + "." + cm.Name : nd.Name) :
					     TYPE.GetLongName (obj);
				set => name = value;
			}
			/// <summary>
			/// Both conversions read the raw field, so unlike Obj they skip the root check; the int
			/// form yields Off.
			/// </summary>
			public static implicit operator T (Ref<T> r) => r.obj;
			public static implicit operator int (Ref<T> r) => r.Off;
			/// <summary>
			/// These operators dereference r, so r itself must not be null.
			/// </summary>
			public static bool operator == (Ref<T> r, T o) => r.obj == o;
			public static bool operator != (Ref<T> r, T o) => r.obj != o;
			public static bool operator == (T o, Ref<T> r) => r.obj == o;
			public static bool operator != (T o, Ref<T> r) => r.obj != o;
			/// <summary>
			/// Matches a T with the same target or a Ref&lt;T&gt; pointing at the same target.
			/// GetHashCode hashes the target the same way, using 0 when the link is empty.
			/// </summary>
			public override bool Equals (object obj) {
				if (obj == null) {
					return false;
				} else if (obj is T t) {
					return t == this.obj;
				} else if (obj is Ref<T> r) {
					return r.obj == this.obj;
				}
				return false;
			}
			public override int GetHashCode() { return obj == null ? 0 : obj.GetHashCode(); }

			/// <summary>
			/// Resets fields directly, without Unhook or a Notify call.
			/// </summary>
			public virtual void Clear() { obj = null; off = 0; name = null; }
			/// <summary>
			/// Only an offset is read here; the target is found later by OnDeserialization.
			/// </summary>
			public virtual void Read (Stream s) { obj = null; off = ARR.w (s); name = null; }
			public virtual void Write (Stream s) { ARR.w (s, Off); }

			/// <summary>
			/// Resolution does nothing when there is no name and the offset is below 256, or when
			/// there is no root. Failures are reported through r.Error and leave obj unchanged.
			/// With no name, the offset is looked up in r.offs; otherwise the first character of
			/// the name selects the lookup.
			/// </summary>
			public virtual void OnDeserialization (object sender) {
				if (name == null && off < 256) {
					return;
				}
				var r = owner.Root;
				if (r == null) {
					return;
				}
				Obj o = null;
				if (name == null) {
					if (!r.offs.TryGetValue (off, out o)) {
						r.Error (ErrorCode.Reference, "Bad Reference Offset {0} in {1}.{2}", off, TYPE.GetLongName (owner), prop);
						return;
					}
				} else if (name.Length > 0) {
					// "$n text" is a 1-based text index: "$3 hello" parses "3" and gives texts[2].
					if (name [0] == '$') {
						int idx;
						var n = name.IndexOf (' ');
						if (n < 0) {
							n = name.Length;
						}
						// A failed parse leaves idx at 0, so the decrement gives -1 and the error
						// branch runs.
						int.TryParse (name.Substring (1, n - 1), out idx);
						if (--idx < 0 || idx >= r.texts.Count) {
							r.Error (ErrorCode.Reference, "Bad Reference Index '{0}' in {1}.{2}", name, TYPE.GetLongName (owner), prop);
							return;
						}
						o = r.texts [idx];
					} else if (name [0] == '[') {
						// The loop does not stop at the first match, so the last server with that
						// name wins.
						foreach (var s in r.book.srvs) {
							if (s.Name == name) {
								o = s;
							}
						}
					} else {
						Named nm = null;
						if (!r.space.TryGetValue (name, out nm)) {
							var found = false;
							// A name that is not top-level is tried as "Program.Command": it
							// splits at the first dot, and the command part ends at the next
							// space, if there is one.
							var index = name.IndexOf ('.');
							if (index > 0 && r.space.TryGetValue (name.Substring (0, index), out nm) && nm is Program p) {
								var n = name.IndexOf (' ', index + 1);
								found = p.space.TryGetValue (name.Substring (index + 1, (n < 0 ? name.Length : n) - (index + 1)), out nm);
							}
							if (!found) {
								r.Error (ErrorCode.Reference, "Bad Reference Name '{0}' in {1}.{2}", name, TYPE.GetLongName (owner), prop);
								return;
							}
						}
						o = nm;
					}
				}
				// A target that is null, as from an empty name, or of the wrong type is reported
				// and leaves obj null. Only a successful match is hooked, and the owner is not
				// notified.
				if ((this.obj = o as T) == null) {
					r.Error (ErrorCode.Reference, "Bad Reference Type '{0}' in {1}.{2}", o?.GetType(), TYPE.GetLongName (owner), prop);
				} else {
					Hook();
				}
			}
			/// <summary>
			/// Shows the target, otherwise "[off:N]", otherwise the none text of a converter built
			/// for T.
			/// </summary>
			public override string ToString() {
				if (obj != null) {
					return TYPE.GetLongName (obj);
				} else if (off != 0) {
					return STR.Invariant ("[off:{0}]", off);
				}
				return new RefConverter (typeof (T)).ConvertToString (null);
			}
			/// <summary>
			/// Hook and Unhook must stay symmetric: each adds or removes the same RefList entry and
			/// the same two event handlers.
			/// </summary>
			protected virtual void Hook() {
				if (obj == null) {
					return;
				}
				obj.refs.Add (owner, prop);
				obj.Disposed += ObjDisposed;
				if (obj is IMorphable mb) {
					mb.Morphed += ObjMorphed;
				}
			}
			protected virtual void Unhook() {
				if (obj == null) {
					return;
				}
				obj.refs.Remove (owner, prop);
				obj.Disposed -= ObjDisposed;
				if (obj is IMorphable mb) {
					mb.Morphed -= ObjMorphed;
				}
			}
			private void ObjDisposed (object s, EventArgs e) {
				// Fires for both the target and the owner, because both events are routed here.
				if (s == obj || s == owner) {
					Set (null);
				}
			}
			private void ObjMorphed (object s, MorphEventArgs e) {
				if (s == obj) {
					// A new value that is not a T leaves the link empty.
					Set (e.NewValue as T);
				}
			}
		}
		public partial class RefList: FireList<RefList.Ref> {			// used in Obj class

			/// <summary>
			/// Each Add watches the owner's disposal. Remove builds a matching Ref and relies on
			/// Ref.Equals, so only owner and property have to match.
			/// </summary>
			internal void Add (IC7 obj, string prop) { Add (new Ref (Hook (obj), prop)); }
			internal bool Remove (IC7 obj, string prop) { return Remove (new Ref (obj, prop)); }

			private IC7 Hook (IC7 obj) {
				if (obj is IComponent o) {
					o.Disposed += OwnerDisposed;
				}
				return obj;
			}
			private void OwnerDisposed (object s, EventArgs e) {
				// The loop runs backwards, so RemoveAtCore does not shift entries that have not
				// been checked yet.
				for (int i = size - 1; i >= 0; i--) {
					if (items [i].obj == s) {
						RemoveAtCore (i);
					}
				}
			}

			[TypeConverter (typeof (Ref.Converter))]
			public partial struct Ref: INamed {
				internal IC7 obj;
				internal string prop;
				public object Object => obj;
				/// <summary>
				/// Property gives the display name, and PropertyName gives the raw name used for
				/// matching.
				/// </summary>
				public string Property => TYPE.GetDisplayName (obj, prop);
				public string PropertyName => prop;
				internal Ref (IC7 obj, string prop) { this.obj = obj; this.prop = prop; }
				public string Name => TYPE.GetLongName (obj) + ": " + TYPE.GetDisplayName (obj, prop);
				public override bool Equals (object rhs) {
					if (rhs == null) {
						return false;
					} else if (!(rhs is Ref)) {
						return false;
					}
					var r = (Ref) rhs;
					// Owners are compared by reference; property names use the ordinal string
					// comparison of string.Equals.
					return this.obj == r.obj && prop.Equals (r.prop);
				}
				public override int GetHashCode() { return obj.GetHashCode() ^ prop.GetHashCode(); }
				public override string ToString() { return Name; }

				public class Converter: TypeConverter {
					public override object ConvertTo (ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
						if (destinationType == typeof (string)) {
							// Only the display name is shown as text. ConvertFrom returns null, so
							// entries cannot be edited from text.
							return ((Ref) value).Property;
						}
						return base.ConvertTo (context, culture, value, destinationType);
					}
					public override object ConvertFrom (ITypeDescriptorContext context, CultureInfo culture, object value) {
						return null;
					}
				}
			}
		}
		public class NameConverter: StringConverter {

			/// <summary>
			/// The grid offers expandable rows only for an Obj that has at least one
			/// back-reference.
			/// </summary>
			public override bool GetPropertiesSupported (ITypeDescriptorContext context) {
				if (context != null && context.Instance is Obj o && o.refs.Count > 0) {
					return true;
				}
				return false;
			}
			/// <summary>
			/// Builds one row per RefList entry, named "1" to "n", in list order.
			/// </summary>
			public override PropertyDescriptorCollection GetProperties (ITypeDescriptorContext context, object value, Attribute [] attributes) {
				var obj = context?.Instance as Obj;
				if (obj != null) {
					var n = obj.refs.Count;
					var d = new PropertyDescriptor [n];
					for (var i = 0; i < n; i++) {
						d [i] = new Desc (obj, i);
					}
					return new PropertyDescriptorCollection (d);
				}
				return base.GetProperties (context, value, attributes);
			}

			public class Desc: PropertyDescriptor {

				private Obj obj;
				private int idx;

				/// <summary>
				/// Each row reads the list entry at idx each time it is used. Its label is the
				/// owner's long name, and SetValue ignores input.
				/// </summary>
				public Desc (Obj obj, int idx): base ((idx + 1).ToString(), null) {
					this.obj = obj;
					this.idx = idx;
				}
				public override bool IsReadOnly => true;
				public override bool CanResetValue (object component) { return false; }
				public override Type ComponentType => typeof (Obj);
				public override Type PropertyType => typeof (RefList.Ref);
				public override void ResetValue (object component) { throw new NotSupportedException(); }
				public override void SetValue (object component, object value) { }
				public override bool ShouldSerializeValue (object component) { return false; }
				public override object GetValue (object component) {
					return obj.refs [idx];
				}
				public override string DisplayName => TYPE.GetLongName (obj.refs [idx].obj);
			}
		}
		public partial class RefConverter: FireConverter {

			protected K kind;

			/// <summary>
			/// The first matching base type sets a broad kind, and later checks narrow it. For
			/// example, Program is Executable, so kind becomes Command first and then Action.
			/// </summary>
			public RefConverter (Type type) {
				if (typeof (UserText).IsAssignableFrom (type)) {
					kind = K.Text;
				} else if (typeof (Executable).IsAssignableFrom (type)) {
					kind = K.Command;
					if (typeof (Program).IsAssignableFrom (type)) {
						kind = K.Action;
					}
				} else if (typeof (PhoneBase).IsAssignableFrom (type)) {
					kind = K.Phone;
					if (type == typeof (PhoneBaseEx)) {
						kind = K.PhoneEx;
					} else if (typeof (GsmAddr).IsAssignableFrom (type)) {
						kind = K.IpAddr;
					} else if (typeof (Sender).IsAssignableFrom (type)) {
						kind = K.Sender;
					} else if (typeof (PhoneGroup).IsAssignableFrom (type)) {
						kind = K.PhoneGroup;
					}
				} else if (typeof (InOut).IsAssignableFrom (type)) {
					kind = K.Output;
					if (typeof (HwIn).IsAssignableFrom (type)) {
						kind = K.Input;
					} else if (typeof (Logic).IsAssignableFrom (type)) {
						kind = K.Logic;
					} else if (typeof (IoExpander).IsAssignableFrom (type)) {
						kind = K.IoExpander;
					} else if (typeof (ExtIo).IsAssignableFrom (type)) {
						kind = K.ExtIo;
					}
				} else if (typeof (TimeObj).IsAssignableFrom (type)) {
					kind = K.Schedule;
					if (typeof (Timer).IsAssignableFrom (type)) {
						kind = K.Timer;
					} else if (typeof (Blinker).IsAssignableFrom (type)) {
						kind = K.Blinker;
					} else if (typeof (TimeSwitch).IsAssignableFrom (type)) {
						kind = K.TimeSwitch;
					}
				} else if (typeof (GpsObject).IsAssignableFrom (type)) {
					kind = K.GpsObj;
					if (typeof (GpsPoint).IsAssignableFrom (type)) {
						kind = K.Point;
					}
				} else if (typeof (Device).IsAssignableFrom (type)) {
					kind = K.Device;
					if (typeof (SysAins).IsAssignableFrom (type)) {
						kind = K.SysAins;
					} else if (typeof (ThermoSched).IsAssignableFrom (type)) {
						kind = K.ThermoSched;
					} else if (typeof (BleBeacons).IsAssignableFrom (type)) {
						kind = K.Beacons;
					} else if (typeof (BleFilter).IsAssignableFrom (type)) {
						kind = K.BleFilter;
					} else if (typeof (IdButton).IsAssignableFrom (type)) {
						kind = K.IButton;
						if (typeof (IdButton.Multi).IsAssignableFrom (type)) {
							kind = K.MButton;
						}
					}
				} else if (typeof (Analog).IsAssignableFrom (type)) {
					kind = K.Analog;
					if (typeof (SysAins.FreeValue).IsAssignableFrom (type)) {
						kind = K.FreeValue;
					}
				} else if (typeof (Monitor).IsAssignableFrom (type)) {
					kind = K.Monitor;
					if (typeof (AinMon).IsAssignableFrom (type)) {
						kind = K.AinMon;
					} else if (typeof (CntMon).IsAssignableFrom (type)) {
						kind = K.CntMon;
					}
				} else if (typeof (AnalogFunc.Node<AnalogFunc>).IsAssignableFrom (type)) {
					kind = K.AFnNode;
				} else if (typeof (AnalogFunc.Node<SetAnalog>).IsAssignableFrom (type)) {
					kind = K.SetANode;
				}
			}
			protected RefConverter (K kind) { this.kind = kind; }
			/// <summary>
			/// A null culture is treated as LCID 127 and gives "none". LCIDs 1051 and 1029 get one
			/// of three word forms, chosen by kind. All other cultures get "[None]".
			/// </summary>
			public static string GetNoneString (K kind, CultureInfo culture) {
				switch (culture == null ? 127 : culture.LCID) {
				case 127:
					return "none";
				case 1051: case 1029:
					switch (kind) {
					case K.IpAddr: case K.PhoneGroup: case K.Action: return "[Žádná]";
					case K.Phone: case K.PhoneEx: case K.Device: case K.Beacons: return "[Žádné]";
					}
					return "[Žádný]";
				}
				return "[None]";
			}
			protected virtual string GetNoneString (CultureInfo culture) {
				return GetNoneString (kind, culture);
			}
			/// <summary>
			/// Texts become "$idx text" with the text escaped, and GsmAddr becomes "name addr".
			/// Read-only grid properties use ToString, and every other object uses its long name.
			/// </summary>
			public override object ConvertTo (ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
				if (destinationType == typeof (string)) {
					if (value == null) {
						return GetNoneString (culture);
					} else if (value is UserText ut) {
						return STR.Invariant ("${0} {1}", ut.Idx, STR.Escape (ut.Text, 'n'));
					} else if (value is GsmAddr ga) {
						return STR.Invariant ("{0} {1}", ga.Name, ga.Addr);
					} else if (context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.IsReadOnly) {
						return value.ToString();
					}
					return TYPE.GetLongName (value);
				}
				return base.ConvertTo (context, culture, value, destinationType);
			}
			public override bool CanConvertFrom (ITypeDescriptorContext context, Type sourceType) {
				// String input is accepted for every kind except K.Other.
				return sourceType == typeof (string) ? kind != K.Other : base.CanConvertFrom (context, sourceType);
			}
			/// <summary>
			/// Returns null without a context whose instance reaches a root. A leading "! " is
			/// stripped before parsing.
			/// </summary>
			public override object ConvertFrom (ITypeDescriptorContext context, CultureInfo culture, object value) {
				if (value is string str && context != null) {
					var root = (context.Instance as IC7)?.Root;
					if (root == null) {
						return null;
					}
					var text = str.Trim();
					if (text.Length > 1 && text [0] == '!' && text [1] == ' ') {
						text = text.Substring (2);
					}
					// Empty or bracketed text means "none" unless it names a built-in book entry.
					// For IpAddr the second character chooses one: "[online]" gives book.online,
					// exactly "[cnf-main]" gives cnfMain, and other "[c…" gives confirm. This is
					// skipped when editing the root's own Server property.
					if (text.Length == 0 || text [0] == '[') {
						if (kind == K.IpAddr && text.Length > 2) {
							if (context.Instance != root || context.PropertyDescriptor?.Name != "Server") {
								switch (char.ToLower (text [1])) {
								case 'h': case 'm': case 's': return root.book.server;
								case 'o': return root.book.online;
								case 'c': if (STR.EqualsOIC (text, "[cnf-main]")) { return root.book.cnfMain; } return root.book.confirm;
								case 'p': return root.book.confirm;
								case 'b': case 'z': return root.book.cnfBack;
								}
							}
						}
						if (kind == K.PhoneEx && text.Length > 2) {
							switch (char.ToLower (text [1])) {
							case 'e': return root.book.ext;
							case 'u': return root.book.usb;
							}
						}
						return null;
					}
					// Anything after the first list separator is discarded.
					var n = text.IndexOfAny (STR.ListSeparators);
					if (n >= 0) {
						text = text.Substring (0, n);
					}
					// Text without "$" creates a new text from the untrimmed input, and "$" alone
					// creates an empty one. "$n" is 1-based, so "$1" is texts[0]; bad or
					// out-of-range indexes give null.
					if (kind == K.Text) {
						if (text.Length == 0) {
							return null;
						} else if (text [0] != '$') {
							var x = root.Texts.AddNew();
							x.Text = (string) value;
							return x;
						} else if (text.Length == 1) {
							return root.Texts.AddNew();
						}
						int idx;
						if (!int.TryParse (text.Substring (1), out idx)) {
							return null;
						} else if (--idx < 0) {
							return null;
						} else if (idx >= root.texts.Count) {
							return null;
						}
						return root.texts [idx];
					} else if (kind == K.Command) {
						var i = text.IndexOf ('.');
						if (i < 0 || !root.space.TryGetValue (text.Substring (0, i), out Named nd)) {
							return null;
						} else if (!(nd is Program p)) {
							return null;
						} else if (!p.space.TryGetValue (text.Substring (i + 1), out nd)) {
							return null;
						}
						return nd;
					}
					// Any other name is looked up in the root namespace; an unknown name creates a
					// new object if the kind supports it.
					return root.space.TryGetValue (text, out Named r) ? r : CreateNew (root, text);
				}
				return base.ConvertFrom (context, culture, value);
			}
			/// <summary>
			/// Adds the new object to the matching root collection. IpAddr is made as a Phone
			/// constructed with "@". Kinds not listed return null.
			/// </summary>
			public virtual object CreateNew (C7 root, string name) {
				switch (kind) {
				case K.Text: return root.Texts.AddNew();
				case K.FreeValue: return root.Ains.AddNew();
				case K.Phone: case K.PhoneEx: { var r = new Phone { Name = name }; root.book.Add (r); return r; }
				case K.IpAddr: { var r = new Phone ("@") { Name = name }; root.book.Add (r); return r; }
				case K.Timer: { var r = new Timer { Name = name }; root.timers.Add (r); return r; }
				case K.Blinker: { var r = new Blinker { Name = name }; root.timers.Add (r); return r; }
				case K.Action: { var r = new Program { Name = name }; root.acts.Add (r); return r; }
				case K.Point: { var r = new GpsPoint { Name = name }; root.gps.Add (r); return r; }
				case K.TimeSwitch: { var r = new TimeSwitch { Name = name }; root.timers.Add (r); return r; }
				}
				return null;
			}
			/// <summary>
			/// A value list is offered only for a known kind, an IC7 instance with a root, and not
			/// for command kinds when the instance is itself a Program.
			/// </summary>
			public override bool GetStandardValuesSupported (ITypeDescriptorContext context) {
				if (kind == K.Other || context == null) {
					return false;
				} else if (!(context.Instance is IC7 c7) || c7.Root == null) {
					return false;
				}
				return kind != K.Command || !(context.Instance is Program);
			}
			public override bool GetStandardValuesExclusive (ITypeDescriptorContext context) { return StandardValuesAreExclusive; }
		}
    }
}
