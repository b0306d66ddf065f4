/*
 * Formats a GPS polygon line segment as text, writing its two endpoints as "x0:y0..x1:y1" through
 * the Invariant formatting helper rather than the current culture.
 */
using System;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.ComponentModel.Design;
using Solvario;
using Notifying = Solvario.Notifying;

namespace Level {
    public partial class C7 : Notifying.WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7 {

        public partial class GpsPoly : GpsObject {
            partial struct Line : IComparable<Line> {
                public override string ToString() {
                    return Solvario.STR.Invariant("{0}:{1}..{2}:{3}",x0,y0,x1,y1);
                }
            }
        }

    } //C7

}
