/*
 * Keeps a list of level objects tied to their owning C7 root, and reads and writes the list in the
 * binary image. The hook and unhook callbacks set or clear each item's list and root links and
 * mark the root dirty and its size changed. Saving runs in a fixed order. Prepare gives each item
 * its offset and records it in the root's offset map, WriteTab writes the offset table, and
 * WriteObjs writes the items at those offsets. Read does the reverse, starting from a table of
 * 16-bit offsets.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Solvario;

namespace Level {
  public partial class C7 {
    public class List<T, P>: FireList<T>.Hooking, IDeserializationCallback, IClearable, IC7 where T: Obj {

      [NonSerialized] protected internal
        P owner;

      public List(P owner) {
        this.owner = owner;
      }

      /// <summary>
      /// When the owner is itself an object, the list uses that object's root. Otherwise the owner
      /// must be the C7 itself, or the result is null.
      /// </summary>
      [XmlNo] [Browsable(false)] public virtual C7 Root => owner is Obj obj ? obj.root : owner as C7;

      [XmlNo]
      [Browsable(false)]
      public UInt16 MinimalVersion {
        // Returns the highest MinimalVersion among the items, or 0 for an empty list.
        get {
          UInt16 min = 0;
          foreach (var item in this)
            min = Math.Max(min, item.MinimalVersion);
          return min;
        }
      }
      
      void IC7.Notify(String prop) { }
      
      void IC7.Deleting(IC7 obj, String prop) { }

      protected override void HookItem(T item) {
        C7 root = Root;
        // The links are set before the base hook runs, so the base hook and any list listeners
        // already see the item attached. If there is no root yet, the dirty flags are skipped.
        item.list = this;
        item.root = root;
        base.HookItem(item);
        if (root == null) return;
        root.IsDirty = true;
        root.MarkSizeDirty(true);
      }

      protected override void UnhookItem(T item) {
        // Links are cleared before the base unhook. Root is read afterwards because it comes from
        // the list's owner, not from the item.
        item.root = null;
        item.list = null;
        base.UnhookItem(item);
        C7 root = Root;
        if (root == null) return;
        root.IsDirty = true;
        root.MarkSizeDirty(true);
      }

      protected override void OnItemMoved(T item, int index, int from) {
        C7 root = Root;
        if (root != null) root.IsDirty = true;
        base.OnItemMoved(item, index, from);
      }

      protected override void OnItemDeleted(T item, int index) {
        C7 root = Root;
        if (root != null) {
          root.IsDirty = true;
          root.MarkSizeDirty(true);
        }
        base.OnItemDeleted(item, index);
      }

      public virtual void OnDeserialization(Object sender) {
        // Deserialization runs in two passes. First every item gets the root, then every item
        // finishes its own deserialization, so reference fixups inside an item can reach the root.
        C7 root = Root;
        foreach (var item in this)
          item.root = root;
        foreach (var item in this)
          item.OnDeserialization(sender);
      }


      public virtual void Read(Stream s, int n, ushort tab) {
        // The list-changed handler is detached while loading, so Clear and each AddNew raise no
        // per-item notifications. ResetBindings then sends a single refresh after the handler is
        // restored.
        ListChangedEventHandler save = listHandler;
        listHandler = null;
        Clear();
        if (n <= 0) {
          listHandler += save;
          ResetBindings();
          return;
        }
        // The table at position tab holds n 16-bit offsets, one per item. Each item is read at its
        // own offset and registered in the root's offset map under that offset, which needs a
        // non-null Root whenever n is above zero.
        s.Position = tab;
        var offs = new ushort[n];
        for (n = 0; n < offs.Length; n++) offs[n] = s.w();
        foreach (var off in offs) {
          s.Position = off;
          T item = AddNew();
          item.Read(s);
          Root.offs[item.off = off] = item;
        }
        listHandler += save;
        ResetBindings();
      }


      /// <summary>
      /// Each item's offset is set and registered before its own Prepare runs. Prepare then moves
      /// off past the item's size, so items get consecutive offsets in list order.
      /// </summary>
      public void Prepare(ref int off) {
        foreach (T item in this) {
          Root.offs[item.off = off] = item;
          item.Prepare(ref off);
        }
      }

      public void WriteTab(Stream s) {
        foreach (T item in this)
          s.w(item.off);
      }

      public void WriteObjs(Stream s) {
        foreach (T item in this) {
          // Item offsets are 256 higher than stream positions, so an item at 0x120 is written at
          // position 0x20. The stream only seeks when it is not already at that spot.
          if (item.off - 256 - s.Position != 0)
            s.Position = item.off - 256;
          item.Write(s);
        }
      }
      
      public override string ToString() {
        if (Count == 0)
          return string.Empty;
        var sb = new StringBuilder();
        int order = 0;
        foreach (T item in this) {
          if (sb.Length > 0) sb.ln();
          // Each item goes on its own line as a 1-based number and long name, for example " 1:
          // name". An empty list gives an empty string.
          sb.add(" {0}: {1}", ++order, TYPE.GetLongName(item));
        }
        return sb.ToString();
      }
    }
  }
}
