using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyVersion("6.15.0.0")]
