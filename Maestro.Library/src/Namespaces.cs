// Namespaces the program's files name in using lines; their types live elsewhere or are not needed.
namespace Maestro.Library.Configuration { }
namespace Maestro.Library.UserPreferences { }
namespace Maestro.Library.DataServices { }
