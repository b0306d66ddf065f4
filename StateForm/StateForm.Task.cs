[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Level.Tests")]

namespace Level
{
  partial class StateForm
  {
    internal partial class Task
    { /// <summary>
      /// The task polls the unit for the form over the form's link, which the form creates before it.
      /// </summary>
      internal Task(StateForm m)
      { this.m = m;
        Link = m.link; }
    }
  }
}
