/*
 * Tells Entity Framework how AdminSettings is stored: one row in the PrintPortalSettings table
 * holding only an ID and an XML text column. BarTenderSystemDatabaseContext registers this map
 * when it builds its model. AdminSettingsFactory parses that XML into a new AdminSettings, and on
 * save writes it back through ExportToXML.
 */
using System.Data.Entity.ModelConfiguration;
using Seagull.Web.BarTender.PrintPortal;

namespace Seagull.Web.BarTender.Database
{
    // This class maps the AdminSettings class to the table defined in the system database that stores the user and
    // Admin settings.
    public class AdminSettingsMap : EntityTypeConfiguration<AdminSettings>
    {
        public AdminSettingsMap()
        {
            // Primary Key
            HasKey(t => t.SettingsID);

            // Table
            ToTable("PrintPortalSettings");

            // Properties
            Property(t => t.SettingsID)
                .HasColumnName("SettingsID");

            // SettingsXML is the only payload column; every other setting is carried inside this
            // XML text rather than in a column of its own.
            Property(t => t.SettingsXML)
                .HasColumnName("SettingsXML");

            // Each setting below lives in the XML, so it is left out of the column mapping. By
            // Entity Framework convention, a new public property added to AdminSettings would be
            // mapped to a column unless it is also ignored here.
            Ignore(t => t.ImmediatelyPrint);
            Ignore(t => t.SaveAfterPrint);
            Ignore(t => t.SaveAfterPrintCondition);
            Ignore(t => t.MaxNumberOfPrintPreviewImages);
            Ignore(t => t.PrinterModelsBlackList);
            Ignore(t => t.AllowServerPrinting);
            Ignore(t => t.AllowUserDefinedPrinterConfigurations);
            Ignore(t => t.AllowPDFPrinting);
            Ignore(t => t.AllowClientPrinting);
            Ignore(t => t.AllowZatarPrinting);
            Ignore(t => t.EnableWebPrintService);
            Ignore(t => t.EnableJavaApplet);
            Ignore(t => t.PrintMessagesToShow);
            Ignore(t => t.AuthenticationType);
            Ignore(t => t.OverrideDefaultInstructionalText);
            Ignore(t => t.CustomInstructionalText);
            Ignore(t => t.PrintersList);
            Ignore(t => t.DisablePrinterSelection);
            Ignore(t => t.DisablePrintQuantity);
            Ignore(t => t.DisableDocumentSearch);
            Ignore(t => t.DisablePrintPreview);
            Ignore(t => t.DisableChangingViewOptions);
            Ignore(t => t.ShowFoldersInBrowser);
            Ignore(t => t.ShowFolderNavigator);
            Ignore(t => t.ShowFolderIconsInFolderNavigator);
            Ignore(t => t.ShowTooltipsOnBrowserItems);
            Ignore(t => t.IncludeCommentsInTooltips);
            Ignore(t => t.IncludeFileInformationInTooltips);
            Ignore(t => t.CompatibleModelsList);
            Ignore(t => t.ZatarPrinterConfigurations);
            Ignore(t => t.UserPrinterConfigurationNames);
        }
    }
}
