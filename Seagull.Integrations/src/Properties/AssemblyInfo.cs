[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Integrations.Tests")]
