/*
 * Edits a time-switch schedule that is stored as a byte array. ViewTimeSwitch reads the mode from
 * the byte at offset MODE and shows a matching grid of toggle buttons, one per time slot, whose
 * checked states mirror bits starting at offset DATA. SetDefinition and SetData choose the grid
 * subclass and keep the current one when its type already fits. A button click writes its bit
 * straight back into the shared array and sets the parent's Dirty flag. The file also holds two
 * converter helpers: movable, deletable list-item descriptors, and a converter that splits a
 * string property into Czech and English variants.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Solvario;
using static Solvario.Lang;
using static Solvario.Notifying;

namespace Level {
    public partial class D7 : WithDirtyFlag, IClearable, IListSource, IDescriptor
    {
        #region D7Converter
        public partial class D7Converter : FireConverter
        {
            #region Desc<T>
            public partial class Desc<T> : PropertyDescriptor, IDescriptor where T : Obj
            {
                /// <summary>
                /// Shared attribute array that marks a descriptor with GridAttribute.EXTRA.
                /// </summary>
                protected internal static readonly Attribute[] EXTRA = new Attribute[] { GridAttribute.EXTRA };

                public virtual string TextValue
                {
                    get { return item.TextValue; }
                    set { item.TextValue = value; }
                }

                public virtual bool CanDelete { get { return item.CanDelete; } }
                public virtual void Delete() { item.Delete(); }

                public virtual bool IsMovable { get { return true; } }
                /// <summary>
                /// Moving up needs a previous item and moving down needs a next one. At either end
                /// of the list, moving toward that end is refused.
                /// </summary>
                public virtual bool CanMove(bool up) { return up ? idx > 0 : idx < list.Count - 1; }
                /// <summary>
                /// Swaps places with the neighbour in the chosen direction. Callers should check
                /// CanMove first so the target index stays in range.
                /// </summary>
                public virtual void Move(bool up) { ListUtil.Move(list, idx, up ? idx - 1 : idx + 1); }

                public virtual object Parent { get { return item.Parent; } }

                public virtual bool CanAddSibling { get { return true; } }
                /// <summary>
                /// Inner items can be added only when the item itself exposes a list.
                /// </summary>
                public virtual bool CanAddInner { get { return item is IListSource; } }
            }
            #endregion
        }
        #endregion

        #region LocalizedStringConverter
        public class LocalizedStringConverter : StringConverter
        {
            public override bool GetPropertiesSupported(ITypeDescriptorContext context)
            {
                // Sub-properties are offered only when the grid supplies both the edited object
                // and the property being expanded.
                return context != null && context.Instance != null && context.PropertyDescriptor != null;
            }

            public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
            {
                if (context == null) return null;
                object obj = context.Instance;
                PropertyDescriptor d = context.PropertyDescriptor;
                if (obj == null || d == null) return null;
                string name = d.Name;
                // For a property named Title this yields CzechTitle and EnglishTitle, which are
                // looked up on the same instance.
                return new PropertyDescriptorCollection(new PropertyDescriptor[] { new Desc(obj, "Czech" + name), new Desc(obj, "English" + name) });
            }

            #region Desc
            public class Desc : PropertyDescriptor
            {
                /// <summary>
                /// The instance's type must declare a property with the given name. Otherwise info
                /// is null and every later read or write throws.
                /// </summary>
                public Desc(object obj, string name) : base(name, null) { this.obj = obj; info = obj.GetType().GetProperty(name); }

                object obj;
                PropertyInfo info;

                /// <summary>
                /// The component argument is ignored. Reads and writes always target the object
                /// captured in the constructor.
                /// </summary>
                public override object GetValue(object component) { return info.GetValue(obj, TYPE.EmptyObjectArray); }
                public override void SetValue(object component, object value) { info.SetValue(obj, value, TYPE.EmptyObjectArray); }
                /// <summary>
                /// Resetting stores an empty string, and ShouldSerializeValue below treats empty or
                /// null as the default.
                /// </summary>
                public override void ResetValue(object component) { info.SetValue(obj, "", TYPE.EmptyObjectArray); }

                public override string DisplayName { get { return info.GetDisplayName(); } }
                public override bool IsReadOnly { get { return false; } }
                public override bool CanResetValue(object component) { return true; }
                public override Type ComponentType { get { return typeof(string); } }
                public override Type PropertyType { get { return typeof(string); } }
                public override bool ShouldSerializeValue(object component) { return !((info.GetValue(obj, TYPE.EmptyObjectArray) as string).IsEmptyOrNull()); }
            }
            #endregion
        }
        #endregion

        public partial class ViewTimeSwitch : ViewWithData<TimeSwitch>
        {
            /// <summary>
            /// Byte offsets into the schedule array: the mode sits at index MODE, and the switch
            /// bits start at index DATA.
            /// </summary>
            const int TREF = 0, MODE = 1, DATA = 8;

            /// <summary>
            /// Grid currently shown at control index 0. It starts as a placeholder until data
            /// arrives.
            /// </summary>
            SwitchesBase main = new NoSwitches();
            TimeSwitch.MODE mode = TimeSwitch.MODE.Any;

            internal ViewTimeSwitch(D7 cfg, TimeSwitch tsw)
            {
                // main is added first, so it sits at control index 0, which SetData replaces when
                // the mode changes.
                UI.AddControls(this, main, btnSave, btnLoad);
                SetDefinition(cfg, tsw);
            }

            public override void SetDefinition(D7 cfg, TimeSwitch def)
            {
                this.cfg = cfg;
                this.def = def;
                // Takes the mode from the definition, then re-applies the current data. If that
                // data is present, its own mode byte wins.
                mode = def != null ? def.Mode : TimeSwitch.MODE.Any;
                SetData(data);
            }

            protected override void SetData(byte[] data)
            {
                // The mode byte is read as a signed byte before being cast to the enum. Null data
                // keeps the mode from the definition.
                if ((this.data = data) != null) mode = (TimeSwitch.MODE) (sbyte) data[MODE];
                switch (mode)
                {
                    // An unknown mode falls back to the placeholder grid.
                    default:
                    // Each case replaces the grid only when its type differs, so a refresh in the
                    // same mode keeps the existing buttons and only updates their states.
                    case TimeSwitch.MODE.Any:       if (!(main is NoSwitches))      Controls.ReplaceAt(0, main = new NoSwitches()); break;
                    case TimeSwitch.MODE.Hour:      if (!(main is HourSwitches))    Controls.ReplaceAt(0, main = new HourSwitches()); break;
                    case TimeSwitch.MODE.Half:      if (!(main is HalfSwitches))    Controls.ReplaceAt(0, main = new HalfSwitches()); break;
                    case TimeSwitch.MODE.Fifteen:   if (!(main is FifteenSwitches)) Controls.ReplaceAt(0, main = new FifteenSwitches()); break;
                    case TimeSwitch.MODE.Ten:       if (!(main is TenSwitches))     Controls.ReplaceAt(0, main = new TenSwitches()); break;
                    case TimeSwitch.MODE.Week:      if (!(main is WeekSwitches))    Controls.ReplaceAt(0, main = new WeekSwitches()); break;
                    case TimeSwitch.MODE.DayOfWeek: if (!(main is DayOfWeekSwitches)) Controls.ReplaceAt(0, main = new DayOfWeekSwitches()); break;
                    case TimeSwitch.MODE.DayOfMonth:if (!(main is DayOfMonthSwitches)) Controls.ReplaceAt(0, main = new DayOfMonthSwitches()); break;
                    case TimeSwitch.MODE.Date:      if (!(main is DateSwitches))    Controls.ReplaceAt(0, main = new DateSwitches()); break;
                    case TimeSwitch.MODE.Month:     if (!(main is MonthSwitches))   Controls.ReplaceAt(0, main = new MonthSwitches()); break;
                }
                // Passing data to the grid after the switch means a newly created grid also shows
                // the current bits.
                main.Data = data;
                // Resizes to fit, since grids of different modes need very different heights.
                Height = GetPreferredSize(Size).Height;
            }

            public override Size GetPreferredSize(Size proposedSize)
            {
                // Adds one line (LN) for the Save and Load row under the grid.
                return new Size(proposedSize.Width, Styles.LN + main.GetPreferredSize(proposedSize).Height);
            }

            protected override void OnLayout(LayoutEventArgs levent)
            {
                var sty = Styles;
                int pad = sty.PAD, h = sty.BH;
                // The grid takes everything above a bottom strip of one padding plus one button
                // height.
                int H = Height - pad - h, W = Width;

                // Splits the width in half with a padding gap. For example, W = 400 and pad = 11
                // give w = 205, so Save spans 0 to 194 and Load spans 205 to 400.
                int w = (W + pad) >> 1;

                main.SetBounds(0, 0, W, H);
                H += pad;
                btnSave.SetBounds(0, H, w - pad, h);
                btnLoad.SetBounds(w, H, W - w, h);
            }

            #region SwitchesBase
            protected abstract class SwitchesBase : ViewCtrl
            {
                protected byte[] data;

                protected abstract void SetData(byte[] data);

                /// <summary>
                /// Setting Data stores the array first and then refreshes the controls from it. The
                /// array is kept by reference, not copied.
                /// </summary>
                public byte[] Data
                {
                    get { return data; }
                    set { SetData(data = value); }
                }
                /// <summary>
                /// The cast requires the grid to be hosted directly in a ViewTimeSwitch; any other
                /// parent throws.
                /// </summary>
                new public ViewTimeSwitch Parent
                {
                    get { return (ViewTimeSwitch) base.Parent; }
                    set { base.Parent = value; }
                }
            }
            #endregion

            #region NoSwitches
            /// <summary>
            /// Placeholder shown when there is no mode or data. It ignores any data it is given.
            /// </summary>
            protected class NoSwitches : SwitchesBase
            {
                protected ViewLabelBase label = new ViewLabelBase { Text = "Waiting for data", Dock = DockStyle.Fill };

                public NoSwitches() { Controls.Add(label); }
                protected override void SetData(byte[] data) { }
                public override Size GetPreferredSize(Size proposedSize) { return label.GetPreferredSize(proposedSize); }
            }
            #endregion

            #region ButtonSwitchesBase
            protected abstract class ButtonSwitchesBase : SwitchesBase
            {
                protected ViewButtonBase[] buttons;

                protected override void SetData(byte[] data)
                {
                    // Switch j lives in byte DATA + j / 8 at bit j % 8, counting from the least
                    // significant bit. For example, j = 10 reads byte 9 with mask 4. Null data
                    // clears every button.
                    for (int j = 0; j < buttons.Length; j++) buttons[j].Checked = data != null && (data[DATA + (j >> 3)] & (1 << (j & 7))) != 0;
                }

                public override Size GetPreferredSize(Size proposedSize)
                {
                    var sty = Styles;
                    // Each cell needs padding plus button height, plus widthFactor button heights
                    // of width. The last value is a column count despite its name. With BH = 26,
                    // PAD = 11 and factor 2, a cell is 89 wide, so width 400 fits 411 / 89 = 4
                    // columns.
                    int h = sty.BH, pad = sty.PAD, ch = pad + h, w = ch + widthFactor * h, rows = (proposedSize.Width + pad) / w;
                    // The row count is rounded up, or there is one row per button when only one
                    // column fits. Continuing the example, 24 buttons in 4 columns make 6 rows, so
                    // the height is 6 * 37 - 11 = 211.
                    if (rows <= 1) h = buttons.Length; else h = (buttons.Length + rows - 1) / rows;
                    h = h * ch - pad;
                    return new Size(proposedSize.Width, h);
                }

                protected override void OnLayout(LayoutEventArgs levent)
                {
                    var sty = Styles;
                    int h = sty.BH, pad = sty.PAD, ch = pad + h, w = Width + pad, cols = w / (ch + widthFactor * h);
                    int x = 0, y = 0; 

                    // When a single column fits, every button is stacked at full width.
                    if (cols <= 1)
                    {
                        w -= pad;
                        for (int i = 0; i < buttons.Length; ++i) { buttons[i].SetBounds(0, y, w, h); y += ch; }
                        return;
                    }

                    for (int i = 0; i < buttons.Length; i += cols)
                    {
                        for (int j = 0; j < cols && i + j < buttons.Length; ++j)
                        {
                            // Each button takes an even share of the width still left, so rounding
                            // spreads out and the row ends exactly at the right edge. For example,
                            // with w = 411 and 4 columns the shares are 102, 103, 103 and 103.
                            var nx = (w - x) / (cols - j);
                            buttons[i + j].SetBounds(x, y, nx - pad, h);
                            x += nx;
                        }
                        y += ch; x = 0;
                    }
                }

                protected void SwitchClick(object sender, EventArgs e)
                {
                    // Clicks do nothing until data is present.
                    if (data == null) return;
                    var ctrl = (ViewButtonBase) sender;
                    // The button's Tag holds its bit index in the schedule.
                    int j = (int) ctrl.Tag;
                    // Writes into the array held by the grid, which is the same array the parent
                    // passed in, so the edit lands in the parent's data.
                    if (ctrl.Checked) data[DATA + (j >> 3)] |= (byte) (1 << (j & 7));
                    else data[DATA + (j >> 3)] &= (byte) ~(1 << (j & 7));
                    Parent.Dirty = true;
                }

                /// <summary>
                /// Cell width in button heights beyond the square part. Grids with short labels set
                /// it to 1.
                /// </summary>
                protected int widthFactor = 2;
            }
            #endregion

            #region HourSwitches
            protected class HourSwitches : ButtonSwitchesBase
            {
                public HourSwitches()
                {
                    widthFactor = 1;
                    // Layout is suspended while the buttons are added, and ResumeLayout(false)
                    // defers the layout pass until it is next needed.
                    SuspendLayout();
                    buttons = new ViewButtonBase[24];
                    for (int i = 0; i < 24; ++i)
                    {
                        // One button per hour, labelled 0h to 23h, with bit i for hour i.
                        Controls.Add(buttons[i] = new ViewButtonBase { Text = STR.Invariant("{0}h", i), Tag = i, Checking = true });
                        buttons[i].Click += SwitchClick;
                    }
                    ResumeLayout(false);
                }
            }
            #endregion

            #region HalfSwitches
            protected class HalfSwitches : ButtonSwitchesBase
            {
                public HalfSwitches()
                {
                    SuspendLayout();
                    buttons = new ViewButtonBase[48];
                    for (int i = 0; i < buttons.Length; ++i)
                    {
                        // Two slots per hour. For example, i = 5 is labelled 2h30.
                        Controls.Add(buttons[i] = new ViewButtonBase { Text = STR.Invariant("{0}h{1:D2}", i >> 1, (i & 1) * 30), Tag = i, Checking = true });
                        buttons[i].Click += SwitchClick;
                    }
                    ResumeLayout(false);
                }
            }
            #endregion

            #region FifteenSwitches
            protected class FifteenSwitches : ButtonSwitchesBase
            {
                public FifteenSwitches()
                {
                    SuspendLayout();
                    buttons = new ViewButtonBase[96];
                    for (int i = 0; i < buttons.Length; ++i)
                    {
                        // Four slots per hour. For example, i = 7 is labelled 1h45.
                        Controls.Add(buttons[i] = new ViewButtonBase { Text = STR.Invariant("{0}h{1:D2}", i >> 2, (i & 3) * 15), Tag = i, Checking = true });
                        buttons[i].Click += SwitchClick;
                    }
                    ResumeLayout(false);
                }
            }
            #endregion

            #region TenSwitches
            protected class TenSwitches : ButtonSwitchesBase
            {
                public TenSwitches()
                {
                    SuspendLayout();
                    buttons = new ViewButtonBase[144];
                    for (int i = 0; i < buttons.Length; ++i)
                    {
                        // Six slots per hour. For example, i = 13 is labelled 2h10.
                        Controls.Add(buttons[i] = new ViewButtonBase { Text = STR.Invariant("{0}h{1:D2}", i / 6, i % 6 * 10), Tag = i, Checking = true });
                        buttons[i].Click += SwitchClick;
                    }
                    ResumeLayout(false);
                }
            }
            #endregion

            #region WeekSwitches
            protected class WeekSwitches : ButtonSwitchesBase
            {
                public WeekSwitches()
                {
                    SuspendLayout();
                    buttons = new ViewButtonBase[7 * 24];
                    // The day index d maps to DayOfWeek (d + 1) % 7, so the grid starts on Monday
                    // and ends on Sunday.
                    for (int d = 0; d < 7; d++) for (int i = 0; i < 24; ++i)
                    {
                        // Hour i of day d uses bit d * 24 + i. For example, Tuesday 5h is bit 29,
                        // which is byte DATA + 3 with mask 32.
                        Controls.Add(buttons[d * 24 + i] = new ViewButtonBase { Text = STR.Invariant("{0}: {1}h", Info.DateTimeFormat.GetShortestDayName((DayOfWeek) ((d + 1) % 7)), i), Tag = d * 24 + i, Checking = true });
                        buttons[d * 24 + i].Click += SwitchClick;
                    }
                    ResumeLayout(false);
                }
            }
            #endregion

            #region DayOfWeekSwitches
            protected class DayOfWeekSwitches : ButtonSwitchesBase
            {
                public DayOfWeekSwitches()
                {
                    widthFactor = 1;
                    SuspendLayout();
                    buttons = new ViewButtonBase[7];
                    for (int i = 0; i < 7; ++i)
                    {
                        // Same Monday-first order as the week grid, with bit i for day index i.
                        Controls.Add(buttons[i] = new ViewButtonBase { Text = STR.Invariant("{0}", Info.DateTimeFormat.GetShortestDayName((DayOfWeek) ((i + 1) % 7))), Tag = i, Checking = true });
                        buttons[i].Click += SwitchClick;
                    }
                    ResumeLayout(false);
                }
            }
            #endregion

            #region DayOfMonthSwitches
            protected class DayOfMonthSwitches : ButtonSwitchesBase
            {
                public DayOfMonthSwitches()
                {
                    widthFactor = 1;
                    SuspendLayout();
                    buttons = new ViewButtonBase[31];
                    for (int i = 1; i < MaxNameLength; ++i)
                    {
                        // Day i is stored in bit i rather than i - 1, so bit 0 of the first data
                        // byte is never touched by this grid.
                        Controls.Add(buttons[i - 1] = new ViewButtonBase { Text = STR.Invariant("{0}.", i), Tag = i, Checking = true });
                        buttons[i - 1].Click += SwitchClick;
                    }
                    ResumeLayout(false);
                }

                /// <summary>
                /// Overrides the base mapping because button i - 1 reads bit i.
                /// </summary>
                protected override void SetData(byte[] data)
                {
                    for (int i = 1; i < MaxNameLength; ++i) buttons[i - 1].Checked = data != null && (data[DATA + (i >> 3)] & (1 << (i & 7))) != 0;
                }
            }
            #endregion

            #region MonthSwitches
            protected class MonthSwitches : ButtonSwitchesBase
            {
                public MonthSwitches()
                {
                    SuspendLayout();
                    buttons = new ViewButtonBase[12];
                    for (int i = 1; i <= 12; ++i)
                    {
                        // Month i (1 to 12) is shown by name from Info.DateTimeFormat and stored
                        // in bit i - 1.
                        Controls.Add(buttons[i - 1] = new ViewButtonBase { Text = Info.DateTimeFormat.GetMonthName(i), Tag = i - 1, Checking = true });
                        buttons[i - 1].Click += SwitchClick;
                    }
                    ResumeLayout(false);
                }
            }
            #endregion

            #region DateSwitches
            protected partial class DateSwitches : ButtonSwitchesBase
            {
                ViewButtonBase lbtn, rbtn;
                App.EditBox mbox;

                int month;
            }
            #endregion
        }
    }
}
