// Namespaces the command's files name and whose classes neither this part nor the label-engine SDK stand-in holds.
namespace PrintStation.UI.Loading { }
namespace PrintStation.UI.MessageResponse { }
namespace PrintStation.Support.Configuration { }
namespace PrintStation.Support.Drawing { }
namespace PrintStation.DocumentLibrary.Support { }
namespace Seagull.BarTender.Print.XmlScript { }
