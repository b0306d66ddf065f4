/*
 * Models the hardware-source side of a C7 project: an analog-output item, the base for logic
 * entries, a source picker, and the LogicInput that owns two such sources. HwSourceConverter turns
 * the S enum into text and back, and the result depends on the project's unit type and on the
 * names of its hardware I/O. Source keeps one choice of hardware slot, group or referenced object,
 * packing the first two into the inherited off field. Group choices are mirrored in the project's
 * grps registry by the Grp setter, Set and Attach/Detach. LogicInput detaches its references
 * before a root change and reattaches them afterwards.
 */
using Solvario;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms.Design;

namespace Level
{
  partial class C7
  {
    public partial class HwVOut : HwInOut
    {
      /// <summary>
      /// Builds the item in analog mode and creates the single "Output" reference that Output and
      /// OutputName both read and write.
      /// </summary>
      public HwVOut() : base(MODE.Analog) { vout = new Monitor.AnalogRef(this, "Output"); }
      [XmlNo]
      [Default(null)]
      [Display("Analog Output", "Analog. výstup")]
      [Help("Analog value to be converted to digital output and back to analog value.",
            "Analogová hodnota, která bude převedena na digitální hodotu a zpět na analogovou.")]
      public Analog Output { get { return (Analog)vout; } set { vout.Set(value); } }

      /// <summary>
      /// Output is marked XmlNo, so the referenced analog is stored in XML by name under the "vout"
      /// attribute, hidden from the designer.
      /// </summary>
      [XmlA("vout"), Default(""), EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
      public string OutputName { get { return vout.Name; } set { vout.Name = value; } }
      public override string ToString() { return OutputName; }
    }

    public abstract class Logic : InOut
    {
      protected internal ushort nxoff;
      static protected void SetNextOff(Logic other, ushort nxoff)
      {
        other.nxoff = nxoff;
      }

      /// <summary>
      /// Reads one record: the name comes from str(8), then 7 bytes are skipped, then one index
      /// byte and one mode byte follow. The mode becomes the K kind, and the index reaches the
      /// output's Off only when the kind is NEW, through the internal LogicInput constructor.
      /// </summary>
      public static Logic Create(Stream s)
      {
        string name = s.str(8); s.skip(7);
        byte idx = s.b();
        byte mode = s.b();
        // Only modes 0 (NEW) and 1 (OLD) pass, so this reader never yields ExtIn or higher kinds.
        if (mode > 1) Throw.IO("Bad Logic Mode");
        return new LogicInput((K)mode, idx) { Name = name };
      }

      /// <summary>
      /// Moving down is allowed until the last index. Moving up needs an index above
      /// root.io.StableCount. For example, with StableCount 4, an entry at index 5 may move up to
      /// 4, but the entry at 4 may not move to 3.
      /// </summary>
      public override bool CanMove(bool up)
      {
        int pos = ((IList)list).IndexOf(this);
        if (!up) return pos < ((ICollection)list).Count - 1;
        return pos > root.io.StableCount;
      }

      /// <summary>
      /// LogicInput.IniVal stores this value in two bits of its flags, so it must stay within 0..3.
      /// </summary>
      [Help("Actions after reset: 0/Lo = first lo-hi; 1/Hi: first hi-lo; Signaling = first stable; Silent = first ignored.",
            "Akce po resetu: 0/Zem = pouze vzestupná; 1/Napětí: pouze sestupná; Signální = první stabilní; Tichý = první ignorovat.")]
      public enum I : byte
      {
        [Display("0/Lo", "0/Zem", "lo", "0")] Lo,
        [Display("1/Hi", "1/Napětí", "hi", "1")] Hi,
        [Display("Signaling", "Signální", "tri")] Tri,
        [Display("Silent", "Tichý", "silent")] Silent,
      }

      /// <summary>
      /// Values fall into fixed ranges: 0 is none, 1..8 are hardware slots whose meaning varies by
      /// unit, 9..21 are 13 CAN signals and 120..123 are extras. GetStandardValues fills its list
      /// by counting through these ranges, so they must stay contiguous.
      /// </summary>
      [TypeConverter(typeof(HwSourceConverter))]
      public enum S : byte
      {
        [Display("Nothing/Zero", "Nic/Nula", "0")] Zero = 0,
        [Display("HW Input #1", "HW vstup #1", "hw1", Alt="i1|in1")] Hw1,
        [Display("HW Input #2", "HW vstup #2", "hw2", Alt="i2|in2")] Hw2,
        [Display("HW Input #3", "HW vstup #3", "hw3", Alt="i3|in3")] Hw3,
        [Display("HW Input #4", "HW vstup #4", "hw4", Alt="i4|in4")] Hw4,
        [Display("HW Input #5", "HW vstup #5", "hw5", Alt="i5|in5")] Hw5,
        [Display("HW Input #6 (GC76,GC55) or Motion/Vibration Sensor (GC72-75)",
                 "HW vstup #6 (GC76,GC55) nebo senzor pohybu/vibrací (GC72-75)",
                 "hw6", Alt="i6|in6|mot|mot75|mot73|mot72")] Hw6,
        [Display("HW Input #7 (GC55), Output #1 (GC72-75) or Motion/Vibration Sensor (GC76)",
                 "HW vstup #7 (GC55), výstup #1 (GC72-75) nebo senzor pohybu/vibrací (GC76)",
                 "hw7", Alt="i7|in7|o1|out1|mot2|mot76")] Hw7,
        [Display("HW Output #2 (GC72-75 only)", "HW výstup #2 (pouze GC72-75)",
                 "hw8", Alt="o2|out2")] Hw8,
        [Display("CAN Clutch", "CAN spojka", "clutch")] Clutch = 9,
        [Display("CAN Brake", "CAN brzda", "brake")] Brake,
        [Display("CAN Parking Brake", "CAN parkovací brzda", "pbrake")] PBrake,
        [Display("CAN Tempomat", XX = "tempo")] Tempo,
        [Display("CAN PTO", XX = "pto")] PTO,
        [Display("CAN Driver Door", "CAN dveře řidiče", XX = "door")] DoorDrv,
        [Display("CAN Passenger Door", "CAN dveře spolujezdce", XX = "pdoor")] DoorPss,
        [Display("CAN Rear Left Door", "CAN zadní levé dveře", XX = "ldoor")] DoorRrL,
        [Display("CAN Rear Right Door", "CAN zadní pravé dveře", XX = "rdoor")] DoorRrR,
        [Display("CAN Trunk or Rear Door", "CAN kufr / páté dveře", XX = "trunk")] DoorTrnk,
        [Display("CAN Engine Hood", "CAN prostor motoru", XX = "hood")] EngHood,
        [Display("CAN Central Lock", "CAN centrální zámek", XX = "central")] LockCnt,
        [Display("CAN Remote Lock", "CAN bezdrátový zámek", XX = "remlock")] LockRem,
        [Display("Extra/Internal #1", "Extra/Interní #1", "ex1")] Ex1 = 120,
        [Display("Extra/Internal #2", "Extra/Interní #2", "ex2")] Ex2,
        [Display("Extra/Internal #3", "Extra/Interní #3", "ex3")] Ex3,
        [Display("Extra/Internal #4", "Extra/Interní #4", "ex4")] Ex4,
      }

      public class HwSourceConverter : FireEnum
      {
        public static string XxMotion = "motion";
        public static string CzMotion = "[senzor pohybu/vibrací]";
        public static string EnMotion = "[Motion/Vibration Sensor]";

        public HwSourceConverter()
          : base(typeof(S))
        { }

        /// <summary>
        /// Without a project, the plain enum list is returned. Otherwise the list holds the
        /// hardware slots, then either CAN or extra values. For example, GC55 gives 0..7 plus 9..21
        /// (21 items), GC54/GC82 give 0..7 only, GC75 gives 0..8 plus 120..123, and every other
        /// unit gives 0..8 plus 9..21.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
          IC7 ic7 = context.Instance as IC7; C7 prj = ic7 != null ? ic7.Root : null;
          if (prj == null) return base.GetStandardValues(context);

          UT ut = prj.UnitType;
          bool sim = ut == UT.GC54 || ut == UT.GC82;
          int hws = ut == UT.GC55 ? 8 : sim ? 8 : 9;
          S[] vals = new S[hws + (sim ? 0 : ut == UT.GC75 ? 4 : 13)];

          int idx = 0;
          for (; idx < hws; idx++) vals[idx] = (S)idx;
          if (ut == UT.GC75)
          {
            int op = 120;
            while (idx < vals.Length) vals[idx++] = (S)op++;
          }
          else
          {
            int op = 9;
            while (idx < vals.Length) vals[idx++] = (S)op++;
          }
          return new StandardValuesCollection(vals);
        }

        public static String Convert(S value)
        {
          return FireEnum.Convert(value);
        }

        public static String Invariant(S value)
        {
          return FireEnum.Convert(value, CultureInfo.InvariantCulture);
        }

        public static String Convert(S value, CultureInfo culture)
        {
          return FireEnum.Convert(value, culture);
        }

        public static String Convert(C7 root, S value)
        {
          return Convert(root, value, null);
        }

        public static String Invariant(C7 root, S value)
        {
          return Convert(root, value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Slots 1..5 always show the name of io[slot-1]. Slots 6..8 depend on the unit: the
        /// default layout puts the motion sensor at Hw6, so Hw7 shows io[5] and Hw8 shows io[6].
        /// GC55 puts the motion sensor at Hw7 instead.
        /// </summary>
        public static String Convert(C7 root, S value, CultureInfo culture)
        {
          if (root != null && (byte)value > 0 && (byte)value < 9)
          {
            if ((byte)value <= 5) return root.io[(byte)value - 1].Name;
            switch (root.UnitType)
            {
            default:
              if (value == Level.C7.Logic.S.Hw6)
              {
                return Lang.IsInv(culture) ? XxMotion : Lang.IsCzSk(culture) ? CzMotion : EnMotion;
              }
              return root.io[(byte)value - 2].Name;
            case UT.GC55:
              switch (value)
              {
              case Level.C7.Logic.S.Hw7: return Lang.IsInv(culture) ? XxMotion : Lang.IsCzSk(culture) ? CzMotion : EnMotion;
              case Level.C7.Logic.S.Hw6: return root.io[5].Name;
              // On GC55 only Hw8 remains here, and it has no I/O entry behind it.
              default: return "[hw8]";
              }
            // GC54/GC82 map 1..7 straight to io[slot-1]. Hw8 breaks out of the switch and falls
            // back to the enum's display text.
            case UT.GC54: case UT.GC82: if ((byte)value <= 7) return root.io[(byte)value - 1].Name; break;
            }
          }
          return FireEnum.Convert(value, culture);
        }

        public static S Convert(String s)
        {
          return Convert(null, s, CultureInfo.CurrentCulture);
        }

        public static S Invariant(String s)
        {
          return Convert(null, s, CultureInfo.InvariantCulture);
        }

        public static S Convert(String s, CultureInfo culture)
        {
          return Convert(null, s, CultureInfo.CurrentCulture);
        }

        public static S Convert(C7 root, String s)
        {
          return Convert(root, s, CultureInfo.CurrentCulture);
        }

        public static S Invariant(C7 root, String s)
        {
          return Convert(root, s, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Tries, in order: empty or "0" gives Zero, plain digits are cast as a raw value, the
        /// motion label for the culture, a project name bound to hardware I/O, and finally the
        /// enum's display names. Anything else throws FormatException.
        /// </summary>
        public static S Convert(C7 root, String s, CultureInfo culture)
        {
          if (s == null || s.Length == 0 || s == "0") return S.Zero;

          if (STR.IsAllDigit(s)) return (S)Byte.Parse(s);

          if (root != null)
          {
            if (s == (Lang.IsInv(culture) ? XxMotion : Lang.IsCzSk(culture) ? CzMotion : EnMotion))
            {
              // The motion sensor sits at Hw7 on GC55 and at Hw6 on every other unit, mirroring
              // the mapping used for output text.
              return root.utype != UT.GC55 ? S.Hw6 : S.Hw7;
            }
            Named nm;
            if (root.space.TryGetValue(s, out nm))
            {
              // This inverts the name mapping. An HwIn at index 0 gives Hw1, and a non-input
              // HwInOut at index 5 gives Hw7, matching io[value-2] in the default layout.
              if (nm is HwInOut) return (S)(byte)(nm.Index + (nm is HwIn ? 1 : 2));
            }
          }

          Boolean ok; S value;
          value = (S)FireEnum.Convert(typeof(S), s, CultureInfo.CurrentCulture, out ok);
          if (ok) return value;

          throw new FormatException(String.Format(
            Lang.cz ? "Hodnota '{0}' nerozpoznána jako hw-vstup" : "Value '{0}' not recognized as HW-input", s));
        }

        /// <summary>
        /// The project is taken from the edited instance when it implements IC7, so that hardware
        /// slots can show their I/O names.
        /// </summary>
        public override object ConvertTo(
         ITypeDescriptorContext context, CultureInfo culture, object value,
         Type destinationType)
        {
          if (destinationType == typeof(String))
          {
            return Convert(context != null && context.Instance is IC7 ? (
               (IC7)context.Instance).Root : null, (S)value, culture);
          }
          return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Strings are parsed against the same project as ConvertTo, so the names it produces
        /// convert back.
        /// </summary>
        public override object ConvertFrom(
          ITypeDescriptorContext context, CultureInfo culture, object value)
        {
          String s = value as String;
          if (s != null)
          {
            return Convert(context != null && context.Instance is IC7 ? (
               (IC7)context.Instance).Root : null, s, culture);
          }
          return base.ConvertFrom(context, culture, value);
        }
      }

      /// <summary>
      /// Only NEW and OLD come from Logic.Create. With NEW, the index read from the record becomes
      /// the output's Off.
      /// </summary>
      public enum K : byte { NEW, OLD, ExtIn = 5, ExtOut0, ExtOut1, Off = 255 }

      [Props(".")]
      [XmlPropsAttribute(".,Name")]
      public class Source : Ref<Obj>, INotifyPropertyChanged, IXmlOptional, IDescriptor
      {
        /// <summary>
        /// Matches a group token of one of the letters G, M, S, F or the words grp, mrk, followed
        /// by digits, with case ignored.
        /// </summary>
        internal static Regex GREX = new Regex("^([GMSF]|grp|mrk)\\d+$", RegexOptions.IgnoreCase);

        internal Source(IC7 owner, string prop)
          : base(owner, prop)
        {
        }

        /// <summary>
        /// Moves a hardware choice when the unit type changes: Hw6 becomes Hw7 when going to GC55,
        /// and Hw7 becomes Hw6 when leaving it. Hw8 is cleared on any non-standard type, and values
        /// 9 and up are cleared when the new type satisfies Is55.
        /// </summary>
        internal void xutype(UT utype, UT old)
        {
          switch (Hw)
          {
          case S.Hw6: if (old.IsStd() && utype == UT.GC55) Hw = S.Hw7; break;
          case S.Hw7: if (old == UT.GC55 && utype.IsStd()) Hw = S.Hw6; break;
          case S.Hw8: if (!utype.IsStd()) Hw = S.Zero; break;
          default: if (utype.Is55() && (byte)Hw >= 9) Hw = S.Zero; break;
          }
        }

        /// <summary>
        /// Holds the raw "hw" attribute text until OnDeserialization. Parsing it needs Root for I/O
        /// names and the motion slot.
        /// </summary>
        protected string xmlHwName;
        public override void OnDeserialization(object sender)
        {
          if (xmlHwName != null)
          {
            Hw = HwSourceConverter.Invariant(Root, xmlHwName);
            // The text is cleared after use, so a later deserialization pass does not apply it
            // again.
            xmlHwName = null;
          }
          base.OnDeserialization(sender);
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every change marks the project dirty. While prj.Update is set, the event is suppressed,
        /// but the dirty flag is still raised. Without a project, the event always fires.
        /// </summary>
        protected virtual void OnPropertyChanged(string prop)
        {
          C7 prj = Root; if (prj != null)
          {
            prj.IsDirty = true;
            if (prj.Update) return;
          }
          PropertyChangedEventHandler ev = PropertyChanged;
          if (ev != null) ev.SafeInvoke(this, new PropertyChangedEventArgs(prop));
        }

        protected bool Set<T>(string prop, ref T field, T value)
        {
          if (object.Equals(field, value)) return false;
          field = value; OnPropertyChanged(prop);
          return true;
        }

        /// <summary>
        /// A null value is stored as empty. A field that is still null therefore changes to "" and
        /// raises the event even for a null value.
        /// </summary>
        protected bool Set(string prop, ref String field, String value)
        {
          if (value == null) value = String.Empty;
          if (field != null && field.Equals(value)) return false;
          field = value; OnPropertyChanged(prop);
          return true;
        }
        #endregion INotifyPropertyChanged Members

        [Display("Group", "Skupina")]
        [Grid(Refresh = "*")]
        [XmlA("grp"), Default((byte)0)]
        [TypeConverter(typeof(GrpConverter))]
        public byte Grp
        {
          // For example, off 130 reads as group 3. Any off of 127 or less reads as 0.
          get { return obj == null && off >= 128 && off <= 255 ? (byte)(off - 127) : (byte)0; }
          set
          {
            // Group numbers stop at 127. Reassigning the current group is a no-op.
            if (value >= 128 || (obj == null && off == value + 127)) return;

            C7 prj = Root;
            if (prj != null)
            {
              // Moves the owner from the old group's registry entry to the new one. Group n lives
              // at grps[n-1].
              byte v = Grp;
              if (v != 0) prj.grps[v - 1].Remove(owner as Obj, prop);
              if (value != 0) prj.grps[value - 1].Add(owner as Obj, prop);
            }

            // Choosing a group drops any referenced object, because obj must be null for off to
            // count as group data.
            if (obj != null && value != 0) Set((Obj)null);
            off = value + 127; OnPropertyChanged("Grp");
          }
        }

        [Display("HW Input", "HW Vstup")]
        [Grid(Refresh = "*")]
        [XmlNo, Default(S.Zero)]
        public S Hw
        {
          // Values not above 127 are read as a hardware slot only while no object is referenced.
          get { return obj == null && off <= 127 ? (S)(byte)off : S.Zero; }
          set
          {
            if (value == Hw) return; // the same
            // Leaves any group registry and drops the object reference before off is overwritten
            // with the slot value.
            Grp = 0; Set((Obj)null);
            Set("Hw", ref off, (int)value);
          }
        }

        /// <summary>
        /// The slot is written to XML as invariant text, such as an I/O name or "motion", not as a
        /// number. This keeps it readable across unit layouts.
        /// </summary>
        [XmlA("hw"), Default(""), EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public string XmlHw
        {
          get
          {
            S v = Hw; return v != S.Zero ? HwSourceConverter.Invariant(Root, v) : "";
          }
          set
          {
            xmlHwName = value;
          }
        }

        /// <summary>
        /// The setter ignores null unless the current object is of this type. Clearing one typed
        /// property therefore never wipes a reference of another type.
        /// </summary>
        [Display("Expander Input", "Vstup expandéru")]
        [Grid(Refresh = "*")]
        [XmlNo, Default(null)]
        public ExtIo ExtIo { get { return obj as ExtIo; } set { if (value != null || obj is ExtIo) { Set(value); } } }

        [Display("Logic Input", "Logický vstup")]
        [Grid(Refresh = "*")]
        [XmlNo, Default(null)]
        public LogicInput Logic { get { return obj as LogicInput; } set { if (value != null || obj is LogicInput) Set(value); } }

        [Display("Analog Monitor", "Analogový monitor")]
        [Grid(Refresh = "*")]
        [XmlNo, Default(null)]
        public AinMon Monitor { get { return obj as AinMon; } set { if (value != null || obj is AinMon) Set(value); } }

        [Display("Time Switch", "Časový přepínač")]
        [Grid(Refresh = "*")]
        [XmlNo, Default(null)]
        public TimeSwitch Switch { get { return obj as TimeSwitch; } set { if (value != null || obj is TimeSwitch) Set(value); } }

        [Display("GPS Object", "GPS objekt")]
        [Grid(Refresh = "*")]
        [XmlNo, Default(null)]
        public GpsObject Gps { get { return obj as GpsObject; } set { if (value != null || obj is GpsObject) Set(value); } }

        [Display("Expander (Validity)", "Expandér (platnost)")]
        [Grid(Refresh = "*")]
        [XmlNo, Default(null)]
        public IoExpander Dex { get { return obj as IoExpander; } set { if (value != null || obj is IoExpander) Set(value); } }


        /// <summary>
        /// Raises the required version to at least 502 when a Comparator monitor or a time switch
        /// is referenced, and to at least 417 otherwise.
        /// </summary>
        [XmlNo, Browsable(false)]
        public override ushort MinimalVersion
        {
          get
          {
            return (ushort)Math.Max(base.MinimalVersion, 
             Monitor is Comparator || Switch != null ? 502 : 417);
          }
        }

        [XmlNo, Browsable(false), DesignerSerializationVisibility(
         DesignerSerializationVisibility.Hidden)]
        public string TextValue { get { return ToString(); } set { SetTextValue(value); } }


        /// <summary>
        /// Order matters: digits are taken as a group number ("3" gives group 3), then group tokens
        /// are matched, then project names, then hardware labels.
        /// </summary>
        protected virtual void SetTextValue(string value)
        {
          if (STR.IsAllDigit(value)) { Grp = Byte.Parse(value); return; }
          // The parsed group is shifted up by one and masked to 7 bits, the same offset that
          // ToString removes with Grp - 1.
          if (GREX.IsMatch(value)) { Grp = (byte)((Group.Parse(value) + 1) & 127); return; }
          Named nm;
          if (Root.space.TryGetValue(value, out nm)) { Obj = nm; return; }
          // No project is passed here, so I/O names are not resolved at this step, and only enum
          // display texts and digits are accepted.
          try { Hw = HwSourceConverter.Convert(value); }
          catch (FormatException) { throw new FormatException(String.Format(
            Lang.cz ? "Hodnota '{0}' nerozpoznána jako hw-vstup, skupina ani jiný objekt" : 
            "Value '{0}' not recognized as HW-input, group or any object", value)); }
        }


        /// <summary>
        /// Gives the form that SetTextValue reads back: group text, hardware label in the XxInfo
        /// culture, or the object's long name.
        /// </summary>
        public override string ToString()
        {
          return obj == null ? (off > 127 ? Group.Format((byte)((Grp - 1) & 127))
            : HwSourceConverter.Convert(Root, Hw, Lang.XxInfo)) : TYPE.GetLongName(obj);
        }

        protected override bool Valid(Obj value)
        {
          return value == null || value is AinMon || value is Level.C7.ExtIo || value is Level.C7.LogicInput
           || value is TimeSwitch || value is GpsObject || value is IoExpander;
        }

        /// <summary>
        /// Registers the owner with its group in the current project. LogicInput calls it after the
        /// root is set.
        /// </summary>
        internal void Attach()
        {
          C7 prj = Root; if (prj == null) return;
          byte v = Grp;
          if (v != 0) prj.grps[v - 1].Add(owner as Obj, prop);
        }
        /// <summary>
        /// Unregisters from the group while Root still points at the old project, which is why
        /// SetRoot calls it before changing the root.
        /// </summary>
        internal void Detach()
        {
          C7 prj = Root; if (prj == null) return;
          byte v = Grp;
          if (v != 0) prj.grps[v - 1].Remove(owner as Obj, prop);
        }

        /// <summary>
        /// A non-null object replaces any hardware or group choice. The group is read before off is
        /// zeroed, so the right registry entry is removed.
        /// </summary>
        public override bool Set(Obj value)
        {
          if (obj == value) return false;
          if (value != null)
          {
            byte v = Grp; C7 prj = Root; off = 0;
            if (prj != null && v != 0) prj.grps[v - 1].Remove(owner as Obj, prop);
          }
          return base.Set(value);
        }

        [Browsable(false)]
        public bool IsEmpty { get { return obj == null && off == 0; } }

        [Browsable(false)]
        public virtual bool IsDefault { get { return obj == null && off == 0; } }

        TriState IXmlOptional.IsPropDefault(string name) { return (TriState)(-1); }
        bool IDescriptor.IsReadOnly { get { return false; } }
        bool IDescriptor.SupportsTextValue { get { return true; } }
        bool IDescriptor.CanDelete { get { return false; } }
        void IDescriptor.Delete() { throw new NotSupportedException(); }
        bool IDescriptor.IsMovable { get { return false; } }

        bool IDescriptor.CanMove(bool up)
        {
          return false;
        }

        void IDescriptor.Move(bool up) { throw new NotSupportedException(); }
        object IDescriptor.Parent { get { return owner; } }
        bool IDescriptor.CanAddSibling { get { return false; } }
        bool IDescriptor.CanAddInner { get { return false; } }
      }

      public class GrpConverter : GroupConverter
      {
        /// <summary>
        /// GroupConverter works with values one lower. For example, its 127 becomes (127+1)&amp;127
        /// = 0, which means no group.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
          return (byte)(((byte)base.ConvertFrom(context, culture, value) + 1) & 127);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
          // Reverses ConvertFrom. For example, Grp 0 becomes (0-1)&127 = 127 and Grp 1 becomes 0.
          return base.ConvertTo(context, culture, (byte)((byte)value - 1 & 127), destinationType);
        }

        /// <summary>
        /// Expands a set group into the properties registered for it. No group, no IC7 instance or
        /// no project yields an empty list.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(
         ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
          byte grp = (byte)((byte)value & 127);
          if (context == null || grp == 0) return PropertyDescriptorCollection.Empty;
          IC7 ic7 = context.Instance as IC7; if (ic7 == null) return PropertyDescriptorCollection.Empty;
          C7 prj = ic7.Root; if (prj == null) return PropertyDescriptorCollection.Empty;
          return new PropertyDescriptorCollection(prj.grps[grp - 1].Props);
        }
      }
    }

    [Display("Logic Input", "Logický Vstup")]
    public partial class LogicInput : Logic, IUserCreated
    {
      /// <summary>
      /// The two sources and the output register with project groups, so SetRoot detaches and
      /// reattaches all three.
      /// </summary>
      readonly Source src, src2;
      readonly RefOutput output;
      readonly Ref<Program> onHigh, onLow;

      private uint up;
      private uint down;
      private uint hiex, loex;
      /// <summary>
      /// Besides other flags, this field holds IniVal in bits 4 and 5.
      /// </summary>
      F flg = F.OutActive;

      protected override string acronym { get { return "logic"; } }

      /// <summary>
      /// Inputs created by the user start in Signaling mode.
      /// </summary>
      public void OnCreated(object sender) { IniVal = I.Tri; }

      private K kind = K.OLD;
      public LogicInput()
      {
        onLow = new Ref<Program>(this, "OnLow");
        onHigh = new Ref<Program>(this, "OnHigh");
        src = new Source(this, false);
        src2 = new Source(this, true);
        output = new RefOutput(this, "Output", true);
      }

      public LogicInput(K kind)
        : this()
      { this.kind = kind; }

      /// <summary>
      /// The index sets the output's Off only for kind NEW, as read by Logic.Create.
      /// </summary>
      internal LogicInput(K kind, byte idx)
        : this(kind)
      { if ((byte)kind == 0) output.Off = idx; }

      /// <summary>
      /// Detach runs against the old Root and Attach against the new one. Reversing the order would
      /// leave stale entries in the old project's group registries.
      /// </summary>
      protected override void SetRoot(C7 root)
      {
        src.Detach(); src2.Detach(); output.Detach();
        base.SetRoot(root);
        if (root == null) return;
        src.Attach(); src2.Attach(); output.Attach();
      }

      /// <summary>
      /// Copies every writable descriptor property except Output, and also skips Name when the
      /// clone has no owner. The sources are then copied property by property through CopyProps.
      /// </summary>
      protected override void CloneCore(object it, Type type, object owner)
      {
        foreach (PropertyDescriptor p in PropsAttribute.GetDescs(type, null))
        {
          if (p.IsReadOnly) continue; if (owner == null && p.Name == "Name") continue;
          if (p.Name != "Output") p.SetValue(it, p.GetValue(this));
        }
        LogicInput li = (LogicInput)it;
        Obj.CopyProps(this.src, li.src, false);
        Obj.CopyProps(this.src2, li.src2, false);
      }

      [Default(null)]
      [XmlNo]
      [Display("When going high", "Při vzestupné hraně", XX = "onhigh")]
      public Program OnHigh { get { return onHigh; } set { onHigh.Set(value); } }

      /// <summary>
      /// The program run on the rising edge is stored in XML as its name under "hi". OnLowName does
      /// the same under "lo".
      /// </summary>
      [XmlA("hi"), Default(""), EditorBrowsable(EditorBrowsableState.Never), Browsable(false)] public string OnHighName { get { return onHigh.Name; } set { onHigh.Name = value; } }

      [Default(null)]
      [XmlNo]
      [Display("When going low", "Při sestupné hraně", XX = "onlow")]
      public Program OnLow { get { return onLow; } set { onLow.Set(value); } }
      [XmlA("lo"), Default(""), EditorBrowsable(EditorBrowsableState.Never), Browsable(false)] public string OnLowName { get { return onLow.Name; } set { onLow.Name = value; } }

      [XmlA("ini")]
      [Display("After Reset", "Po resetu")]
      public I IniVal
      {
        // For example, flags with 0x20 in these bits read as Tri.
        get { return (I)(((ushort)flg >> 4) & 3); }
        set
        {
          // The bits covered by F.IniSilent are cleared before the new value is shifted in, so Hi
          // (1) becomes 0x10 without leaving old bits behind.
          Set("IniVal", ref flg, (F)((ushort)(flg & ~F.IniSilent) |
            ((byte)value << 4)));
        }
      }
    }
  }
}
