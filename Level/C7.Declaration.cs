using System.Windows.Forms;

namespace Level
{
    #region C7 -----------------------------------------------------------------
    public partial class C7:Solvario.Notifying.WithDirtyFlag,
            System.Runtime.Serialization.IDeserializationCallback,
                    Solvario.IMassUpdate, Solvario.INamed, IC7
    {
    }
    #endregion C7
}
