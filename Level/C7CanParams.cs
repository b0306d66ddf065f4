/*
 * Presents a set of device parameters as properties of the nested CanParams class, each one
 * reading or writing a field of root, which CanParams gets through C7.Params. The attributes on
 * each property supply bilingual display names, defaults, help text, hex type converters and grid
 * options, and XmlA gives some of them an XML attribute name. Most setters pass the property name
 * and a ref to the root field to Set. The speed and delta properties instead parse one text value
 * into several byte fields and raise OnPropertyChanged themselves. Read-only properties that
 * return empty text act as blank divider rows between the groups.
 */
using System.ComponentModel;
using Solvario;

namespace Level
{
    public partial class C7
    {
        public partial class CanParams:C7.Params
        {
            #region RDE
            /// <summary>
            /// The byte is stored as entered, so the range is 0–255. The help text gives two
            /// readings of this one byte with opposite sensitivity directions, so the same number
            /// means different things depending on which reading applies.
            /// </summary>
            [XmlA("m3ctime")]
            [DisplayAttribute("3D: Click Window / Debounce",
                              "3D: Časové okno otřesu")]
            [DefaultAttribute((byte)50)]
            [GridAttribute(Odd=false, Advanced = true)]
            [HelpAttribute("LIS: Maximal time frame to recognise click. Higher value mean more sensitive. " +
                    "\nMMA: Debounce counter (Lower means more sensitive).",
                    "LIS: Maximální časové okno k identifikaci otřesu. Vyšší hodnota znamená vyšší citlivost. "+
                    "\nMMA: Počet iterací (nižší znamená vyšší citlivost).")]
            public byte M3CTime
            {
                get { return root.m3ctime;}
                // Set receives the property name as a literal string alongside a ref to the root
                // field. Keep that string in step with the property name if it is ever renamed.
                set { Set("M3CTime",ref root.m3ctime,value);}
            }

            /// <summary>
            /// This is a raw byte threshold with no scaling applied here, unlike the delta
            /// properties below, which store tenths.
            /// </summary>
            [XmlA("m3gval")]
            [DisplayAttribute("3D: Acceleration Threshold",
                              "3D: Citlivost na zrychlení")]
            [DefaultAttribute((byte)15)]
            [GridAttribute(Odd=false, Advanced = true)]
            [HelpAttribute("Minimal acceleration (total) to recognise motion/vibration. " +
                           "Lower value mean more sensitive.",
                           "Minimální zrychlení (celkové) k indentifikaci pohybu/vibrace. "+
                           "Nižší hodnota znamená vyšší citlivost.")]
            public byte M3GVal
            {
                get { return root.m3gval;}
                set { Set("M3GVal",ref root.m3gval,value);}
            }

            /// <summary>
            /// A signed byte allows a negative correction, giving a range of -128 to 127 with a
            /// default of 0.
            /// </summary>
            [XmlA("m3xc")]
            [DisplayAttribute("3D: X-Correction","3D: Korekce osy X")]
            [DefaultAttribute((sbyte)0)]
            [GridAttribute(Advanced = true)]
            public sbyte M3Xc
            {
                get { return root.m3xc;}
                set { Set("M3Xc",ref root.m3xc,value);}
            }
            
            /// <summary>
            /// Uses the same signed-byte pattern as M3Xc, stored in its own root field.
            /// </summary>
            [XmlA("m3yc")]
            [DisplayAttribute("3D: Y-Correction","3D: Korekce osy Y")]
            [DefaultAttribute((sbyte)0)]
            [GridAttribute(Odd=false, Advanced = true)]
            public sbyte M3Yc
            {
                get { return root.m3yc;}
                set { Set("M3Yc",ref root.m3yc,value);}
            }
            
            [XmlA("m3zc")]
            [DisplayAttribute("3D: Z-Correction","3D: Korekce osy Z")]
            [DefaultAttribute((sbyte)0)]
            [GridAttribute(Odd=false, Advanced = true)]
            public sbyte M3Zc
            {
                get { return root.m3zc;}
                set { Set("M3Zc",ref root.m3zc,value);}
            }
            
            /// <summary>
            /// The G-correction follows the same signed-byte pattern as the three per-axis
            /// corrections above it.
            /// </summary>
            [XmlA("m3gc")]
            [DisplayAttribute("3D: G-Correction","3D: Korekce zrychlení")]
            [DefaultAttribute((sbyte)0)]
            [GridAttribute(Odd=false, Advanced = true)]
            public sbyte M3Gc
            {
                get { return root.m3gc;}
                set { Set("M3Gc",ref root.m3gc,value);}
            }

            #region Delta
            /// <summary>
            /// This is a read-only row with a blank display name and Grid Empty, placed before the
            /// speed-delta group as a separator. EditorBrowsable Never hides it from code
            /// completion. It has no Advanced flag, unlike _FMSEX and _MOBILEYE.
            /// </summary>
            [XmlNo]
            [Display(" ")] [Default("")] [ReadOnly(true)]
            [Grid(Empty = true)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public string _SDEVT
            {
                get { return "";}
            }

            /// <summary>
            /// Three separate root bytes (high, low and minimal speed) are joined here into one
            /// editable string.
            /// </summary>
            [XmlA("sdSpeeds")]
            [Display("Speed Delta Ranges","Rozdělující rychlosti")]
            [Default("100 60 20")]
            [Help("EXPERIMENTAL:\nHigh Speed, Low Speed, Minimal Speed\n"+"RDE#63-66: Events by speed difference",
                  "EXPERIMENTÁLNÍ:\nVysoká rychlost, nízká rychlost, minimální rychlost\n"+"RDE#63-66: Události dle změny rychlosti")]
            public string SdSpeeds
            {
                // Formats through STR.Invariant with single spaces, so stored values 100, 60 and
                // 20 read back as "100 60 20".
                get { return STR.Invariant("{0} {1} {2}",root.sdHiSpeed,root.sdLoSpeed,root.sdNoSpeed);}
                set
                {
                    // The incoming text is compared against freshly formatted text. Identical text
                    // returns before parsing, so no root field changes and no notification is
                    // raised.
                    if (value == SdSpeeds) return;
                    // This setter splits with STR.SplitList, while the three delta setters below
                    // use STR.SplitByWhite.
                    var a = STR.SplitList(value);
                    // The first entry is required. byte.Parse throws on text that is not a whole
                    // number or lies outside 0–255.
                    root.sdHiSpeed = byte.Parse(a [0]);
                    // Missing trailing entries become 0, so "80 40" stores 80, 40 and 0.
                    root.sdLoSpeed = a.Length > 1 ? byte.Parse(a [1]) : (byte)0;
                    root.sdNoSpeed = a.Length > 2 ? byte.Parse(a [2]) : (byte)0;
                    // The setter writes three fields directly rather than through Set, so it
                    // raises the change notification itself, once, after all three are assigned.
                    OnPropertyChanged("SdSpeeds");
                }
            }

            /// <summary>
            /// Four bytes (two deceleration levels and two acceleration levels for the high-speed
            /// band) are edited as one space-separated string in tenths.
            /// </summary>
            [XmlA("sdHiDiffs")]
            [DisplayAttribute("Hi Speed Deltas","Rozdíly ve vysoké rychlosti")]
            [Default("0 0 0 0")]
            [Help("EXPERIMENTAL:\n[km/h/s]; Low Decceleration, " +
                  "High Decceleration, Low Acceleration, High Acceleration",
                  "EXPERIMENTÁLNÍ:\n[km/h/s]; slabé zpomalení, "+
                  "silné zpomalení, slabé zrychlení, silné zrychlení")]
            public string SdHiDiffs
            {
                get
                {
                    // Each stored byte is multiplied by 0.1 before formatting. A stored 25 shows
                    // as 2.5, and G4 limits each number to four significant digits.
                    return Lang.lfmt("{0:G4} {1:G4} {2:G4} {3:G4}",
                                     root.sdHiDecc1*0.1f,root.sdHiDecc2*0.1f,
                                     root.sdHiAcc1*0.1f, root.sdHiAcc2*0.1f);
                }
                set
                {
                    // The comparison is textual, so "2.50" is not equal to the formatted "2.5". It
                    // is re-parsed and ends up storing the same bytes.
                    if (value == SdHiDiffs) return;
                    var a = STR.SplitByWhite(value);
                    // Each value is parsed with Lang.pfloat and passed to FireMath.b with the
                    // factor 10.0f, which pairs with the 0.1 scaling in the getter. The first
                    // entry is required.
                    root.sdHiDecc1 = FireMath.b(Lang.pfloat(a [0]),10.0f);
                    // A missing second entry sets the strong deceleration to 0.
                    root.sdHiDecc2 = a.Length > 1 ? FireMath.b(Lang.pfloat(a [1]),10.0f):(byte)0;
                    // When acceleration values are omitted they copy the deceleration values. "1.5
                    // 3" therefore sets both acceleration bytes equal to the two deceleration
                    // bytes.
                    if (a.Length > 2)
                        root.sdHiAcc1 = FireMath.b(Lang.pfloat(a [2]),10.0f);
                    else root.sdHiAcc1 = root.sdHiDecc1;
                    // Because the fallback copies sdHiDecc2 after it has been assigned, a single
                    // entry such as "2" leaves both the strong deceleration and the strong
                    // acceleration at 0, and makes the weak acceleration equal to the weak
                    // deceleration.
                    if (a.Length > 3)
                        root.sdHiAcc2 = FireMath.b(Lang.pfloat(a[3]),10.0f);
                    else root.sdHiAcc2 = root.sdHiDecc2;
                    OnPropertyChanged("SdHiDiffs");
                }
            }

            /// <summary>
            /// Works exactly like SdHiDiffs, but on the four mid-band root fields.
            /// </summary>
            [XmlA("sdMiDiffs")]
            [DisplayAttribute("Mid Speed Deltas","Rozdíly ve střední rychlosti")]
            [Default("0 0 0 0")]
            [Help("EXPERIMENTAL:\n[km/h/s]; Low Decceleration, " +
                  "High Decceleration, Low Acceleration, High Acceleration",
                  "EXPERIMENTÁLNÍ:\n[km/h/s]; slabé zpomalení, "+
                  "silné zpomalení, slabé zrychlení, silné zrychlení")]
            public string SdMiDiffs
            {
                get
                {
                    return Lang.lfmt("{0:G4} {1:G4} {2:G4} {3:G4}",
                                     root.sdMiDecc1*0.1f,root.sdMiDecc2*0.1f,
                                     root.sdMiAcc1*0.1f, root.sdMiAcc2*0.1f);
                }
                set
                {
                    // The same textual short-circuit applies; only text that differs from the
                    // formatted current value is parsed.
                    if (value == SdMiDiffs) return;
                    var a = STR.SplitByWhite(value);
                    root.sdMiDecc1 = FireMath.b(Lang.pfloat(a [0]),10.0f);
                    root.sdMiDecc2 = a.Length > 1 ? FireMath.b(Lang.pfloat(a [1]),10.0f):(byte)0;
                    // The acceleration values fall back to the just-assigned mid-band deceleration
                    // values, as in SdHiDiffs.
                    if (a.Length > 2)
                        root.sdMiAcc1 = FireMath.b(Lang.pfloat(a [2]),10.0f);
                    else root.sdMiAcc1 = root.sdMiDecc1;
                    if (a.Length > 3)
                        root.sdMiAcc2 = FireMath.b(Lang.pfloat(a[3]),10.0f);
                    else root.sdMiAcc2 = root.sdMiDecc2;
                    OnPropertyChanged("SdMiDiffs");
                }
            }

            /// <summary>
            /// Works exactly like SdHiDiffs, but on the four low-band root fields.
            /// </summary>
            [XmlA("sdLoDiffs")]
            [DisplayAttribute("Lo Speed Deltas","Rozdíly v nízké rychlosti")]
            [Default("0 0 0 0")]
            [Help("EXPERIMENTAL:\n[km/h/s]; Low Decceleration, " +
                  "High Decceleration, Low Acceleration, High Acceleration",
                  "EXPERIMENTÁLNÍ:\n[km/h/s]; slabé zpomalení, "+
                  "silné zpomalení, slabé zrychlení, silné zrychlení")]
            public string SdLoDiffs
            {
                get
                {
                    return Lang.lfmt("{0:G4} {1:G4} {2:G4} {3:G4}",
                                     root.sdLoDecc1*0.1f,root.sdLoDecc2*0.1f,
                                     root.sdLoAcc1*0.1f, root.sdLoAcc2*0.1f);
                }
                set
                {
                    // The same textual short-circuit applies; only text that differs from the
                    // formatted current value is parsed.
                    if (value == SdLoDiffs) return;
                    var a = STR.SplitByWhite(value);
                    root.sdLoDecc1 = FireMath.b(Lang.pfloat(a [0]),10.0f);
                    root.sdLoDecc2 = a.Length > 1 ? FireMath.b(Lang.pfloat(a [1]),10.0f):(byte)0;
                    // The acceleration values fall back to the just-assigned low-band deceleration
                    // values, as in SdHiDiffs.
                    if (a.Length > 2)
                        root.sdLoAcc1 = FireMath.b(Lang.pfloat(a [2]),10.0f);
                    else root.sdLoAcc1 = root.sdLoDecc1;
                    if (a.Length > 3)
                        root.sdLoAcc2 = FireMath.b(Lang.pfloat(a[3]),10.0f);
                    else root.sdLoAcc2 = root.sdLoDecc2;
                    OnPropertyChanged("SdLoDiffs");
                }
            }
            #endregion Delta

            /// <summary>
            /// This is a blank divider row like _SDEVT, but it carries Advanced = true, like the
            /// rows that follow it.
            /// </summary>
            [XmlNo]
            [Display(" ")] [Default("")] [ReadOnly(true)]
            [Grid(Empty = true, Advanced = true)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public string _FMSEX
            {
                get { return "";}
            }

            /// <summary>
            /// A 32-bit mask edited in hex through Hex32Converter. Unlike the properties above, it
            /// carries no XmlA name.
            /// </summary>
            [DisplayAttribute("FE6C TCO1: Tachograph - Change Mask",
                              "FE6C TCO1: Tachograph - Maska sledovaných změn")]
            [DefaultAttribute((uint)0)]
            [TypeConverter(typeof(Hex32Converter))]
            [GridAttribute(Advanced = true)]
            public uint Tco1Mask
            {
                get { return root.tco1mask;}
                set { Set("Tco1Mask",ref root.tco1mask,value);}
            }

            /// <summary>
            /// A 16-bit value edited in hex through Hex16Converter; its display label calls it a
            /// Source,Mask pair. The display attribute gives only one language string.
            /// </summary>
            [DisplayAttribute("FE6C TCO1: Tachograph [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public ushort SrcFE6C
            {
                get { return root.srcFE6C;}
                set { Set("SrcFE6C",ref root.srcFE6C,value);}
            }
            #endregion RDE

            #region SRC Settings
            /// <summary>
            /// Every property in this group follows the same pattern: a ushort root field, a hex
            /// editor, default 0, written through Set, and no XmlA name.
            /// </summary>
            [DisplayAttribute("FEC1 VHDR: Odometer (Tacho) [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Advanced = true)]
            public ushort SrcFEC1
            {
                get { return root.srcFEC1;}
                set { Set("SrcFEC1",ref root.srcFEC1,value);}
            }

            [DisplayAttribute("FEFC DD: Fuel Level [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Advanced = true)]
            public ushort SrcFEFC
            {
                get { return root.srcFEFC;}
                set { Set("SrcFEFC",ref root.srcFEFC,value);}
            }

            [DisplayAttribute("FEE9 LFC: Fuel Consum. [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public ushort SrcFEE9
            {
                get { return root.srcFEE9;}
                set { Set("SrcFEE9",ref root.srcFEE9,value);}
            }

            [DisplayAttribute("FEF2 LFE: Fuel Rate/Economy [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public ushort SrcFEF2
            {
                get { return root.srcFEF2;}
                set { Set("SrcFEF2",ref root.srcFEF2,value);}
            }

            [DisplayAttribute("F004 EEC1: Engine Speed [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Advanced = true)]
            public ushort SrcF004
            {
                get { return root.srcF004;}
                set { Set("SrcF004",ref root.srcF004,value);}
            }

            [DisplayAttribute("FEF1 CCVS: Speed, Brake, Clutch [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public ushort SrcFEF1
            {
                get { return root.srcFEF1;}
                set { Set("SrcFEF1",ref root.srcFEF1,value);}
            }

            [DisplayAttribute("F001 EBC1: Brake Pedal [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public ushort SrcF001
            {
                get { return root.srcF001;}
                set { Set("SrcF001",ref root.srcF001,value);}
            }
            
            [DisplayAttribute("F003 EEC2: Acc. Pedal, Load [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public ushort SrcF003
            {
                get { return root.srcF003;}
                set { Set("SrcF003",ref root.srcF003,value);}
            }

            [DisplayAttribute("F005 ETC2: Gear [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Advanced = true)]
            public ushort SrcF005
            {
                get { return root.srcF005;}
                set { Set("SrcF005",ref root.srcF005,value);}
            }
            
            [DisplayAttribute("F000 ERC1: Retarder [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public ushort SrcF000
            {
                get { return root.srcF000;}
                set { Set("SrcF000",ref root.srcF000,value);}
            }

            /// <summary>
            /// One change mask is split across two 32-bit properties, this Lo half and Erc1MaskHi.
            /// Each half is edited and stored separately.
            /// </summary>
            [DisplayAttribute("F000 ERC1: Change Mask - Lo")]
            [DefaultAttribute((uint)0)]
            [TypeConverter(typeof(Hex32Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public uint Erc1MaskLo
            {
                get { return root.erc1lo;}
                set { Set("Erc1MaskLo",ref root.erc1lo,value);}
            }

            /// <summary>
            /// This is the high half that pairs with Erc1MaskLo; each is written through Set on its
            /// own field.
            /// </summary>
            [DisplayAttribute("F000 ERC1: Change Mask - Hi")]
            [DefaultAttribute((uint)0)]
            [TypeConverter(typeof(Hex32Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public uint Erc1MaskHi
            {
                get { return root.erc1hi;}
                set { Set("Erc1MaskHi",ref root.erc1hi,value);}
            }

            [DisplayAttribute("FEE5 HOURS: Engine Hours [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Advanced = true)]
            public ushort SrcFEE5
            {
                get { return root.srcFEE5;}
                // Uses the same Set call as the other source properties.
                set { Set("SrcFEE5",ref root.srcFEE5, value);}
            }

            [DisplayAttribute("FE70 CVW: Vehicle Weight [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public ushort SrcFE70
            {
                get { return root.srcFE70;}
                set { Set("SrcFE70",ref root.srcFE70,value);}
            }

            [DisplayAttribute("FEEE ET1: Coolant Temp. [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public ushort SrcFEEE
            {
                get { return root.srcFEEE;}
                set { Set("SrcFEEE",ref root.srcFEEE,value);}
            }

            [DisplayAttribute("FEF5 AMB: Ambient Air [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public ushort SrcFEF5
            {
                get { return root.srcFEF5;}
                set { Set("SrcFEF5",ref root.srcFEF5,value);}
            }

            [DisplayAttribute("FE43 Alderio: Rear PTO Rpm [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Advanced = true)]
            public ushort SrcFE43
            {
                get { return root.srcFE43;}
                set { Set("SrcFE43",ref root.srcFE43,value);}
            }

            [DisplayAttribute("FE44 Alderio: Front PTO Rpm [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public ushort SrcFE44
            {
                get { return root.srcFE44;}
                set { Set("SrcFE44",ref root.srcFE44,value);}
            }

            [DisplayAttribute("FE45 Alderio: Back TBZ ActH [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public ushort SrcFE45
            {
                get { return root.srcFE45;}
                set { Set("SrcFE45",ref root.srcFE45,value);}
            }

            [DisplayAttribute("FFE0 Alderio: PD/VPH [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public ushort SrcFFE0
            {
                get { return root.srcFFE0;}
                set { Set("SrcFFE0",ref root.srcFFE0,value);}
            }

            [DisplayAttribute("FFE2 Alderio: PD/VPH [Source,Mask]")]
            [DefaultAttribute((ushort)0)]
            [TypeConverter(typeof(Hex16Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public ushort SrcFFE2
            {
                get { return root.srcFFE2;}
                set { Set("SrcFFE2",ref root.srcFFE2,value);}
            }
            #endregion SRC Settings

            #region Mobil Eye
            /// <summary>
            /// This blank divider row comes before the three Lo/Hi mask pairs and is flagged
            /// Advanced.
            /// </summary>
            [XmlNo]
            [Display(" ")] [Default("")] [ReadOnly(true)]
            [Grid(Empty = true, Advanced = true)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public string _MOBILEYE
            {
                get { return "";}
            }

            /// <summary>
            /// Each identifier in this group has two 32-bit mask properties, Lo and Hi, each backed
            /// by its own root field.
            /// </summary>
            [DisplayAttribute("x700 Mobil Eye Change Mask - Lo")]
            [DefaultAttribute((uint)0)]
            [TypeConverter(typeof(Hex32Converter))]
            [GridAttribute(Advanced = true)]
            public uint MobEye700Lo
            {
                get { return root.me700lo;}
                set { Set("MobEye700Lo",ref root.me700lo, value);}
            }
            [DisplayAttribute("x700 Mobil Eye Change Mask - Hi")]
            [DefaultAttribute((uint)0)]
            [TypeConverter(typeof(Hex32Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public uint MobEye700Hi
            {
                get { return root.me700hi;}
                set { Set("MobEye700Hi",ref root.me700hi, value);}
            }

            /// <summary>
            /// A second identifier uses the same Lo/Hi pairing as MobEye700Lo and MobEye700Hi.
            /// </summary>
            [DisplayAttribute("x760 Mobil Eye Change Mask - Lo")]
            [DefaultAttribute((uint)0)]
            [TypeConverter(typeof(Hex32Converter))]
            [GridAttribute(Advanced = true)]
            public uint MobEye760Lo
            {
                get { return root.me760lo;}
                set { Set("MobEye760Lo",ref root.me760lo, value);}
            }
            
            [DisplayAttribute("x760 Mobil Eye Change Mask - Hi")]
            [DefaultAttribute((uint)0)]
            [TypeConverter(typeof(Hex32Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public uint MobEye760Hi
            {
                get { return root.me760hi;}
                set { Set("MobEye760Hi",ref root.me760hi, value);}
            }

            /// <summary>
            /// A third identifier uses the same Lo/Hi pairing as the two pairs above.
            /// </summary>
            [DisplayAttribute("x727 Mobil Eye Change Mask - Lo")]
            [DefaultAttribute((uint)0)]
            [TypeConverter(typeof(Hex32Converter))]
            [GridAttribute(Advanced = true)]
            public uint MobEye727Lo
            {
                get { return root.me727lo;}
                set { Set("MobEye727Lo",ref root.me727lo, value);}
            }

            [DisplayAttribute("x727 Mobil Eye Change Mask - Hi")]
            [DefaultAttribute((uint)0)]
            [TypeConverter(typeof(Hex32Converter))]
            [GridAttribute(Odd=false, Advanced = true)]
            public uint MobEye727Hi
            {
                get { return root.me727hi;}
                set { Set("MobEye727Hi",ref root.me727hi, value);}
            }
            #endregion Mobil Eye

            #region ConfigDivider
            /// <summary>
            /// This is the last blank divider row. Like _SDEVT, it has no Advanced flag.
            /// </summary>
            [XmlNo]
            [DisplayAttribute(" ")]
            [Default("")]
            [Grid(Empty=true)]
            [ReadOnly(true)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public string _DIVIDER //DISPLAY NOTHING
            {
                get { return "";}
            }
            #endregion ConfigDivider
        }
    }
}
