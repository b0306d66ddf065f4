/*
 * Provides the property-grid view of a named list. GetProperties makes one read-only descriptor
 * per item and names each one by its 1-based list position. It then sorts the descriptors by item
 * name, unless the global Sorting switch is off or a subclass has no comparer, and lets subclasses
 * add extra rows. Desc forwards editing, deleting and moving to the item it wraps. The other
 * descriptor classes are shared instances: a blank separator row, and header rows that open the
 * root's device, I/O, monitor, timer and GPS lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Solvario;

namespace Level {
  public partial class C7 {
    public class NListConverter: CollectionConverter {
      /// <summary>
      /// This comparer is shared and stateless, so one static instance serves every converter.
      /// </summary>
      static readonly Cmp cmp = new Cmp();
      
      /// <summary>
      /// This switch is global to the process. It affects both sorting in GetProperties and whether
      /// any Desc reports itself movable.
      /// </summary>
      public static bool Sorting = true;
      public static EmptyPropDesc EmptyDesc = new EmptyPropDesc();
      public static DeviceListPropDesc DeviceListDesc = new DeviceListPropDesc();
      public static InOutListPropDesc InOutListDesc = new InOutListPropDesc();
      public static MonitorListPropDesc MonitorListDesc = new MonitorListPropDesc();
      public static TimerListPropDesc TimerListDesc = new TimerListPropDesc();
      public static GpsListPropDesc GpsListDesc = new GpsListPropDesc();
      
      private class Cmp : Comparer<PropertyDescriptor> {
        public override int Compare(PropertyDescriptor x, PropertyDescriptor y) {
#pragma warning disable 0252
          // GetValue ignores its argument and returns the wrapped item, so a null component is
          // enough to reach the item's Name. The comparison is ordinal, using string.CompareTo.
          return ((C7.Named) x.GetValue(null)).Name.CompareTo(((C7.Named) y.GetValue(null)).Name);
#pragma warning restore 0252
        }
      }
      
      /// <summary>
      /// This variant keeps list order by having no comparer, and it marks every row movable no
      /// matter what the Sorting switch says.
      /// </summary>
      public class NoSort: NListConverter {
        protected override Comparer<PropertyDescriptor> GetComparer()
          => null;

        protected override PropertyDescriptor CreateDescriptor(IList list, int idx, C7.Named item)
          => new Movable(list, idx, item);
      }

      public override bool GetPropertiesSupported(ITypeDescriptorContext context) => true;

      [DebuggerDisplay("desc#{Index}: {DisplayName}")]
      public class Desc: PropertyDescriptor, IDescriptor {

        protected internal static readonly Attribute[] EXTRA = { GridAttribute.EXTRA };
        
        protected IList list;
        protected int idx;
        protected C7.Named item;

        /// <summary>
        /// The descriptor's name is its list position plus one, so index 0 becomes "1". It carries
        /// the extra grid attribute.
        /// </summary>
        public Desc(IList list, int idx, C7.Named item): base((idx + 1).ToString(), EXTRA)  {
          this.list = list;
          this.idx = idx;
          this.item = item;
        }

        public override bool Equals(object obj) {
          if (obj == this) return true;
          var o = obj as Desc;
          if (o == null) return false;
          // Two descriptors are equal only when they share the same list, the same index and the
          // same item instance.
          return list == o.list && idx == o.idx && item == o.item;
        }

        public override int GetHashCode()
          => list.GetHashCode() ^ (idx * 433494437);
        
        public IList List => list;
        public int Index => idx;
        public Object Item => item;

        

        public override bool IsReadOnly => true;
        public override bool CanResetValue(Object component) => false;
        
        public override Type ComponentType => list.GetType();
        public override Object GetValue(Object component) => item;
        public override Type PropertyType => item.GetType();
        public override void ResetValue(Object component) => throw new NotSupportedException();
        public override void SetValue(Object component, Object value) => throw new NotSupportedException();
        public override bool ShouldSerializeValue(Object component) => false;
        public override String DisplayName => item.GetLongName();
        
        public virtual bool SupportsTextValue => item.SupportsTextValue;

        public virtual String TextValue {
          get => item.TextValue;
          set => item.TextValue = value;
        }

        public virtual bool CanDelete => item.CanDelete;
        public virtual void Delete() => item.Delete();

        /// <summary>
        /// Rows can only be reordered when sorting is off, because a sorted view would not show the
        /// move.
        /// </summary>
        public virtual bool IsMovable => !Sorting && item.IsMovable;
        public virtual bool CanMove(bool up) => item.CanMove(up);
        public virtual void Move(bool up) => item.Move(up);

        public virtual Object Parent => item.Parent;
        public virtual bool CanAddSibling => item.CanAddSibling;
        public virtual bool CanAddInner => item.CanAddInner;
      }

      public class Movable: Desc {
        public Movable(IList it, int idx, Named item): base(it, idx, item) { }

        public override bool IsMovable => true;
      }


      /// <summary>
      /// Marks a blank grid row through the Empty grid attribute. Every instance is equal to every
      /// other one and always shows an empty string.
      /// </summary>
      public class EmptyPropDesc: PropertyDescriptor {
        public EmptyPropDesc(): this("__SEPARATOR__") { }

        public EmptyPropDesc(string name): base(name, new Attribute[] { new GridAttribute { Empty = true } }) { }
        public override bool Equals(object obj) => obj is EmptyPropDesc;
        public override int GetHashCode() => 0;
        public override bool IsReadOnly => true;
        public override bool CanResetValue(object component) => false;
        public override Type ComponentType => null;
        public override object GetValue(object component) => "";
        public override Type PropertyType => typeof(string);
        public override void ResetValue(object component) => throw new NotSupportedException();
        public override void SetValue(object component, object value) => throw new NotSupportedException();
        public override bool ShouldSerializeValue(object component) => false;
        public override string DisplayName => " ";
      }

      /// <summary>
      /// Header rows keep the attributes they are created with. They show the display name of their
      /// list type, and each subclass reads one list from the root of the component it is given.
      /// </summary>
      public abstract class OtherListPropDesc: PropertyDescriptor {

        protected OtherListPropDesc(String name): base(name, new Attribute[] { new GridAttribute { Header = true } }) { }
        public override bool IsReadOnly => true;
        public override bool CanResetValue(Object component) => false;
        public override Type ComponentType => typeof(IC7);
        public override void ResetValue(Object component) => throw new NotSupportedException();
        public override void SetValue(Object component, Object value) => throw new NotSupportedException();
        public override bool ShouldSerializeValue(Object component) => false;
        public override String DisplayName => TYPE.GetDisplayName(PropertyType);
      }

      public class DeviceListPropDesc: OtherListPropDesc {

        public DeviceListPropDesc(): base("Devices") { }
        /// <summary>
        /// The component must implement IC7 and have a root. The cast and the Root access fail
        /// otherwise.
        /// </summary>
        public override object GetValue(object component) => ((IC7) component).Root.Devices;
        public override Type PropertyType => typeof(DeviceList);
      }

      public class InOutListPropDesc: OtherListPropDesc {

        public InOutListPropDesc(): base("Input/Output") { }
        public override object GetValue(object component) => ((IC7) component).Root.InOuts;
        public override Type PropertyType => typeof(IOList);
      }

      public class MonitorListPropDesc: OtherListPropDesc {

        public MonitorListPropDesc(): base("Monitors") { }
        public override object GetValue(object component) => ((IC7) component).Root.Monitors;
        public override Type PropertyType => typeof(MonitorList);
      }

      public class TimerListPropDesc: OtherListPropDesc {

        public TimerListPropDesc(): base("Timers") { }
        public override object GetValue(object component) => ((IC7) component).Root.Timers;
        public override Type PropertyType => typeof(TimerList);
      }

      public class GpsListPropDesc: OtherListPropDesc {

        public GpsListPropDesc(): base("GPS") { }
        public override object GetValue(object component) => ((IC7) component).Root.Gps;
        public override Type PropertyType => typeof(GpsList);
      }

      public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes) {
        // The value must be an IList whose elements are all Named. Each descriptor takes its index
        // before any sorting. For a list [B, A], B gets "1" and A gets "2", and after sorting A's
        // row ("2") comes first.
        IList objs = value as IList;
        FireList<PropertyDescriptor> props = new FireList<PropertyDescriptor>();
        foreach (Named item in objs)
          props.Add(CreateDescriptor(objs, props.Count, item));
        if (Sorting) {
          IComparer<PropertyDescriptor> cmp = GetComparer();
          if (cmp != null)
            props.Sort(cmp);  
        }
        // Extra rows are added only at the top level. When this list is being expanded under a
        // header row, the subclass additions are skipped.
        if (!(context?.PropertyDescriptor is OtherListPropDesc)) 
          AdjustProperties(props);
        return new PropertyDescriptorCollection(props.ToArray());
      }

      /// <summary>
      /// Subclasses can return null here to keep list order.
      /// </summary>
      protected virtual Comparer<PropertyDescriptor> GetComparer()
        => cmp;

      protected virtual PropertyDescriptor CreateDescriptor(IList list, int idx, Named item)
        => new Desc(list, idx, item);

      /// <summary>
      /// Subclasses override this to insert, remove or reorder rows, such as the separator and
      /// header descriptors, before the collection is built.
      /// </summary>
      protected virtual void AdjustProperties(FireList<PropertyDescriptor> list) { }
    }
  }
}
