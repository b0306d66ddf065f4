/*
 * Builds the editor tool strip: the constructor adds every button, label, separator and add list
 * in a fixed display order and wires their click handlers. The strip starts hidden. The selection
 * state held in its fields is used by the handlers: row, value, parent, list and their
 * descriptors. linksOpened and linksClosed enable or disable the controls that need an open
 * connection, together with the control menu, and forward the change to the shared STATE tools.
 * GetName gives the display text used for objects and commands.
 */
using Solvario;
using static Solvario.Strip;
using Level;
using static Level.C7;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Obj = Level.C7.Obj;
using DATABYTE = System.Byte;
using Number = System.Double;

partial class QuateRix
{
	partial class Tools : Strip.Table
	{
		/// <summary>
		/// Shared by all Tools instances; linksOpened and linksClosed forward to STATE.
		/// </summary>
		internal static StateTools STATE;
		internal static TextTools TEXT;

		/// <summary>
		/// Capabilities of the current selection, used to decide which buttons apply.
		/// </summary>
		internal bool canDelete, movable, addinn, addsib;
		internal string name, pname;
		internal Grid.Reflected row, prow;
		internal object value, parent, root;
		internal IList list, plist;
		internal IDescriptor desc;
		internal DisplayAttribute adisp, pdisp;
		/// <summary>
		/// Scheduled signal that runs EnableDallasSearch.
		/// </summary>
		internal readonly Solvario.Scheduler.Signal enableDallas;

		internal Tools()
		{
			Visible = false;
			// The order here is the order shown on the strip.
			this.Items.AddRange(new ToolStripItem[] {
				NewActionButton, NewActionSeparator,
				RunActionButton, RunActionSeparator,
				ins.button, ins.sep,
				MoveSeparator, MoveLabel,
				MoveUpButton, MoveDownButton,
				MoveOutButton, MoveIntoButton,
				add.sep, add.label,
				DeleteSeparator, DeleteButton,
				OtherToolsSeparator, OtherToolsSeparator2,
				PasteButton, SearchDallasButton,
				add2xsep, add2.sep, add2.label,
			});
			DeleteButton.Click += OnDelete;
			MoveUpButton.Click += OnMoveUp;
			MoveDownButton.Click += OnMoveDown;
			MoveOutButton.Click += this.MoveOutClick;
			MoveIntoButton.Click += this.MoveIntoClick;
			ins.button.Click += OnModeSwitch;
			PasteButton.Click += OnPaste;
			SearchDallasButton.Click += OnDallasSearch;
			enableDallas = new Solvario.Scheduler.Signal(EnableDallasSearch);
			this.NewActionButton.Click += OnNewAction;
			this.RunActionButton.Click += OnRunAction;
		}

		/// <summary>
		/// Starts in add mode; the ins button's Click handler is OnModeSwitch.
		/// </summary>
		internal bool addMode = true;
		public Separator DeleteSeparator = new Separator();
		public BoldButton DeleteButton = new BoldButton("Delete", "Smaž", FireImgs.Delete);
		public Button NewActionButton = new Button("New Action", "Nová akce", Level.Images.Action.ToBitmap());
		public Separator NewActionSeparator = new Separator();
		/// <summary>
		/// Disabled until linksOpened; it is disabled again on linksClosed.
		/// </summary>
		public Button RunActionButton = new Button("Run", "Spusť", Level.Images.Action.ToBitmap()) {Enabled = false};
		public Separator RunActionSeparator = new Separator();
		public Separator MoveSeparator = new Separator();
		public Label MoveLabel = new Label("Move", "Přesuň") { Font = BoldFont };
		public Button MoveUpButton = new Button("Up", "Nahoru", FireImgs.MoveUp);
		public Button MoveDownButton = new Button("Down", "Dolů", FireImgs.MoveDown);
		/// <summary>
		/// Hidden and disabled until a selection makes moving in or out of a container possible.
		/// </summary>
		public Button MoveOutButton = new Button("Move Out of Container",
			"Ven z kontejneru", FireImgs.MoveLeft) { Visible = false, Enabled = false };
		public Button MoveIntoButton = new Button("Move Into Container",
			"Do kontejneru", FireImgs.MoveRight) { Visible = false, Enabled = false };
		public AddList ins = new AddList(true);
		public AddList add = new AddList();
		public AddList add2 = new AddList();
		public Label add2xsep = new Label(" ");
		public Separator OtherToolsSeparator = new Separator();
		public Separator OtherToolsSeparator2 = new Separator();
		public Button PasteButton = new Button(Level.Images.Clipboard, "Paste from Clipboard", "Vlož ze schránky");
		public Button SearchDallasButton = new Button("Search for Dallas Device",
			"Najdi Dallas zařízení") { Enabled = false };
		public FireList<DlsBtn> DallasButtons = new FireList<DlsBtn>();
		/// <summary>
		/// Found Dallas devices keyed by a 64-bit value.
		/// </summary>
		public Dictionary<ulong, DallasFound> Found;

		public void Build(Grid.Reflected row)
		{
			// The row must be stored before the parameterless Build runs.
			this.row = row;
			Build();
		}
		internal void linksClosed()
		{
			// Run, Dallas search and the control menu all need an open link.
			SearchDallasButton.Enabled = false;
			RunActionButton.Enabled = false;
			MENU.Ctrl.Enabled = false;
			STATE.linksClosed();
		}
		internal void linksOpened()
		{
			SearchDallasButton.Enabled = true;
			RunActionButton.Enabled = true;
			MENU.Ctrl.Enabled = true;
			STATE.linksOpened();
		}

		internal static string GetName(object obj)
		{
			var named = obj as INamed;
			// Objects without a name fall back to their type display name.
			if (named == null) return TYPE.GetDisplayName(obj);
			var cmd = named as Command;
			// A command with a parent is shown as Parent.Command; otherwise only its own name is
			// shown.
			return cmd == null || cmd.Parent == null ? named.Name : STR.Invariant("{0}.{1}", ((C7.Named)cmd.Parent).Name, cmd.Name);
		}
	}
}
