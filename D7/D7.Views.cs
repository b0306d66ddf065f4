/*
 * Builds the WinForms views that render a D7 definition tree and the converters its property
 * editors use. View<T>.SetDefinition creates one child control per definition row through
 * ControlForDefinition and shows or hides each from its Condition string against the mobile flag.
 * OnLayout and GetPreferredSize then place or measure the visible rows, stacked or in a column
 * grid read from the Layout string. PageView adds its own styles, font sizing from window size,
 * orientation switching and drag scrolling. BarView lays visible rows side by side in one strip,
 * and DateSwitches edits per-day bits of a TimeSwitch byte array one month at a time.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml;

using Solvario;
using static Solvario.Lang;

using DC = System.ComponentModel.DefaultValueAttribute;
using DN = System.ComponentModel.NotifyParentPropertyAttribute;
using DCg = System.ComponentModel.CategoryAttribute;
using DDi = System.ComponentModel.DesignerAttribute;
using DDs = System.ComponentModel.DescriptionAttribute;
using DRO = System.ComponentModel.ReadOnlyAttribute;
using BRW = System.ComponentModel.BrowsableAttribute;
using IMA = System.ComponentModel.ImmutableObjectAttribute;
using XBA = System.Xml.Serialization.XmlArrayAttribute;
using XIT = System.Xml.Serialization.XmlArrayItemAttribute;
using XNo = System.Xml.Serialization.XmlIgnoreAttribute;

using WBa = Level.D7.ViewButtonBase;

namespace Level
{
	public partial class D7 : Solvario.Notifying.WithDirtyFlag, IClearable, IListSource, IDescriptor
	{
		#region View for time switch

		public partial class ViewTimeSwitch : ViewWithData<TimeSwitch>
		{
			protected partial class DateSwitches : ButtonSwitchesBase
			{
				/// <summary>
				/// Builds a header row of previous-month, month-name and next-month controls, then
				/// one checkable day button per slot, each tagged with its 1-based day number so
				/// SwitchClick can find its bit.
				/// </summary>
				public DateSwitches()
				{
					// Layout stays suspended while the controls are added so the grid is computed
					// once at ResumeLayout.
					SuspendLayout();
					Controls.Add(lbtn = new ViewButtonBase() { Text = "<" });
					Controls.Add(mbox = new D7.App.EditBox() { Text = Info.DateTimeFormat.GetMonthName(1), TextAlign = HorizontalAlignment.Center, ReadOnly = true });
					Controls.Add(rbtn = new ViewButtonBase() { Text = ">" });
					buttons = new ViewButtonBase[31];
					for (int i = 1; i < MaxNameLength; i++)
					{
						ViewButtonBase btn = new ViewButtonBase();
						btn.Text = STR.Invariant("{0}.", i);
						btn.Tag = i;
						btn.Checking = true;
						Controls.Add(buttons[i - 1] = btn);
						btn.Click += SwitchClick;
					}
					ResumeLayout(false);
					lbtn.Click += MonthClick;
					rbtn.Click += MonthClick;
				}

				/// <summary>
				/// Each day button mirrors one bit of the data array, counted from byte 8, with bit
				/// index day + month * MaxNameLength; a null array clears every button.
				/// </summary>
				protected override void SetData(byte[] data)
				{
					int i;

					for (i = 0; i < buttons.Length; i++)
					{
						// The byte is idx >> 3 past offset 8 and the bit inside it is idx & 7, the
						// same addressing SwitchClick writes with.
						int idx = i + 1 + month * MaxNameLength;
						buttons[i].Checked = data != null 
							&& (data[8 + (idx >> 3)] & (1 << (idx & 7))) != 0;
					}

					// A leap year is used so February reports 29 days and day 29 stays selectable.
					int dics = Info.Calendar.GetDaysInMonth(2004, month + 1);

					// Only the last three buttons depend on month length, e.g. for April (30 days)
					// indexes 28 and 29 are enabled and index 30 is disabled.
					for (i = 28; i < 31; i++)
					{
						buttons[i].Enabled = (i < dics);
					}
				}

				/// <summary>
				/// Height is one header row plus ceil(buttons / per-row) button rows, each height2
				/// tall with no trailing pad; e.g. BH 20, PAD 4, 31 buttons at 7 per row gives 5
				/// rows and (1 + 5) * 24 - 4 = 140.
				/// </summary>
				public override Size GetPreferredSize(Size proposedSize)
				{
					D7.Styles st = Styles;
					int height = st.BH;
					int pad = st.PAD;
					int height2 = pad + height;
					int width = height2 + widthFactor * height;
					int on_row = (proposedSize.Width + pad) / width;
					// A width fitting one cell or less stacks every button on its own row.
					height = on_row <= 1 ? buttons.Length : (buttons.Length + on_row - 1) / on_row;
					height = (1 + height) * height2 - pad;
					return new Size(proposedSize.Width, height);
				}

				protected override void OnLayout(LayoutEventArgs levent)
				{
					D7.Styles st = Styles;
					int height = st.BH;
					int pad = st.PAD;
					int height2 = pad + height;
					int width = Width + pad;
					int on_row = width / (height2 + widthFactor * height);
					int left = 0;
					int top = height2;
					// The arrow buttons are square at button height but never wider than a quarter
					// of the control.
					int lw = Math.Min(height, Width >> 2);

					lbtn.SetBounds(0, 0, lw, height);
					mbox.SetBounds(lw + pad, 0, width - lw - lw - 3 * pad, height);
					rbtn.SetBounds(Width - lw, 0, lw, height);

					int i;

					if (on_row <= 1)
					{
						for (i = 0; i < buttons.Length; i++)
						{
							buttons[i].SetBounds(0, top, width - pad, height);
							top += height2;
						}
						return;
					}

					// Each cell takes the remaining row width divided by the remaining cells, so
					// rounding leftovers spread across the row instead of piling up on the last
					// button.
					for (i = 0; i < buttons.Length;)
					{
						for (int j = 0; j < on_row && i + j < buttons.Length; j++)
						{
							int bw = (width - left) / (on_row - j);
							buttons[i + j].SetBounds(left, top, bw - pad, height);
							left += bw;
						}
						i += on_row;
						top += height2;
						left = 0;
					}
				}

				/// <summary>
				/// Writes the clicked button's new checked state into the current month's bit and
				/// marks the parent dirty; nothing is written while no data is attached.
				/// </summary>
				protected void SwitchClick(object sender, EventArgs e)
				{
					if (data == null)
						return;

					ViewButtonBase btn = (ViewButtonBase)sender;
					// The tag is already 1-based, matching the i + 1 used in SetData.
					int idx = (int) btn.Tag + MaxNameLength * month;
					
					if (btn.Checked)
						data[8 + (idx >> 3)] |= (byte) (1 << (idx & 7));
					else
						data[8 + (idx >> 3)] &= (byte) ~(1 << (idx & 7));

					Parent.Dirty = true;
				}

				/// <summary>
				/// Steps the month backward or forward with wraparound between 0 and 11, then
				/// reloads the buttons from the same data for the new month.
				/// </summary>
				void MonthClick(object sender, EventArgs e)
				{
					if (sender == lbtn)
					{
						if (month == 0)
							month = 11;
						else
							month = month - 1;
					}
					else
					{
						if ((month = (month + 1)) == 12)
							month = 0;
					}

					mbox.Text = Info.DateTimeFormat.GetMonthName(month + 1);
					SetData(data);
				}
			}
		}
		#endregion

		#region View definition

		/// <summary>
		/// Generic container view: one child control per definition row kept in rows, in definition
		/// order, which drives enumeration, visibility and layout.
		/// </summary>
		public class View<T> : ViewCtrl<T>, IView where T : Container
		{
			protected Control[] rows;

			/// <summary>
			/// Chooses the view control for a definition object; anything that is not a row becomes
			/// a nested View. Alter is tested before the general ButtonBase case so it gets its own
			/// view.
			/// </summary>
			protected virtual Control ControlForDefinition(Obj obj)
			{
				RowBase r = obj as RowBase;

				if (r == null)
					return new View(cfg, obj as Container);
				if (r is ButtonBase)
				{
					if (r is Alter)
						return new ViewAlter(cfg, (Alter)obj);
					return new ViewButton(cfg, (ButtonBase)r);
				}
				if (r is Switch)
					return new ViewSwitch(cfg, (Switch)r);
				if (r is Editor)
					return new ViewEditBox(cfg, (Editor)r);
				if (r is AnalogSched)
					return new ViewAnalogSched(cfg, (AnalogSched)r);
				if (r is TimeSwitch)
					return new ViewTimeSwitch(cfg, (TimeSwitch)r);

				return new ViewLabel(cfg, r as Row);
			}

			/// <summary>
			/// Empty or unrecognised conditions always show the control; wide/landscape show only
			/// outside mobile mode, thin/portrait/mobile only inside it.
			/// </summary>
			protected virtual bool CheckCondition(string cond)
			{
				if ( STR.IsEmptyOrNull(cond) )
					return true;
				if (cond == "wide" || cond == "landscape")
					return !GetParentMobile();
				if (cond == "thin" || cond == "portrait" || cond == "mobile")
					return GetParentMobile();
				return true;
			}

			protected bool CheckCondition(IView view)
			{
				return CheckCondition(view?.Definition?.Condition);
			}

			protected bool CheckCondition(Control ctl)
			{
				return CheckCondition((ctl as IView)?.Definition?.Condition);
			}

			protected virtual Control ApplyCondition(Control ctl, string cond)
			{
				ctl.Visible = CheckCondition(cond);
				return ctl;
			}

			/// <summary>
			/// Visibility is re-evaluated only when all styles, the mobile flag or the parent
			/// changed, since those are the inputs CheckCondition depends on.
			/// </summary>
			public override void OnStylesChanged(string what)
			{
				if (rows != null 
				 && (STR.IsEmptyOrNull(what) || what == "Mobile" || what == "Parent"))
				{
					foreach (IView icv in this)
					{
						Obj def = icv.Definition;
						if (def != null)
							ApplyCondition((Control)icv, def.Condition);
					}
				}
				base.OnStylesChanged(what);
			}

			/// <summary>
			/// Yields only the children that implement IView, in row order; nothing is yielded
			/// before a definition is set.
			/// </summary>
			public override IEnumerator<IView> GetEnumerator()
			{
				if (rows != null)
				{
					foreach (Control con in rows)
					{
						if (con is IView icv)
							yield return icv;
					}
				}
			}

			protected virtual void AddViewCtrl(Control ctl, Obj obj, int idx)
			{
				Controls.Add(ApplyCondition(ctl, obj.Condition));
			}

			protected virtual void Clear()
			{
				if (rows != null)
				{
					foreach (Control con in rows)
					{
						Controls.Remove(con);
					}
				}
			}

			/// <summary>
			/// Replaces all row controls: old ones are removed from Controls, then a control is
			/// created, tagged with its definition object and added for each row, all under one
			/// suspended layout.
			/// </summary>
			public override void SetDefinition(D7 cfg, T value)
			{
				SuspendLayout();
				Clear();
				this.cfg = cfg;
				def = value;
				rows = null;
				if (def != null)
				{
					rows = new Control[def.Rows.Count];
					for (int i = 0; i < rows.Length; i++)
					{
						Obj obj = def.Rows[i];
						Control ctl = ControlForDefinition(obj);
						ctl.Tag = obj;
						AddViewCtrl(rows[i] = ctl, obj, i);
					}
				}
				ResumeLayout();
			}

			protected virtual Rectangle GetLayoutRect()
			{
				Rectangle r = ClientRectangle;
				Padding p = Padding;
				r.X += p.Left;
				r.Y += p.Top;
				r.Width -= p.Horizontal;
				r.Height -= p.Vertical;
				return r;
			}

			/// <summary>
			/// Layout has the form spec;args, where a '/' gives mobile/desktop alternatives. A
			/// slash after ';' splits the whole string: "2;a/b" becomes "2;a" on mobile and "2;b"
			/// otherwise. A slash before ';' splits only the spec: "1/3;x" gives spec "1" on mobile
			/// or "3" otherwise, with args "x". Without ';' the args are empty.
			/// </summary>
			protected virtual string GetLayoutSpec(out string args)
			{
				string spc = def.Layout.Trim();
				int aidx = spc.IndexOf(';');
				int sslash = spc.IndexOf('/');
				bool mob = Mobile;
				if (sslash >= 0 && sslash > aidx)
					spc = (mob ? spc.Substring(0, sslash) : spc.Substring(0, aidx + 1) + spc.Substring(sslash + 1)).Trim();
				if (aidx < 0)
				{
					args = "";
				}
				else
				{
					args = spc.Substring(aidx + 1).Trim();
					spc = spc.Substring(0, aidx).Trim();
				}
				if (sslash >= 0 && sslash < aidx)
					spc = (mob ? spc.Substring(0, sslash) : spc.Substring(sslash + 1)).Trim();
				return spc;
			}

			/// <summary>
			/// An all-digit spec greater than 1 gives a column count; otherwise rows are stacked
			/// vertically at their preferred heights with PAD between them.
			/// </summary>
			protected override void OnLayout(LayoutEventArgs levent)
			{
				if (rows == null)
					return;
				string args;
				string spc = GetLayoutSpec(out args);
				Rectangle r = GetLayoutRect();
				D7.Styles st = Styles;
				
				// A zero or negative client area collapses every row to zero size at the layout
				// origin.
				if (r.Width <= 0 || r.Height <= 0)
				{
					foreach (Control row in rows)
					{
						row.SetBounds(r.X, r.Y, 0, 0);
					}
					return;
				}
				
				int i;
				int colum = 0;

				if (spc.Length > 0 && STR.IsAllDigit(spc))
					int.TryParse(spc, out colum);
				
				if (colum <= 1)
				{
					int y = r.Y;
					int pad = st.PAD;

					for (i = 0; i < rows.Length; i++)
					{
						Control th = rows[i];
						if (!CheckCondition(th))
							continue;
						int h = th.GetPreferredSize(new Size(r.Width, int.MaxValue)).Height;

						th.SetBounds(r.X, y, r.Width, h);
						y += h + pad;
					}
					return;
				}

				// Grid layout runs two passes per grid row: the first measures the tallest visible
				// control among the ones filling colum slots, the second places those same
				// controls with that shared height.
				int j;
				int y0 = r.Y;
				int h0 = 0;
				int pad0 = st.PAD;
				// right includes one extra pad so that subtracting pad from each cell leaves gaps
				// only between cells; e.g. width 300, PAD 4, 3 columns gives cell widths 101, 101,
				// 102 and bounds of 97, 97, 98.
				int right = r.X + r.Width + pad0;
				
				for (i = 0; i < rows.Length;)
				{
					int k = i;
					int x1 = r.X;
					
					for (j = 0; j < colum && k < rows.Length;)
					{
						Control th = rows[k++];
						IView rv = th as IView;
						
						// Hidden rows are skipped without using a column slot; the placing pass
						// skips the same rows, so both passes see the same set.
						if (!CheckCondition(rv))
							continue;

						// ColumnSpan is capped at the columns left in the current grid row, and a
						// missing view counts as a single column.
						int span = Math.Min(colum - j, rv?.ColumnSpan ?? 0);

						if (span <= 1)
						{
							int w = (right - x1) / (colum - j);
							h0 = Math.Max(h0, th.GetPreferredSize(new Size(Math.Max(0, w - pad0), int.MaxValue)).Height);
							x1 += w;
							j++;
						}
						else
						{
							int w = (right - x1) * span / (colum - j);
							h0 = Math.Max(h0, th.GetPreferredSize(new Size(Math.Max(0, w - pad0), int.MaxValue)).Height);
							x1 += w;
							j += span;
						}
					}

					int j2 = 0;
					int x0 = r.X;

					for (; j2 < colum && i < rows.Length; i++)
					{
						Control th = rows[i];
						IView rv = th as IView;
						
						if (!CheckCondition(rv))
							continue;

						int span = Math.Min(colum - j2, rv?.ColumnSpan ?? 0);

						if (span <= 1)
						{
							int w = (right - x0) / (colum - j2);
							th.SetBounds(x0, y0, Math.Max(0, w - pad0), h0);
							x0 += w;
							j2++;
						}
						else
						{
							int w = (right - x0) * span / (colum - j2);
							th.SetBounds(x0, y0, Math.Max(0, w - pad0), h0);
							x0 += w;
							j2 += span;
						}
					}
					y0 = y0 + h0 + pad0;
					h0 = 0;
				}
			}

			/// <summary>
			/// Measures with the same stacked or grid rules as OnLayout; a non-positive or huge
			/// proposed width is replaced by 80 average character widths plus padding.
			/// </summary>
			public override Size GetPreferredSize(Size proposedSize)
			{
				if (proposedSize.Width <= 0 || proposedSize.Width >= short.MaxValue)
					proposedSize = new Size(80 * Styles.AW + Padding.Horizontal, proposedSize.Height);
				if (rows == null)
					return proposedSize;

				string args;
				string spc = GetLayoutSpec(out args);
				D7.Styles st = Styles;
				int height = 0;
				int colum = 0;
				int width = proposedSize.Width - Padding.Horizontal;

				if (spc.Length > 0 && STR.IsAllDigit(spc))
					int.TryParse(spc, out colum);

				if (colum <= 1)
				{
					int j;
					int hs = 0;
					int pad = st.PAD;

					for (j = 0; j < rows.Length; j++)
					{
						if (!CheckCondition(rows[j]))
							continue;
						int h = rows[j].GetPreferredSize(new Size(width, int.MaxValue)).Height;
						// height keeps the bottom of the last visible row, so no trailing pad is
						// counted.
						height = hs + h;
						hs = hs + h + pad;
					}
				}
				else
				{
					int j;
					int k;
					int hs = 0;
					int hi = 0;
					int pad0 = st.PAD;
					int width0 = width + pad0;
	
					for (j = 0; j < rows.Length;)
					{
						bool a = false;
						int x1 = 0;

						for (k = 0; k < colum && j < rows.Length;)
						{
							Control th = rows[j++];
							IView rv = th as IView;
							
							if (!CheckCondition(rv))
								continue;

							a = true;
							int span = Math.Min(colum - k, rv?.ColumnSpan ?? 0);

							if (span <= 1)
							{
								int w = (width0 - x1) / (colum - k);
								hi = Math.Max(hi, th.GetPreferredSize(new Size(Math.Max(0, w - pad0), int.MaxValue)).Height);
								x1 += w;
								k++;
							}
							else
							{
								int w = (width0 - x1) * span / (colum - k);
								hi = Math.Max(hi, th.GetPreferredSize(new Size(Math.Max(0, w - pad0), int.MaxValue)).Height);
								x1 += w;
								k += span;
							}
						}
						// A grid row with no visible control leaves height unchanged.
						if (a)
							height = hs + hi;
						hs = hs + hi + pad0;
						hi = 0;
					}
				}
				return new Size(proposedSize.Width, height + Padding.Vertical);
			}
		}

		public class View : View<Container>
		{
			public View()
			{
			}
			
			public View(D7 cfg, Container def)
			{
				SetDefinition(cfg, def);
			}
		}

		/// <summary>
		/// Top-level page view that may own its styles instead of inheriting the parent's and
		/// scrolls vertically by shifting its layout rectangle.
		/// </summary>
		public class PageView : View<Page>, IView
		{
			protected D7.Styles styles;

			public bool DynamicFontSize = true;
			public bool DynamicOrientation = true;

			protected int hscroll;
			protected int hsrange;
			Point start = new Point(int.MinValue, int.MinValue);

			public PageView()
			{
				styles = new D7.Styles();
			}

			public PageView(D7.Styles styles)
			{
				this.styles = styles;
			}

			public PageView(D7 cfg, Page def)
			{
				styles = new D7.Styles();
				SetDefinition(cfg, def);
			}

			public PageView(D7.Styles styles, D7 cfg, Page def)
			{
				this.styles = styles;
				SetDefinition(cfg, def);
			}

			protected override D7.Styles GetStyles()
			{
				return styles ?? GetParentStyles();
			}

			protected override bool GetMobile()
			{
				if (styles == null)
					return GetParentMobile();
				else
					return styles.Mobile;
			}

			public new D7.Styles Styles
			{
				get { return GetStyles(); }
				set
				{
					styles = value;
					Refresh();
				}
			}

			public new bool Mobile
			{
				get { return GetMobile(); }
				set
				{
					if (styles == null)
						return;
					styles.Mobile = value;
					Refresh();
				}
			}

			public new bool Design
			{
				get { return base.Design; }
				set
				{
					if (styles == null)
						return;
					styles.Design = value;
					Refresh();
				}
			}
			
			/// <summary>
			/// Setting Scroll clamps to 0..hsrange and only relays out and repaints when the value
			/// actually changes.
			/// </summary>
			public int Scroll
			{
				get { return hscroll; }
				set
				{
					if (value > hsrange)
						value = hsrange;
					if (value < 0)
						value = 0;
					if (value != hscroll)
					{
						hscroll = value;
						PerformLayout();
						Refresh();
					}
				}
			}

			protected override Rectangle GetLayoutRect()
			{
				Rectangle r = base.GetLayoutRect();
				r.Y -= hscroll;
				return r;
			}

			/// <summary>
			/// The scroll range is how far the preferred content height exceeds the visible height,
			/// never negative; returns true when the current scroll had to be pulled back into
			/// range.
			/// </summary>
			protected bool UpdateRange()
			{
				hsrange = GetPreferredSize(new Size(Width, Height)).Height - Height;
				if (hsrange < 0)
					hsrange = 0;
				if (hscroll > hsrange)
				{
					Scroll = hsrange;
					return true;
				}
				return false;
			}

			/// <summary>
			/// A new definition starts scrolled to the top, and the range is recomputed for the new
			/// content.
			/// </summary>
			public override void SetDefinition(D7 cfg, Page value)
			{
				hscroll = 0;
				base.SetDefinition(cfg, value);
				UpdateRange();
			}

			public void UpdateStyles(Size sz)
			{
				UpdateStyles(sz, styles);
			}

			/// <summary>
			/// A window taller than wide switches to mobile when DynamicOrientation is on. Font
			/// size grows by 0.75pt per 32 pixels of the shorter side, e.g. 480 gives 3.75 + 15 *
			/// 0.75 = 15pt; an unchanged size returns early so the font, padding and range are not
			/// rebuilt.
			/// </summary>
			public void UpdateStyles(Size sz, D7.Styles styles)
			{
				if (styles == null || sz.Width <= 0 || sz.Height <= 0)
					return;
				bool mobb = sz.Width < sz.Height;
				if (DynamicOrientation && styles.Mobile != mobb)
				{
					styles.Mobile = mobb;
					OnStylesChanged("Mobile");
				}
				float fsize = 3.75f + (Math.Min(sz.Width, sz.Height) >> 5) * 0.75f;
				if (styles.DefFont.SizeInPoints == fsize)
					return;
				Font = styles.DefFont = new Font(styles.DefFont.FontFamily, fsize);
				Padding = new Padding(styles.PAD);
				UpdateRange();
				OnStylesChanged("Font");
			}

			protected override void OnResize(EventArgs e)
			{
				if (DynamicFontSize)
					UpdateStyles(Size);
				base.OnResize(e);
			}

			/// <summary>
			/// The scroll range is refreshed after every layout because row sizes can change
			/// content height.
			/// </summary>
			protected override void OnLayout(LayoutEventArgs levent)
			{
				base.OnLayout(levent);
				UpdateRange();
			}

			/// <summary>
			/// A left press captures the mouse and records the start point; each move then scrolls
			/// by the vertical distance moved, so dragging up scrolls down. Any other press or a
			/// release ends the drag and resets start to the int.MinValue sentinel.
			/// </summary>
			public override void CheckMouseDrag(bool move)
			{
				if (move)
				{
					if (hsrange <= 0 || start.X == int.MinValue)
						return;
					Point p = MousePosition;
					if (start != p)
					{
						Scroll = hscroll + (start.Y - p.Y);
						start = p;
					}
					return;
				}
				if (MouseButtons == MouseButtons.Left)
				{
					Capture = true;
					start = MousePosition;
					return;
				}
				Capture = false;
				start = new Point(int.MinValue, int.MinValue);
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				CheckMouseDrag(false);
				base.OnMouseDown(e);
			}

			protected override void OnMouseUp(MouseEventArgs e)
			{
				CheckMouseDrag(false);
				base.OnMouseUp(e);
			}

			protected override void OnMouseMove(MouseEventArgs e)
			{
				CheckMouseDrag(true);
				base.OnMouseMove(e);
			}
		}
		#endregion

		#region Bar view definition

		public class BarView : BarView<Container>
		{
			public BarView()
			{
			}

			public BarView(D7 cfg, Container def)
			{
				SetDefinition(cfg, def);
			}
		}

		/// <summary>
		/// Bar views always report mobile, so row conditions are judged as on mobile, and they lay
		/// out in the whole client area ignoring Padding.
		/// </summary>
		public class BarView<T> : View<T> where T : Container
		{
			protected override bool GetMobile()
			{
				return true;
			}

			protected override Rectangle GetLayoutRect()
			{
				return ClientRectangle;
			}

			protected override void OnLayout(LayoutEventArgs levent)
			{
				if (rows == null)
					return;
				Rectangle r = GetLayoutRect();

				if (r.Width <= 0 || r.Height <= 0)
				{
					foreach (Control row in rows)
					{
						row.SetBounds(r.X, r.Y, 0, 0);
					}
					return;
				}

				// The visible count is needed first so each control's width can be its share of
				// the remaining width.
				int length = 0;

				foreach (var r0 in rows)
				{
					if (CheckCondition(r0))
						length++;
				}

				int i = 0;
				int x = r.X;
				D7.Styles st = Styles;
				int pad = st.PAD;
				int nhei = r.Height - pad - pad;

				for (int j = 0; j < rows.Length; j++)
				{
					Control th = rows[j];

					if (!CheckCondition(th))
						continue;

					// Remaining width is divided by the remaining visible controls; e.g. width
					// 300, PAD 4, 3 visible gives widths 97, 97 and 98 ending exactly at 300.
					int w = (r.Width + pad - x) / (length - i++) - pad;
					th.SetBounds(x, r.Y, w, nhei);
					x += w + pad;
				}
			}

			/// <summary>
			/// The bar is always two LN units tall and takes whatever width is offered.
			/// </summary>
			public override Size GetPreferredSize(Size proposedSize)
			{
				D7.Styles st = Styles;
				return new Size(proposedSize.Width, st.LN * 2);
			}
		}
		#endregion

		#region Dispatcher converters

		/// <summary>
		/// Property-grid converters offering a dropdown of suggested names while still allowing
		/// typed values that are not in the list.
		/// </summary>
		public class RefConverterBase : StringConverter
		{
			/// <summary>
			/// The D7 root is reached through the edited object, so these return null when the
			/// edited instance is not an Obj.
			/// </summary>
			public static D7 GetDispCfg(ITypeDescriptorContext context)
			{
				return (context?.Instance as Obj)?.Root;
			}

			public static C7 GetRelConfig(ITypeDescriptorContext context)
			{
				return GetDispCfg(context)?.c7;
			}

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return true;
			}

			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
			{
				return false;
			}
		}

		/// <summary>
		/// The dropdown is offered only when the edited configuration has a related C7
		/// configuration.
		/// </summary>
		public class XRefConverterBase : RefConverterBase
		{
			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return GetRelConfig(context) != null;
			}
		}

		public class IconRefConverter : RefConverterBase
		{
			public static string[] IconNames = new string[] { "lock", "thermo", "eqbar", "cogwheels", "thermo-cold", "thermo-warm", "locked", "unlocked", "locked2", "unlocked2" };

			public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				return new TypeConverter.StandardValuesCollection(IconNames);
			}
		}

		public class PageRefConverter : RefConverterBase
		{
			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return GetDispCfg(context) != null;
			}

			/// <summary>
			/// Offers the names of all pages of the edited configuration in page order.
			/// </summary>
			public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				D7 cfg = GetDispCfg(context);

				if (cfg == null)
					return null;

				string[] pages = new string[cfg.Pages.Count];
				for (int i = 0; i < pages.Length; i++)
				{
					pages[i] = cfg.Pages[i].Name;
				}

				return new TypeConverter.StandardValuesCollection(pages);
			}
		}

		public class ItemRefConverter : XRefConverterBase
		{
			/// <summary>
			/// Collects referable item names from the related configuration: hardware
			/// inputs/outputs, global analog inputs, non-empty groups as grp plus their 1-based
			/// index, timer periods, and the max/min value and time fields of each analog monitor.
			/// </summary>
			public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				C7 cfg = GetRelConfig(context);
				
				if (cfg == null)
					return null;

				FireList<string> objects = new FireList<string>();

				foreach (var o in cfg.InOuts)
				{
					if (o is C7.HwInOut)
						objects.Add(o.Name);
				}
				foreach (var a in cfg.Ains.Global)
				{
					objects.Add(a.Name);
				}
				foreach (var g in cfg.Groups)
				{
					if (g.Count <= 0)
						continue;
					objects.Add(STR.Invariant("grp{0}", g.Index + 1));
				}
				foreach (var t in cfg.Timers)
				{
					if (!(t is C7.Timer))
						continue;
					objects.Add(t.Name + ".period");
				}
				foreach (var m in cfg.Monitors)
				{
					if (!(m is C7.AinMon))
						continue;
					objects.Add(m.Name + ".maxVal");
					objects.Add(m.Name + ".minVal");
					objects.Add(m.Name + ".maxTime");
					objects.Add(m.Name + ".minTime");
				}

				return new TypeConverter.StandardValuesCollection(objects);
			}
		}
		#endregion
	}
}
