/*
 * Supplies Grid's nested helper types: context menus that add or remove items of a bound list,
 * style classes whose properties either come from a source style or hold their own value according
 * to an inherit bit mask, and the popup machinery used while editing a row. EditBox edits the
 * selected row and turns keys and clicks into Grid.AsyncMessage calls or ClickAction. DropDownHost
 * is a borderless owned popup window that hosts a control, such as ListBox, and sizes itself to
 * that control. ListBox writes the chosen text into grid.EditorText and, on mouse up, closes the
 * popup through grid.Drop(null) and accepts the edit. Event argument classes and an attribute
 * lookup keyed by type and property name complete the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Resources;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing;

namespace Solvario {
    public partial class Grid: Control, ILangAware, IServiceProvider, IWindowsFormsEditorService {
        /// <summary>Implicitní menu s položkou "Add New Item" / "Přidej nový prvek".</summary>
        public class AddNewMenu : ContextMenuStrip {
            /// <summary>
            /// The caption is picked from Lang.cz when the menu is constructed, so a later language
            /// switch does not relabel an existing menu; the click handler calls AddNew on the list
            /// captured here.
            /// </summary>
            public AddNewMenu(IBindingList list) {
                Items.Add(new ToolStripMenuItem(Lang.cz ? "Přidej nový prvek" : "Add New Item", FireImgs.New, (s, e) => { list.AddNew(); }));
            }
        }
        /// <summary>Implicitní menu s položkou "Remove / Delete" / "Odeber / smaž".</summary>
        public class RemoveMenu : ContextMenuStrip {
            /// <summary>
            /// The value to remove is captured when the menu is built, so the click acts on that
            /// object even if the grid selection has changed since.
            /// </summary>
            public RemoveMenu(IList list, object value) {
                Items.Add(new ToolStripMenuItem(Lang.cz ? "Odeber / smaž" : "Remove / Delete", FireImgs.Delete, (s, e) => { list.Remove(value); }));
            }
        }

        /// <summary>Implicitní menu pro přidání prvku(ů).</summary>
        public class AddXmlItemsMenu : ContextMenuStrip {
            public AddXmlItemsMenu(IList list, XmlArrayItemAttribute[] xi) {
                // One item is created per XmlArrayItemAttribute, and an empty array gives an empty
                // menu; each item keeps its type in Tag, and the shared handler reads it back from
                // the sender, creates an instance with TYPE.New and adds it to the list.
                foreach (var a in xi)
                    Items.Add(new ToolStripMenuItem((Lang.cz ? "Přidej " : "Add ") + TYPE.GetDisplayName(a.Type), null,
                        (s, e) => { var t = (Type)((ToolStripItem)s).Tag; list.Add(TYPE.New(t)); }) { Tag = a.Type });
            }
        }

        #region Nested classes
        public partial class Behave: Style<Behave, Grid> {
            /// <summary>
            /// The getter returns the source's value while the ComboBoxes flag is inherited; the
            /// setter clears that flag before storing, so assigning a value equal to the inherited
            /// one still specializes the property.
            /// </summary>
            [XmlA("combos"), Display("Hide Editor for Exclusive Enumarables", "Skrýt editor pro výhradní výčty"), GridAttribute(Refresh = "Inherit,Specialize")]
            public bool ComboBoxes { get { return Inherits(BehaveInherit.ComboBoxes) ? Source.ComboBoxes : combos; }
                set { Inherits(BehaveInherit.ComboBoxes, false); Set("ComboBoxes", ref combos, value); } }
            /// <summary>
            /// These follow the ComponentModel ShouldSerialize/Reset naming pattern: the value is
            /// serialized only when specialized, and Reset turns inheritance back on without
            /// clearing the stored combos field.
            /// </summary>
            bool ShouldSerializeComboBoxes() { return !Inherits(BehaveInherit.ComboBoxes); }
            void ResetComboBoxes() { Inherits(BehaveInherit.ComboBoxes, true); }

            /// <summary>
            /// Same inherit-or-own pattern as ComboBoxes, driven by the LessEditors flag and the
            /// less field.
            /// </summary>
            [XmlA("less"), Display("Hide Read-Only Editors", "Skrýt editor pouze pročtení"), GridAttribute(Refresh = "Inherit,Specialize")]
            public bool LessEditors { get { return Inherits(BehaveInherit.LessEditors) ? Source.LessEditors : less; }
                set { Inherits(BehaveInherit.LessEditors, false); Set("LessEditors", ref less, value); } }
            bool ShouldSerializeLessEditors() { return !Inherits(BehaveInherit.LessEditors); }
            void ResetLessEditors() { Inherits(BehaveInherit.LessEditors, true); }

            /// <summary>
            /// All bits start set, so a new Behave takes every property from its source until a
            /// setter or SetInherit clears a bit; UserStyle.IsDefault compares against this
            /// starting value.
            /// </summary>
            uint inherit = uint.MaxValue;

            public Behave(): base("", Default) { }
            public Behave(string name): base(name, Default) { }
            /// <summary>
            /// A null source falls back to Default, so these styles always have something to
            /// inherit from.
            /// </summary>
            public Behave(string name, Behave src): base(name, src ?? Default) { }
            /// <summary>
            /// When the named source resolves to no style, Default is assigned afterwards so the
            /// inherited getters still have a source.
            /// </summary>
            public Behave(string name, string src): base(name, STR.IsEmptyOrNull(src) ? "Default" : src) { if (Source == null) Source = Default; }
            /// <summary>
            /// The complement of spec is passed, so the flags named in spec are specialized and
            /// every other flag stays inherited.
            /// </summary>
            public Behave(string name, Behave src, BehaveInherit spec): base(name, src ?? Default) { SetInherit(~(uint)spec); }
            public Behave(string name, string src, BehaveInherit spec): base(name, STR.IsEmptyOrNull(src) ? "Default" : src) {
                if (Source == null) Source = Default; SetInherit(~(uint)spec); }
            /// <summary>
            /// The owner-bound constructor passes src through without the Default fallback used by
            /// the public constructors.
            /// </summary>
            protected internal Behave(Grid owner, Behave src): base(owner, src) { }

            /// <summary>Vrátí pojmenované chování nebo vytvoří nové.</summary>
            public static Behave GetNamedOrCreate(string name) { return Style<Behave>.GetNamed(name) ?? new Behave(name); }

            /// <summary>
            /// Default is still null while its own initializer runs, so it is built with a null
            /// source; inherit = 0 makes every property read its own field, so that source is never
            /// needed.
            /// </summary>
            public static readonly Behave Default = new Behave("Default") { inherit = 0, expand = ClickMode.Double, drop = ClickMode.Single,
                auto = AutoCompleteMode.Suggest, propag = true, combos = true, less = true };
            /// <summary>
            /// ~0x30u leaves every bit set except 0x10 and 0x20; any property whose flag is still
            /// set passes through to Default.
            /// </summary>
            public static readonly Behave Editors = new Behave("Editors", Default) { inherit = ~0x30u, combos = false, less = false };
            /// <summary>
            /// Registered under the name "Dynamic"; ~0x09u clears bits 0x01 and 0x08, and every
            /// flag that stays set is read through Editors and, from there, Default.
            /// </summary>
            public static readonly Behave Standard = new Behave("Dynamic", Editors) { inherit = ~0x09u, expand = ClickMode.Single,
                auto = AutoCompleteMode.SuggestAppend };
            /// <summary>
            /// User is initialized after Default, so its parameterless constructor receives a
            /// non-null Default as source.
            /// </summary>
            public static readonly UserStyle User = new UserStyle();

            /// <summary>Uživatelské chování (výchozí, dokud se nezmění).</summary>
            public class UserStyle: Behave, IXmlOptional {
                /// <summary>
                /// The style counts as default only while no inherit bit has been cleared and its
                /// source is exactly Behave.Default; changing any property or the source ends that.
                /// </summary>
                bool IXmlOptional.IsDefault { get { return inherit == uint.MaxValue && ReferenceEquals(Source, Behave.Default); } }
                /// <summary>
                /// No per-property answer is given; every property reports Unspecified.
                /// </summary>
                TriState IXmlOptional.IsPropDefault(string name) { return TriState.Unspecified; }
                public UserStyle() { }
            }
        }

        /// <summary>Extended style header/style definition: Additions are partially merged with options (you can inherit or specialize).</summary> 
        [Props("Source,Inherit,Specialize,_FONT,Font,ValueFont,HeaderFont,Selected,FontHint,ValueHint,HeaderHint,SelectHint,_MISC,Indentation,ExtraSpacing,FirstAsEven," +
            "ForceOddEven,PreserveOddEven,OddForSel,AddEmpty,_CLR,BackColor,BackEven,ForeColor,BackOdd,ForeOdd,_LBL,LabelBack,LabelFore,OddLabelBack,OddLabelFore,LabelGrad,_SEL,SelBack," +
            "SelFore,SelValBack,SelValFore,SelPBack,SelPFore,SelPValBack,SelPValFore,SelGrad,_EX,ExMode,BackEx,ForeEx,BackExOdd,ForeExOdd,LabelBackEx,LabelForeEx,OddLabelBackEx,OddLabelForeEx,LabelGradEx,_OTHER,HeaderBack,HeaderFore,HeaderGrad,ComboGrad,ListBack,ListFore,LeftColor,LeftOdd,LineColor,LineIndented,LeftLine,MiddleLine,NavLineColor,NavLineWidth,OuterBorder,OuterColor,InnerBorder,InnerColor")]
        [XmlProps("SourceName,Font,ValueFont,HeaderFont,Selected,FontHint,ValueHint,HeaderHint,SelectHint,Indentation,ExtraSpacing,FirstAsEven,ForceOddEven,PreserveOddEven,OddForSel,AddEmpty,BackColor," +
            "BackEven,ForeColor,BackOdd,ForeOdd,LabelBack,LabelFore,OddLabelBack,OddLabelFore,LabelGrad,SelBack,SelFore,SelValBack,SelValFore,SelPBack,SelPFore,SelPValBack,SelPValFore,ExMode,BackEx,ForeEx,BackExOdd,ForeExOdd,LabelBackEx,LabelForeEx,OddLabelBackEx,OddLabelForeEx,LabelGradEx,HeaderBack,HeaderFore,HeaderGrad,ComboGrad,ListBack,ListFore,LeftColor,LeftOdd,LineColor,LineIndented,LeftLine,MiddleLine,NavLineColor,NavLineWidth,OuterBorder,OuterColor,InnerBorder,InnerColor")]
        public partial class StyleDef: Style<StyleDef, Grid> {
            bool fstEven, lineIndented, forceOdd, noBackOdd, oddForSel, addEmpty;
            Font font, fntValue, fntHeader, fntSelect;
            TextRenderingHint hint, vhint, hhint, shint;
            Image imgExpand, imgCollapse;
            StyleExMode ex;
            int indent, exSpacing, lblGrad, lblGradEx, hdrGrad, selGrad, cmbGrad, nwidth;
            Color back, back1, fore, back2, fore2, selBack, selFore, selBack2, selFore2, pseBack, pseFore, pseBack2, pseFore2,
                lblBack, lblFore, lblBack2, lblFore2, hdrBack, hdrFore, backX, foreX, backY, foreY, lblBackX, lblForeX, lblBackY, lblForeY,
                boxBack, boxFore, left, left2, line, line2, mline, nline, outer, inner;
            Border bOuter, bInner;

            /// <summary>Převzaté vlastnosti ze zdrojového stylu.</summary>
            [Display("Inherit", "Převezmi"), XmlNo, RefreshProperties(RefreshProperties.Repaint), DefaultAttribute(StyleInherit.All),
             GridAttribute(AsLabel = true, Refresh = "*"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            public StyleInherit Inherit { get { return (StyleInherit)inherit; }
                // A change is ignored when the mask is unchanged or when there is no source, so a
                // sourceless style cannot be made to inherit; the null property name signals that
                // any property may have changed, since every inherited getter can now return a
                // different value.
                set { if (inherit == (ulong)value || Source == null) return; SetInherit((ulong)value); OnPropertyChanged((string)null); } }
            /// <summary>Vlastní (nepřevzaté) vlastnosti.</summary>
            [Display("Specialize", "Vlastní"), XmlNo, RefreshProperties(RefreshProperties.Repaint), DefaultAttribute(StyleInherit.None),
             GridAttribute(AsLabel = true, Odd = false, Refresh = "*"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            public StyleInherit Specialize { get { return (StyleInherit)~inherit; } set { Inherit = (StyleInherit)~(ulong)value; } }
            /// <summary>Zda jsou všechny zadané vlastnosti převzaty ze zdroje.</summary>
            public bool Inherits(StyleInherit flags) { return Source != null && (inherit & (ulong)flags) == (ulong)flags; }
            /// <summary>Nastaví nebo zruší převzetí zadaných vlastností.</summary>
            public void Inherits(StyleInherit flags, bool value) { Inherit = value ? Inherit | flags : Inherit & ~flags; }
            // Inheritance is cleared before base.SetSource runs, because the Inherit setter
            // ignores changes once Source is null; the old source must still be set for the reset
            // to apply.
            protected override void SetSource(StyleDef value) { if (value == null) Inherit = StyleInherit.None; base.SetSource(value); }
        }
        /// <summary>Hostitel rozbalovacího ovladače (private class DropDownHost).</summary>
        protected class DropDownHost: Form {
            /// <summary>
            /// rsz holds one delegate instance so the same handler can be unsubscribed from the old
            /// control; hiding guards WndProc against re-entering grid.Drop.
            /// </summary>
            Grid grid; Control it; bool up, hiding; EventHandler rsz; public Grid Grid { get { return grid; } }
            /// <summary>Hostovaný ovladač.</summary>
            public Control It { get { return it; } set { SetIt(value); } }
            /// <summary>Zda je hostitel zobrazen nad editačním polem.</summary>
            public bool Up { get { return up; } set { SetUp(value); } }
            /// <summary>Zda je nastaven hostovaný ovladač (různý od null).</summary>
            public bool Used { get { return it != null; } } bool _activating; bool resizing;
            /// <summary>Nastaví hostovaný ovladač.</summary>
            protected virtual void SetIt(Control ctl) { SuspendLayout(); if (it != null) { it.Resize -= rsz; Controls.Remove(it); }
                // Enabled follows whether a control is hosted; resizing is raised while the form
                // takes the control's size, so OnItsResize ignores the Resize events this causes.
                // The size is read before docking with Fill, and the handler is attached only
                // after the control is in place.
                bool used; Enabled = used = (it = ctl) != null; if (used) { resizing = true; Font = grid.selected.AsLabel ? grid.LabelFont : grid.ValueFont; 
                    BackColor = grid.ListBack; ForeColor = grid.ListFore; Size sz = ctl.Size; ClientSize = sz;
                    Controls.Add(ctl); ctl.Dock = DockStyle.Fill; ctl.Visible = true; resizing = false; ctl.Resize += rsz; }
                // ResumeLayout(false) defers layout instead of forcing it immediately.
                ResumeLayout(false); }
            /// <summary>Nastaví, zda je hostitel zobrazen nahoře nebo pod textovým polem.</summary>
            protected virtual void SetUp(bool value) { up = value; }
            /// <summary>Předá focus hostovanému ovladači.</summary>
            public void FocusIt() { if (it != null) it.Focus(); }
            /// <summary>Vytvoří skrytého hostitele bez ovládacích prvků okna.</summary>
            public DropDownHost(Grid grid): base() { this.grid = grid; rsz = OnItsResize; Visible = false; AutoScaleMode = AutoScaleMode.None;
                StartPosition = FormStartPosition.Manual; ShowInTaskbar = false; Text = string.Empty; ControlBox = false; MinimizeBox = false;
                // Owned, hidden and manually positioned, so the grid decides where the popup
                // appears and when it is shown.
                MaximizeBox = false; FormBorderStyle = FormBorderStyle.FixedSingle; BackColor = grid.BackColor; }            
            /// <summary>Úprava API Windows. WS_EX_TOOLWINDOW, WS_POPUP | WS_BORDER a případně stín.</summary>
            protected override CreateParams CreateParams { get {
                // ExStyle and Style are replaced wholesale, so none of the window styles that
                // base.CreateParams derived from the constructor's form settings survive; the drop
                // shadow class style is added only when the system reports support.
                CreateParams par = base.CreateParams; par.ExStyle = 0x80; par.Style = unchecked((int)0x80800000); 
                if (OSFeature.IsPresent(SystemParameter.DropShadow)) par.ClassStyle |= 0x20000; return par; } }
            /// <summary>Obsluha Windows API. Chytám pár zpráv.</summary>
            protected override void WndProc(ref Message m) { if (m.Msg == 0x86 /* WM_NCACTIVATE */ && !_activating && m.WParam != IntPtr.Zero) { 
                    // On activation the message is forwarded to the owner form, which keeps its
                    // caption drawn as active, and it is not passed to base; _activating stops the
                    // forwarded message from recursing, and without an owner the message is simply
                    // dropped.
                    Form fo = Owner; if (fo == null) return; _activating = true; WinApi.SendMessage(fo, 0x86, IntPtr.Zero + 1, IntPtr.Zero); _activating = false; return; }
                // A close request or deactivation (WM_ACTIVATE with wParam 0) while a control is
                // hosted closes the drop-down via grid.Drop(null); hiding prevents nested messages
                // raised during Drop from calling it again, and the message still reaches base
                // afterwards.
                if (!hiding && it != null) { if (m.Msg == 0x10 /* WM_CLOSE */ || (m.Msg == 6 /* WM_ACTIVATE */ && (int)m.WParam == 0)) { hiding = true; 
                    grid.Drop(null); hiding = false; } }
                base.WndProc(ref m); }
            /// <summary>Obsluha klávesnice. Zavři &amp; zruš editaci (Escape nebo Ctrl+Space nebo F4), jinak Return &amp; potvrď.
            /// Jinak zpracuje Base (Tab...).</summary>
            protected override bool ProcessDialogKey(Keys keyData) { switch (keyData) { case Keys.Escape: case Keys.F4:
                    case Keys.Space | Keys.Control: grid.AsyncMessage(Grid.MSG.CancelEdit); return true; case Keys.Return: // Return resp. Enter
                        // Returning true marks the key handled, so the form does no further dialog
                        // processing for it; other keys go to base.
                        grid.AsyncMessage(Grid.MSG.AcceptPopup); return true; } return base.ProcessDialogKey(keyData); }
            /// <summary>Přizpůsobí velikost hostitele hostovanému ovladači (pravý okraj zůstává na místě).</summary>
            protected virtual void OnItsResize(object sender, EventArgs e) { if (it == null || resizing) return; resizing = true; SuspendLayout();
                // The old width is kept so Left can be shifted by the growth: a width going from
                // 200 to 260 moves Left by 60, keeping the right edge still. The resizing flag
                // stops the ClientSize change from re-entering this handler.
                int w = Width; Size sz = it.Size; ClientSize = sz; Left -= Width - w; resizing = false; ResumeLayout(false); }
            /// <summary>Během rozvržení potlačí reakci na změnu velikosti hostovaného ovladače.</summary>
            protected override void OnLayout(LayoutEventArgs levent) { resizing = true; base.OnLayout(levent); resizing = false; }
        }
        /// <summary>Ovladač "Textový vstup" (private class EditBox) - uchovává příznaky pro úpravu a myš.</summary>
        protected class EditBox: TextBox {
            /// <summary>
            /// dirty is set by the first user text change; updating suppresses both the flag and
            /// the TextChanged event during programmatic updates, because it returns before
            /// base.OnTextChanged.
            /// </summary>
            Grid grid; public bool dirty; public bool updating; DateTime notime; public Grid Grid { get { return grid; } }
            public EditBox(Grid grid): base() { this.grid = grid; AutoSize = false; BorderStyle = BorderStyle.None; }
            protected override void OnTextChanged(EventArgs e) { if (updating) return; if(!dirty) dirty = true; base.OnTextChanged(e); }
            /// <summary>Zda se kliknutí myší předávají Gridu; po opětovném povolení se po dobu dvojkliku ještě ignorují.</summary>
            TriState mouse = TriState.Yes;
            /// <summary>
            /// Unspecified means re-enabled recently: clicks stay blocked until DoubleClickTime has
            /// passed since notime, then the state becomes Yes. With a 500 ms setting, a read after
            /// 300 ms gives false and one after 600 ms gives true.
            /// </summary>
            public bool Mouse { get { switch (mouse) { case TriState.No: return false; case TriState.Yes: return true; } if ((DateTime.UtcNow - notime).
                        TotalMilliseconds < SystemInformation.DoubleClickTime) return false; mouse = TriState.Yes; return true; } 
                    // Unspecified counts as enabled, so setting true does nothing unless the state
                    // is No; setting true from No starts the delay and stores the time.
                    set { if (value == (mouse != TriState.No)) return; if (!value) { mouse = TriState.No; return; }
                        if (mouse == TriState.No) { mouse = TriState.Unspecified; notime = DateTime.UtcNow; } } }
            /// <summary>Pokud je myš povolena a není nic vybráno, předá kliknutí Gridu (ClickAction).</summary>
            protected override void OnMouseClick(MouseEventArgs e) { if (Mouse && SelectionLength == 0) { var pt = grid.PointToClient(PointToScreen(e.Location));
                    grid.ClickAction(grid.TableMode ? new Point(grid.selected.index, grid.selected.Parent.index) : new Point(3, grid.selected.index), new MouseEventArgs(e.Button, 1, pt.X, pt.Y, e.Delta)); } base.OnMouseClick(e); }
            /// <summary>Pokud je myš povolena a není nic vybráno, předá dvojklik Gridu (ClickAction).</summary>
            protected override void OnMouseDoubleClick(MouseEventArgs e) { if (Mouse && SelectionLength == 0) { var pt = grid.PointToClient(PointToScreen(e.Location));
                    // Same forwarding as the single click, with the click count set to 2.
                    grid.ClickAction(grid.TableMode ? new Point(grid.selected.index, grid.selected.Parent.index) : new Point(3, grid.selected.index), new MouseEventArgs(e.Button, 2, pt.X, pt.Y, e.Delta)); } base.OnMouseDoubleClick(e); }
            /// <summary>Zpracování kláves: Ctrl+Space = rozbalit/sbalit, Tab / Shift+Tab = další / předchozí,
            /// a pokud lze editovat: Escape = zrušit editaci, Return = potvrdit, F4 = rozbalit seznam.</summary>
            protected override bool ProcessDialogKey(Keys keyData) { if ((keyData & ~Keys.Alt) == (Keys.Space | Keys.Control)) 
                        grid.AsyncMessage(Grid.MSG.ExpandCollapse); else        if (keyData == Keys.Tab) grid.AsyncMessage(Grid.MSG.SelectRightOrNext); else
                if (keyData == (Keys.Tab | Keys.Shift)) grid.AsyncMessage(Grid.MSG.SelectLeftOrPrev); else if (!ReadOnly) { if (keyData == Keys.Escape) grid.AsyncMessage(Grid.MSG.CancelEdit); else
                    if (keyData == Keys.Return) grid.AsyncMessage(Grid.MSG.AcceptAndSelect); else if (keyData == Keys.F4 || keyData == (Keys.Space | Keys.Control)) grid.AsyncMessage(Grid.MSG.Popup);
                    else return base.ProcessDialogKey(keyData); } else return base.ProcessDialogKey(keyData); return true; }
            /// <summary>Obsluha šipek u EditBox - posun výběru nahoru/dolů a v tabulkovém módu doleva/doprava.</summary>
            protected override void OnKeyDown(KeyEventArgs e) { if (!e.Handled) { var code = e.KeyData & Keys.KeyCode; var mods = e.KeyData & Keys.Modifiers; 
                    // Up and Down, plain or with Ctrl, move the selection and are marked handled
                    // so the TextBox ignores them. In table mode Left and Right jump to a
                    // neighbouring cell only with Ctrl or when the caret sits at the text edge;
                    // with text "abc" and the caret at 3, Right selects the next cell.
                    // base.OnKeyDown still runs in every case.
                    if (code == Keys.Down || code == Keys.Up) { if (mods == 0) { e.Handled = true; grid.AsyncMessage(code == Keys.Up ? Grid.MSG.SelectPrev : Grid.MSG.SelectNext); }
                        else if (mods == Keys.Control) { e.Handled = true; grid.AsyncMessage(code == Keys.Up ? Grid.MSG.SelectPrev : Grid.MSG.SelectNext); } }
                    else if (grid.TableMode) { if (code == Keys.Left && (mods == Keys.Control || SelectionStart == 0)) { e.Handled = true; grid.AsyncMessage(Grid.MSG.SelectLeft); }
                        else if (code == Keys.Right && (mods == Keys.Control || SelectionStart + SelectionLength == TextLength)) { e.Handled = true; grid.AsyncMessage(Grid.MSG.SelectRight); } } } base.OnKeyDown(e); }
        }
        /// <summary>Seznam hodnot pro rozbalovací výběr (private class ListBox).</summary>
        protected class ListBox: FireListBox {
            Grid grid; public Grid Grid { get { return grid; } }
            /// <summary>Přenese vybranou hodnotu do editoru, při final zavře seznam a potvrdí editaci.</summary>
            protected virtual void Select(bool final) { if (grid.DropDownControl != (Control)this) return; int index = SelectedIndex;
                if (index >= 0) { string text = Items[index].ToString(); grid.EditorText = text; } if (final) { grid.Drop(null); grid.AcceptEditor(true); } }
            /// <summary>Vyplnit seznam hodnot a nastavit výchozí.</summary>
            public virtual ListBox Fill(string[] vals, string val) { BeginUpdate(); Items.Clear(); int index = -1; for (int i = 0; i < vals.Length; i++) { 
                    // The first matching entry is selected: for {"a","b","b"} and "b" the index is
                    // 1, and no match gives -1. Setting SelectedIndex can raise
                    // OnSelectedIndexChanged, which writes the text into the editor when this list
                    // is already the active drop-down.
                    Items.Add(vals[i]); if ((index < 0) && vals[i] == val) index = i; } SelectedIndex = index; EndUpdate(); return this; }
            /// <summary>Preferovaná velikost - šířka není menší než navržená (pokud je navržená platná).</summary>
            public override Size GetPreferredSize(Size proposedSize) { var size = base.GetPreferredSize(proposedSize); 
                // Only a width between 0 and short.MaxValue counts as a real proposal: a base
                // width of 80 with a proposed 150 returns 150, while a proposed 0 or int.MaxValue
                // leaves 80.
                if (proposedSize.Width > 0 && proposedSize.Width < short.MaxValue && size.Width < proposedSize.Width) size.Width = proposedSize.Width; return size; }
            /// <summary>Vytvoří prvek bez rámečku.</summary>
            public ListBox(Grid grid): base() { this.grid = grid; BorderStyle = BorderStyle.None; IntegralHeight = false; }
            /// <summary>Úprava API Windows. Odstraní rámeček (WS_BORDER a WS_EX_CLIENTEDGE).</summary>
            protected override CreateParams CreateParams { get { CreateParams par = base.CreateParams; par.Style &= ~0x00800000; 
                    // Both border bits are cleared here because the hosting popup window already
                    // draws its own border.
                    par.ExStyle &= ~0x0200; return par; } }
            /// <summary>Při změně výběru přenese hodnotu do editoru.</summary>
            protected override void OnSelectedIndexChanged(EventArgs e) { Select(false); base.OnSelectedIndexChanged(e); }
            /// <summary>Po uvolnění myši přenese hodnotu a ukončí výběr.</summary>
            protected override void OnMouseUp(MouseEventArgs e) { Select(true); base.OnMouseUp(e); }
        }
        #endregion      

        #region Custom event argumeents extra classes
        /// <summary>Rozšíření proti EventArgs pro událost řádku (Row).</summary>
        public class RowArgs: EventArgs {
            /// <summary>
            /// The row is stored as given and is exposed only through a read-only property.
            /// </summary>
            Row row; public Row Row { get { return row; } }
            /// <summary>Inicializace argumentu události řádku (Row)</summary>
            public RowArgs(Row row) { this.row = row; }
        }
        /// <summary>Rozšíření proti Grid.RowArgs pro události click.</summary>
        public class ActionArgs: RowArgs {
            /// <summary>
            /// Button and click count are fixed at construction and have no setters.
            /// </summary>
            MouseButtons btn; int clk;
            /// <summary>Inicializace argumentu události click.</summary>
            public ActionArgs(Row row, MouseButtons button, int clicks): base(row) { btn = button; clk = clicks; }
            /// <summary>Vrací tlačítko.</summary>
            public MouseButtons Button { get { return btn; } }
            /// <summary>Vrací klikání.</summary>
            public int Clicks { get { return clk; } }
        }
        /// <summary>Slovník atributů podle typu a názvu vlastnosti.</summary> 
        public class AttributeOverrideDictionary<A>: Dictionary<Pair<Type,string>,A> where A: Attribute {
            /// <summary>Atribut pro typ a název vlastnosti.</summary>
            public new A this[Type type, string prop] { get { return base[new Pair<Type,string>(type,prop)]; } set { base[new Pair<Type,string>(type,prop)] = value; } }
            /// <summary>Zkusí získat atribut pro typ a název vlastnosti, pokud existuje.</summary>
            public bool TryGet(Type type, string prop, out A attr) { return TryGetValue(new Pair<Type,string>(type, prop), out attr); }
        }
        #endregion
    }
}
