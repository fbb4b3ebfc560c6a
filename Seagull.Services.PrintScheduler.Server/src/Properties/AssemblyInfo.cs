[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PrintScheduler.Tests")]
