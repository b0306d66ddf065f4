/*
 * Keeps a typed list in step with an untyped source list. Each source item is turned into T by
 * Convert, and the whole list is rebuilt on binding or on a Reset notification. When the source is
 * an IBindingList, its ListChanged events are replayed as single inserts, removals, moves and
 * updates. Binding and unbinding happen only in the BoundTo setter, and only when bindMode
 * contains UpdateSelf.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Solvario
{
    public class BoundStringList : BoundList<string>
    {
        /// <summary>
        /// Shows an item by its readable Name property when it has one, otherwise by ToString; null
        /// stays null.
        /// </summary>
        protected override string Convert(object boundItem)
        {
            if (boundItem == null)
                return null;

            var p = boundItem.GetType().GetProperty("Name");
            if (p == null || !p.CanRead)
                return boundItem.ToString();

            return p.GetValue(boundItem, null).ToString();
        }
    }

    /// <summary>
    /// Easy List Binding
    ///  - T@ List is automatically bound to the given collection
    ///  - Add/Insert/Remove/RemoveAll modify the bound collection directly
    ///  - if bound collection is an IBindingList the list changes react on "external" changes (Add(object src), new ...)
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BoundList<T> : MorphList<T>
    {
        protected IList boundTo;
        protected ListBindMode bindMode = ListBindMode.Bidirectional;

        public BoundList() { }

        public BoundList(IList boundTo)
        {
            BoundTo = boundTo;
        }

        /// <summary>
        /// Looks for a public T constructor taking the item's runtime type, then each base type in
        /// turn. Example: for an item of type B derived from A it tries T(B), then T(A), then
        /// T(object), and throws if none exists.
        /// </summary>
        protected virtual T Convert(object boundItem)
        {
            if (boundItem == null)
                return default;

            var t = typeof(T);
            var types = new Type[] { boundItem.GetType() };
            do
            {
                var c = t.GetConstructor(types);
                if (c != null)
                    return (T)c.Invoke(new object[1] { boundItem });

                types[0] = types[0].BaseType;
            }
            while (types[0] != null);

            throw new NotImplementedException(string.Format("Cannot convert {0} to {1}", boundItem.GetType().FullName, t.FullName));
        }

        protected virtual void UpdateItem(int index)
        {
            SetItem(index, Convert(boundTo[index]));
        }

        public IList BoundTo
        {
            get { return boundTo; }
            // Assigning the same list does nothing; otherwise the old list's handler is removed
            // before the new list is stored and loaded.
            set
            {
                if (boundTo == value)
                    return;

                Unbind();
                boundTo = value;
                Bind();
            }
        }

        void Unbind()
        {
            if ((bindMode & ListBindMode.UpdateSelf) == 0)
                return;

            if (!(boundTo is IBindingList bindingList))
                return;

            bindingList.ListChanged -= BoundListChanged;
        }

        void Bind()
        {
            if ((bindMode & ListBindMode.UpdateSelf) == 0)
                return;

            // Loads the items before subscribing, and also for sources without change
            // notifications.
            RefreshItems();

            if (!(boundTo is IBindingList bindingList))
                return;

            bindingList.ListChanged += BoundListChanged;
        }

        void BoundListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.Reset: RefreshItems(); break;
                // Converts the item at its new index in the source, so this list's indices must
                // match the source's.
                case ListChangedType.ItemAdded: InsertItem(e.NewIndex, Convert(boundTo[e.NewIndex])); break;
                case ListChangedType.ItemDeleted: RemoveItem(e.NewIndex); break;
                case ListChangedType.ItemMoved: Move(e.OldIndex, e.NewIndex); break;
                case ListChangedType.ItemChanged: UpdateItem(e.NewIndex); break;
            }
        }

        public void RefreshItems()
        {
            // Empties the backing list directly and then adds every converted item; ResetBindings
            // runs whether or not a bound list exists.
            list.Clear();
            if (boundTo == null)
            {
                ResetBindings();
                return;
            }

            foreach (var i in boundTo)
                Add(Convert(i));

            ResetBindings();
        }
    }
}
