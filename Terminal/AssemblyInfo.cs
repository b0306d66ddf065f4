[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Level.Tests")]
