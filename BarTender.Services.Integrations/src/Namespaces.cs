// Namespaces named by using lines of this assembly that hold no types here.
namespace Seagull.Framework.Utilities { }
