/*
 * Drives the context toolbar for the property grid. Build inspects the selected grid row and
 * climbs toward its ancestors until it reaches an object that offers some action. It then shows or
 * hides the delete, move, add, action and Dallas-search items to match. Build leaves its findings
 * in shared fields (value, row, list, desc, prow, parent, plist, root and the capability flags),
 * and every click handler here reads those fields, so a handler acts on whatever the last Build
 * saw. UpdateAddList fills the sibling, inner and cross-list groups with reused buttons, one per
 * creatable type, and OnCreate later instantiates the type of the clicked button.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

#region QuateRix

#line 1 "QuateRix.cs"
public partial class QuateRix : Solvario.FireForm, Solvario.ILangAware, System.Windows.Forms.IMessageFilter {
#line 2 "QuateRix.cs"
  private partial class Tools : Solvario.Strip.Table {

#line 51 "QuateRix.cs"
    /// <summary>
    /// Recomputes the whole strip from the currently selected row. With no row, or when nothing up
    /// the ancestor chain offers an action, it falls back to ShowNoSelection.
    /// </summary>
    public void Build() {
#line 52 "QuateRix.cs"
      // Tooltips follow the inverse of UISTT.ShowHelp; ItemMouseEnter copies the same text into
      // HELP either way.
      QuateRix.TOOLS.ShowItemToolTips = !QuateRix.UISTT.ShowHelp;
#line 53 "QuateRix.cs"
      // Cleared first so that, with no row at all, ShowNoSelection compares null against C7BAR.it.
      value = null;
#line 54 "QuateRix.cs"
      if (row != null) {
#line 55 "QuateRix.cs"
        // A row whose own descriptor isn't an IDescriptor, but whose parent row itself implements
        // IDescriptor, is replaced by that parent row, so the search starts at an object the
        // toolbar can act on.
        if ((!(row.Descriptor is Solvario.IDescriptor)) && (row.Parent is Solvario.IDescriptor)) {
#line 56 "QuateRix.cs"
          row = (Solvario.Grid.Reflected)row.Parent;
        }
#line 57 "QuateRix.cs"
        value = row.Value;
#line 58 "QuateRix.cs"
        IListSource lsrc = value as IListSource;
#line 59 "QuateRix.cs"
        // A list source gives its inner list only when ContainsListCollection is true; otherwise
        // the value is taken as an IList directly. For anything else list stays null, which later
        // turns inner adding off.
        list = (lsrc != null) && lsrc.ContainsListCollection ? lsrc.GetList() : value as IList;
        int n;
        Solvario.XmlItemAttribute[] inna;
        Solvario.XmlItemAttribute[] sisa;
        bool isCmd;
        bool isProg;
#line 60 "QuateRix.cs"
        // Unbounded climb: each pass evaluates the current value, and n counts passes, so n > 1
        // afterwards means the loop moved up at least one level.
        for (n=1; ; n++) {
#line 61 "QuateRix.cs"
          // The row's descriptor is preferred; the value itself is tried when the row has none.
          desc = (row == null ? null : row.Descriptor as Solvario.IDescriptor) ?? value as Solvario.IDescriptor;
#line 62 "QuateRix.cs"
          prow = row == null ? null : (Solvario.Grid.Reflected)row.Parent;
#line 63 "QuateRix.cs"
          // The parent comes from the parent row's value when there is one, else from the
          // descriptor's Parent, which covers a row at the top of the grid.
          parent = prow == null ? desc == null ? null : (object)desc.Parent : prow.Value;
#line 64 "QuateRix.cs"
          lsrc = parent as IListSource;
#line 65 "QuateRix.cs"
          // Root decides the extra tool groups later: the parent when known, otherwise the value
          // itself.
          root = parent ?? value;
#line 66 "QuateRix.cs"
          plist = (lsrc != null) && lsrc.ContainsListCollection ? lsrc.GetList() : parent as IList;
#line 67 "QuateRix.cs"
          canDelete = (desc != null) && desc.CanDelete;
#line 68 "QuateRix.cs"
          // Moving is offered only when the descriptor's Parent is the same object as the parent
          // found here or as its list, so Move acts on the collection this row is shown under.
          movable = (desc != null) && desc.IsMovable && ((desc.Parent == parent) || (desc.Parent == plist));
          addinn = list != null && desc != null && desc.CanAddInner;
          addsib = row != null && plist != null && desc != null && desc.CanAddSibling;
#line 69 "QuateRix.cs"
          inna    = null;
#line 70 "QuateRix.cs"
          sisa    = null;
#line 71 "QuateRix.cs"
          // Commands are recognised as deletable Executables; a Program is the subset that also
          // keeps its own name in the Run Action caption.
          isCmd    = canDelete && (value is Level.C7.Executable);
#line 72 "QuateRix.cs"
          isProg    = isCmd && (value is Level.C7.Program);
#line 73 "QuateRix.cs"
          // A Program gets no sibling group and can't be moved from here, even if its descriptor
          // allows it.
          if (isProg) {
#line 74 "QuateRix.cs"
            addsib = false;
#line 75 "QuateRix.cs"
            movable = false;
          }
#line 76 "QuateRix.cs"
          if (addinn) {
#line 77 "QuateRix.cs"
            // Creatable inner types are the XmlItemAttribute entries on the value's type, with
            // internal ones dropped by NoInternals; an empty result turns the inner group off.
            inna    = Solvario.XmlItemAttribute.NoInternals<Solvario.XmlItemAttribute>(Solvario.TYPE.GetAttributes<Solvario.XmlItemAttribute>(value.GetType()));
#line 78 "QuateRix.cs"
            if (inna.Length == 0) {
#line 79 "QuateRix.cs"
              inna    = null;
#line 80 "QuateRix.cs"
              addinn = false;
            }
          }
#line 81 "QuateRix.cs"
          if (addsib) {
#line 82 "QuateRix.cs"
            // Same rule for siblings, read from the parent's type; parent can't be null here
            // because plist was derived from it.
            sisa    = Solvario.XmlItemAttribute.NoInternals<Solvario.XmlItemAttribute>(Solvario.TYPE.GetAttributes<Solvario.XmlItemAttribute>(parent.GetType()));
#line 83 "QuateRix.cs"
            if (sisa.Length == 0) {
#line 84 "QuateRix.cs"
              sisa    = null;
#line 85 "QuateRix.cs"
              addsib = false;
            }
          }
#line 86 "QuateRix.cs"
          bool canAdd = addinn || addsib;
#line 87 "QuateRix.cs"
          // Stop at the first level that allows anything, or at a top-level row directly under a
          // DeviceList or IOList, which still gets the device tools. Example: a plain property row
          // with no actions climbs to its owning object; if that object is deletable, the loop
          // ends there with n = 2.
          if (canDelete || movable || canAdd || (prow == null && (parent is Level.C7.DeviceList || parent is Level.C7.IOList))) {
#line 93 "QuateRix.cs"
            break;
          }
#line 94 "QuateRix.cs"
          // Reaching the top of the grid without any action means there is nothing to offer.
          if (prow == null) {
            ShowNoSelection();
            return;
          }
#line 95 "QuateRix.cs"
          // Climb one level; list moves along so it stays the collection of the new value.
          value = parent;
#line 96 "QuateRix.cs"
          row = prow;
#line 97 "QuateRix.cs"
          list = plist;
        }
#line 99 "QuateRix.cs"
        // When the loop climbed and both groups would show more than five types, the sibling group
        // is dropped. Example: 6 inner and 8 sibling types after one climb leaves only the 6 inner
        // buttons.
        if ((addinn && addsib) && ((n>1) && ((sisa.Length>5) && (inna.Length>5)))) {
#line 102 "QuateRix.cs"
          sisa = null;
#line 103 "QuateRix.cs"
          addsib = false;
        }
#line 105 "QuateRix.cs"
        pdisp = null;
#line 106 "QuateRix.cs"
        pname = null;
#line 107 "QuateRix.cs"
        // Sibling captions need the parent's display attribute and name, which UpdateAddSwitch
        // reads from pdisp and pname.
        if (addsib) {
#line 108 "QuateRix.cs"
          pdisp = Solvario.TYPE.GetAttribute<Solvario.DisplayAttribute>(parent.GetType());
#line 109 "QuateRix.cs"
          pname = GetName(parent);
        }
#line 110 "QuateRix.cs"
        adisp = Solvario.TYPE.GetAttribute<Solvario.DisplayAttribute>(value.GetType());
#line 111 "QuateRix.cs"
        name = GetName(value);
#line 112 "QuateRix.cs"
        // With the second panel collapsed the strip isn't shown at all, but the fields above are
        // already updated for the click handlers.
        if (QuateRix.RDIV.Panel2Collapsed) {
          ShowNoSelection();
          return;
        }
#line 113 "QuateRix.cs"
        // Layout is suspended while many items change visibility and text, and resumed once at the
        // end.
        this.SuspendLayout();
#line 114 "QuateRix.cs"
        // ins is the sibling group. Its switch button appears only with addsib, and UpdateAddList
        // given a null array removes any of its previous buttons.
        ins.button.Visible = addsib;
#line 115 "QuateRix.cs"
        if (addsib)
#line 116 "QuateRix.cs"
          UpdateAddSwitch();
#line 117 "QuateRix.cs"
        UpdateAddList(ins, sisa);
#line 118 "QuateRix.cs"
        ins.sep.Visible = addsib && isProg;
#line 119 "QuateRix.cs"
        // The new-action and run-action items appear for any command; the separator after Run
        // Action is left out for a Program.
        NewActionButton.Visible = isCmd;
#line 120 "QuateRix.cs"
        NewActionSeparator.Visible = isCmd;
#line 121 "QuateRix.cs"
        RunActionButton.Visible = isCmd;
#line 122 "QuateRix.cs"
        RunActionSeparator.Visible = isCmd && !isProg;
#line 123 "QuateRix.cs"
        if (canDelete) {
#line 124 "QuateRix.cs"
          // The display attribute's word goes before the name only when it has an English word,
          // and the Czech text then uses CzWhat. Without it the caption is just "Delete " plus the
          // name.
          if ((adisp == null) || (adisp.EnWord == null)) {
#line 125 "QuateRix.cs"
            DeleteButton.CzText = "Smaž " + name;
#line 126 "QuateRix.cs"
            DeleteButton.EnText = "Delete " + name;
          }
          else {
#line 128 "QuateRix.cs"
            DeleteButton.CzText = Solvario.STR.Invariant("Smaž {0} {1}", adisp.CzWhat, name);
#line 129 "QuateRix.cs"
            DeleteButton.EnText = Solvario.STR.Invariant("Delete {0} {1}", adisp.EnWord, name);
          }
#line 130 "QuateRix.cs"
          if (isCmd) {
#line 131 "QuateRix.cs"
            // Run Action always targets a Program: the value itself, or the parent of a Command.
            // The cast requires every non-Program command to have a Program parent.
            Level.C7.Program program = isProg ? (Level.C7.Program)value : (Level.C7.Program)((Level.C7.Command)value).Parent;
#line 132 "QuateRix.cs"
            string progName = isProg ? name : GetName(program);
#line 133 "QuateRix.cs"
            RunActionButton.CzText = "Spusť akci " + progName;
#line 134 "QuateRix.cs"
            RunActionButton.EnText = "Run Action " + progName;
          }
        }
#line 136 "QuateRix.cs"
        MoveSeparator.Visible = canDelete && movable;
#line 137 "QuateRix.cs"
        MoveLabel.Visible = movable;
#line 138 "QuateRix.cs"
        if (movable) {
#line 139 "QuateRix.cs"
          // Same word-or-no-word rule as the delete caption.
          if ((adisp == null) || (adisp.EnWord == null)) {
#line 140 "QuateRix.cs"
            MoveLabel.CzText = Solvario.STR.Invariant("Přesuň {0}:", name);
#line 141 "QuateRix.cs"
            MoveLabel.EnText = Solvario.STR.Invariant("Move {0}:", name);
          }
          else {
#line 143 "QuateRix.cs"
            MoveLabel.CzText = Solvario.STR.Invariant("Přesuň {0} {1}:", adisp.CzWhat, name);
#line 144 "QuateRix.cs"
            MoveLabel.EnText = Solvario.STR.Invariant("Move {0} {1}:", adisp.EnWord, name);
          }
        }
#line 146 "QuateRix.cs"
        MoveUpButton.Visible = movable;
#line 147 "QuateRix.cs"
        // Both arrows stay visible together but are each enabled by CanMove for their own
        // direction, true meaning up as in OnMoveUp.
        MoveUpButton.Enabled = movable && desc.CanMove(true);
#line 148 "QuateRix.cs"
        MoveDownButton.Visible = movable;
#line 149 "QuateRix.cs"
        MoveDownButton.Enabled = movable && desc.CanMove(false);
#line 150 "QuateRix.cs"
        Level.D7.Obj obj = value as Level.D7.Obj;
#line 151 "QuateRix.cs"
        // Moving out of or into a container applies only to D7 objects other than pages and system
        // menus. The parent is cast to Container, so every such object must sit in one.
        if ((obj == null) || (obj is Level.D7.Page) || (obj is Level.D7.SysMenu)) {
#line 152 "QuateRix.cs"
          MoveOutButton.Visible = false;
#line 153 "QuateRix.cs"
          MoveIntoButton.Visible = false;
        }
        else {
#line 155 "QuateRix.cs"
          MoveOutButton.Visible = true;
#line 156 "QuateRix.cs"
          MoveIntoButton.Visible = true;
#line 157 "QuateRix.cs"
          Level.D7.Container cont = (Level.D7.Container)obj.Parent;
#line 158 "QuateRix.cs"
          // Leaving is blocked when the container is a Page. Entering needs the very next row to
          // be a Container: rows [obj, container] give next = 1, so Into is enabled, while obj as
          // the last row gives next == Count and Into is disabled.
          MoveOutButton.Enabled = !(cont is Level.D7.Page);
#line 159 "QuateRix.cs"
          int next = cont.Rows.IndexOf(obj) + 1;
#line 160 "QuateRix.cs"
          MoveIntoButton.Enabled = (next < cont.Rows.Count) && (cont.Rows[next] is Level.D7.Container);
        }
#line 161 "QuateRix.cs"
        // The inner group's separator shows for a Program, or when inner adding comes with sibling
        // adding or moving.
        add.sep.Visible = isProg || (addinn && (addsib | movable));
#line 162 "QuateRix.cs"
        add.label.Visible = addinn;
#line 163 "QuateRix.cs"
        if (addinn) {
#line 164 "QuateRix.cs"
          // There are four caption forms, chosen by which of EnItem and EnWord exist; the Czech
          // text uses CzItem and CzWord in the same slots. Example: EnItem "Step", EnWord
          // "Program" and name "Main" give "Add Step into Program Main:".
          if ((adisp == null) || ((adisp.EnItem == null) && (adisp.EnWord == null))) {
#line 165 "QuateRix.cs"
            add.label.CzText = Solvario.STR.Invariant("Přidej do {0}:", name);
#line 166 "QuateRix.cs"
            add.label.EnText = Solvario.STR.Invariant("Add into {0}:", name);
          }
          else if (adisp.EnWord == null) {
#line 168 "QuateRix.cs"
            add.label.CzText = Solvario.STR.Invariant("Přidej {0} do {1}:", adisp.CzItem, name);
#line 169 "QuateRix.cs"
            add.label.EnText = Solvario.STR.Invariant("Add {0} into {1}:", adisp.EnItem, name);
          }
          else if (adisp.EnItem == null) {
#line 171 "QuateRix.cs"
            add.label.CzText = Solvario.STR.Invariant("Přidej do {0} {1}:", adisp.CzWord, name);
#line 172 "QuateRix.cs"
            add.label.EnText = Solvario.STR.Invariant("Add into {0} {1}:", adisp.EnWord, name);
          }
          else {
#line 174 "QuateRix.cs"
            add.label.CzText = Solvario.STR.Invariant("Přidej {0} do {1} {2}:", adisp.CzItem, adisp.CzWord, name);
#line 175 "QuateRix.cs"
            add.label.EnText = Solvario.STR.Invariant("Add {0} into {1} {2}:", adisp.EnItem, adisp.EnWord, name);
          }
        }
#line 177 "QuateRix.cs"
        // Called even when addinn is false: inna is then null, which removes the previous inner
        // buttons.
        UpdateAddList(add, inna);
#line 178 "QuateRix.cs"
        DeleteSeparator.Visible = canDelete;
#line 179 "QuateRix.cs"
        DeleteButton.Visible = canDelete;
#line 180 "QuateRix.cs"
        // Root chooses the extra tools. Device and IO lists get the search and per-device buttons,
        // a Book gets Paste, and anything else hides them all.
        if ((root is Level.C7.DeviceList) || (root is Level.C7.IOList)) {
#line 181 "QuateRix.cs"
          OtherToolsSeparator.Visible = true;
#line 182 "QuateRix.cs"
          OtherToolsSeparator2.Visible = true;
#line 183 "QuateRix.cs"
          SearchDallasButton.Enabled = QuateRix.CONNECTED;
#line 184 "QuateRix.cs"
          // Available is read before Visible changes, so the per-device buttons are shown or
          // hidden only when the search button itself changes state, not on every rebuild.
          bool availableDallasButton = SearchDallasButton.Available;
#line 185 "QuateRix.cs"
          SearchDallasButton.Visible = true;
#line 186 "QuateRix.cs"
          PasteButton.Visible = false;
#line 187 "QuateRix.cs"
          ColorizeDallasButtons();
#line 188 "QuateRix.cs"
          if (!availableDallasButton) foreach (DlsBtn db in DallasButtons) db.Visible = true;
        }
        else if (root is Level.C7.Book) {
#line 190 "QuateRix.cs"
          OtherToolsSeparator.Visible = true;
#line 191 "QuateRix.cs"
          OtherToolsSeparator2.Visible = true;
#line 192 "QuateRix.cs"
          PasteButton.Visible = true;
#line 193 "QuateRix.cs"
          bool availableDallasButton = SearchDallasButton.Available;
#line 194 "QuateRix.cs"
          SearchDallasButton.Visible = false;
#line 195 "QuateRix.cs"
          if (availableDallasButton) foreach (DlsBtn db in DallasButtons) db.Visible = false;
        }
        else {
#line 197 "QuateRix.cs"
          OtherToolsSeparator.Visible = false;
#line 198 "QuateRix.cs"
          OtherToolsSeparator2.Visible = false;
#line 199 "QuateRix.cs"
          PasteButton.Visible = false;
#line 200 "QuateRix.cs"
          bool availableDallasButton = SearchDallasButton.Available;
#line 201 "QuateRix.cs"
          SearchDallasButton.Visible = false;
#line 202 "QuateRix.cs"
          if (availableDallasButton) foreach (DlsBtn db in DallasButtons) db.Visible = false;
        }
#line 204 "QuateRix.cs"
        // Monitor and timer lists offer adding into each other. A MonitorList root gets a group
        // that adds into C7BAR.it.Timers using TimerList's item types, and a TimerList root gets
        // the reverse. Rows described by OtherListPropDesc don't get the group.
        if ((root is Level.C7.MonitorList) && !(row.Descriptor is Level.C7.NListConverter.OtherListPropDesc)) {
#line 206 "QuateRix.cs"
          add2xsep.Visible = true;
#line 207 "QuateRix.cs"
          add2.sep.Visible = true;
#line 208 "QuateRix.cs"
          add2.label.Visible = true;
#line 209 "QuateRix.cs"
          // The tag is the target collection that OnCreate adds to for this group.
          add2.tag = QuateRix.C7BAR.it.Timers;
#line 210 "QuateRix.cs"
          Type t = typeof(Level.C7.TimerList);
#line 211 "QuateRix.cs"
          Solvario.DisplayAttribute ad = Solvario.TYPE.GetAttribute<Solvario.DisplayAttribute>(t);
#line 212 "QuateRix.cs"
          add2.label.CzText = Solvario.STR.Invariant("Přidej do {0}:", ad.CZ);
#line 213 "QuateRix.cs"
          add2.label.EnText = Solvario.STR.Invariant("Add into {0}:", ad.EN);
#line 214 "QuateRix.cs"
          // Attributes are read with GetCustomAttributes with inherit set to true, then pass
          // through the same internal filter as the other groups.
          UpdateAddList(add2, Solvario.XmlItemAttribute.NoInternals<Solvario.XmlItemAttribute>(t.GetCustomAttributes(typeof(Solvario.XmlItemAttribute), true)));
        }
#line 215 "QuateRix.cs"
        else if ((root is Level.C7.TimerList) && !(row.Descriptor is Level.C7.NListConverter.OtherListPropDesc)) {
#line 217 "QuateRix.cs"
          add2xsep.Visible = true;
#line 218 "QuateRix.cs"
          add2.sep.Visible = true;
#line 219 "QuateRix.cs"
          add2.label.Visible = true;
#line 220 "QuateRix.cs"
          add2.tag = QuateRix.C7BAR.it.Monitors;
#line 221 "QuateRix.cs"
          Type t = typeof(Level.C7.MonitorList);
#line 222 "QuateRix.cs"
          Solvario.DisplayAttribute ad = Solvario.TYPE.GetAttribute<Solvario.DisplayAttribute>(t);
#line 223 "QuateRix.cs"
          add2.label.CzText = Solvario.STR.Invariant("Přidej do {0}:", ad.CZ);
#line 224 "QuateRix.cs"
          add2.label.EnText = Solvario.STR.Invariant("Add into {0}:", ad.EN);
#line 225 "QuateRix.cs"
          UpdateAddList(add2, Solvario.XmlItemAttribute.NoInternals<Solvario.XmlItemAttribute>(t.GetCustomAttributes(typeof(Solvario.XmlItemAttribute), true)));
        }
        else {
#line 227 "QuateRix.cs"
          add2xsep.Visible = false;
#line 228 "QuateRix.cs"
          add2.sep.Visible = false;
#line 229 "QuateRix.cs"
          add2.label.Visible = false;
#line 230 "QuateRix.cs"
          add2.tag = null;
#line 231 "QuateRix.cs"
          // A null array empties the cross-list group.
          UpdateAddList(add2, null);
        }
#line 233 "QuateRix.cs"
        this.ResumeLayout();
#line 234 "QuateRix.cs"
        // The strip and the STATE panel are shown alternately, never together.
        Visible = true;
#line 235 "QuateRix.cs"
        STATE.Visible = false;
#line 236 "QuateRix.cs"
        return;
      }
      ShowNoSelection();
    }

    private void ShowNoSelection() {
#line 238 "QuateRix.cs"
      Visible = false;
#line 239 "QuateRix.cs"
      // The macros variant is shown when the object where the search ended is C7BAR.it; with no
      // row at all, value is null here.
      STATE.Macros = value == QuateRix.C7BAR.it;
#line 240 "QuateRix.cs"
      STATE.Visible = true;
    }

#line 241 "QuateRix.cs"
    /// <summary>
    /// Deletes what Build last settled on, using the descriptor Build found for it.
    /// </summary>
    internal void OnDelete(object sender, EventArgs e) {
#line 242 "QuateRix.cs"
      QuateRix.IDE.AcceptEditor();
#line 243 "QuateRix.cs"
      Delete(value, desc);
    }
#line 244 "QuateRix.cs"
    /// <summary>
    /// Usable without a toolbar instance: the descriptor defaults to the object itself when it is
    /// an IDescriptor. Nothing happens without a descriptor that allows deleting.
    /// </summary>
    internal static void Delete(object it, Solvario.IDescriptor desc=null) {
#line 245 "QuateRix.cs"
      if (desc == null) desc = it as Solvario.IDescriptor;
#line 246 "QuateRix.cs"
      if ((desc == null) || (!desc.CanDelete))
        return;
#line 247 "QuateRix.cs"
      Level.C7.Named name = it as Level.C7.Named;
#line 248 "QuateRix.cs"
      // A referenced named object needs confirmation. The message names the object, lists each
      // referencing entry on its own line and then asks the question; any answer but Yes cancels.
      // The language follows Solvario.Lang.cz.
      if ((name != null) && name.IsReferenced) {
#line 249 "QuateRix.cs"
        StringBuilder text = new StringBuilder();
#line 250 "QuateRix.cs"
        Solvario.STR.ln(Solvario.STR.add(text, Solvario.Lang.cz ? "Na {0} existují následující odkazy:" : "There are references to {0}", name.Name));
#line 251 "QuateRix.cs"
        foreach (Level.C7.RefList.Ref r in name.GetRefs())
#line 252 "QuateRix.cs"
          Solvario.STR.ln(Solvario.STR.add(text, r.Name));
#line 253 "QuateRix.cs"
        Solvario.STR.ln(text);
#line 254 "QuateRix.cs"
        Solvario.STR.add(text, Solvario.Lang.cz ? "Skutečně chcete tento objekt smazat?" : "Do you really want to delete it?");
#line 255 "QuateRix.cs"
        if (DialogResult.Yes != MessageBox.Show(QuateRix.IDE, text.ToString(), Solvario.Lang.cz ? "QuateRix: Potvrzení smazání" : "QuateRix: Delete Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
          return;
      }
#line 256 "QuateRix.cs"
      // The deletion itself is left to the descriptor.
      desc.Delete();
    }
#line 257 "QuateRix.cs"
    private void OnMoveUp(object sender, EventArgs e) {
#line 258 "QuateRix.cs"
      QuateRix.IDE.AcceptEditor();
#line 259 "QuateRix.cs"
      if ((desc == null) || (!desc.CanMove(true)))
        return;
#line 260 "QuateRix.cs"
      // Value and prow are copied to locals before Move. Afterwards the same object is looked up
      // among prow's children and reselected; without a parent row nothing is reselected.
      object now = value;
#line 261 "QuateRix.cs"
      Solvario.Grid.Reflected cli = prow;
#line 262 "QuateRix.cs"
      QuateRix.IDE.AcceptEditor();
#line 263 "QuateRix.cs"
      desc.Move(true);
#line 264 "QuateRix.cs"
      if (cli != null)
#line 265 "QuateRix.cs"
        select(now, cli);
    }

#line 266 "QuateRix.cs"
    private void OnMoveDown(object sender, EventArgs e) {
#line 267 "QuateRix.cs"
      // Mirror of OnMoveUp, checking and moving with false for the downward direction.
      QuateRix.IDE.AcceptEditor();
#line 268 "QuateRix.cs"
      if ((desc == null) || (!desc.CanMove(false)))
        return;
#line 269 "QuateRix.cs"
      object now = value;
#line 270 "QuateRix.cs"
      Solvario.Grid.Reflected cli = prow;
#line 271 "QuateRix.cs"
      QuateRix.IDE.AcceptEditor();
#line 272 "QuateRix.cs"
      desc.Move(false);
#line 273 "QuateRix.cs"
      if (cli != null)
#line 274 "QuateRix.cs"
        select(now, cli);
    }

#line 275 "QuateRix.cs"
    /// <summary>
    /// Lifts a D7 object out of its container. It is removed from the container's Rows and inserted
    /// into the container's List at the container's Index, so it takes that position and the
    /// entries from there on shift by one.
    /// </summary>
    internal void MoveOutClick(object sender, EventArgs e) {
#line 276 "QuateRix.cs"
      QuateRix.IDE.AcceptEditor();
#line 277 "QuateRix.cs"
      if ((!(value is Level.D7.Obj)) || (value is Level.D7.Page))
        return;
#line 278 "QuateRix.cs"
      Level.D7.Obj obj = (Level.D7.Obj)value;
#line 279 "QuateRix.cs"
      Level.D7.Container cont = (Level.D7.Container)obj.Parent;
#line 280 "QuateRix.cs"
      QuateRix.IDE.AcceptEditor();
#line 281 "QuateRix.cs"
      cont.Rows.Remove(obj);
#line 282 "QuateRix.cs"
      cont.List.Insert(cont.Index, obj);
    }

#line 283 "QuateRix.cs"
    /// <summary>
    /// Pushes a D7 object into the container directly after it, as that container's first row.
    /// </summary>
    internal void MoveIntoClick(object sender, EventArgs e) {
#line 284 "QuateRix.cs"
      QuateRix.IDE.AcceptEditor();
#line 285 "QuateRix.cs"
      if ((!(value is Level.D7.Obj)) || (value is Level.D7.Page))
        return;
#line 286 "QuateRix.cs"
      Level.D7.Obj obj = (Level.D7.Obj)value;
#line 287 "QuateRix.cs"
      Level.D7.Container cont = (Level.D7.Container)obj.Parent;
#line 288 "QuateRix.cs"
      int index = cont.Rows.IndexOf(obj);
#line 289 "QuateRix.cs"
      // The last row has no successor: with 3 rows, index 2 gives 3 >= 3 and nothing happens.
      if (index + 1 >= cont.Rows.Count)
#line 290 "QuateRix.cs"
        return;
#line 291 "QuateRix.cs"
      Level.D7.Container nextCont = cont.Rows[index + 1] as Level.D7.Container;
#line 292 "QuateRix.cs"
      if (nextCont == null)
#line 293 "QuateRix.cs"
        return;
#line 294 "QuateRix.cs"
      QuateRix.IDE.AcceptEditor();
#line 295 "QuateRix.cs"
      // Removing first leaves the nextCont reference valid, even though its index in Rows drops by
      // one.
      cont.Rows.RemoveAt(index);
#line 296 "QuateRix.cs"
      nextCont.Rows.Insert(0, obj);
    }

#line 297 "QuateRix.cs"
    /// <summary>
    /// Selects the first child of prow whose value equals value by object.Equals; if none matches,
    /// the selection stays as it was.
    /// </summary>
    internal static void select(object value, Solvario.Grid.Reflected prow) {
#line 298 "QuateRix.cs"
      for (int i = 0; i < prow.Count; i++) {
#line 299 "QuateRix.cs"
        if (object.Equals(prow[i].Value, value)) {
#line 300 "QuateRix.cs"
          QuateRix.PROPS.Selected = prow[i];
#line 301 "QuateRix.cs"
          break;
        }
      }
    }

#line 302 "QuateRix.cs"
    /// <summary>
    /// Shows one button per attribute right after the group's label, or its switch button. It
    /// reuses the group's pooled AddBtn items and creates new ones only when the pool is too small.
    /// Example: a pool of 3 with 2 in use and 4 attributes removes the 2, reinserts the 3 pooled
    /// buttons, then creates 1 more, leaving used = 4 and a pool of 4.
    /// </summary>
    public void UpdateAddList(AddList list, Solvario.XmlItemAttribute[] attrs) {
#line 303 "QuateRix.cs"
      list.attrs = attrs;
#line 304 "QuateRix.cs"
      int num = attrs == null ? 0 : attrs.Length;
#line 305 "QuateRix.cs"
      // Every button shown last time is taken off the strip that owns it, counting used back to 0;
      // pooled buttons stay in the list for reuse.
      while (list.used > 0) {
#line 306 "QuateRix.cs"
        AddBtn btn = list[--list.used];
#line 307 "QuateRix.cs"
        btn.Owner.Items.Remove(btn);
      }
#line 308 "QuateRix.cs"
      ToolStripItemCollection items = this.Items;
#line 309 "QuateRix.cs"
      // used is 0 by now, so the anchor is the label, or the switch button when the group has no
      // label. If the anchor isn't in this strip, IndexOf gives -1 and insertion starts at index
      // 0.
      int num2 = items.IndexOf(list.used > 0 ? (ToolStripItem)list[list.used - 1] : ((ToolStripItem)list.label ?? (ToolStripItem)list.button)) + 1;
#line 310 "QuateRix.cs"
      while ((list.used < num) && (list.used < list.Count)) {
#line 311 "QuateRix.cs"
        items.Insert(num2++, list[list.used++]);
      }
#line 312 "QuateRix.cs"
      // Only reached when the pool ran out. New buttons share one set of handlers, keep their
      // group and index for OnCreate, and join the pool.
      if (list.used != num) {
#line 313 "QuateRix.cs"
        EventHandler click      = new EventHandler(OnCreate);
#line 314 "QuateRix.cs"
        EventHandler mouseEnter = new EventHandler(ItemMouseEnter);
#line 315 "QuateRix.cs"
        EventHandler mouseLeave = new EventHandler(ItemMouseLeave);
#line 316 "QuateRix.cs"
        do {
#line 317 "QuateRix.cs"
          AddBtn btn = new AddBtn { list = list, idx = list.used };
#line 318 "QuateRix.cs"
          btn.Click += click;
#line 319 "QuateRix.cs"
          btn.MouseEnter += mouseEnter;
#line 320 "QuateRix.cs"
          btn.MouseLeave += mouseLeave;
#line 321 "QuateRix.cs"
          list.Add(btn);
#line 322 "QuateRix.cs"
          items.Insert(num2++, btn);
#line 323 "QuateRix.cs"
        } while (++list.used < num);
      }
#line 324 "QuateRix.cs"
      // Buttons are relabelled on every call because a pooled button can stand for a different
      // type each time.
      for (int i = 0; i < num; ++i) {
#line 325 "QuateRix.cs"
        Solvario.Strip.Table.Button btn = list[i];
#line 326 "QuateRix.cs"
        Type type = attrs[i].Type;
#line 327 "QuateRix.cs"
        // The type is also kept in Tag; OnCreate reads it from attrs by index instead.
        btn.Tag = type;
#line 328 "QuateRix.cs"
        DisplayNameAttribute dn = Solvario.TYPE.GetAttribute<DisplayNameAttribute>(type);
#line 329 "QuateRix.cs"
        Solvario.DisplayAttribute da = dn as Solvario.DisplayAttribute;
#line 330 "QuateRix.cs"
        // Bilingual text is used only when the attribute is a DisplayAttribute with a Czech text.
        // Otherwise the button gets the plain display name, or the type's bare name when there is
        // no attribute.
        if ((da == null) || Solvario.STR.IsEmptyOrNull(da.CZ)) {
#line 331 "QuateRix.cs"
          btn.Text = dn == null ? type.Name : dn.DisplayName;
        }
        else {
#line 333 "QuateRix.cs"
          btn.EnText = da.EN;
#line 334 "QuateRix.cs"
          btn.CzText = da.CZ;
        }
#line 335 "QuateRix.cs"
        btn.Image = QuateRix.GetImageForType(type);
#line 336 "QuateRix.cs"
        DescriptionAttribute de = Solvario.TYPE.GetAttribute<DescriptionAttribute>(type);
#line 337 "QuateRix.cs"
        Solvario.HelpAttribute ha = de as Solvario.HelpAttribute;
#line 338 "QuateRix.cs"
        // Tooltips follow the same rule, with HelpAttribute over DescriptionAttribute; this is the
        // text ItemMouseEnter copies into the help panel.
        if ((ha == null) || Solvario.STR.IsEmptyOrNull(ha.CZ)) {
#line 339 "QuateRix.cs"
          btn.ToolTipText = (de == null) ? null : de.Description;
        }
        else {
#line 341 "QuateRix.cs"
          btn.EnTip = ha.EN;
#line 342 "QuateRix.cs"
          btn.CzTip = ha.CZ;
        }
      }
    }

#line 344 "QuateRix.cs"
    private void ItemMouseLeave(object sender, EventArgs e) {
#line 345 "QuateRix.cs"
      QuateRix.HELP.Fill();
    }

#line 346 "QuateRix.cs"
    /// <summary>
    /// Hovering puts the button's tooltip into the help panel, or refills the panel's default
    /// content when the button has none; leaving always refills it.
    /// </summary>
    private void ItemMouseEnter(object sender, EventArgs e) {
#line 347 "QuateRix.cs"
      string text = ((ToolStripItem)sender).ToolTipText;
#line 348 "QuateRix.cs"
      if (Solvario.STR.IsEmptyOrNull(text))
        QuateRix.HELP.Fill();
      else
#line 350 "QuateRix.cs"
        QuateRix.HELP.Text = text;
    }

#line 351 "QuateRix.cs"
    /// <summary>
    /// Captions the sibling switch. When the item can't move, adding always appends, so the caption
    /// stays on Add. Otherwise addMode picks Add (append) or Insert (before the current item), the
    /// two cases OnCreate distinguishes.
    /// </summary>
    private void UpdateAddSwitch() {
#line 352 "QuateRix.cs"
      bool ad = addMode || !movable;
#line 353 "QuateRix.cs"
      if ((pdisp == null) || ((pdisp.EnItem == null) && (pdisp.EnWord == null))) {
#line 354 "QuateRix.cs"
        ins.button.CzText = Solvario.STR.Invariant(ad ? "Přidej do {0}:" : "Vlož do {0}:", pname);
#line 355 "QuateRix.cs"
        ins.button.EnText = Solvario.STR.Invariant(ad ? "Add into {0}:" : "Insert into do {0}:", pname);
      }
      else if (pdisp.EnWord == null) {
#line 357 "QuateRix.cs"
        ins.button.CzText = Solvario.STR.Invariant(ad ? "Přidej {0} do {1}:" : "Vlož {0} do {1}:", pdisp.CzItem, pname);
#line 358 "QuateRix.cs"
        ins.button.EnText = Solvario.STR.Invariant(ad ? "Add {0} into {1}:" : "Insert {0} into {1}:", pdisp.EnItem, pname);
      }
      else if (pdisp.EnItem == null) {
#line 360 "QuateRix.cs"
        ins.button.CzText = Solvario.STR.Invariant(ad ? "Přidej do {0} {1}:" : "Vlož do {0} {1}:", pdisp.CzWord, pname);
#line 361 "QuateRix.cs"
        ins.button.EnText = Solvario.STR.Invariant(ad ? "Add into {0} {1}:" : "Insert into {0} {1}:", pdisp.EnWord, pname);
      }
      else {
#line 363 "QuateRix.cs"
        ins.button.CzText = Solvario.STR.Invariant(ad ? "Přidej {0} do {1} {2}:" : "Vlož {0} do {1} {2}:", pdisp.CzItem, pdisp.CzWord, pname);
#line 364 "QuateRix.cs"
        ins.button.EnText = Solvario.STR.Invariant(ad ? "Add {0} into {1} {2}:" : "Insert {0} into {1} {2}:", pdisp.EnItem, pdisp.EnWord, pname);
      }
    }

#line 366 "QuateRix.cs"
    private void OnModeSwitch(object sender, EventArgs e) {
#line 367 "QuateRix.cs"
      // Toggling is ignored for items that can't move, since UpdateAddSwitch keeps them on Add
      // regardless of addMode.
      if (!movable)
#line 368 "QuateRix.cs"
        return;
#line 369 "QuateRix.cs"
      addMode = !addMode;
#line 370 "QuateRix.cs"
      UpdateAddSwitch();
    }

#line 371 "QuateRix.cs"
    /// <summary>
    /// Appends a new Program to the configured actions, then selects it: in the property grid when
    /// the grid shows the action list, otherwise through its node in the TACT tree.
    /// </summary>
    private void OnNewAction(object sender, EventArgs e) {
#line 372 "QuateRix.cs"
      QuateRix.IDE.AcceptEditor();
#line 373 "QuateRix.cs"
      Level.C7.Program program = QuateRix.CFG.Actions.AddNew();
#line 374 "QuateRix.cs"
      if (QuateRix.PROPS.It == QuateRix.CFG.Actions) {
#line 375 "QuateRix.cs"
        Solvario.Grid.Row prog = QuateRix.PROPS.Root;
#line 376 "QuateRix.cs"
        int i=0;
#line 377 "QuateRix.cs"
        for (int count=prog.Count; i<count; ++i) {
#line 378 "QuateRix.cs"
          if (object.Equals(prog[i].Value, program)) {
#line 379 "QuateRix.cs"
            QuateRix.PROPS.Selected = prog[i];
            break;
          }
        }
      }
      else {
#line 381 "QuateRix.cs"
        QuateRix.TACT.Select(program.node);
      }
    }

#line 382 "QuateRix.cs"
    /// <summary>
    /// Creates an instance of the clicked button's type and puts it into the collection for its
    /// group: ins adds beside the current item, add puts it into the item, and any other group uses
    /// the list stored in its tag.
    /// </summary>
    private void OnCreate(object sender, EventArgs e) {
#line 383 "QuateRix.cs"
      QuateRix.IDE.AcceptEditor();
#line 384 "QuateRix.cs"
      Solvario.IUserCreated created;
#line 385 "QuateRix.cs"
      AddBtn btn = (AddBtn)sender;
#line 386 "QuateRix.cs"
      // The type comes from attrs via the button's index, so the pooled button must have been
      // filled by the latest UpdateAddList.
      object it = Solvario.TYPE.New(((XmlArrayItemAttribute)btn.list.attrs[btn.idx]).Type);
#line 387 "QuateRix.cs"
      // OnCreated is called with the IDE window before the object is inserted anywhere.
      if ((created = it as Solvario.IUserCreated) != null) {
#line 388 "QuateRix.cs"
        created.OnCreated(QuateRix.IDE);
      }
#line 389 "QuateRix.cs"
      if (btn.list == ins) {
#line 390 "QuateRix.cs"
        // Appends unless insert mode is on and the item is movable. Insert puts the new object at
        // the current item's index, right before it: [A, B, C] with B current becomes [A, new, B,
        // C].
        if (addMode || (desc == null) || !desc.IsMovable)
#line 391 "QuateRix.cs"
          plist.Add(it);
        else
#line 392 "QuateRix.cs"
          plist.Insert(plist.IndexOf(this.value), it);
#line 393 "QuateRix.cs"
        // At the top level there is no parent row to search, so a named object is selected through
        // its tree node instead.
        if ((prow == null) && it is Level.C7.Named) {
#line 394 "QuateRix.cs"
          TreeNode node = ((Level.C7.Named)it).node;
#line 395 "QuateRix.cs"
          ((QuateRix.TreeBase)node.TreeView).Select(node);
#line 396 "QuateRix.cs"
          return;
        }
#line 397 "QuateRix.cs"
        // The parent row is expanded first so its children, including the new one, can be searched
        // and selected.
        prow.Expanded = true;
#line 398 "QuateRix.cs"
        for (int i=0, inum=prow.Count; i<inum; ++i) {
#line 399 "QuateRix.cs"
          if (object.Equals(prow[i].Value, it)) {
#line 400 "QuateRix.cs"
            QuateRix.PROPS.Selected = prow[i];
#line 401 "QuateRix.cs"
            break;
          }
        }
      }
      else if (btn.list == add) {
#line 404 "QuateRix.cs"
        list.Add(it);
#line 405 "QuateRix.cs"
        row.Expanded = true;
#line 406 "QuateRix.cs"
        for (int i=0, inum=row.Count; i<inum; ++i) {
#line 407 "QuateRix.cs"
          if (object.Equals(row[i].Value, it)) {
#line 408 "QuateRix.cs"
            QuateRix.PROPS.Selected = row[i];
#line 409 "QuateRix.cs"
            break;
          }
        }
      }
      else {
#line 412 "QuateRix.cs"
        // Cross-list group: tag is C7BAR.it.Timers or Monitors as Build set it. The config tree is
        // switched to the matching node, then the new object is looked up among the property
        // grid's top rows.
        Level.C7 addParent = QuateRix.C7BAR.it;
#line 413 "QuateRix.cs"
        IList prog = btn.list.tag;
#line 414 "QuateRix.cs"
        prog.Add(it);
#line 415 "QuateRix.cs"
        if (prog == addParent.Timers) {
#line 416 "QuateRix.cs"
          QuateRix.TCFG.Select(QuateRix.TCFG.nTimers);
        }
#line 417 "QuateRix.cs"
        else if (prog == addParent.Monitors) {
#line 418 "QuateRix.cs"
          QuateRix.TCFG.Select(QuateRix.TCFG.nMons);
        }
#line 420 "QuateRix.cs"
        foreach (Solvario.Grid.Row one in QuateRix.PROPS.Root) {
#line 421 "QuateRix.cs"
          if (object.Equals(one.Value, it)) {
#line 422 "QuateRix.cs"
            QuateRix.PROPS.Selected = one;
#line 423 "QuateRix.cs"
            break;
          }
        }
      }
#line 424 "QuateRix.cs"
      // Whatever ended up selected is expanded when it can be, so its inner properties show at
      // once.
      Solvario.Grid.Row selectedItem = QuateRix.PROPS.Selected;
#line 425 "QuateRix.cs"
      if ((selectedItem == null) || (!selectedItem.Expandable))
#line 426 "QuateRix.cs"
        return;
#line 427 "QuateRix.cs"
      selectedItem.Expanded = true;
    }

#line 428 "QuateRix.cs"
    /// <summary>
    /// Adds a device found by the search; the button carries the type to create and the address to
    /// give it.
    /// </summary>
    private void OnAddDallas(object sender, EventArgs e) {
#line 429 "QuateRix.cs"
      QuateRix.IDE.AcceptEditor();
#line 430 "QuateRix.cs"
      bool io = root is Level.C7.DeviceList;
#line 431 "QuateRix.cs"
      DlsBtn btn = (DlsBtn)sender;
#line 432 "QuateRix.cs"
      if (btn.type == null)
#line 433 "QuateRix.cs"
        return;
#line 434 "QuateRix.cs"
      object it = Solvario.TYPE.New(btn.type);
#line 435 "QuateRix.cs"
      // Adding an expander while the root is a DeviceList switches the config tree to the IO node,
      // and adding any other type while it isn't switches to the device node. Every type that
      // isn't an IoExpander is cast to Dallas.
      if (it is Level.C7.IoExpander) {
#line 436 "QuateRix.cs"
        ((Level.C7.IoExpander)it).Address = btn.addr;
#line 437 "QuateRix.cs"
        if (io)
#line 438 "QuateRix.cs"
          QuateRix.TCFG.Select(QuateRix.TCFG.nIos);
      }
      else {
#line 440 "QuateRix.cs"
        ((Level.C7.Dallas)it).Address = btn.addr;
#line 441 "QuateRix.cs"
        if (!io)
#line 442 "QuateRix.cs"
          QuateRix.TCFG.Select(QuateRix.TCFG.nDevs);
      }
#line 444 "QuateRix.cs"
      (plist ?? list).Add(it);
#line 445 "QuateRix.cs"
      // The object has been added to plist, or to list when there is no parent list. Without a
      // parent row it is selected through its tree node, which requires it to be Named.
      if (prow == null) {
#line 446 "QuateRix.cs"
        QuateRix.TCFG.Select(((Level.C7.Named)it).node);
#line 447 "QuateRix.cs"
        return;
      }
#line 448 "QuateRix.cs"
      for (int i=0, inum=prow.Count; i<inum; ++i) {
#line 449 "QuateRix.cs"
        if (object.Equals(prow[i].Value, it)) {
#line 450 "QuateRix.cs"
          QuateRix.PROPS.Selected = prow[i];
#line 451 "QuateRix.cs"
          break;
        }
      }
#line 452 "QuateRix.cs"
      // Marks the button light green and resets its font so it inherits the strip's.
      btn.BackColor = Color.LightGreen;
#line 453 "QuateRix.cs"
      btn.Font = null;
#line 454 "QuateRix.cs"
      QuateRix.PROPS.SelectInner();
    }

#line 455 "QuateRix.cs"
    /// <summary>
    /// Starts a device search on the current unit; without one nothing happens. The search button
    /// is disabled and the old device buttons are removed. enableDallas is scheduled with a delay
    /// value of 10, searchDallas is hooked to the unit's Once event, and a status message is pushed
    /// to the event bar.
    /// </summary>
    internal void OnDallasSearch(object sender, EventArgs e) {
#line 456 "QuateRix.cs"
      QuateRix.Unit onlyConnected = QuateRix.UNITS.Current;
#line 457 "QuateRix.cs"
      if (onlyConnected == null)
#line 458 "QuateRix.cs"
        return;
#line 459 "QuateRix.cs"
      QuateRix.IDE.AcceptEditor();
#line 460 "QuateRix.cs"
      SearchDallasButton.Enabled = false;
#line 461 "QuateRix.cs"
      DeleteDallasButtons();
#line 462 "QuateRix.cs"
      Solvario.Scheduler.It.Schedule(10, enableDallas, this);
#line 463 "QuateRix.cs"
      onlyConnected.Once += new EventHandler(onlyConnected.searchDallas);
#line 464 "QuateRix.cs"
      QuateRix.EVTBAR.push(2, Solvario.Lang.cz ? "Vyhledávám zařízení" : "Searching for devices");
    }
  }
}
#endregion QuateRix
