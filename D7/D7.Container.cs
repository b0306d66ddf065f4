/*
 * Builds the property-grid entries for a Container: its standard properties come first, then one
 * entry for each row. The list is built once and cached on the rows object.
 */
using System;
using System.Collections;
using System.ComponentModel;

using Solvario;

namespace Level {
	partial class D7 {
        public class ContainerConverter : FireConverter
        {
            public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
            {
                var myVal = (Container) value;
                var rows = myVal.rows;
                // The list is built only while rows.props is null. With no rows, the standard set
                // is cached as it is.
                if (rows.props == null)
                {
                    var std = PropsAttribute.GetDescs(myVal.GetType(), null);
                    if (rows.Count == 0) rows.props = std;
                    else
                    {
                        var descs = new PropertyDescriptor[std.Length + rows.Count];
                        std.CopyTo(descs);
                        int i = 0;
                        // Row entries go after the standard ones, so row i is at position
                        // std.Length + i.
                        for (int k = std.Length; k < descs.Length; ++k, ++i) descs[k] = new Desc(rows, i);
                        rows.props = descs;
                    }
                }

                return new PropertyDescriptorCollection(rows.props);
            }

            public class Desc : D7Converter.Desc<Obj>
            {
                public Desc(IList list, int idx) : base(list, idx) { }
                public Desc(IList list, int idx, Obj item) : base(list, idx, item) { }

                /// <summary>
                /// Shows the 1-based position, a tab and the item's display name. For example,
                /// index 0 gives "1." followed by a tab.
                /// </summary>
                public override string DisplayName { get { return STR.Invariant("{0}.\t{1}", idx + 1, TYPE.GetDisplayName(item)); } }
            }

        }
	}
}
