[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Level.Tests")]

namespace Level
{
    partial class CanbusForm
    {
        internal partial class Task
        {
            /// <summary>
            /// The task works for one panel over the panel's link, which the panel creates before it.
            /// </summary>
            internal Task(CanPanel m)
            {
                this.m = m;
                Link = m.link;
            }
        }
    }
}
