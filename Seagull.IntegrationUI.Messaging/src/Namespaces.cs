// Namespaces that this assembly's files name in using lines and that no referenced assembly declares.
namespace Seagull.Framework.Utility.Diagnostics.Reflection { }
namespace Seagull.Framework.Exceptions { }
namespace Seagull.Framework.Helpers { }
