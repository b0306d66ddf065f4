using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Solvario {
	///<summary>
	///Provides a basic file-related menu commands: New, Open, As New, Save, Save as, and an MRU combo.
	///Designer supported.
	///</summary>
	[DesignerCategory("Code")]
	public abstract class FileBar: Strip {

		protected bool reverting;
		protected LastActionType lastAction;
		protected Ctx ctxmnu;
		protected MenuItem miNew, miOpen, miAsNew, miSave, miSaveAs;

		protected enum LastActionType {
			None, New, AsNew, Open, MruOpen, Save, SaveAs,
		}

		///<summary>
		///Arguments for delegates that are handling the OnIOError event.
		///</summary>
		public class IOErrorArgs: EventArgs {

			private Exception ex;
			private string path;
			private bool saving;

			public IOErrorArgs(string path) {
				this.path = path;
			}
			public IOErrorArgs(string path, bool saving) {
				this.path = path;
				this.saving = saving;
			}
			public IOErrorArgs(Exception ex, string path) {
				this.ex = ex;
				this.path = path;
			}
			public IOErrorArgs(Exception ex, string path, bool saving) {
				this.ex = ex;
				this.path = path;
				this.saving = saving;
			}

			///<summary>
			///Exception that occured in the OnIOError's desendents' Load or Save methods. If null, the error was anticipated.
			///</summary>
			public Exception Exception {
				get { return ex; }
			}

			///<summary>
			///File to save or to load.
			///</summary>
			public string Path {
				get { return path; }
			}

			///<summary>
			///True if the operation was unsucsessful due to Save, false if due to Load.
			///</summary>
			public bool Saving {
				get { return saving; }
			}
		}

		protected string path = "", name = "";
		protected int mruMax = 20;

		///<summary>
		///Documents MRU.
		///</summary>
		[XmlProps("select,max")]
		public class XmlMruList: XmlLines, IEquatable<XmlMruList> {

			public override bool Equals(object obj) => Equals(obj as XmlMruList);
			public override int GetHashCode() => base.GetHashCode();

			public bool Equals(XmlMruList other) =>
				   base.EqualsCore(other)
				&& other.select == select
				&& other.max == max
			;

			[XmlAttribute("select")] [Default(-1)] public int select = -1;
			[XmlAttribute("max")] [Default(20)] public int max = 20;

			///<summary>
			///Default ctor.
			///</summary>
			public XmlMruList() {}

			///<summary>
			///Initialize from a string.
			///</summary>
			public XmlMruList(string list): base(list) {}

			///<summary>
			///Initialize from the MRU shown by an instance of FileBar.
			///</summary>
			public XmlMruList(FileBar bar) {
				var x = bar.cbMru.Items;
				for(int i = 0, n = x.Count; i < n; i++) Add(bar.GetPathForMru(x[i].ToString()));
				select = bar.cbMru.SelectedIndex;
			}

			///<summary>
			///Put the MRU content to a FileBar instance.
			///nosel means don't select any item -- provided to make old positions visible.
			///</summary>
			public void Update(FileBar bar, bool nosel = false) {
				bar.cbMru.BeginUpdate();
				foreach(var s in this) bar.cbMru.Items.Add(bar.GetMruString(s));
				bar.cbMru.SelectedIndex = nosel ? -1 : select;
				bar.cbMru.EndUpdate();
			}
		}

		///<summary>
		///Ctor.
		///</summary>
		public FileBar() {

			cbMru.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

			UI.AddItems(this, btNew, btOpen, btAsNew, btSave, btSaveAs, spMru, cbMru);
			btNew.Click += OnNewClick;
			btOpen.Click += OnOpenClick;
			btAsNew.Click += OnAsNewClick;
			btSave.Click += OnSaveClick;
			btSaveAs.Click += OnSaveAsClick;
			cbMru.ComboBox.SelectedIndexChanged += OnMruSelected;

			cbMru.ComboBox.DrawMode = DrawMode.OwnerDrawFixed;
			cbMru.ComboBox.DrawItem += MruDrawItem;
		}

		///<summary>
		///Paints MRU items.
		///</summary>
		private void MruDrawItem(object sender, DrawItemEventArgs e) {

			e.DrawBackground();
			if(e.Index < 0) return;

			var path = GetPathForMru(cbMru.Items[e.Index].ToString());
			string name = Path.GetFileName(path);
			path = Path.GetDirectoryName(path);

			var r = e.Bounds;
			// The name column is half the combo width past a 106-pixel reserve plus 100, at least
			// 200, and clipped to the item width; e.g. a 506-pixel combo gives (506-106)/2+100 =
			// 300.
			int wn = Math.Min(r.Width, Math.Max(200, (cbMru.Width - 106)/ 2 + 100) - r.X);
			// The edit portion of the combo is drawn one pixel wider so its name column lines up
			// with the dropdown items.
			if((e.State & DrawItemState.ComboBoxEdit) != 0) wn++;
			var rn = new Rectangle(r.X, r.Y, wn, r.Height);
			// The path column starts 8 pixels after the name column, leaving room for the gray
			// divider drawn 4 pixels before it.
			var rp = new Rectangle(r.X + wn + 8, r.Y, r.Width - wn - 4, r.Height);

			TextRenderer.DrawText(e.Graphics, name, e.Font, rn, e.ForeColor, TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
			// With no width left for the path, only the file name is painted and the divider is
			// skipped.
			if(rp.Width > 0) {
				e.Graphics.DrawLine(Pens.Gray, rp.X - 4, r.Y, rp.X - 4, r.Y + r.Height);
				TextRenderer.DrawText(e.Graphics, path, cbMru.ComboBox.Font, rp, e.ForeColor, TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
			}
		}


		#region Abstract

		///<summary>
		///Save to the specified file.
		///</summary>
		protected abstract void Save(string path);

		///<summary>
		///Load from the specified file.
		///</summary>
		protected abstract void Load(string path);

		///<summary>
		///Clear the content -- called by CreateNew.
		///</summary>
		protected abstract void Clear();

		///<summary>
		///Returns DialogResult.No if clean (no chanages); otherwise asks Yes/No/Cancel.
		///</summary>
		protected abstract DialogResult AskToSave();

		///<summary>
		///Called upon any error with file save or load operations.
		///</summary>
		protected virtual void OnIOError(IOErrorArgs e) { }

		///<summary>
		///The descendent should handle PropertyChanged of any ChangeList's
		///contained in it or its children by MarkDirty; all new descendents
		///of ChangeList are automatically connected.
		///</summary>
		protected void ProcessPropertyChanged(object sender, PropertyChangedEventArgs e) {
			MarkDirty();
		}

		#endregion


		#region Automatics

		///<summary>
		///Return the name of the file for the specified pathname. To be overriden to
		///append an extension as needed.
		///</summary>
		protected virtual string GetName(string path) {
			return Path.GetFileName(path);
		}

		///<summary>
		///Create the MRU string. Do not add any file extension here
		///to allow independence on its actual case.
		///</summary>
		protected string GetMruString(string path) => GetMruString(GetName(path), path);

		///<summary>
		///Create the MRU string from specified name and path.
		///</summary>
		protected virtual string GetMruString(string name, string path) {
			// The four spaces and '@' are parsed back by GetPathForMru, so the two must change
			// together.
			return STR.Invariant("{0}    @{1}", name, Path.GetDirectoryName(path));
		}

		///<summary>
		///Full path for the specified MRU string.
		///</summary>
		protected virtual string GetPathForMru(string mru) {
			int i = mru.IndexOf("    @", StringComparison.Ordinal) + 4;
			// Assumes the MRU string layout of GetMruString: the name, four spaces, '@', then the
			// directory; the 4 removes those spaces. A string without that separator makes the
			// index 3 and Substring throws.
			return Path.Combine(mru.Substring(i + 1), mru.Substring(0, i - 4));
		}

		///<summary>
		///Changes the path and MRU list accordingly.
		///</summary>
		protected void SetPath(string path) {

			// Setting the same path again leaves the MRU order and selection untouched.
			if(this.path == path) return;
			this.path = path;
			name = GetName(path);
			// An empty path means an untitled document, so no MRU entry is selected and nothing is
			// added.
			if(path.Length == 0) {
				cbMru.SelectedIndex = -1;
				return;
			}

			string mru = GetMruString(name, path);
			int i = cbMru.Items.IndexOf(mru);
			
			// An existing entry is moved to the top instead of being inserted twice, so the list
			// never holds duplicates from here.
			if(i >= 0) ListUtil.SetIndex(cbMru.Items, i, 0);
			else cbMru.Items.Insert(0, mru);

			cbMru.SelectedIndex = 0;
			// Only one item can be over the limit after an insert, so removing the last one keeps
			// the list at mruMax.
			if(cbMru.Items.Count > mruMax) cbMru.Items.RemoveAt(cbMru.Items.Count - 1);
		}

		///<summary>
		///Unprotected Save to the path, returns true if successful.
		///</summary>
		protected bool CheckedSave(string path) {
			try {
				Save(path);
				return true;
			}
			catch(Exception e) {
				OnIOError(new IOErrorArgs(e, path, true));
				return false;
			}
		}

		///<summary>
		///Unprotected save to the current path; for use from descendents.
		///</summary>
		protected void Save() {
			if(path.Length > 0) CheckedSave(path);
		}

		///<summary>
		///Unprotected Load from the last path entered into the MRU, returns true if successful;
		///if unsuccessful, removes the path from the combo box.
		///</summary>
		protected bool CheckedLoad(string path) {
			try {
				Load(path);
				return true;
			}
			catch(Exception e) {
				OnIOError(new IOErrorArgs(e, path));
				// Suppresses OnMruSelected while the selection is put back, otherwise resetting
				// the index would start another load.
				reverting = true;
				// Restores the selection to the document still open, or none if it is untitled,
				// since the failed entry may have been the one selected.
				cbMru.SelectedIndex = this.path.Length == 0 ? -1 : cbMru.Items.IndexOf(GetMruString(name, this.path));
				int i = cbMru.Items.IndexOf(GetMruString(GetName(path), path));
				// The unreadable file is dropped from the MRU so it is not offered again.
				if(i >= 0) cbMru.Items.RemoveAt(i);
				reverting = false;
				return false;
			}
		}

		///<summary>
		///Unprotected Load from the current path; for use from descendents.
		///</summary>
		protected void Load() {
			if(path.Length > 0) CheckedLoad(path);
		}

		///<summary>
		///Save the file if modified. If no file, shows the Save as dialog. If the operation
		///is cancelled any way, returns false.
		///</summary>
		public virtual bool CheckSaved() {

			var answer = AskToSave();
			
			if(answer == DialogResult.Cancel) return false;
			if(answer == DialogResult.Yes) {
				// An untitled document needs a file name first; cancelling the dialog cancels the
				// whole operation.
				if(path.Length == 0) {
					if(ShowSaveDialog(true) != DialogResult.OK) return false;
					SetPath(SaveFileName);
				}
				// CheckedSave reports errors through OnIOError, and a failed save cancels the
				// operation.
				if(!CheckedSave(path)) return false;
			}
			
			return true;
		}

		///<summary>
		///Mark document as not modified.
		///</summary>
		protected virtual void NotDirty() {
			// New and As New stay enabled for a saved file, since it has a path to drop; an
			// untitled clean document has nothing to reset.
			btAsNew.Enabled = btNew.Enabled = path.Length > 0;
			btSave.Enabled = false;
		}

		///<summary>
		///Mark document as modified.
		///</summary>
		public virtual void MarkDirty() {
			btNew.Enabled = true;
			btSave.Enabled = true;
		}

		#endregion


		#region Public

		protected Button btNew = new Button("New", "Nový", FireImgs.New) { Enabled = false },
			   btOpen = new Button("Open", "Otevři", FireImgs.Open),
			   btAsNew = new Button("As New", "Jako nový", FireImgs.AsNew) { Enabled = false },
			   btSave = new Button("Save", "Ulož", FireImgs.Save) { Enabled = false },
			   btSaveAs = new Button("Save as", "Ulož jako", FireImgs.SaveAs);

		protected ToolStripSeparator spMru = new ToolStripSeparator();

		/// <summary>
		/// Combo-box with the list of recently used files.
		/// </summary>
		protected internal Combo cbMru = new Combo() { Fill = true };

		protected OpenFileDialog fdOpen = new OpenFileDialog();
		protected SaveFileDialog fdSave = new SaveFileDialog();

		///<summary>
		///The MRU combo-box items.
		///</summary>
		[ReadOnly(true)] public ComboBox.ObjectCollection MruItems { get { return cbMru.Items; } }

		///<summary>
		///Get or set the selecte MRU item's index. -1 means none.
		///</summary>
		// Set on the combo itself: Mono's ToolStripComboBox then selects the item at the old index once more,
		// after the load has moved the pick to the top.
		public int MruSelectedIndex { get { return cbMru.SelectedIndex; } set { cbMru.ComboBox.SelectedIndex = value; } }

		///<summary>
		///Create a new XmlMruList for the recently used files MRU, or null if the list is empty.
		///</summary>
		public XmlMruList GetMruList() {
			// The saved max is the current mruMax, so the limit survives a round trip through
			// SetMruList.
			return cbMru.Items.Count == 0 ? null : new XmlMruList(this) { max = mruMax };
		}

		///<summary>
		///Put the MRU content to a FileBar instance. If null, does nothing.
		///nosel means don't select any item -- provided to make old positions visible.
		///</summary>
		public void SetMruList(XmlMruList mru, bool nosel = false) {
			if(mru == null) return;
			// Items are appended to those already in the combo, not replacing them.
			mru.Update(this, nosel);
			// A lower max takes effect only on the next SetPath, which removes just one item per
			// call.
			mruMax = mru.max;
		}

		///<summary>
		///Make document as new by removing its path.
		///</summary>
		public virtual void MakeAsNew() {
			lastAction = LastActionType.AsNew;
			// The content is kept and only the path dropped, so the next Save asks for a file
			// name.
			SetPath("");
			btAsNew.Enabled = false;
		}

		///<summary>
		///Create a new document if user confirms the unsaved changes.
		///</summary>
		public virtual bool CreateNew() {
			lastAction = LastActionType.New;
			if(!CheckSaved()) return false;
			Clear();
			SetPath("");
			NotDirty();
			return true;
		}

		#endregion


		#region Protected

		///<summary>
		///Makes the document as new -- handles the btAsNew buton clicked.
		///</summary>
		protected virtual void OnAsNewClick(object sender, EventArgs e) => MakeAsNew();

		///<summary>
		///Creates a new document -- handles the btNew buton clicked.
		///</summary>
		protected virtual void OnNewClick(object sender, EventArgs e) => CreateNew();

		///<summary>
		///Loads a document from MRU, handles the MRU selected.
		///</summary>
		protected virtual void OnMruSelected(object sender, EventArgs e) {

			if(reverting) return;
			object si = cbMru.SelectedItem;
			if(si == null) return;

			string path = si.ToString();
			path = GetPathForMru(path);
			// Reselecting the open document does not reload it.
			if(path == this.path) return;

			lastAction = LastActionType.MruOpen;
			// CheckSaved runs before the load so that cancelling leaves the current document and
			// path as they were.
			if(!CheckSaved()) return;
			// On a failed load CheckedLoad has already restored the selection and removed the
			// entry.
			if(!CheckedLoad(path)) return;

			SetPath(path);
			NotDirty();
		}

		///<summary>
		///Handles the btOpen clicked.
		///</summary>
		protected virtual void OnOpenClick(object sender, EventArgs e) {

			lastAction = LastActionType.Open;
			if(!CheckSaved()) return;
			if(ShowOpenDialog(true) != DialogResult.OK) return;
			if(!CheckedLoad(OpenFileName)) return;

			SetPath(OpenFileName);
			NotDirty();
		}

		///<summary>
		///Handles the btSave clicked.
		///</summary>
		protected virtual void OnSaveClick(object sender, EventArgs e) {

			lastAction = LastActionType.Save;
			if(path.Length == 0) {
				if(ShowSaveDialog(true) != DialogResult.OK) return;
				SetPath(SaveFileName);
			}
			if(!CheckedSave(path)) return;
			NotDirty();
		}

		///<summary>
		///Handles the btSaveAs clicked.
		///</summary>
		protected virtual void OnSaveAsClick(object sender, EventArgs e) {

			lastAction = LastActionType.SaveAs;
			// Prefills the dialog with the current file; ShowSaveDialog then also sets its
			// directory and name.
			if(path.Length > 0) SaveFileName = path;
			if(ShowSaveDialog(true) != DialogResult.OK) return;

			SetPath(SaveFileName);
			if(!CheckedSave(path)) return;
			NotDirty();
		}

		///<summary>
		///Shows the Open dialog and returns the result.
		///</summary>
		///<param name="update">If setting the InitialDirectory pro[perly</param>
		public DialogResult ShowOpenDialog(bool update = true) {

			if(update) {
				if(path.Length > 0) OpenDirectory = Path.GetDirectoryName(path);
				// The file name is cleared so the dialog does not preselect the previous choice.
				OpenFileName = "";
			}
			DialogResult dr = fdOpen.ShowDialog();
			// The chosen file becomes the default for the next Save as.
			if(dr == DialogResult.OK) SaveFileName = OpenFileName;

			return dr;
		}

		///<summary>
		///Shows the Save dialog and returns the result.
		///</summary>
		///<param name="update">If setting the InitialDirectory and FileName properly</param>
		public DialogResult ShowSaveDialog(bool update = true) {

			if(update && path.Length > 0) {
				SaveDirectory = Path.GetDirectoryName(path);
				SaveFileName = Path.GetFileName(path);
			}

			return fdSave.ShowDialog();
		}

		///<summary>
		///The resulting file name as selected in the open dialog.
		///</summary>
		[Default("")]
		public string OpenFileName { get { return fdOpen.FileName; } set { fdOpen.FileName = value; } }

		///<summary>
		///The resulting file name as selected in the save dialog.
		///</summary>
		[Default("")]
		public string SaveFileName { get { return fdSave.FileName; } set { fdSave.FileName = value; } }

		///<summary>
		///Open dialog's initial directory ; if empty, the working directory will be shown.
		///</summary>
		[Default("")]
		public string OpenDirectory { get { return fdOpen.InitialDirectory; } set { fdOpen.InitialDirectory = value; } }

		///<summary>
		///Save dialog's initial directory ; if empty, the working directory will be shown.
		///</summary>
		[Default("")]
		public string SaveDirectory { get { return fdSave.InitialDirectory; } set { fdSave.InitialDirectory = value; } }

		///<summary>
		///Default extension appended to FileName resulting from both the dialogs.
		///</summary>
		[Default("")]
		public string DefaultExt {
			get { return fdOpen.DefaultExt; }
			set { fdOpen.DefaultExt  = fdSave.DefaultExt = value; }
		}

		///<summary>
		///Available file filters. Example: "Meshes (*.bl3)|*.bl3|All (*.*)|*.*".
		///</summary>
		[Default("")]
		public string Filter {
			get { return fdSave.Filter; }
			set { fdOpen.Filter = fdSave.Filter = value; }
		}

		///<summary>
		///Open filters only (if e.g. native images are also supported for Save as).
		///</summary>
		[Default("")]
		public string OpenFilter {
			get { return fdOpen.Filter; }
			set { fdOpen.Filter = value; }
		}

		///<summary>
		///Load from the specified path if user confirms discarding any unsaved changes.
		///Returns true on success.
		///</summary>
		public bool Open(string path) {
			if(!CheckSaved()) return false;
			if(!CheckedLoad(path)) return false;
			SetPath(path);
			NotDirty();
			return true;
		}

		///<summary>
		///Default File menu used if no context menu is attached.
		///</summary>
		[Browsable(false)]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Ctx FileContextMenu {
			get {
				// The menu is built on first access only, so overrides of CreateFileContextMenu
				// must set ctxmnu.
				if(ctxmnu == null) CreateFileContextMenu();
				return ctxmnu;
			}
		}

		///<summary>
		///Create the file menu for the 'new' tab.
		///</summary>
		protected virtual void CreateFileContextMenu() {

			ctxmnu = new Ctx();

			miNew = new MenuItem("New", "Nový", FireImgs.New);
			miOpen = new MenuItem("Open", "Otevři", FireImgs.Open);
			miAsNew = new MenuItem("As New", "Jako nový", FireImgs.AsNew);
			miSave = new MenuItem("Save", "Ulož", FireImgs.Save);
			miSaveAs = new MenuItem("Save as", "Ulož jako", FireImgs.SaveAs);
			UI.AddItems(ctxmnu, miNew, miOpen, miAsNew, miSave, miSaveAs);

			ctxmnu.Opening += OnMenuOpening;
			miNew.Click += OnNewClick;
			miOpen.Click += OnOpenClick;
			miAsNew.Click += OnAsNewClick;
			miSave.Click += OnSaveClick;
			miSaveAs.Click += OnSaveAsClick;
		}

		///<summary>
		///Set visible corresponding state of items of the File menu that is
		///opening as OnOpening.
		///</summary>
		protected virtual void OnMenuOpening(object sender, System.ComponentModel.CancelEventArgs e) {
			// The menu mirrors the toolbar buttons, which hold the enabled state set by NotDirty
			// and MarkDirty.
			miNew.Enabled = btNew.Enabled;
			miOpen.Enabled = btOpen.Enabled;
			miAsNew.Enabled = btAsNew.Enabled;
			miSave.Enabled = btSave.Enabled;
			miSaveAs.Enabled = btSaveAs.Enabled;
		}

		#endregion

		#region API

		///<summary>
		///Path to the current (last accessed) document.
		///</summary>
		public string FilePath { get { return path; } }

		///<summary>
		///Name form the path to the current (last accessed) document.
		///</summary>
		public string FileName { get { return name; } }

		///<summary>
		///Have proper condition check and perform the New button's Click.
		///</summary>
		public void PerformNewClick() => btNew.PerformClick();

		///<summary>
		///Have proper condition check and perform the AsNew button's Click.
		///</summary>
		public void PerformAsNewClick() => btAsNew.PerformClick();

		///<summary>
		///Proper condition check and performthe Open button's Click.
		///</summary>
		public void PerformOpenClick() => btOpen.PerformClick();

		///<summary>
		///Have proper condition check and perform the Save button's Click.
		///</summary>
		public void PerformSaveClick() => btSave.PerformClick();

		///<summary>
		///Have proper condition check and perform the SaveAs button's Click.
		///</summary>
		public void PerformSaveAsClick() => btSaveAs.PerformClick();

		///<summary>
		///Selects a recently used item in the MRU -- same as cbMru.SelectedIndex, but may perform additional actions.
		///</summary>
		public void Select(int idx) => cbMru.SelectedIndex = idx;

		#endregion
	}
}
