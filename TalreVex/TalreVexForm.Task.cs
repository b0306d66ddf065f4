using System.Collections.Generic;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Level.Tests")]

namespace Level
{
	partial class TalreVexForm
	{
		partial class Task
		{
			/// <summary>
			/// Each open gets a new task with an empty key dictionary, bound to the form's link.
			/// </summary>
			internal Task(TalreVexForm m)
			{
				this.m = m;
				dict = new Dictionary<ulong, ulong>();
				Link = m.link;
			}
		}
	}
}
