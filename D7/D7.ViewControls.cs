using System;
using System.ComponentModel;
using Solvario;

namespace Level
{
	public partial class D7 : Notifying.WithDirtyFlag, IClearable, IListSource, IDescriptor
	{
		#region ViewCtrl class

		/// <summary>
		/// Current base class for views that are standard conatiners.
		/// </summary>
		public abstract partial class ViewCtrl : System.Windows.Forms.Control, IView
		{
			/// <summary>
			/// Falls back to Styles.Default when the parent is not an IView, so a control placed on
			/// a plain form still has a usable style set.
			/// </summary>
			protected Styles GetParentStyles()
			{
				IView v = Parent as IView;
				return (v == null) ? Styles.Default : v.Styles;
			}

			/// <summary>
			/// Overridable hook behind the Styles property; the base simply inherits the parent's
			/// styles, so a subclass can supply its own without touching every caller.
			/// </summary>
			protected virtual Styles GetStyles()
			{
				return GetParentStyles();
			}

			/// <summary>
			/// Overridable hook behind the Mobile property; derived views override it so that a
			/// fixed per-row layout wins over the parent's orientation.
			/// </summary>
			protected virtual bool GetMobile()
			{
				return GetParentMobile();
			}

			public Styles Styles
			{ get { return GetStyles(); } }

			public bool Mobile
			{ get { return GetMobile(); } }

			/// <summary>
			/// True either when the shared styles are flagged as design, or when Windows Forms
			/// itself hosts the control in a designer.
			/// </summary>
			public bool Design
			{ get { return Styles.Design || DesignMode; } }

			/// <summary>
			/// This method is called when either the Mobile design orientation or
			/// the used font changes. It should recursively step all controls.
			/// </summary>
			/// <param name="what">Determines what exactly changed.</param>
			public virtual void OnStylesChanged(string what)
			{
				// Propagates the change to every child view returned by GetEnumerator; a container
				// that yields nothing stops the recursion at itself.
				foreach (IView v in this)
				{
					v.OnStylesChanged(what);
				}
			}

			/// <summary>
			/// This method is not changed by design style changes but it must update
			/// component styles after parent change to work later. 
			/// </summary>
			/// <param name="e"></param>
			protected override void OnParentChanged(EventArgs e)
			{
				// Styles and orientation are read through the parent, so they must be refreshed on
				// reparenting before the base raises ParentChanged to any listeners.
				OnStylesChanged("Parent");
				base.OnParentChanged(e);
			}

			/// <summary>
			/// This method provides an enumeration of the interior component of
			/// the container. All these are notified when the styles change.
			/// </summary>
			/// <returns>Interior component enumerator.</returns>
			public virtual System.Collections.Generic.IEnumerator<IView> GetEnumerator()
			{
				// The base container reports no interior views; a container that should forward
				// style changes must override this.
				yield break;
			}

			/// <summary>
			/// Recast the enumerator using the non-generic interface.
			/// </summary>
			/// <returns>Interior component enumerator.</returns>
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			/// <summary>
			/// Return null for a container.
			/// </summary>
			Obj IView.Definition
			{
				// A container has no definition of its own; callers must treat null as "not a
				// row".
				get { return null; }
			}

			/// <summary>
			/// Return 1 for a container. Interior controls are responsible for their own sizes.
			/// </summary>
			int IView.ColumnSpan
			{
				// A container occupies exactly one column, whatever its content.
				get { return 1; }
			}

			/// <summary>
			/// Accesses the Enabled state of the container. We use Disable rather than Enabled
			/// to keep a uniform convention among all components (Enabled is negative there!).
			/// </summary>
			bool IView.Disable
			{
				// Disable is the inverse of Enabled, so setting Disable = true disables the
				// control.
				get { return !Enabled; }
				set { Enabled = !value; }
			}

			/// <summary>
			/// Container drag mouse hover - deactivate.
			/// </summary>
			/// <param name="e"></param>
			protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
			{
				// Pressing or releasing the mouse ends any drag hover indication; only movement
				// turns it on.
				CheckMouseDrag(false);
				base.OnMouseDown(e);
			}

			/// <summary>
			/// Container drag mouse hover - deactivate.
			/// </summary>
			/// <param name="e"></param>
			protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
			{
				CheckMouseDrag(false);
				base.OnMouseUp(e);
			}

			/// <summary>
			/// Container drag mouse hover - indicate!
			/// </summary>
			/// <param name="e"></param>
			protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
			{
				// Every mouse move over the container reports itself as a drag hover candidate.
				CheckMouseDrag(true);
				base.OnMouseMove(e);
			}
		}

		#endregion ViewCtrl class

		#region ViewCtrl<R> class

		/// <summary>
		/// Generic base class for controls that are views over a definition.
		/// </summary>
		/// <typeparam name="R">Definition type (RowBase, Page, Page2).</typeparam>
		public abstract class ViewCtrl<R> : ViewCtrl, IView
			where R : Obj
		{
			/// <summary>
			/// Embedded configuration reference.
			/// </summary>
			protected D7 cfg;

			/// <summary>
			/// Embedded row definition reference.
			/// </summary>
			protected R def;

			/// <summary>
			/// This method receives control into this container: The configuration
			/// and the row definition.
			/// </summary>
			/// <param name="cfg">Configuration object to be used.</param>
			/// <param name="def">Row definition object to be used.</param>
			public abstract void SetDefinition(D7 cfg, R def);

			/// <summary>
			/// Property to reference the whole configuration.
			/// </summary>
			public D7 Configuration
			{ get { return cfg; } set { if (cfg != value) SetDefinition(value, def); } }

			/// <summary>
			/// Property to reference the row definition.
			/// </summary>
			public R Definition
			{ get { return def; } set { if (def != value) SetDefinition(cfg, value); } }

			/// <summary>
			/// Wrapping the definition as an Obj to fit the larger scheme.
			/// </summary>
			Obj IView.Definition
			{ get { return Definition; } }

			/// <summary>
			/// Required by the layout broker to position containers.
			/// </summary>
			/// <param name="proposedSize"></param>
			/// <returns></returns>
			public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
			{
				// Base height is one box height; in portrait layout a labelled row adds one label
				// height above the box, e.g. BH 30 and AH 20 give 50.
				int h = Styles.BH;
				// An empty label adds no height, and wide layout puts the label beside the box
				// rather than above it.
				if ((def != null) && def.Label.Length > 0 && Mobile) h += Styles.AH;
				return new System.Drawing.Size(proposedSize.Width, h);
			}

			/// <summary>
			/// Column size (thin when mobile, wide otherwise). DO NOT use but layout broker.
			/// </summary>
			int IView.ColumnSpan
			{ get { return (def != null) ? (GetParentMobile() ? def.ThinColSpan : def.WideColSpan) : 0; } }

			/// <summary>
			/// Default constructor.
			/// </summary>
			protected ViewCtrl() : base() { }
		}

		#endregion ViewCtrl<R> class

		#region ViewCtrl<R,B> class

		/// <summary>
		/// Generic base class for controls that are views over a definition.
		/// </summary>
		/// <typeparam name="R">Definition type (RowBase, Page, Page2).</typeparam>
		public abstract class ViewCtrl<R, B> : ViewCtrl<R> where R : RowBase where B : System.Windows.Forms.Control
		{
			/// <summary>
			/// Embedded main control.
			/// </summary>
			protected B box;

			/// <summary>
			/// This method constructs this object and allocates the core control.
			/// </summary>
			protected ViewCtrl(B box)
			{
				// A null box is tolerated: the view then has no inner control and no event wiring,
				// but the members that read box will fail.
				if ((this.box = box) == null) return;
				Solvario.UI.AddControl(this, box);
				// Redraws the view when the inner box gains or loses focus, because the label
				// colour depends on box.Focused.
				EventHandler f = new EventHandler(Invalidate);
				box.GotFocus += f;
				box.LostFocus += f;
				// Hover must be rechecked on the inner box's enter and leave, since the mouse
				// leaving the view for its own child raises MouseLeave on the view.
				EventHandler m = new EventHandler(CheckMouseOver);
				box.MouseEnter += m;
				box.MouseLeave += m;
			}

			protected override bool GetMobile()
			{
				// A row with an explicit layout overrides the inherited orientation; only Normal
				// defers to the parent.
				if ((def != null) && (def.Layout != RowBase.L.Default))
				{
					return def.Layout == RowBase.L.Portrait;
				}
				return base.GetMobile();
			}

			public override bool Focused
			{
				// Focus always lives in the inner box, so the view reports the box's focus state.
				get { return box.Focused; }
			}

			protected override void OnGotFocus(EventArgs e)
			{
				// Redirects focus to the inner box so keyboard input reaches it.
				box.Focus();
				base.OnGotFocus(e);
			}

			protected override void OnClick(System.EventArgs e)
			{
				box.Focus();
				base.OnClick(e);
			}

			/// <summary>
			/// Signature matches EventHandler so it can be wired straight to the box's focus
			/// events.
			/// </summary>
			protected void Invalidate(object sender, EventArgs e)
			{
				base.Invalidate();
			}

			protected override void OnMouseEnter(EventArgs e)
			{
				CheckMouseOver(this, EventArgs.Empty);
				base.OnMouseEnter(e);
			}

			protected override void OnMouseLeave(EventArgs e)
			{
				CheckMouseOver(this, EventArgs.Empty);
				base.OnMouseLeave(e);
			}

			/// <summary>
			/// Control drag mouse hover - track!
			/// </summary>
			/// <param name="sender">Control.</param>
			/// <param name="e">Event args.</param>
			private void CheckMouseOver(object sender, EventArgs e)
			{
				// The cursor position is tested against the whole client rectangle, so moving
				// between the view and its inner box leaves the hover state unchanged.
				System.Drawing.Point p = PointToClient(MousePosition);
				// Repaints only when the hover state actually flips, avoiding a redraw on every
				// enter/leave pair.
				if (_mouseOver == ClientRectangle.Contains(p)) return;
				_mouseOver = !_mouseOver;
				Invalidate();
			}

			bool _mouseOver;

			protected bool IsMouseOver
			{ get { return _mouseOver; } }

			/// <summary>
			/// Overridable double dispatch to add internal control margins.
			/// </summary>
			/// <param name="x"></param>
			/// <param name="y"></param>
			/// <param name="w"></param>
			/// <param name="h"></param>
			protected virtual void SetBoxBounds(int x, int y, int w, int h)
			{
				box.SetBounds(x, y, w, h);
			}

			protected override void OnLayout(System.Windows.Forms.LayoutEventArgs levent)
			{
				System.Drawing.Rectangle rc = ClientRectangle;
				// With no label the box fills the whole client area.
				if (def != null && def.Label.Length > 0)
				{
					if (Mobile)
					{
						// Portrait: the label takes a strip of height AH on top and the box moves
						// below it.
						int ah = Styles.AH;
						rc.Y += ah;
						rc.Height -= ah;
					}
					else
					{
						// Wide: the label takes PAD plus the Split fraction of the remaining
						// width; e.g. width 200, PAD 8, Split 0.4 gives 8 + 77 = 85 pixels for the
						// label.
						int PAD = Styles.PAD;
						int ww = PAD + (int)Math.Round((Width - PAD) * def.Split);
						rc.X += ww;
						rc.Width -= ww;
					}
				}
				// Routed through the virtual SetBoxBounds so subclasses can add margins or extra
				// buttons.
				SetBoxBounds(rc.X, rc.Y, rc.Width, rc.Height);
				base.OnLayout(levent);
			}

			protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
			{
				System.Drawing.Graphics g = e.Graphics;
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
				// Rendering hints are set before the early return so subclasses calling
				// base.OnPaint draw anti-aliased too.
				if (def == null || def.Label.Length == 0) return;
				// The label shows the active colour while the box is focused or the mouse is over
				// the view.
				bool isact = box.Focused || IsMouseOver;
				bool ismob = Mobile;
				Styles s = Styles;
				// Width excludes the PAD gap that OnLayout places between label and box, and
				// height matches the strip reserved there.
				int w = ismob ? this.Width : (int)Math.Round((Width - s.PAD) * def.Split);
				int h = ismob ? s.AH : this.Height;
				Solvario.Draw.DrawString(g, def.Label, s.DefFont, isact ? s.LblActive : s.LblFore, new System.Drawing.Rectangle(0, 0, w, h), Solvario.Draw.sfEllipsis);
			}
		}

		#endregion ViewCtrl<R,B> class

		#region ViewLabelBase class

		public class ViewLabelBase : System.Windows.Forms.Label, IView
		{
			/// <summary>
			/// Expose the adjustable text alignment.
			/// </summary>
			public Row.A Align;

			/// <summary>
			/// Parentless labels fall back to the shared static Styles values for design,
			/// orientation and styles.
			/// </summary>
			protected bool GetParentDesign()
			{
				IView v = Parent as IView;
				return(v == null) ? Styles.Design : v.Design;
			}

			protected bool GetParentMobile()
			{
				IView v = Parent as IView;
				return(v == null) ? Styles.Mobile : v.Mobile;
			}

			protected Styles GetParentStyles()
			{
				IView v = Parent as IView;
				return(v == null) ? Styles.Default : v.Styles;
			}

			public bool Design
			{ get { return GetParentDesign() || DesignMode; } }

			public bool Mobile
			{ get { return GetParentMobile(); } }

			public Styles Styles
			{ get { return GetParentStyles(); } }

			/// <summary>
			/// Default constructor initializes some properties.
			/// </summary>
			public ViewLabelBase() : base()
			{
				// These settings are repeated by ViewLabel's constructor with the same values.
				AutoSize = false;
				TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
				AutoEllipsis = true;
				ForeColor = Styles.LblFore;
				BackColor = System.Drawing.Color.Transparent;
			}

			/// <summary>
			/// This method is called when either the Mobile design orientation or
			/// the used font changes. It should recursively step all controls.
			/// </summary>
			/// <param name="what">Determines what exactly changed.</param>
			public virtual void OnStylesChanged(string what)
			{
				// The colour is reapplied because the parent's styles may have changed or the
				// control may have moved to a new parent.
				ForeColor = Styles.LblFore;
				foreach (IView v in this)
				{
					v.OnStylesChanged(what);
				}
			}

			/// <summary>
			/// This method is not changed by design style changes but it must update
			/// component styles after parent change to work later. 
			/// </summary>
			/// <param name="e"></param>
			protected override void OnParentChanged(EventArgs e)
			{
				OnStylesChanged("Parent");
				base.OnParentChanged(e);
			}

			/// <summary>
			/// This method provides an enumeration of the interior component of
			/// the container. All these are notified when the styles change.
			/// </summary>
			/// <returns>Interior component enumerator.</returns>
			public virtual System.Collections.Generic.IEnumerator<IView> GetEnumerator()
			{
				yield break;
			}

			/// <summary>
			/// Recast the enumerator using the non-generic interface.
			/// </summary>
			/// <returns>Interior component enumerator.</returns>
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			/// <summary>
			/// Return null for a simple label.
			/// </summary>
			Obj IView.Definition
			{
				get { return null; }
			}

			/// <summary>
			/// Return <emp>zero</emp> for a simple label.
			/// </summary>
			int IView.ColumnSpan
			{
				// A plain label reports zero columns, unlike a container, which reports one.
				get { return 0; }
			}

			/// <summary>
			/// Accesses the Enabled state of the container. We use Disable rather than Enabled
			/// to keep a uniform convention among all components (Enabled is negative there!).
			/// </summary>
			bool IView.Disable
			{
				get { return !Enabled; }
				set { Enabled = !value; }
			}

			protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
			{
				System.Drawing.Rectangle r = this.ClientRectangle;
				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
				Styles s = Styles;
				// Align picks the string format: Center and Right get their own ellipsis formats,
				// anything else draws left-aligned.
				Solvario.Draw.DrawString(e.Graphics, Text, s.DefFont, s.LblFore, r, Align == Row.A.Center ? Solvario.Draw.sfCenterElli : Align == Row.A.Right ? Solvario.Draw.sfRightElli : Solvario.Draw.sfEllipsis);
			}

			/// <summary>
			/// Label container drag mouse hover - pass parent.
			/// </summary>
			/// <param name="move"></param>
			public virtual void CheckMouseDrag(bool move)
			{
				// A label does not track drag hover itself; it forwards to an IView parent and is
				// ignored without one.
				IView v = Parent as IView;
				if (v != null) v.CheckMouseDrag(move);
			}

			/// <summary>
			/// Label drag mouse hover - reset check on mouse down!
			/// </summary>
			/// <param name="e"></param>
			protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
			{
				CheckMouseDrag(false);
				base.OnMouseDown(e);
			}

			/// <summary>
			/// Label drag mouse hover - reset check on mouse up!
			/// </summary>
			/// <param name="e"></param>
			protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
			{
				CheckMouseDrag(false);
				base.OnMouseUp(e);
			}

			/// <summary>
			/// Label drag mouse hover - indicate on mouse move!
			/// </summary>
			/// <param name="e"></param>
			protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
			{
				CheckMouseDrag(true);
				base.OnMouseMove(e);
			}
		}

		#endregion ViewLabelBase class
	}
}
