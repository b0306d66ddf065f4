/*
 * Holds a C7 root's device list, with a SysAins entry kept first and every device's analog pins
 * mirrored into one global analog list as devices are hooked and unhooked. A property-grid
 * converter for that list sorts SysAins first and stops it from being deleted or moved. Attributes
 * attach SMS codes and bilingual labels to properties and classes. Params resets an object's
 * fields and properties from their DefaultValueAttribute values, and SysOpts exposes time, flag,
 * group and GPRS-limit settings as scaled or bit-level views over fields stored on the C7 root.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Solvario;
namespace Level
{
    public partial class C7
    {
        public partial class GlobalObjectList<T>
            : NList<T, C7> where T : Named
        {
            /// <summary>
            /// Druhotné napojování prvků hierarchie.
            /// </summary>
            protected override void HookItem(T item)
            {
                // The base hook runs first. Only Device items then get extra work: each Analog pin
                // gets its root set to the owning C7 and is passed to AddOnce on the owner's
                // global analog list, and then the device's node is reset.
                base.HookItem(item);

                // Items that are not Device get only the base hooking.
                if (!(item is Device dev))
                    return;

                // přidat analogove piny (krom SysAins)
                var global = owner.ains.@global;
                foreach (Analog a in dev)
                {
                    // The pin is given its root before it joins the global list, so the global
                    // list only ever receives pins already tied to this owner.
                    a.root = owner;
                    global.AddOnce(a);
                }
                // The device node is reset only after all its pins have been attached.
                dev.ResetNode();
            }

            /// <summary>
            /// Druhotné odpojování prvků hierarchie.
            /// </summary>
            protected override void UnhookItem(T item)
            {
                // This runs in the reverse order from HookItem. The device's pins are removed from
                // the global analog list first, and the base unhook comes last.
                if (item is Device dev)
                {
                    var global = owner.ains.@global;
                    foreach (Analog a in dev)
                        global.Remove(a);
                }
                base.UnhookItem(item);
            }

            /// <summary>
            /// After the base reset, each Device in the list also gets its own ResetNode.
            /// Non-Device items get nothing beyond the base reset.
            /// </summary>
            protected override void ResetNode()
            {
                base.ResetNode();

                // The enumerator sits in a using block so it is disposed even if a device reset
                // throws.
                using (var it = GetEnumerator())
                    while (it.MoveNext())
                    {
                        if (it.Current is Device g)
                            g.ResetNode();
                    }
            }

            /// <summary>
            /// Kořen hierarchie.
            /// </summary>
            [XmlNo]
            [Browsable(false)]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            public override C7 Root => owner;
        }

        /// <summary>
        /// The XmlItem attributes pair each Tb tag with the device type it reads and writes;
        /// SysAins is tagged -1 and marked Internal. Index 0 is reserved for SysAins: the
        /// constructor puts it there, Clear keeps the count at one, OnItemAdded pushes other
        /// devices behind it, and DevDesc blocks deleting or moving it.
        /// </summary>
        [Display("Devices (Analog)", "Zařízení (Analog)")]
        [Props("")]
        [XmlProps("SysAins")]
        [TypeConverter(typeof(Converter))]
        [XmlItem(-1, typeof(SysAins), Internal = true)]
        [XmlItem(Tb.NrfCard, typeof(NrfCard))]
        [XmlItem(Tb.Button, typeof(IdButton))]
        [XmlItem(Tb.Button2, typeof(IdButton.Multi))]
        [XmlItem(Tb.Beacons, typeof(BleBeacons))]
        [XmlItem(Tb.Bht2, typeof(BleThermo))]
        [XmlItem(Tb.BleFuel, typeof(BleFuel))]
        [XmlItem(Tb.BleDoor, typeof(BleDoor))]
        [XmlItem(Tb.BleEyeS, typeof(EyeSensor))]
        [XmlItem(Tb.Bht3, typeof(BleMultiSense))]
        [XmlItem(Tb.BleFlt, typeof(BleFilter))]
        [XmlItem(Tb.Thermo, typeof(Thermo))]
        [XmlItem(Tb.QuadAnalog, typeof(QuadAnalog))]
        [XmlItem(Tb.BatMonitor, typeof(BatteryMonitor))]
        public class DeviceList : GlobalObjectList<Device>
        {
            /// <summary>
            /// The owner's ains must already exist when the list is built, because it becomes the
            /// list's first item.
            /// </summary>
            internal DeviceList(C7 root)
                : base(root) =>
                    Add(root.ains);

            /// <summary>
            /// Clear sets Count to 1 instead of emptying the list. It then writes the SysAins entry
            /// and each of its analog pins back into the owner's space map under their names, so
            /// those names still resolve after a clear.
            /// </summary>
            public override void Clear()
            {
                Count = 1;

                var y = owner;
                y.space[y.ains.name] = (Named)y.ains;

                foreach (Analog a in y.ains)
                    y.space[a.name] = (Named)a;
            }

            /// <summary>
            /// A non-SysAins device inserted at index 0 is moved to index 1. For example, inserting
            /// B at 0 into [SysAins, A] first gives [B, SysAins, A], and Move(0, 1) turns that into
            /// [SysAins, B, A].
            /// </summary>
            protected override void OnItemAdded(Device item, int index)
            {
                base.OnItemAdded(item, index);

                if (index == 0 && !(item is SysAins))
                    Move(0, 1);
            }

            /// <summary>
            /// The global analog list is reset before the base ResetBindings runs.
            /// </summary>
            public override void ResetBindings()
            {
                Global.Reset();
                base.ResetBindings();
            }

            /// <summary>
            /// This is a shortcut to the owner's SysAins instance. It is hidden from XML, the grid
            /// and designer serialization.
            /// </summary>
            [XmlNo]
            [Browsable(false)]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            public SysAins SysAins => owner.ains;

            /// <summary>
            /// This is the owner's global analog list, the same one HookItem and UnhookItem update.
            /// </summary>
            [XmlNo]
            [Browsable(false)]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            public Analog.GlobalList Global => owner.ains.@global;

            #region C l a s s   C o n v e r t e r

            /// <summary>
            /// Property-grid converter for DeviceList. It supplies the ordering of device rows, the
            /// per-row edit rules and the extra rows appended after the devices.
            /// </summary>
            public class Converter
                : NListConverter
            {
                /// <summary>
                /// Cmp holds no state, so one static instance serves every converter.
                /// </summary>
                private static readonly Cmp cmp = new Cmp();

                protected override Comparer<PropertyDescriptor> GetComparer() =>
                    cmp;

                /// <summary>
                /// Each device row gets a DevDesc, so the row can apply the index-0 rules for
                /// delete and move.
                /// </summary>
                protected override PropertyDescriptor CreateDescriptor(System.Collections.IList list, int idx, Named item) =>
                    new DevDesc(list, idx, item);

                /// <summary>
                /// After the device rows come, in order: an empty spacer, the inputs/outputs list,
                /// another spacer, then the monitoring, timer and GPS-on-movement lists.
                /// </summary>
                protected override void AdjustProperties(FireList<PropertyDescriptor> list)
                {
                    list.Add(EmptyDesc);
                    list.Add(InOutListDesc);        // Vstupy/výstupy
                    list.Add(EmptyDesc);

                    list.Add(MonitorListDesc);      // Monitorování
                    list.Add(TimerListDesc);        // Časovače
                    list.Add(GpsListDesc);          // Záznam při pohybu
                }

                #region C l a s s   D e v D e s c

                /// <summary>
                /// Row rules that keep SysAins at index 0: it cannot be deleted or moved, and no
                /// other row can be moved above it.
                /// </summary>
                public class DevDesc
                    : Desc
                {
                    public DevDesc(System.Collections.IList it, int idx, Named item)
                        : base(it, idx, item) { }

                    public override bool CanDelete => idx > 0;

                    public override bool IsMovable => idx > 0;
                    /// <summary>
                    /// Moving up needs idx &gt; 1, so index 1 cannot swap with index 0. Moving down
                    /// needs 0 &lt; idx &lt; Count - 1. With four rows, index 1 can only move down,
                    /// index 3 can only move up, and index 0 cannot move at all.
                    /// </summary>
                    public override bool CanMove(bool up) => up ? idx > 1 : (idx > 0 && idx < list.Count - 1);
                }

                #endregion C l a s s   D e v D e s c

                #region C l a s s   C m p

                /// <summary>
                /// Orders device rows with SysAins first, then every other device by Name using
                /// string.CompareTo. Two SysAins rows compare equal.
                /// </summary>
                private class Cmp : Comparer<PropertyDescriptor>
                {
                    public override int Compare(PropertyDescriptor x, PropertyDescriptor y)
                    {
                        // Each descriptor's value is read with a null component, so the descriptor
                        // must return its device without being given one.
                        var dx = (Device)x.GetValue(null);
                        var dy = (Device)y.GetValue(null);

                        if (dx is SysAins)
                            return dy is SysAins ? 0 : -1;
                        else if (dy is SysAins)
                            return 1;
                        else
                            return dx.Name.CompareTo(dy.Name);
                    }
                }

                #endregion C l a s s   C m p
            }

            #endregion C l a s s   C o n v e r t e r
        }       // class DeviceList



        /// <summary>
        /// Marks a property with one or two SMS parameter codes plus English and Czech labels. More
        /// holds extra entries when the four-argument constructor is used.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
        public class SmsAttribute
            : Attribute
        {
            /// <summary>Kód parametru(ů) (až na 2 ks)</summary>
            public string Code { get; set; }
            /// <summary>Anglický popis</summary>
            public string EnLabel { get; set; }
            /// <summary>Český popis</summary>
            public string CzLabel { get; set; }

            /// <summary>
            /// Code is returned whole when it contains a space and a comma appears after that
            /// space; otherwise it is split by STR.SplitList. For example, "a b,c" has its space at
            /// index 1 and its comma at index 3, so it stays one code. "ras,csdRoam" has no space,
            /// so it is split.
            /// </summary>
            public string[] Codes =>
                Code.IndexOf(',') > Code.IndexOf(' ') && Code.IndexOf(' ') >= 0
                    ? new[] { Code }
                    : STR.SplitList(Code);

            /// <summary>
            /// The label is picked from Lang.cz at every read, so it follows the current language.
            /// </summary>
            public string Label =>
                Lang.cz ? CzLabel : EnLabel;

            public SmsAttribute[] More { get; set; }

            /// <summary>Povoleno v souhrnu</summary>
            public bool InSummary { get; set; } = true;

            public SmsAttribute(string code)
            {
                Code = code;
            }

            public SmsAttribute(string code, string en, string cz)
            {
                Code = code;
                EnLabel = en;
                CzLabel = cz;
            }

            /// <summary>
            /// The trailing strings are read in triples of code, English label and Czech label. The
            /// count (n + 2) / 3 rounds up, and labels missing at the end become null. For example,
            /// 4 strings give two entries: (m0, m1, m2) and (m3, null, null). With no trailing
            /// strings, More is an empty array.
            /// </summary>
            public SmsAttribute(string code, string en, string cz, params string[] more)
            {
                Code = code;
                EnLabel = en;
                CzLabel = cz;

                // code trojice...
                var sf = new SmsAttribute[(more.Length + 2) / 3];
                // j moves forward only while strings remain, so a short last triple never reads
                // past the array.
                for (int i = 0, j = 0; i < sf.Length; i++)
                {
                    code = more[j++];
                    en = j < more.Length ? more[j++] : null;
                    cz = j < more.Length ? more[j++] : null;
                    sf[i] = new SmsAttribute(code, en, cz);
                }
                More = sf;
            }
        }       // class SmsAttribute

        /// <summary>
        /// Specifies selected commands on SMS console.
        /// </summary>
        [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
        public class SmsCmdsAttribute
            : Attribute
        {
            /// <summary>
            /// The parameterless constructor leaves Commands null. The params constructor always
            /// assigns an array, which is empty when no arguments are given.
            /// </summary>
            public bool NoProps { get; set; }
            public SmsAttribute[] Commands { get; set; }

            public SmsCmdsAttribute() {}

            /// <summary>
            /// Uses the same triple parsing as SmsAttribute: each code, English label and Czech
            /// label form one SmsAttribute, and a short last group gets null labels.
            /// </summary>
            public SmsCmdsAttribute(params string[] args)
            {
                var sf = new SmsAttribute[(args.Length + 2) / 3];
                for (int i = 0, j = 0; i < sf.Length; i++)
                {
                    var cd = args[j++];
                    var en = j < args.Length ? args[j++] : null;
                    var cz = j < args.Length ? args[j++] : null;
                    sf[i] = new SmsAttribute(cd, en, cz);
                }
                Commands = sf;
            }
        }

        /// <summary>
        /// Sklipuje zpracování <see cref="SmsCmdsAttribute"/>, např. u <see cref="SmsCmdsServiceAttribute"/>.
        /// </summary>
        [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
        public class SmsCmdsSkipAttribute
            : Attribute
        {
            /// <summary>
            /// The parameterless constructor sets Skip to true. Inherited is false, so the
            /// attribute applies only to the class that declares it.
            /// </summary>
            public SmsCmdsSkipAttribute() => Skip = true;
            public SmsCmdsSkipAttribute(bool skip) => Skip = skip;
            public bool Skip { get; set; }
        }

        /// <summary>
        /// Třída parametrů.
        /// </summary>
        [Props("")]
        public abstract class Params
            : Obj, IClearable
        {
            #region IReadWrite members

            /// <summary>
            /// Params objects are not streamed. Read, Write and Prepare all throw
            /// NotImplementedException.
            /// </summary>
            public override void Read(System.IO.Stream s)
            {
                throw new NotImplementedException();
            }

            public override void Write(System.IO.Stream s)
            {
                throw new NotImplementedException();
            }

            public override void Prepare(ref int off)
            {
                throw new NotImplementedException();
            }

            #endregion IReadWrite members

            /// <summary>
            /// ToString returns an empty string.
            /// </summary>
            public override string ToString() =>
                "";

            /// <summary>
            /// First ClearMe puts defaults back on this object's own fields and properties. Then
            /// each serialized field of an IClearable type, as listed by TYPE.SerializedFields, is
            /// cleared in turn. A single change notice with an empty property name follows, which
            /// by INotifyPropertyChanged convention means all properties changed.
            /// </summary>
            public virtual void Clear()
            {
                ClearMe(this);


                foreach (var fi in TYPE.SerializedFields<IClearable>(this.GetType()))
                    ((IClearable)fi.GetValue(this)).Clear();

                OnPropertyChanged("");
            }

            /// <summary>
            /// Runs in two passes. Fields that carry a DefaultValueAttribute get its value first,
            /// and any error there is swallowed. Then writable public instance properties from
            /// TYPE.MetaProps get their default. Because the property pass comes second, a setter
            /// that writes to a root field overrides whatever the field pass left.
            /// </summary>
            public static void ClearMe(object obj)
            {
                // Lang.Serializing stays true for both passes. The finally block sets it to false
                // even when a property setter throws.
                Lang.Serializing = true;
                try
                {
                    var ty = obj.GetType();
                    foreach (var fi in TYPE.Fields(ty))
                    {
                        var df = TYPE.GetAttribute<DefaultValueAttribute>(fi);
                        if (df != null)
                        {
                            try
                            {   // výjimka se nevyskytuje nikdy,
                                // ale je lepší je chytat kvůli ladění
                                fi.SetValue(obj, df.Value);
                            }
                            catch
                            {
                            }
                        }
                    }


                    foreach (var pi in TYPE.MetaProps(ty, BindingFlags.Instance | BindingFlags.Public))
                        if (pi.CanWrite)
                        {
                            var df = TYPE.GetAttribute<DefaultValueAttribute>(pi);
                            if (df != null)
                            {
                                try
                                {
                                    pi.SetValue(obj, df.Value, null);
                                }
                                catch (Exception exc)
                                {
                                    // A failing property setter is rethrown as a new Exception
                                    // that names the property and the default value, with the
                                    // original kept as the inner exception.
                                    throw new Exception(STR.Invariant("Param Clear Error: name=\"{0}\", value=\"{1}\"", pi.Name, df.Value), exc);
                                }
                            }
                        }
                }
                finally
                {
                    Lang.Serializing = false;
                }
            }

        }       // class Params


        #region N I   Params
        // Nastavení nižší úrovně
        // tzn. nikoli pro uživatele

        [Display("System Options", "Systémové volby")]
        [Props(".")]
        public partial class SysOpts
            : Params
        {
            /// <summary>
            /// The data-call access mode is the only setting here stored on SysOpts itself. Every
            /// other property reads and writes fields of the C7 root.
            /// </summary>
            internal RAS ras;

            /// <summary>
            /// The root must be set here, because every property below goes through it.
            /// </summary>
            internal SysOpts(C7 root)
            {
                this.root = root;
            }


            #region TIME ................................................................

            /// <summary>
            /// A read-only, always-empty placeholder that serves as the header row of the time
            /// group in the grid. It is excluded from XML.
            /// </summary>
            [Display("Time Settings", "Nastavení času")]
            [Grid(Header = true)]
            [XmlNo]
            [Default("")]
            [System.ComponentModel.ReadOnly(true)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public string _TIMEH => "";

            [Display("Local Time Offset", "Posun lokálního času")]
            [XmlA("timeOff")]
            [Sms("timeOff")]
            // timeOff x timeOff*15' (15' = směr UTC)
            // sb = -96 ... 95 * 15' = -24 ... 23.75
            [Default(0f)]
            public float TimeOffset
            {
                // The stored value counts quarter hours, and the getter converts it to hours; a
                // stored 6 reads 1.5 and a stored -8 reads -2. The setter passes the hour value,
                // the factor 4 and the limits -24 and 24 to FireMath.sb to get the stored value.
                get { return this.root.timeOff * 0.25f; }
                set
                {
                    this.Set(nameof(TimeOffset),
                        ref this.root.timeOff, FireMath.sb(value, 4, -24, 24));
                }
            }

            [Display("Daylight Saving Time", "Typ letního času")]
            [XmlA("timeDst")]
            [Sms("timeDst")]
            [Default(TimeDst.Off)]
            public TimeDst TimeDstMode
            {
                get => this.root.timeDst;
                set => this.Set(nameof(TimeDstMode),
                    ref this.root.timeDst, value);
            }

            [Display("Synchronize time with GPS (except GC055)", "Synchronizovat čas s GPS (krom GC055)")]
            [XmlA("syncTime")]
            [Sms("syncTime")]
            [Default(true)]
            public bool SyncTime
            {
                // Setting ORs the SyncTime bit into root.f1. Clearing ANDs f1 with the bit's
                // complement, so the other F1 bits are left as they were.
                get => (root.f1 & F1.SyncTime) != 0;
                set => Set(nameof(SyncTime),
                    ref root.f1, value ? root.f1 | F1.SyncTime : (F1)((ushort)root.f1 & ~(ushort)F1.SyncTime));
            }

            [Display("Synchronize time with GSM (except GC075)", "Synchronizovat čas s GSM (krom GC075)")]
            [XmlA("syncNitz")]
            [Sms("syncNitz")]
            [Default(false)]
            public bool SyncNitz
            {
                // Works the same way as SyncTime, on the SyncNitz bit of root.f1.
                get => (root.f1 & F1.SyncNitz) != 0;
                set => Set(nameof(SyncNitz),
                    ref root.f1, value ? root.f1 | F1.SyncNitz : (F1)((ushort)root.f1 & ~(ushort)F1.SyncNitz));
            }

            /// <summary>
            /// An empty, read-only spacer row that separates the time group from the flags group.
            /// </summary>
            [Display(" ")]
            [XmlNo]
            [Default("")]
            [System.ComponentModel.ReadOnly(true)]
            [Grid(Empty = true)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public string _FLAGS => "";

            #endregion TIME       // T I M E



            #region FLAGS ...............................................................

            /// <summary>
            /// A read-only, always-empty header row for the groups and flags section.
            /// </summary>
            [Display("Groups and Other Settings", "Skupiny a ostatní nastavení")]
            // FLAG0&FLAG1
            [Grid(Header = true)]
            [XmlNo]
            [Default("")]
            [System.ComponentModel.ReadOnly(true)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public string _FLAGSH => "";


            /// <summary>
            /// This is the raw 32-bit mask behind TxtLoadGroups. The change is raised under the
            /// text property's name, and root.grps.cprops is set to null only when Set reports a
            /// change.
            /// </summary>
            [XmlNo]
            [Browsable(false)]
            public uint LoadGroups
            {
                get => root.ext.loadGroups;
                set
                {
                    if (Set(nameof(TxtLoadGroups), ref root.ext.loadGroups, value))
                        root.grps.cprops = null;
                }
            }

            [XmlNo]
            [Browsable(false)]
            public uint IniGroups
            {
                // This is the raw mask behind TxtGroups, held in root.G. It follows the same rule
                // of clearing cprops on change.
                get => root.G;
                set
                {
                    if (Set(nameof(TxtGroups), ref root.G, value))
                        root.grps.cprops = null;
                }
            }

            [XmlNo]
            [Browsable(false)]
            public uint IniMarkers
            {
                // This is the raw mask behind TxtMarkers, held in root.M. It follows the same rule
                // of clearing cprops on change.
                get => root.M;
                set
                {
                    if (Set(nameof(TxtMarkers), ref root.M, value))
                        root.grps.cprops = null;
                }
            }

            /// <summary>"tvar 00000-00000,00000-00000;00000-00000,00"</summary>
            [XmlA("grp")]
            [Display("Init Groups", "Skupiny po startu")]
            [Default("11111-11111,11111-11111;11111-11111,11")]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            public string TxtGroups
            {
                get
                {
                    // Builds 38 characters: 32 bit digits with bit 0 leftmost, in groups of five
                    // separated by '-', ',', '-', ';', '-', ',' and a final group of two. For
                    // example, G = 5 (bits 0 and 2) starts "10100-00000,".
                    var sb = new System.Text.StringBuilder(38);
                    sb.Length = 38;
                    int l = 0;
                    // b doubles each pass and becomes 0 after bit 31 shifts out of the int, so the
                    // loop runs exactly 32 times.
                    for (int b = 1; b != 0; b <<= 1)
                    {
                        sb[l++] = (root.G & b) != 0 ? '1' : '0';
                        // The index l++ is evaluated before the right side, so the separator is
                        // chosen from the position after it. Positions 6, 18 and 30 get '-',
                        // position 12 and 36 get ',', and position 24 gets ';'.
                        if (l % 6 == 5)
                            sb[l++] = l % 12 != 0 ? '-' : l == 24 ? ';' : ',';
                    }
                    return sb.ToString();
                }
                set
                {
                    // Parsing starts from all bits set. Each '0' clears the current bit and moves
                    // on, each '1' just moves on, and every other character is skipped. Bits
                    // beyond the last digit stay 1, so "0" gives 0xFFFFFFFE.
                    uint ws = 0xffffffffU;
                    uint wb = 1U;
                    foreach (var ch in value)
                    {
                        if (ch == '0')
                        {
                            ws ^= wb;
                            wb <<= 1;
                        }
                        else if (ch == '1')
                            wb <<= 1;
                    }
                    Set(nameof(TxtGroups), ref root.G, ws);
                }
            }

            /// <summary>"tvar 00000-00000,00000-00000;00000-00000,00"</summary>
            [XmlA("ldgrp")]
            [Grid(Odd = false)]
            [Default("00000-00000,00000-00000;00000-00000,00")]
            [Display("Loaded Groups", "Obnovované skupiny")]
            [Help("Groups marked as 1 will be loaded from last system record (99), if present.",
                "Skupiny zde vyznačené jedničkou budou obnoveny z posledního systémového záznamu (99), pokud existuje.")]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            public string TxtLoadGroups
            {
                get
                {
                    // Uses the same 38-character layout as TxtGroups, but reads
                    // root.ext.loadGroups.
                    var sb = new System.Text.StringBuilder(38);
                    sb.Length = 38;
                    int l = 0;
                    for (int b = 1; b != 0; b <<= 1)
                    {
                        sb[l++] = (root.ext.loadGroups & b) != 0 ? '1' : '0';
                        if (l % 6 == 5)
                            sb[l++] = l % 12 != 0 ? '-' : l == 24 ? ';' : ',';
                    }
                    return sb.ToString();
                }
                set
                {
                    // Unlike TxtGroups, parsing starts from zero. Each '1' sets the current bit,
                    // each '0' only moves on, and missing trailing digits stay 0. For example,
                    // "101" gives 5.
                    uint ws = 0;
                    uint wb = 1U;
                    foreach (var ch in value)
                    {
                        if (ch == '1')
                        {
                            ws ^= wb;
                            wb <<= 1;
                        }
                        else if (ch == '0')
                            wb <<= 1;
                    }

                    Set(nameof(TxtLoadGroups), ref root.ext.loadGroups, ws);
                }
            }

            /// <summary>"tvar 00000-00000,00000-00000;00000-00000,00"</summary>
            [XmlA("mrk")]
            [Grid(Odd = false)]
            [Default("00000-00000,00000-00000;00000-00000,00")]
            [Display("Init Markers", "Markery po startu")]
            [Help("Markers are second set of gropus (33.-64.)",
                "Markery jsou doplňujícími skupinami (33.-64.)")]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            public string TxtMarkers
            {
                get
                {
                    // Uses the same 38-character layout, but reads root.M.
                    var sb = new System.Text.StringBuilder(38);
                    sb.Length = 38;

                    int l = 0;
                    for (int b = 1; b != 0; b <<= 1)
                    {
                        sb[l++] = (root.M & b) != 0 ? '1' : '0';
                        if (l % 6 == 5)
                            sb[l++] = l % 12 != 0 ? '-' : l == 24 ? ';' : ',';
                    }

                    return sb.ToString();
                }
                set
                {
                    // Parses the same way as TxtLoadGroups: starting from zero, only '1'
                    // characters set bits. Digits past the 32nd shift wb to zero and have no
                    // effect.
                    uint ws = 0;
                    uint wb = 1U;
                    foreach (var ch in value)
                    {
                        if (ch == '1')
                        {
                            ws ^= wb;
                            wb <<= 1;
                        }
                        else if (ch == '0')
                            wb <<= 1;
                    }

                    Set(nameof(TxtGroups), ref root.M, ws);
                }
            }


            // další nastavení
            /// <summary>
            /// Zaznamenávat ladicí záznamy GPRS.
            /// </summary>
            [XmlA("dbgGprs")]
            [Default(false), Grid(Odd = false)]
            [Sms("ldbgGprs")]
            [Display("GPRS Debug Records", "GPRS debug záznamy")]
            public bool DbgGprs
            {
                // DbgGprs and the flags that follow set or clear one bit of root.F. Clearing masks
                // with the bit's complement, so all other F2 bits are kept.
                get => (root.F & F2.DbgGprs) != 0;
                set => Set(nameof(DbgGprs), ref root.F, value ? (root.F | F2.DbgGprs) : (F2)((uint)root.F & ~(uint)F2.DbgGprs));
            }


            [XmlA("dbgGsm")]
            [Default(false), Grid(Odd = false)]
            [Sms("ldbgGsm")]
            [Display("GSM Debug Records", "GSM debug záznamy")]
            public bool DbgGsm
            {
                get => (root.F & F2.DbgGsm) != 0;
                set => Set(nameof(DbgGsm), ref root.F, value ? (root.F | F2.DbgGsm) : (F2)((uint)root.F & ~(uint)F2.DbgGsm));
            }

            [XmlA("dbgReduce")]
            [Default(false)]
            [Sms("ldbgLess")]
            [Display("Reduce Debug Records", "Redukovat debug záznamy")]
            public bool DbgReduce
            {
                get => (root.F & F2.DbgReduce) != 0;
                set => Set(nameof(DbgReduce), ref root.F, value ? (root.F | F2.DbgReduce) : (F2)((uint)root.F & ~(uint)F2.DbgReduce));
            }


            [XmlA("dbgMore")]
            [Default(false)]
            [Sms("ldbgMore")]
            [Display("More Debug Records", "Více debug záznamamů")]
            public bool DbgMore
            {
                get => (root.F & F2.DbgMore) != 0;
                set => Set(nameof(DbgMore), ref root.F, value ? (root.F | F2.DbgMore) : (F2)((uint)root.F & ~(uint)F2.DbgMore));
            }

            /// <summary>
            /// Hang if we know the CLIP number.
            /// </summary>
            [XmlA("hang")]
            [Default(true)]
            [Display("Hang known call", "Zavěš známé volání")]
            public bool HangKnown
            {
                // The logic is inverted: HangKnown is true when the NoHang bit is clear, and
                // setting it to true removes that bit.
                get => (root.F & F2.NoHang) == 0;
                set => Set(nameof(HangKnown), ref root.F, value ? (root.F & ~F2.NoHang) : (root.F | F2.NoHang));
            }

            /// <summary>
            /// Ring timeout in s. 0 = 3 seconds.
            /// </summary>
            [XmlA("ringTmo")]
            [Default(0F), Grid(Odd = false)]
            [Display("Delay before hang [0=3s]", "Prodleva před zavěšením [0=3s]")]
            public float RingTmo
            {
                // The value is stored in hundredths of a second, so a stored 250 reads 2.5 s. The
                // setter passes the seconds, the factor 100 and the limits 0 and 60 to FireMath.w.
                get => root.ringTmo * 0.01f;
                set => Set(nameof(RingTmo), ref root.ringTmo, FireMath.w(value, 100, 0, 60));
            }

            [XmlA("ras")]
            [Default(RAS.Home)]
            [Sms("ras,csdRoam")]
            [Display("Data Call Access", "Datové volání")]
            public RAS GsmData
            {
                // The value is read from and written to SysOpts.ras, not to the root. Its Sms code
                // "ras,csdRoam" has no space, so Codes splits it.
                get => ras;
                set => Set(nameof(GsmData), ref ras, value);
            }

            [XmlA("matchl")]
            [Default(false)]
            [Display("Match Local Numbers", "Porovnávat krátká čísla")]
            [Help("No: Match phone numbers in local format in home network and national roaming only. Yes: Match in any network.",
                "Ne: Porovnávat tel. čísla ve zkráceném/lokálním formátu pouze v domácí síti a národním roamingu. Ano: Porovnávat ve všech sítích.")]
            public bool MatchLocal
            {
                // Sets or clears the MatchLocal bit of root.F.
                get => (root.F & F2.MatchLocal) != 0;
                set => Set(nameof(MatchLocal), ref root.F, value ? (root.F | F2.MatchLocal) : (F2)((uint)root.F & ~(uint)F2.MatchLocal));
            }

            [XmlA("uplasta")]
            [Default(false)]
            [Display("Update Numbers After Matching", "Zaznamenávat čísla až po porovnávání")]
            [Help("No: Update phone numbers named 'lastcall' and 'lastany' before any matching is performed. Yes: Do that after matching.",
                "Ne: Tel. čísla pojmenovaná 'lastcall' a 'lastany' budou přepsána ještě před porovnáváním. Ano: Až po něm.")]
            public bool PhnUpAfter
            {
                // Sets or clears the PhnUpAfter bit of root.F.
                get => (root.F & F2.PhnUpAfter) != 0;
                set => Set(nameof(PhnUpAfter), ref root.F, value ? (root.F | F2.PhnUpAfter) : (F2)((uint)root.F & ~(uint)F2.PhnUpAfter));
            }

            #endregion FLAGS    // F L A G S



            #region GPRS LIMIT ...........................................................

            /// <summary>
            /// An empty spacer row placed before the GPRS limit group.
            /// </summary>
            [Display(" ")]
            [XmlNo]
            [Default("")]
            [System.ComponentModel.ReadOnly(true)]
            [Grid(Empty = true)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public string _GPRSLIM => "";

            [Display("Safety GPRS Limit [B; 0=5MB (1MB)]", "Bezpečnostní limit GPRS [B; 0=5MB (1MB)]")]
            [XmlA("gprsLimit")]
            [Sms("gprsLimit")]
            [Default(0U)]
            [Grid(Ex = true)]
            [Help("Safety GPRS Limit has been introduced in FW 4.12 and enhanced in 4.16. Adjusted to default 5MB in 4.19.",
                "Bezpečnostní limit GPRS byl zaveden ve FW 4.12 a rozšířen ve 4.16. Zvýšeno na 5MB ve 4.19.")]
            public uint GprsLimit
            {
                // The value passes straight through to root.gprsLimit with no scaling or range
                // check. The zero-means-default meaning comes only from the label.
                get => root.gprsLimit;
                set => Set(nameof(GprsLimit), ref root.gprsLimit, value);
            }

            [Display("Reduce by [B; 0=50kB (10kB)]", "Redukovat o [B; 0=50kB (10kB)]")]
            [XmlA("gprsLimRd")]
            [Sms("gprsReduce")]
            [Default(0U)]
            [Grid(Odd = false)]
            public uint GprsLimRd
            {
                // The value passes straight through to root.glRdAmount.
                get => root.glRdAmount;
                set => Set(nameof(GprsLimRd), ref root.glRdAmount, value);
            }

            [Display("Reduce every [min; 0=1h]", "Redukovat každých [min; 0=1h]")]
            [Sms("gprsRdTmo", "Reduce every [0=1h; FW 5.10: in minutes, FW<5.10: x10s]", "Redukovat každých [0=1h; FW 5.10: v minutách, FW<5.10: x10s]")]
            [XmlA("gprsLimTm")]
            [Default((ushort)0), Grid(Odd = false)]
            public float GprsLimTm
            {
                // The stored count is divided by 6 to give minutes, so a stored 90 reads 15. The
                // setter passes the minutes and the factor 6 to FireMath.w.
                get => root.glRdTime10s / 6f;
                set => Set(nameof(GprsLimTm), ref root.glRdTime10s, FireMath.w(value, 6f));
            }

            [Display("Ublock after [min; 0=24h]", "Odblokovat za [min; 0=24h]")]
            [XmlA("gprsLimUnbl")]
            [Default((ushort)0)]
            [Grid(Ex = true)]
            [Help("Automatic unblocking has been introduced in FW 4.16.",
                "Automatické odblokování bylo zavedeno ve FW 4.16.")]
            public ushort GprsLimUnbl
            {
                // Minutes are stored unchanged in root.glResetMin.
                get => root.glResetMin;
                set => Set(nameof(GprsLimUnbl), ref root.glResetMin, value);
            }

            [Display("Reduce when unblocked [B, 0=100kB]", "Snížit při odblokování [B, 0=100kB]")]
            [XmlA("gprsLimUnRd")]
            [Default(0U)]
            [Grid(Odd = false)]
            public uint GprsLimUnRd
            {
                // The byte amount is stored unchanged in root.glResetDec.
                get => root.glResetDec;
                set => Set(nameof(GprsLimUnRd), ref root.glResetDec, value);
            }

            [Display("Warning when [%; 0=80%]", "Varování při [%; 0=80%]")]
            [XmlA("gprsLimWarn")]
            [Sms("gprsWarnAt")]
            [Default((byte)0)]
            public byte GprsWarn
            {
                // The percentage byte is stored unchanged in root.glWarnMark. No range check is
                // made here.
                get => root.glWarnMark;
                set => Set(nameof(GprsWarn), ref root.glWarnMark, value);
            }

            [Display("Again when under [%; 0=70%]", "Znovu po poklesu pod [%; 0=70%]")]
            [XmlA("gprsLimGood")]
            [Sms("gprsGoodAt")]
            [Default((byte)0)]
            [Grid(Odd = false)]
            public byte GprsGood
            {
                // The percentage byte is stored unchanged in root.glGoodMark.
                get => root.glGoodMark;
                set => Set(nameof(GprsGood), ref root.glGoodMark, value);
            }

            [Display("Round in Home network [B; 0=10kB; min 64]", "Zaokrouhlení v domácí síti [B; 0=10kB; min 64]")]
            [XmlA("gprsHomeCtx")]
            [Default(0U)]
            public uint GprsHomeCtx
            {
                // The value is stored in 64-byte units, and the getter shifts left by 6 to return
                // bytes. The largest value it can show is 65535 × 64 = 4194240.
                get => (uint)root.glHomeCtx << 6;       // 2^6 = 64
                set
                {
                    // Rounds up to the next 64-byte unit and caps the result at ushort.MaxValue
                    // units. For example, 100 gives (100 + 63) >> 6 = 2, which then reads back as
                    // 128, and 0 stays 0.
                    value = (value + 63) >> 6;
                    if (value > ushort.MaxValue)
                        value = ushort.MaxValue;
                    Set(nameof(GprsHomeCtx), ref root.glHomeCtx, (ushort)value);
                }
            }

            [Display("Round in VIP network [B; 0=10kB; min 64]", "Zaokrouhlení ve VIP síti [B; 0=10kB; min 64]")]
            [XmlA("gprsVipCtx")]
            [Default(0U)]
            [Grid(Odd = false)]
            public uint GprsVipCtx
            {
                // Uses the same 64-byte units as GprsHomeCtx, but stored in root.glVipCtx.
                get => (uint)root.glVipCtx << 6;        // 2^6 = 64
                set
                {
                    // Uses the same round-up and cap as GprsHomeCtx. For example, 64 stays one
                    // unit, while 65 becomes two units and reads back as 128.
                    value = (value + 63) >> 6;
                    if (value > ushort.MaxValue)
                        value = ushort.MaxValue;
                    Set(nameof(GprsVipCtx), ref root.glVipCtx, (ushort)value);
                }
            }

            #endregion GPRS LIMIT       // G P R S   L I M I T
        }       // class SysOpts

        #endregion N I   Params
    }
}
