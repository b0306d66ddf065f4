using System;
using System.ComponentModel;
using Solvario;

namespace Level
{
	public partial class D7 : Notifying.WithDirtyFlag, IClearable, IListSource, IDescriptor
	{
		#region ViewButtonBase class

		public class ViewButtonBase : Solvario.FireButton, IView
		{
			/// <summary>
			/// Disable flag.
			/// </summary>
			protected bool disable;

			/// <summary>
			/// Default constructor sets updated styles.
			/// </summary>
			public ViewButtonBase() : base()
			{
				Style = Styles.Button;
			}

			/// <summary>
			/// Overridden to receive updated properties.
			/// </summary>
			public virtual bool Disable
			{
				// Reports disabled either by the flag or when Windows Forms has the control
				// disabled.
				get { return disable || !Enabled; }
				set
				{
					if (disable == value) return;
					disable = value;
					Invalidate();
				}
			}

			protected override Solvario.ButtonStyle GetStateStyle()
			{
				// A flagged but still enabled button is drawn with the pressed style, so it looks
				// held down rather than greyed.
				return (disable && Enabled) ? style.Press : base.GetStateStyle();
			}

			// Button override to remove buttons from drag.
			protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
			{
				// Presses outside the button face are treated as drag on the parent and never
				// reach the button's click handling.
				if (!GetButtonRect().Contains(e.Location)) CheckMouseDrag(false);
				else base.OnMouseDown(e);
			}

			public virtual void CheckMouseDrag(bool move)
			{
				IView v = Parent as IView;
				if (v != null) v.CheckMouseDrag(move);
			}

			protected bool GetParentDesign()
			{
				IView v = Parent as IView;
				return (v == null) ? Styles.Design : v.Design;
			}

			protected bool GetParentMobile()
			{
				IView v = Parent as IView;
				return (v == null) ? Styles.Mobile : v.Mobile;
			}

			protected Styles GetParentStyles()
			{
				IView v = Parent as IView;
				return (v == null) ? Styles.Default : v.Styles;
			}

			protected virtual bool GetMobile()
			{
				return GetParentMobile();
			}

			public bool Design
			{ get { return GetParentDesign() || DesignMode; } }

			public bool Mobile
			{ get { return GetMobile(); } }

			/// <summary>
			/// Unlike containers, buttons never override their styles; they always take the
			/// parent's.
			/// </summary>
			public Styles Styles
			{ get { return GetParentStyles(); } }

			/// <summary>
			/// This method is called when either the Mobile design orientation or
			/// the used font changes. It should recursively step all controls.
			/// </summary>
			/// <param name="what">Determines what exactly changed.</param>
			public virtual void OnStylesChanged(string what)
			{
				// Reapplies the button style from the possibly new parent's styles.
				Style = Styles.Button;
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
			/// Return null for buttons - they do not click anything.
			/// </summary>
			Obj IView.Definition
			{
				get { return null; }
			}

			/// <summary>
			/// Return <emp>zero</emp> for buttons - they do not take any space.
			/// </summary>
			int IView.ColumnSpan
			{
				// Bare buttons take no layout columns; stepper buttons are positioned by their
				// owner.
				get { return 0; }
			}

			/// <summary>
			/// One box height, as the scrolling lists (connection list) stack their buttons.
			/// </summary>
			public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
			{
				return new System.Drawing.Size(proposedSize.Width, Styles.BH);
			}
		}

		#endregion ViewButtonBase class

		#region ViewButton<T> class

		public abstract class ViewButton<T> : ViewButtonBase, IView where T : RowBase
		{
			/// <summary>
			/// Embedded configuration reference.
			/// </summary>
			protected D7 cfg;

			/// <summary>
			/// Embedded button definition reference.
			/// </summary>
			protected T def;

			/// <summary>
			/// This method receives control into this container: The configuration
			/// and the row definition.
			/// </summary>
			/// <param name="cfg">Configuration object to be used.</param>
			/// <param name="def">Button definition object to be used.</param>
			public abstract void SetDefinition(D7 cfg, T def);

			/// <summary>
			/// Property to reference the whole configuration.
			/// </summary>
			public D7 Configuration
			{ get { return cfg; } set { if (cfg != value) SetDefinition(value, def); } }

			/// <summary>
			/// Property to reference the row definition.
			/// </summary>
			public T Definition
			{ get { return def; } set { if (def != value) SetDefinition(cfg, value); } }

			/// <summary>
			/// Wrapping the definition as an Obj to fit the larger scheme.
			/// </summary>
			Obj IView.Definition
			{ get { return Definition; } }

			/// <summary>
			/// Column size (thin when mobile, wide otherwise). DO NOT use but layout broker.
			/// </summary>
			int IView.ColumnSpan
			{ get { return (def != null) ? (GetParentMobile() ? def.ThinColSpan : def.WideColSpan) : 0; } }

			/// <summary>
			/// Required by the layout broker to position containers.
			/// </summary>
			/// <param name="proposedSize"></param>
			/// <returns></returns>
			public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
			{
				// Starts from one box height; an icon adds one LN line and a portrait label adds
				// one AH strip.
				Styles s = Styles;
				int h = s.BH;
				if (def != null)
				{
					if (def.Icon.Length > 0) h += s.LN;
					if (Mobile && (def.Label.Length > 0)) h += s.AH;
				}
				return new System.Drawing.Size(proposedSize.Width, h);
			}

			protected override bool GetMobile()
			{
				// Same rule as for other views: an explicit row layout overrides the parent's
				// orientation.
				if ((def != null) && (def.Layout != RowBase.L.Default))
				{
					return def.Layout == RowBase.L.Portrait;
				}
				return base.GetMobile();
			}

			/// <summary>
			/// Overridden to force the layout to restructure.
			/// </summary>
			/// <param name="e"></param>
			protected override void OnResize(EventArgs e)
			{
				// Portrait places the label above the button; wide places it at the side with the
				// Split ratio and half the padding.
				bool ismo = Mobile;
				LabelPosition = ismo ? Solvario.FireButton.Position.Top : Solvario.FireButton.Position.Right;
				// Assumes def is set; a null definition throws here on the first resize.
				if (Solvario.STR.IsNullOrEmpty(def.Label)) SetLabelWidth(0, 0f);
				else if (ismo) SetLabelWidth(0, 0.5f);
				else SetLabelWidth(Styles.PAD / 2, def.Split);
				base.OnResize(e);
			}

			System.Collections.Generic.IEnumerator<IView> System.Collections.Generic.IEnumerable<IView>.GetEnumerator()
			{
				yield break;
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				yield break;
			}

			protected ViewButton() : base() { }
		}

		#endregion ViewButton<T> class

		#region ViewButton class

		public class ViewButton : ViewButton<ButtonBase>
		{
			/// <summary>
			/// This is the standard constructor.
			/// </summary>
			/// <param name="cfg">Configuration object to be used.</param>
			/// <param name="def">Button definition object to be used.</param>
			public ViewButton(D7 cfg, ButtonBase def)
				: base()
			{
				SetDefinition(cfg, def);
			}

			/// <summary>
			/// This method receives control into this container: The configuration
			/// and the row definition.
			/// </summary>
			/// <param name="cfg">Configuration object to be used.</param>
			/// <param name="def">Button definition object to be used.</param>
			public override void SetDefinition(D7 cfg, ButtonBase def)
			{
				this.cfg = cfg;
				this.def = def;
				// def must not be null here; Text is read before any null check.
				Text = def.Text;
				// An empty row label leaves the button's previous label unchanged.
				if (!Solvario.STR.IsNullOrEmpty(def.Label)) base.Label = def.Label;
			}
		}
		#endregion ViewButton class

		#region ViewAlter class

		public class ViewAlter : ViewButton<Alter>
		{
			public string first;
			public string second;
			public double setval1;
			public double setval2;

			/// <summary>
			/// This is the standard constructor.
			/// </summary>
			/// <param name="cfg">Configuration object to be used.</param>
			/// <param name="def">Alter definition object to be used.</param>
			public ViewAlter(D7 cfg, Alter def)
				: base()
			{
				SetDefinition(cfg, def);
			}

			/// <summary>
			/// This method receives control into this container: The configuration
			/// and the row definition.
			/// </summary>
			/// <param name="cfg">Configuration object to be used.</param>
			/// <param name="def">Alter definition object to be used.</param>
			public override void SetDefinition(D7 cfg, Alter def)
			{
				this.cfg = cfg;
				this.def = def;
				// Text is read from def before the null check further down, so a null def throws
				// here.
				Text = def.Text;
				if (!Solvario.STR.IsNullOrEmpty(def.Label)) base.Label = def.Label;
				first = null;
				second = null;
				// NaN marks both set values as not yet assigned.
				setval1 = Double.NaN;
				setval2 = Double.NaN;
				if (def == null) return;
				first = def.Item;
				// Item holds one name or two comma-separated names; with no comma, or a comma
				// first, second stays null and first keeps the whole string.
				int ix = first.IndexOf(',');
				if (ix <= 0) return;
				second = first.Substring(ix + 1);
				first = first.Substring(0, ix);
			}
		}
		#endregion ViewAlter class

		#region ViewSwitch class

		public class ViewSwitch : ViewButton<Switch>
		{
			/// <summary>
			/// Determines whether the switch is set. Use only TriStates.On or TriStates.Off.
			/// </summary>
			protected Solvario.TriState val = Solvario.TriState.Unspecified;

			/// <summary>
			/// This is the standard constructor.
			/// </summary>
			/// <param name="cfg">Configuration object to be used.</param>
			/// <param name="swi">Switch definition object to be used.</param>
			public ViewSwitch(D7 cfg, Switch swi)
				: base()
			{
				SetDefinition(cfg, swi);
			}

			/// <summary>
			/// This method receives control into this container: The configuration
			/// and the row definition.
			/// </summary>
			/// <param name="cfg">Configuration object to be used.</param>
			/// <param name="def">Switch definition object to be used.</param>
			public override void SetDefinition(D7 cfg, Switch def)
			{
				this.cfg = cfg;
				this.def = def;
				// In design the switch shows Off so it can be toggled; at run time it stays
				// Undefined (knob centred, clicks ignored) until Value is set.
				val = Design ? Solvario.TriState.No : Solvario.TriState.Unspecified;
				if (!Solvario.STR.IsNullOrEmpty(def.Label))
				{
					base.Label = def.Label;
					// The label width uses no fixed padding, only the Split fraction.
					SetLabelWidth(0, def.Split);
				}
			}

			/// <summary>
			/// Update style to round button.
			/// </summary>
			public override void OnStylesChanged(string what)
			{
				// Switches use the round button style instead of the standard one.
				Style = Styles.RoundButton;
			}

			/// <summary>
			/// Override the necessary style update method to re-label as needed.
			/// </summary>
			/// <param name="e">Event arguments.</param>
			protected override void OnParentChanged(EventArgs e)
			{
				// Re-running SetDefinition refreshes the design-dependent state and label for the
				// new parent before the base reapplies styles.
				SetDefinition(cfg, def);
				base.OnParentChanged(e);
			}

			/// <summary>
			/// Provide access to the switch value as boolean.
			/// </summary>
			public bool Value
			{
				get { return val == Solvario.TriState.Yes; }
				set
				{
					Solvario.TriState v = value ? Solvario.TriState.Yes : Solvario.TriState.No;
					// Assigning the current value does not repaint.
					if (val == v) return;
					val = v;
					Invalidate();
				}
			}

			/// <summary>
			/// Add the necessary override to handle click events.
			/// </summary>
			/// <param name="e">Event arguments.</param>
			protected override void OnClick(EventArgs e)
			{
				// Read-only switches and switches with no value yet ignore clicks and raise no
				// Click event.
				if (def.ReadOnly || val == Solvario.TriState.Unspecified) return;
				Value = !Value;
				base.OnClick(e);
			}

			/// <summary>
			/// This is the final stage of switch custom painting.
			/// </summary>
			/// <param name="e">Event arguments.</param>
			/// <param name="rc">Currently used button rectangle.</param>
			/// <param name="style">Push style to be used for the knob.</param>
			protected override void PaintButton(System.Windows.Forms.PaintEventArgs e, ref System.Drawing.Rectangle rc, Solvario.ButtonStyle style)
			{
				// Read-only switches draw the knob in the normal style whatever the press state.
				if (def.ReadOnly) style = this.style;
				// The track is always drawn pressed, and the knob over it in the current style.
				base.PaintButton(e, ref rc, this.style.Press);
				System.Drawing.Rectangle knob;
				if (val == Solvario.TriState.No)
				{
					// Off: a knob 1.5 heights wide at the left, with Text0 in the remaining space
					// to its right.
					knob = new System.Drawing.Rectangle(rc.X, rc.Y, rc.Height * 3 / 2, rc.Height);
					base.PaintButton(e, ref knob, style);
					PaintText(e, new System.Drawing.Rectangle(rc.X + rc.Height * 3 / 2, rc.Y, rc.Width - rc.Height * 2, rc.Height), this.style.Press, def.Text0);
					return;
				}
				if (val == Solvario.TriState.Yes)
				{
					// On: the knob sits at the right edge, with Text1 to its left.
					knob = new System.Drawing.Rectangle(rc.X + rc.Width - rc.Height * 3 / 2, rc.Y, rc.Height * 3 / 2, rc.Height);
					base.PaintButton(e, ref knob, style);
					PaintText(e, new System.Drawing.Rectangle(rc.X + rc.Height / 2, rc.Y, rc.Width - rc.Height * 2, rc.Height), this.style.Press, def.Text1);
					return;
				}
				// Undefined: the knob is centred and both texts flank it; e.g. width 120 and
				// height 20 give a 30-pixel knob and 50 pixels for each text.
				knob = new System.Drawing.Rectangle(rc.X + rc.Width / 2 - rc.Height * 3 / 4, rc.Y, rc.Height * 3 / 2, rc.Height);
				base.PaintButton(e, ref knob, style);
				PaintText(e, new System.Drawing.Rectangle(rc.X, rc.Y, (rc.Width - rc.Height) / 2, rc.Height), this.style.Press, def.Text0);
				PaintText(e, new System.Drawing.Rectangle(rc.X + (rc.Width + rc.Height) / 2, rc.Y, (rc.Width - rc.Height) / 2, rc.Height), this.style.Press, def.Text1);
			}
		}
		#endregion ViewSwitch class
	}
}
