// A namespace Vault.cs imports; nothing in it is called.
namespace Seagull.Xml { }
