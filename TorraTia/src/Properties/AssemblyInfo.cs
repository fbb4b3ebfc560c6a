[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("TorraTia.Tests")]
