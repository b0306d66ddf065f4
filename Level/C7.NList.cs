/*
 * Extends the object list for named items. Every add, replace, move and delete keeps three things
 * in step: the root's name dictionary, a TreeView node whose children mirror the items, and a
 * cached descriptor array that is dropped on each change. Names are made unique as items enter,
 * and renames forced by clashes are logged on the root. Tree children in front of nodeIndexDelta
 * belong to other content and are never removed here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Solvario;

namespace Level {
  public partial class C7 {
    [TypeConverter(typeof(NListConverter))]
    public class NList<T, P>: C7.List<T, P>, IDescriptor
      where T : C7.Named {
      [NonSerialized] protected TreeNode node;
      /// <summary>
      /// Counts the tree children that come before this list's items. Item index i therefore maps
      /// to child i + nodeIndexDelta.
      /// </summary>
      [NonSerialized] protected internal int nodeIndexDelta;
      [NonSerialized] internal PropertyDescriptor[] props;

      public NList(P owner): base(owner) { }
      
      /// <summary>
      /// The name dictionary is the root's shared space. Without a root it is null, and all name
      /// bookkeeping is skipped.
      /// </summary>
      protected virtual Dictionary<string, C7.Named> GetSpace() => Root?.space;

      protected override void OnItemMoved(T item, int index, int from) {
        props = null;
        if (Node != null) ListUtil.SetIndex(node.Nodes, from + nodeIndexDelta, index + nodeIndexDelta);
        
        base.OnItemMoved(item, index, from);
      }

      protected override void OnItemDeleted(T item, int index) {
        props = null;
        var space = GetSpace();
        if (space != null) space.Remove(item.Name);
        
        if (Node != null && item.node != null)
          item.node.Remove();
        
        base.OnItemDeleted(item, index);
      }

      protected override void OnItemAdded(T item, int index) {
        props = null;
        var space = GetSpace();
        if (space != null) {
          String name = item.Name;
          // An item with no name gets a generated unique name before it is registered.
          if (STR.IsEmptyOrNull(name))
            item.Name = name = item.GetUniqueName<C7.Named>(space);
          if (!STR.IsEmptyOrNull(name)) {
            C7.Named clash;
            // A name held by a different item is replaced by a generated unique one. If the
            // original name was all uppercase, the new name is uppercased too, so "LAMP" clashing
            // stays uppercase. The rename is logged on the root.
            if (space.TryGetValue(name, out clash) && clash != item) {
              String old = name;
              bool allUpper = Named.IsAllUpper(name);
              name = item.GetUniqueName<C7.Named>(space);
              if (allUpper)
                name = name.ToUpperInvariant();
              item.Name = name;
              Root?.LogRenamed(old, item);
            }
            space[name] = item;
          }
        }
        
        if (Node != null) {
          item.root = Root;
          // A node the item already carries is moved back into place instead of being created
          // again. A new node is tagged with the item so tree selection can find it.
          if (item.node == null)
            (item.node = node.Nodes.Insert(index + nodeIndexDelta, item.GetLongName())).Tag = item;
          else node.Nodes.Insert(index + nodeIndexDelta, item.node);
          item.UpdateNode();
        }

        base.OnItemAdded(item, index);
      }

      protected override void OnItemChanged(T item, int index, T old) {
        props = null;
        var space = GetSpace();
        if (space != null) {
          // The replaced item's name is freed first, so the new item may take that same name
          // without a clash.
          space.Remove(old.Name);
          String name = item.Name;
          if (STR.IsEmptyOrNull(name))
            item.Name = name = item.GetUniqueName<C7.Named>(space);
          if (!STR.IsEmptyOrNull(name)) {
            C7.Named clash;
            if (space.TryGetValue(name, out clash) && clash != item) {
              String oldName = name;
              bool allUpper = Named.IsAllUpper(name);
              name = item.GetUniqueName<C7.Named>(space);
              if (allUpper)
                name = name.ToUpperInvariant();
              item.Name = name;
              Root?.LogRenamed(oldName, item);
            }
            space[name] = item;
          }
        }

        if (Node != null) {
          if (old.node != null) {
            // The old item's tree node moves to the new item, and the old item no longer points to
            // it.
            item.node = old.node;
            old.node = null;
          }
          else item.node = node.Nodes.Insert(index + nodeIndexDelta, item.GetLongName());
          item.node.Tag = item;
          item.UpdateNode();
        }

        base.OnItemChanged(item, index, old);
      }

      public override void ResetBindings() {
        ResetNode();
        base.ResetBindings();
      }

      protected virtual void ResetNode() {
        // The rebuild is wrapped in BeginUpdate and EndUpdate so the tree redraws once. Only
        // children from nodeIndexDelta onward are removed and added again.
        if (Node == null) return;
        TreeView tree = node.TreeView;
        if (tree != null)
          tree.BeginUpdate();
        if (nodeIndexDelta == 0)
          node.Nodes.Clear();
        else
          while (node.Nodes.Count > nodeIndexDelta)
            node.Nodes.RemoveAt(nodeIndexDelta);
        foreach (T item in this) {
          (item.node = node.Nodes.Add(item.GetLongName())).Tag = item;
          item.UpdateNode();
        }
        if (tree != null)
          tree.EndUpdate();
      }

      [XmlNo] [Browsable(false)] public virtual TreeNode Node {
        get => node;
        set {
          // Assigning the same node does nothing. Assigning null just detaches the list. Any new
          // node is filled from the current items.
          if (node == value) return;
          node = value;
          if (value == null) return;
          ResetNode();
        }
      }

      bool IDescriptor.SupportsTextValue => false;
      bool IDescriptor.IsReadOnly => false;
      String IDescriptor.TextValue { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
      bool IDescriptor.CanDelete => false;
      void IDescriptor.Delete() => throw new NotSupportedException();
      bool IDescriptor.IsMovable => false;
      bool IDescriptor.CanMove(bool up) => false;
      void IDescriptor.Move(bool up) => throw new NotSupportedException();
      bool IDescriptor.CanAddSibling => false;
      /// <summary>
      /// The list node itself can't be edited, moved or deleted. Adding inner items is offered only
      /// when the root C7 owns the list directly, and in that case the list has no parent.
      /// </summary>
      bool IDescriptor.CanAddInner => owner is C7;

      object IDescriptor.Parent => owner is C7 ? null : (object) owner;
    }
  }
}
