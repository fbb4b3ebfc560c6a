/*
 * Holds the settings for one configured ZatarPrinter and moves them between three forms:
 * attributes on a ZatarPrinterConfiguration XML element, this object, and a ZatarPrinter. The XML
 * constructor reads each attribute with a fallback default, and ExportToXML writes the same
 * attribute names back. The password goes through StringEncryptor.Decrypt on load and
 * StringEncryptor.Encrypt on export, both with ZATAR_PASS_KEY. Clone gives a shallow copy.
 */
using System;
using System.Xml.Linq;
using Seagull.Forms;
using Seagull.IO.Zatar;

namespace Seagull.Web.BarTender.PrintPortal
{
    public class ZatarPrinterConfiguration : ICloneable
    {
        /// <summary>
        /// Reading and writing use this same constant, so a Password written by ExportToXML is read
        /// back with the matching key.
        /// </summary>
        private const string ZATAR_PASS_KEY = "ZATAR_PASS_KEY_PLACEHOLDER";

        public Guid PrinterConfigurationID { get; set; }
        public bool UserSpecific { get; set; }
        public string ZatarEmailAddress { get; set; }
        public string ZatarPassword { get; set; }
        public string WorldID { get; set; }
        public string AvatarID { get; set; }
        public string DeviceName { get; set; }
        public string Model { get; set; }
        public string Location { get; set; }
        public string SendZPLCommandName { get; set; }

        public ZatarPrinterConfiguration()
        {
            PrinterConfigurationID = Guid.Empty;
            UserSpecific = false;
            ZatarEmailAddress = string.Empty;
            ZatarPassword = string.Empty;
            WorldID = string.Empty;
            AvatarID = string.Empty;
            DeviceName = string.Empty;
            Model = string.Empty;
            Location = string.Empty;
            SendZPLCommandName = string.Empty;
        }

        public ZatarPrinterConfiguration(XElement element)
        {
            if (element == null)
            {
                Log.Error("Unable to create Zatar Printer Configuration from null XElement");
                // Returns before any assignment, so every string stays null and the Guid stays
                // empty. The parameterless constructor, by contrast, gives empty strings.
                return;
            }

            // Several attribute names differ from the property names: "ID", "Email" and "Password"
            // map to PrinterConfigurationID, ZatarEmailAddress and ZatarPassword.
            PrinterConfigurationID = element.AttributeAsGuid("ID", Guid.Empty);
            UserSpecific = element.AttributeAsBool("UserSpecific", false);
            ZatarEmailAddress = element.AttributeAsString("Email", string.Empty);
            ZatarPassword = StringEncryptor.Decrypt(element.AttributeAsString("Password", string.Empty), ZATAR_PASS_KEY);
            WorldID = element.AttributeAsString("WorldID", string.Empty);
            AvatarID = element.AttributeAsString("AvatarID", string.Empty);
            DeviceName = element.AttributeAsString("DeviceName", string.Empty);
            Model = element.AttributeAsString("Model", string.Empty);
            Location = element.AttributeAsString("Location", string.Empty);
            SendZPLCommandName = element.AttributeAsString("SendZPLCommandName", string.Empty);
        }

        public XElement ExportToXML()
        {
            var element = new XElement("ZatarPrinterConfiguration",
                new XAttribute("ID", PrinterConfigurationID),
                new XAttribute("UserSpecific", UserSpecific),
                new XAttribute("Email", ZatarEmailAddress),
                new XAttribute("Password", StringEncryptor.Encrypt(ZatarPassword, ZATAR_PASS_KEY)),
                new XAttribute("WorldID", WorldID),
                new XAttribute("AvatarID", AvatarID),
                new XAttribute("DeviceName", DeviceName),
                new XAttribute("Model", Model),
                new XAttribute("Location", Location),
                new XAttribute("SendZPLCommandName", SendZPLCommandName)
            );
            return element;
        }

        public ZatarPrinter ExportToZatarPrinter()
        {
            // Copies only the device fields and renames DeviceName to Name. The ID, UserSpecific,
            // email and password are not carried over.
            var zatarPrinter = new ZatarPrinter
            {
                AvatarID = AvatarID,
                Location = Location,
                Model = Model,
                Name = DeviceName,
                SendZPLCommandName = SendZPLCommandName,
                WorldID = WorldID
            };
            return zatarPrinter;
        }

        #region ICloneable Members

        public object Clone()
        {
            // MemberwiseClone copies field by field. Since every field is a Guid, bool or string,
            // setting a property on the clone leaves the original unchanged.
            return this.MemberwiseClone();
        }

        #endregion
    }
}
