// Namespaces that the files name in using lines only.
namespace Seagull.Web.BarTender.Librarian { }
namespace Seagull.Web.BarTender.Security { }
namespace Seagull.Web.BarTender.Runtime { }
namespace Seagull.Web.BarTender.Printing { }
namespace Seagull.Web.BarTender.Library { }
namespace Seagull.Web.BarTender.BarTender { }
namespace Seagull.Web.BarTender.PrintPortal.Branding { }
namespace Seagull.Forms.Controls.DataEntry { }
namespace Seagull.Forms.Controls.WindowsForms.ImageCapture { }
namespace Seagull.Librarian.Core.Data { }
namespace Seagull.Security.Permissions { }
namespace Seagull.Framework.Security.Principal { }
namespace Seagull.Framework.IO { }
namespace PrintClient { }
namespace DevExpress.Web.ASPxUploadControl { }
namespace DevExpress.Web.ASPxEditors { }
