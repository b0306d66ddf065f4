/*
 * Defines the display elements that make up D7 pages: a tree of row types under RowBase for
 * labels, navigation and action buttons, text and numeric editors, state boxes, state icons,
 * switches and schedule editors, plus the page and row collection types. Each element keeps its
 * settings in protected fields behind properties, and every setter, directly or through another
 * property, goes through the inherited Set helper. Attributes on each property give its XML
 * attribute name, default value, bilingual display name and help text. Features build up by
 * derivation: Editor adds an item reference, Converter adds scaling, State adds formatting, and
 * Numeric, Thermostat and Temper extend State. StateIcon's icon setters call one another to keep a
 * combined icon string and its two halves in step.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using Solvario;
using static Solvario.Notifying;
using Level;

namespace Level
{
    public partial class D7 : WithDirtyFlag, IClearable, IListSource, IDescriptor
    {
        public abstract partial class RowBase
        {
            /// <summary>
            /// Layout choice for rows. In each DisplayAttribute the first two arguments are the
            /// English and Czech captions and the third is a short key; where a fourth argument
            /// appears it is a pipe-separated list of further names.
            /// </summary>
            [TypeConverter(typeof(FireEnum))]
            public enum L
            {
                [DisplayAttribute("Switching", "Přepínaný", "default", "swithichg")]
                Default,
                /// <summary>
                /// The fourth argument lists portrait and mobile as further names for this value,
                /// separated by a pipe.
                /// </summary>
                [DisplayAttribute("Thin/Portrait (Mobile - label above)", "Na výšku (mobil - popisek nad)", "thin", "portrait|mobile")]
                Portrait,
                [DisplayAttribute("Wide/Landscape (PC/Tablet - label left)", "Na šířku (PC/Tablet - popisek vlevo)", "wide", "landscape|pc|tablet|display|lcd")]
                Landscape,
            }
        }

        // Row
        [DisplayAttribute("Row", "Řádek")]
        [HelpAttribute("Display element for labels, headers and separators", "Zobrazovací prvek pro popisky, nadpisy a oddělovače")]
        [PropsAttribute("Label,Icon,Comment,Visible,Condition,ColSpan,Height,Align,Style,Separator")]
        [XmlPropsAttribute("Label,CzechLabel,EnglishLabel,Icon,Comment,Visible,Condition,ColSpan,Height,Align,Style,Separator")]
        public class Row : RowBase
        {
            /// <summary>
            /// Horizontal alignment of a Row's text. The keys left, center and right are the third
            /// DisplayAttribute arguments.
            /// </summary>
            [TypeConverter(typeof(FireEnum))]
            public enum A
            {
                [DisplayAttribute("Left", "Vlevo", "left")]
                Left,
                [DisplayAttribute("Center", "Vycentrovat", "center")]
                Center,
                [DisplayAttribute("Right", "Vpravo", "right")]
                Right,
            }

            /// <summary>
            /// Where a Row draws its separator line. None is the default, as the Separator
            /// property's DefaultAttribute shows.
            /// </summary>
            [TypeConverter(typeof(FireEnum))]
            public enum S
            {
                [DisplayAttribute("None", "Žádný", "none")]
                None,
                /// <summary>
                /// Alt gives more names for this value, as a comma-separated string, alongside the
                /// key down.
                /// </summary>
                [DisplayAttribute("Down", "Pod", "down", Alt = "bottom,under")]
                Down,
                [DisplayAttribute("Up", "Nad", "up", Alt = "top,above")]
                Up,
            }

            [TypeConverter(typeof(FireEnum))]
            public enum K
            {
                [DisplayAttribute("Default", "Běžný", "default")]
                Default,
                [DisplayAttribute("Bold", "Tučný", "bold")]
                Bold,
            }

            /// <summary>
            /// Each of the three Row properties below stores through Set with its own property
            /// name, under the short XML attribute given by XmlA.
            /// </summary>
            protected A align;
            [XmlA("align")]
            [DefaultAttribute(A.Left)]
            [DisplayAttribute("Align", "Zarovnání")]
            public A Align { get { return align; } set { Set<A>("Align", ref align, value); } }
            protected S sep;
            [XmlA("sep")]
            [DefaultAttribute(S.None)]
            [DisplayAttribute("Separator", "Oddělovač")]
            public S Separator { get { return sep; } set { Set<S>("Separator", ref sep, value); } }
            protected K style;
            [XmlA("style")]
            [DefaultAttribute(K.Default)]
            [DisplayAttribute("Style", "Styl")]
            public K Style { get { return style; } set { Set<K>("Style", ref style, value); } }
        }
        // Button
        public abstract class ButtonBase : RowBase
        {
            /// <summary>
            /// Base for the three clickable elements: Menu, Button and Alter. Text is edited
            /// through LocalizedStringConverter, while the Czech and English variants are hidden
            /// from the property browser (Browsable false) and stored under the text.cz and text.en
            /// attributes.
            /// </summary>
            protected string text = "";
            [XmlA("text")]
            [DefaultAttribute("")]
            [TypeConverter(typeof(LocalizedStringConverter))]
            [HelpAttribute("Text to be shown on the button.", "Text k zobrazení na tlačítku.")]
            public string Text { get { return text; } set { Set("Text", ref text, value); } }
            protected string text_cz = "";
            [XmlA("text.cz")]
            [DefaultAttribute("")]
            [Browsable(false)]
            [DisplayAttribute("Czech Text", "Český text")]
            public string CzechText { get { return text_cz; } set { Set("CzechText", ref text_cz, value); } }
            protected string text_en = "";
            [XmlA("text.en")]
            [DefaultAttribute("")]
            [Browsable(false)]
            [DisplayAttribute("English Text", "Anglický text")]
            public string EnglishText { get { return text_en; } set { Set("EnglishText", ref text_en, value); } }

            /// <summary>
            /// The constructor is protected on an abstract class, so a ButtonBase only comes into
            /// being as one of its subclasses.
            /// </summary>
            protected ButtonBase() { }
        }

        [DisplayAttribute("Menu")]
        [HelpAttribute("Button for switching pages", "Tlačítko k přepnutí stránky")]
        public class Menu : ButtonBase
        {
            /// <summary>
            /// Stored in XML as goto; PageRefConverter handles editing of the page name.
            /// </summary>
            protected string target = "";
            [XmlA("goto")]
            [DefaultAttribute("")]
            [DisplayAttribute("Go To Page", "Přejdi na")]
            [TypeConverter(typeof(PageRefConverter))]
            [HelpAttribute("Name of the page to navigate to.", "Jméno stránky na kterou se má přejít.")]
            [Grid(Ex = true)]
            public string GoTo { get { return target; } set { Set("GoTo", ref target, value); } }
            /// <summary>
            /// Leaves out the label when it is empty. For example, text Home and target main give
            /// "Home: main", and with label Nav they give "Nav: Home: main".
            /// </summary>
            public override string ToString() { return STR.Invariant(label.Length == 0 ? "{1}: {2}" : "{0}: {1}: {2}", label, text, target); }
        }

        [DisplayAttribute("Button", "Tlačítko")]
        [HelpAttribute("Action Button to execute command/action in unit", "Akční tlačítko pro vykonávání příkazů / spuštění akcí v jednotce")]
        public class Button : ButtonBase
        {
            /// <summary>
            /// The command text that the button sends. Its help text says the command is sent using
            /// 8E TXTPKT.
            /// </summary>
            protected string exec = "";
            [XmlA("exec")]
            [DefaultAttribute("")]
            [DisplayAttribute("Execute", "Vykonej")]
            [Grid(Ex = true)]
            [HelpAttribute("Command to be executed (using 8E TXTPKT).", "Příkaz k vykonání (pomocí 8E TXTPKT).")]
            public string Exec { get { return exec; } set { Set("Exec", ref exec, value); } }
            /// <summary>
            /// Same layout as Menu.ToString, but with the command in place of the target page.
            /// </summary>
            public override string ToString() { return STR.Invariant(label.Length == 0 ? "{1}: {2}" : "{0}: {1}: {2}", label, text, exec); }
        }

        [DisplayAttribute("Alter Button", "Tlačítko úprav")]
        [HelpAttribute("Button for changing numerical values (add and/or multiply)", "Tlačítko pro změnu číselné hodnoty (přičíst a/nebo vynásobit)")]
        public class Alter : ButtonBase
        {
            /// <summary>
            /// Alter names the value it changes through Item and returns the same name from
            /// GetItemName. Menu and Button do not override GetItemName.
            /// </summary>
            protected string item = "";
            [XmlA("item")]
            [DefaultAttribute("")]
            [DisplayAttribute("Item", "Prvek")]
            [TypeConverter(typeof(ItemRefConverter))]
            [Grid(Ex = true)]
            [HelpAttribute("Name of object/property in unit's configuration.", "Jméno objektu/vlastnosti v konfiguraci jednotky.")]
            public string Item { get { return item; } set { Set("Item", ref item, value); } }
            /// <summary>
            /// Callers that go through GetItemName get Alter's target item without knowing its
            /// concrete type.
            /// </summary>
            public override string GetItemName() { return item; }
            /// <summary>
            /// With the defaults Mul 1 and Add 0 the button leaves a value unchanged, since v*1+0
            /// is v. The help text applies the multiply first and then the add, so Mul 2 with Add 1
            /// turns 5 into 11.
            /// </summary>
            protected double mul = 1;
            [XmlA("mul")]
            [DefaultAttribute(1d)]
            [DisplayAttribute("Multiply", "Vynásob")]
            [HelpAttribute("Multiply current value.", "Vynásob současnou hodnotu.")]
            public double Mul { get { return mul; } set { Set<double>("Mul", ref mul, value); } }
            /// <summary>
            /// This field is separate from Converter.add. Alter and Converter each declare their
            /// own Mul and Add, because neither type derives from the other.
            /// </summary>
            protected double add = 0;
            [XmlA("add")]
            [DefaultAttribute(0d)]
            [DisplayAttribute("And Add", "A přičti")]
            [HelpAttribute("Offset current value (after multiplying).", "Posuň přijatou hodnotu (po násobení).")]
            public double Add { get { return add; } set { Set<double>("Add", ref add, value); } }
            /// <summary>
            /// Always shows all four parts, so label Vol, item out1, mul 2 and add 1 give "Vol:
            /// out1 *2 +1".
            /// </summary>
            public override string ToString() { return STR.Invariant("{0}: {1} *{2} +{3}", label, item, mul, add); }
        }

        [DisplayAttribute("Editor")]
        [HelpAttribute("Basic text editor", "Základní textový editor")]
        public class Editor : RowBase
        {
            /// <summary>
            /// Editor is the root of the item-bound editors: Converter, State, Numeric, Switch,
            /// Thermostat and Temper all inherit Item, Units and Long from it.
            /// </summary>
            protected string item = "";
            [XmlA("item")]
            [DefaultAttribute("")]
            [DisplayAttribute("Item", "Prvek")]
            [TypeConverter(typeof(ItemRefConverter))]
            [Grid(Ex = true)]
            [HelpAttribute("Name of object/property in unit's configuration.", "Jméno objektu/vlastnosti v konfiguraci jednotky.")]
            public string Item { get { return item; } set { Set("Item", ref item, value); } }
            public override string GetItemName() { return item; }
            /// <summary>
            /// Units also uses ItemRefConverter for editing, the same converter as Item.
            /// </summary>
            protected string units = "";
            [XmlA("units")]
            [DefaultAttribute("")]
            [DisplayAttribute("Units", "Jednotky")]
            [TypeConverter(typeof(ItemRefConverter))]
            [HelpAttribute("Units for the value (e.g. C or F for temperature).", "Jednotky pro hodnotu (např. C nebo F pro teplotu).")]
            public string Units { get { return units; } set { Set("Units", ref units, value); } }
            /// <summary>
            /// Second name for Units. It reads the XML attribute unit into the same field, and
            /// because it is marked XmlNoWrite and not browsable, Units under units is the visible,
            /// stored form.
            /// </summary>
            [XmlA("unit")]
            [XmlNoWrite]
            [Browsable(false)]
            public string Unit { get { return Units; } set { Units = value; } }
            /// <summary>
            /// The field name differs from its property: qsep backs Long and is stored as the XML
            /// attribute long.
            /// </summary>
            protected bool qsep;
            [XmlA("long")]
            [DefaultAttribute(false)]
            [DisplayAttribute("Long", "Dlouhý")]
            [Grid(Odd = false)]
            [HelpAttribute("Use separate query (long answer expected)", "Dotazovat se samostatně (očekávána dlouhá odpověď)")]
            public bool Long { get { return qsep; } set { Set<bool>("Long", ref qsep, value); } }
            /// <summary>
            /// Only the label and item appear. The format string keeps a trailing space after the
            /// item.
            /// </summary>
            public override string ToString() { return STR.Invariant("{0}: {1} ", label, item); }
        }

        [DisplayAttribute("Converter", "Konvertor")]
        [XmlNameAttribute("convertor")]
        [HelpAttribute("Numerical editor with conversions (add and/or multiply)", "Číselný editor s převodem (přičti a/nebo vynásob)")]
        public class Converter : Editor
        {
            /// <summary>
            /// Converter is written to XML as convertor, per XmlNameAttribute. Per the help texts,
            /// a received value is multiplied by Mul and then Add is added; after editing, Add is
            /// subtracted and the result divided by Mul. For example, Mul 0.1 with Add -40 shows
            /// 650 as 25, and sends an edited 30 back as (30+40)/0.1 = 700.
            /// </summary>
            protected double mul = 1;
            [XmlA("mul")]
            [DefaultAttribute(1d)]
            [DisplayAttribute("Multiply", "Vynásob")]
            [HelpAttribute("Multiply received value before displaying. Divide after editing before sending.", "Vynásob příchozí hodnotu před zobrazením. Vyděl po editaci před odesláním.")]
            public double Mul { get { return mul; } set { Set<double>("Mul", ref mul, value); } }
            /// <summary>
            /// Because Add comes after the multiply when displaying, it must be undone first when
            /// sending. Swapping that order would not give back the original value.
            /// </summary>
            protected double add = 0;
            [XmlA("add")]
            [DefaultAttribute(0d)]
            [DisplayAttribute("And Add", "A přičti")]
            [Grid(Odd = false)]
            [HelpAttribute("Offset received value (after multiplying). Substract after editing (before dividing).", "Posuň přijatou hodnotu (po násobení). Odečti po editaci (před dělením).")]
            public double Add { get { return add; } set { Set<double>("Add", ref add, value); } }
            /// <summary>
            /// Same layout as Alter.ToString, showing the item and its scaling.
            /// </summary>
            public override string ToString() { return STR.Invariant("{0}: {1} *{2} +{3}", label, item, mul, add); }
        }

        [DisplayAttribute("State", "Stav")]
        [HelpAttribute("State display box with custom formatting and numerical conversion", "Zobrazení stavu s formátováním a číselným převodem")]
        public class State : Converter
        {
            /// <summary>
            /// State inherits Converter's Mul and Add, so values are scaled before this format is
            /// applied. Per the help text, a plain format string is appended to the value, {0}
            /// places the value elsewhere, and true|false style pairs map logic values to text.
            /// </summary>
            protected string format = "";
            [XmlA("format")]
            [DefaultAttribute("")]
            [DisplayAttribute("Format", "Formát")]
            [TypeConverter(typeof(LocalizedStringConverter))]
            [HelpAttribute("Simple format strings will be appended at end of string, use {0} if you need the value somewhere else. For logic values (groups/inputs) use true|false. More logic values (item=first,second,...) can also be used, with format either true1|false1,true2|false2|,... or none|first|second|...", "Jednoduchý formátovací řetězec bude přidán na konec, použijte {0} pokud potřebujete hodnotu jinde. Pro logické hodnoty (skupiny/vstupy) použijte ano|ne. Dále lze kombinovat více logických hodnot (item=prvni,druhy,...) s formátem ano1|ne1,ano2|ne2,... nebo nic|prvni|druhy|...")]
            public string Format { get { return format; } set { Set("Format", ref format, value); } }
            protected string format_cz = "";
            [XmlA("format.cz")]
            [DefaultAttribute("")]
            [Browsable(false)]
            [DisplayAttribute("Czech Format", "Český formát")]
            public string CzechFormat { get { return format_cz; } set { Set("CzechFormat", ref format_cz, value); } }
            protected string format_en = "";
            [XmlA("format.en")]
            [DefaultAttribute("")]
            [Browsable(false)]
            [DisplayAttribute("English Format", "Anglický formát")]
            public string EnglishFormat { get { return format_en; } set { Set("EnglishFormat", ref format_en, value); } }
            /// <summary>
            /// The format part is shown only when it is not empty. Label Temp, item t1 and format
            /// "{0} °C" give "Temp: t1: {0} °C".
            /// </summary>
            public override string ToString() { return STR.Invariant(format.Length == 0 ? "{0}: {1}" : "{0}: {1}: {2}", label, item, format); }
        }

        [DisplayAttribute("Numeric +/- Editor", "Číselný +/- Editor")]
        [HelpAttribute("Numeric editor with + and - buttons (e.g. for manual temerature override)", "Číselný editor s tlačítky + a - (např. pro manuální nastavení teploty)")]
        public class Numeric : State
        {
            /// <summary>
            /// Step used by the + and - buttons. Delta is a float, while Mul and Add are doubles.
            /// </summary>
            protected float delta = 1;
            [XmlA("delta")]
            [DefaultAttribute(1f)]
            [DisplayAttribute("Increment", "Přírůstek")]
            public float Delta { get { return delta; } set { Set<float>("Delta", ref delta, value); } }
        }

        /// <summary>
        /// StateIcon's property lists include Layout and Split, and only its XML list includes
        /// Icon0 and Icon1. So those two halves are read from XML but shown in the grid only
        /// through the combined Icon.
        /// </summary>
        [DisplayAttribute("State Icon", "Ikona stavu")]
        [HelpAttribute("Icon showing state of group(s), input(s) and/or output(s)", "Ikona zobrazující stav skupin(y), vstupu(-ů) a/nebo výstupu(-ú)")]
        [PropsAttribute("Label,Icon,Comment,Visible,Condition,ColSpan,Height,Style,Layout,Split,Item,Clickable")]
        [XmlPropsAttribute("Label,CzechLabel,EnglishLabel,Icon,Icon0,Icon1,Comment,Visible,Condition,ColSpan,Height,Style,Layout,Split,Item,Clickable")]
        public class StateIcon : RowBase
        {
            /// <summary>
            /// As in the other item-bound rows, GetItemName below returns this same field.
            /// </summary>
            protected string item = "";
            [XmlA("item")]
            [DefaultAttribute("")]
            [DisplayAttribute("Item", "Prvek")]
            [TypeConverter(typeof(ItemRefConverter))]
            [Grid(Ex = true)]
            [HelpAttribute("Name of object/property in unit's configuration.", "Jméno objektu/vlastnosti v konfiguraci jednotky.")]
            public string Item { get { return item; } set { Set("Item", ref item, value); } }
            /// <summary>
            /// icon1 is the first pipe-separated part of the inherited icon field and icon0 the
            /// second, so "on|off" pairs icon1 on with icon0 off.
            /// </summary>
            protected string icon0 = "";
            protected string icon1 = "";
            /// <summary>
            /// Setting Icon splits the new value into Icon1 and Icon0, but only when Set returns
            /// true for the change.
            /// </summary>
            [XmlA("icon")]
            [DisplayAttribute("Icon", "Ikona")]
            [DefaultAttribute("")]
            [TypeConverter(typeof(IconRefConverter))]
            [Grid(Odd = false)]
            public string Icon { get { return icon; } set { if (Set("Icon", ref icon, value)) UpdateIcons(); } }
            /// <summary>
            /// Read from XML but marked XmlNoWrite. Its value is written back only as part of Icon,
            /// which UpdateIcon rebuilds whenever Set returns true here.
            /// </summary>
            [XmlA("icon0")]
            [XmlNoWrite]
            [DisplayAttribute("Icon 0", "Ikona 0")]
            [DefaultAttribute("")]
            [TypeConverter(typeof(IconRefConverter))]
            [Grid(Odd = false)]
            public string Icon0 { get { return icon0; } set { if (Set("Icon0", ref icon0, value)) UpdateIcon(); } }
            /// <summary>
            /// Same write-through as Icon0. Set first, then Icon is rebuilt with this value in the
            /// leading position.
            /// </summary>
            [XmlA("icon1")]
            [XmlNoWrite]
            [DisplayAttribute("Icon 1", "Ikona 1")]
            [DefaultAttribute("")]
            [TypeConverter(typeof(IconRefConverter))]
            [Grid(Odd = false)]
            public string Icon1 { get { return icon1; } set { if (Set("Icon1", ref icon1, value)) UpdateIcon(); } }
            /// <summary>
            /// Unlike most properties here, Clickable has no DefaultAttribute.
            /// </summary>
            protected bool clickable;
            [XmlA("clickable")]
            [DisplayAttribute("Clickable (state changing)", "Kliknutelná (změná stav)")]
            public bool Clickable { get { return clickable; } set { Set<bool>("Clickable", ref clickable, value); } }
            /// <summary>
            /// Rebuilds Icon from its halves, with icon1 first. Icon1 lamp and Icon0 dark give
            /// "lamp|dark", and an empty icon0 gives plain "lamp". Assigning through the Icon
            /// property, rather than the field, makes this run Set and, if Set returns true,
            /// UpdateIcons again.
            /// </summary>
            protected void UpdateIcon() { Icon = icon0.Length == 0 ? icon1 : (icon1 + "|" + icon0); }
            /// <summary>
            /// Inverse of UpdateIcon: it copies the parts of icon into the two halves through their
            /// properties, so each assignment can trigger UpdateIcon.
            /// </summary>
            protected void UpdateIcons()
            {
                // Only the first two parts of the split are used; any further parts are ignored.
                var sep = STR.SplitPipes(icon);
                // When there are no parts, both halves become empty strings, and with one part
                // Icon0 becomes empty, so a one-icon value like "lamp" clears any earlier Icon0.
                Icon1 = sep.Length == 0 ? "" : sep[0];
                Icon0 = sep.Length <= 1 ? "" : sep[1];
            }
            public override string GetItemName() { return item; }
        }

        /// <summary>
        /// Switch inherits Item, Units and Long from Editor. It adds on and off captions, each with
        /// hidden Czech and English variants, plus ReadOnly and Invert flags.
        /// </summary>
        [DisplayAttribute("Switch", "Přepínač")]
        [HelpAttribute("Toggle switch designed for outputs and groups", "Přepínač navržený pro výstupy a skupiny")]
        public class Switch : Editor
        {
            /// <summary>
            /// text1 is the High/On caption and text0 the Low/Off caption; each is edited through
            /// LocalizedStringConverter.
            /// </summary>
            protected string text0 = "";
            protected string text1 = "";
            [XmlA("text1")]
            [DefaultAttribute("")]
            [DisplayAttribute("Text 1 (High/On)", "Text 1 (zapnuto)")]
            [TypeConverter(typeof(LocalizedStringConverter))]
            public string Text1 { get { return text1; } set { Set("Text1", ref text1, value); } }
            protected string text1_cz = "";
            [XmlA("text1.cz")]
            [DefaultAttribute("")]
            [Browsable(false)]
            [DisplayAttribute("Czech Text 1 (High/On)", "Český text 1 (zapnuto)")]
            public string CzechText1 { get { return text1_cz; } set { Set("CzechText1", ref text1_cz, value); } }
            protected string text1_en = "";
            [XmlA("text1.en")]
            [DefaultAttribute("")]
            [Browsable(false)]
            [DisplayAttribute("English Text 1 (High/On)", "Anglický text 1 (zapnuto)")]
            public string EnglishText1 { get { return text1_en; } set { Set("EnglishText1", ref text1_en, value); } }
            protected string text0_cz = "";
            [XmlA("text0")]
            [DefaultAttribute("")]
            [DisplayAttribute("Text 0 (Low/Off)", "Text 0 (vypnuto)")]
            [Grid(Odd = false)]
            [TypeConverter(typeof(LocalizedStringConverter))]
            public string Text0 { get { return text0; } set { Set("Text0", ref text0, value); } }
            [XmlA("text0.cz")]
            [DefaultAttribute("")]
            [Browsable(false)]
            [DisplayAttribute("Czech Text 0 (Low/Off)", "Český text 0 (vypnuto)")]
            public string CzechText0 { get { return text0_cz; } set { Set("CzechText0", ref text0_cz, value); } }
            protected string text0_en = "";
            [XmlA("text0.en")]
            [DefaultAttribute("")]
            [Browsable(false)]
            [DisplayAttribute("English Text 0 (Low/Off)", "Anglický text 0 (vypnuto)")]
            public string EnglishText0 { get { return text0_en; } set { Set("EnglishText0", ref text0_en, value); } }
            /// <summary>
            /// Stored as ro, default false. ToString reports it as RO.
            /// </summary>
            protected bool ro;
            [XmlA("ro")]
            [DefaultAttribute(false)]
            [DisplayAttribute("Read Only", "Pouze pro čtení")]
            public bool ReadOnly { get { return ro; } set { Set<bool>("ReadOnly", ref ro, value); } }
            /// <summary>
            /// Stored as inv, default false. ToString reports it as INV.
            /// </summary>
            protected bool inv;
            [XmlA("inv")]
            [DefaultAttribute(false)]
            [DisplayAttribute("Invert", "Prohoď")]
            [Grid(Odd = false)]
            public bool Invert { get { return inv; } set { Set<bool>("Invert", ref inv, value); } }
            /// <summary>
            /// Builds the description with the StringBuilder extension add: label, item and the two
            /// captions, on first, joined by a pipe.
            /// </summary>
            public override string ToString()
            {
                var s = new StringBuilder().add("{0}: {1}: {2}|{3}", label, item, text1, text0);
                // The bracketed suffix appears only when at least one flag is set. Both set give "
                // [RO|INV]", only ro gives " [RO]", and only inv gives " [INV]". The pipe is added
                // only when both flags are set.
                if (ro || inv)
                {
                    s.add(" [");
                    if (ro)
                    {
                        s.add("RO");
                        if (inv) s.add('|');
                    }
                    if (inv) s.add("INV");
                    s.add(']');
                }
                return s.ToString();
            }
        }

        /// <summary>
        /// Written to XML as asched. Its property list is limited to Comment, Item and ColSpan.
        /// </summary>
        [XmlNameAttribute("asched")]
        [PropsAttribute("Comment,Item,ColSpan")]
        [DisplayAttribute("Analog Schedule", "Analogový plánovač")]
        [HelpAttribute("Analog (Temperature) Schedule Editor", "Editor analogového plánovače (teploty)")]
        public class AnalogSched : RowBase
        {
            /// <summary>
            /// The schedule's source item; GetItemName returns it as well.
            /// </summary>
            protected string item = "";
            [XmlA("item")]
            [DefaultAttribute("")]
            [DisplayAttribute("Item", "Prvek")]
            [TypeConverter(typeof(ItemRefConverter))]
            [Grid(Ex = true)]
            [HelpAttribute("Name of object/property in unit's configuration.", "Jméno objektu/vlastnosti v konfiguraci jednotky.")]
            public string Item { get { return item; } set { Set("Item", ref item, value); } }
            public override string GetItemName() { return item; }
        }

        /// <summary>
        /// Written to XML as tswitch, with Mode added to the short property list that AnalogSched
        /// uses.
        /// </summary>
        [XmlNameAttribute("tswitch")]
        [PropsAttribute("Comment,Item,Mode,ColSpan")]
        [DisplayAttribute("Time Switch", "Časový spínač")]
        [HelpAttribute("Time Switch Editor", "Editor časového spínače")]
        public class TimeSwitch : RowBase
        {
            /// <summary>
            /// Backed by sbyte. Any is pinned to -1, so the values after it count up from zero:
            /// Hour is 0, Half 1, Fifteen 2, Ten 3, Week 4, DayOfWeek 5, DayOfMonth 6, Date 7 and
            /// Month 8.
            /// </summary>
            [TypeConverter(typeof(FireEnum))]
            public enum MODE : sbyte
            {
                /// <summary>
                /// The default mode; its caption says the actual mode is decided from the data.
                /// </summary>
                [Display("Unknown (decide from data)", "Neznámý (zjistit z dat)", "any")]
                Any = -1,
                [Display("Day, step 1 hour", "Denní, krok 1 hodina", "1h")]
                Hour,
                [Display("Day, step 30 minutes", "Denní, krok 30 minut", "30m")]
                Half,
                [Display("Day, step 15 minutes", "Denní, krok 15 minut", "15m")]
                Fifteen,
                [Display("Day, step 10 minutes", "Denní, krok 10 minut", "10m")]
                Ten,
                [Display("Week, step 1 hour", "Tydenní, krok 1 hodina", "week")]
                Week,
                [Display("Day of Week", "Den týdne", "dow")]
                DayOfWeek,
                [Display("Day of Month", "Den měsíce", "dom")]
                DayOfMonth,
                [Display("Day of Year", "Den v roce", "date")]
                Date,
                [Display("Month", "Měsíc", "month")]
                Month,
            }
            protected string item = "";
            [XmlA("item")]
            [DefaultAttribute("")]
            [DisplayAttribute("Item", "Prvek")]
            [TypeConverter(typeof(ItemRefConverter))]
            [Grid(Ex = true)]
            [HelpAttribute("Name of object/property in unit's configuration.", "Jméno objektu/vlastnosti v konfiguraci jednotky.")]
            public string Item { get { return item; } set { Set("Item", ref item, value); } }
            public override string GetItemName() { return item; }
            /// <summary>
            /// Starts as MODE.Any, which matches its DefaultAttribute.
            /// </summary>
            protected MODE mode = MODE.Any;
            [XmlA("mode")]
            [DefaultAttribute(MODE.Any)]
            [DisplayAttribute("Mode", "Režim")]
            public MODE Mode { get { return mode; } set { Set<MODE>("Mode", ref mode, value); } }
        }

        [DisplayAttribute("Termostat", "Thermostat")]
        [HelpAttribute("Do not use. For LEVEL PTX700 only.", "Nepoužívat. Pouze pro LEVEL PTX700.")]
        public class Thermostat : State
        {
            /// <summary>
            /// Thermostat inherits State's formatting and scaling. Its limits and references are
            /// plain strings, which this class stores without parsing or checking.
            /// </summary>
            protected string minval = "";
            [XmlA("minval")]
            [DefaultAttribute("")]
            [DisplayAttribute("Low Value", "Dolní limit")]
            public string MinVal { get { return minval; } set { Set("MinVal", ref minval, value); } }
            protected string maxval = "";
            [XmlA("maxval")]
            [DefaultAttribute("")]
            [DisplayAttribute("High Value", "Horní limit")]
            public string MaxVal { get { return maxval; } set { Set("MaxVal", ref maxval, value); } }
            protected string output = "";
            [XmlA("output")]
            [DefaultAttribute("")]
            [DisplayAttribute("Output (Control)", "Výstup (Řízení)")]
            public string Output { get { return output; } set { Set("Output", ref output, value); } }
            protected string enabled = "";
            [XmlA("enabled")]
            [DefaultAttribute("")]
            [DisplayAttribute("Enabled (Group)", "Povolen (Skupina)")]
            public string Enabled { get { return enabled; } set { Set("Enabled", ref enabled, value); } }
        }

        [DisplayAttribute("Temper")]
        [HelpAttribute("EXPERIMENTAL: For future mHouseControl.", "EXPERIMENTÁLNÍ: Pro budoucí mHouseControl.")]
        public class Temper : State
        {
            /// <summary>
            /// Temper's properties carry only XmlA and DefaultAttribute, with no display names or
            /// help texts. Each is a string stored under the attribute named in XmlA, for example
            /// eheat under enableHeat.
            /// </summary>
            protected string heat = "";
            [XmlA("heat")]
            [DefaultAttribute("")]
            public string Heat { get { return heat; } set { Set("Heat", ref heat, value); } }
            protected string cool = "";
            [XmlA("cool")]
            [DefaultAttribute("")]
            public string Cool { get { return cool; } set { Set("Cool", ref cool, value); } }
            protected string target = "";
            [XmlA("target")]
            [DefaultAttribute("")]
            public string Target { get { return target; } set { Set("Target", ref target, value); } }
            protected string auto = "";
            [XmlA("auto")]
            [DefaultAttribute("")]
            public string Auto { get { return auto; } set { Set("Auto", ref auto, value); } }
            protected string eheat = "";
            [XmlA("enableHeat")]
            [DefaultAttribute("")]
            public string EnableHeat { get { return eheat; } set { Set("EnableHeat", ref eheat, value); } }
            protected string ecool = "";
            [XmlA("enableCool")]
            [DefaultAttribute("")]
            public string EnableCool { get { return ecool; } set { Set("EnableCool", ref ecool, value); } }
            protected string record = "";
            [XmlA("record")]
            [DefaultAttribute("")]
            public string Record { get { return record; } set { Set("Record", ref record, value); } }
        }

        // Collections
        public class PageList : NList<Page, D7> { internal PageList(D7 owner) : base(owner) { } }
        /// <summary>
        /// This List takes two type arguments, so it is not the one-argument generic list from the
        /// base library. Its constructor is internal and takes the owning Container, so only code
        /// in the same assembly creates a RowList, always tied to an owner, as PageList is tied to
        /// its D7.
        /// </summary>
        public class RowList : List<Obj, Container> { internal RowList(Container owner) : base(owner) { } }
    }
}
