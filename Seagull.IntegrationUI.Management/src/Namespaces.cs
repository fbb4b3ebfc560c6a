// Namespaces that files of this part name in using lines and that hold no type of their own.
namespace Seagull.IntegrationUI.Management.ServiceProxy { }
namespace Seagull.IntegrationUI.Management.Commands { }
namespace Seagull.IntegrationUI.Management.Views.Deployment { }
namespace Seagull.IntegrationUI.Management.Views.IntegrationAction { }
namespace Seagull.IntegrationUI.Management.ViewModels.Charting { }
namespace Seagull.IntegrationUI.Management.ViewModels.Integration { }
namespace Seagull.IntegrationUI.Management.Models.PerformanceData { }
namespace Seagull.IntegrationUI.Management.Exceptions { }
namespace Seagull.Framework.Messages { }
namespace Seagull.Framework.Exceptions { }
namespace Seagull.Framework.Metadata.DataPortal { }
namespace Seagull.Services.Integration.Management.Exceptions { }
