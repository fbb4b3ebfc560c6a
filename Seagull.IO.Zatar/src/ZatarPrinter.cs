using Seagull.IO.Zatar.Parsing;

namespace Seagull.IO.Zatar
{
    /// <summary>
    /// A representation of a Zatar printer
    /// </summary>
    public class ZatarPrinter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ZatarPrinter()
        {
            Initialze();
        }

        /// <summary>
        /// Constructs a ZatarPrinter from data in a raw avatar
        /// </summary>
        /// <param name="avatar">raw Zatar avatar</param>
        /// <param name="worldID">Needed because the raw avatar that JSON deserializes into
        /// does not contain this data</param>
        public ZatarPrinter(RawZatarAvatar avatar, string worldID)
        {
            Initialze();
            WorldID = worldID;
            // The avatar and its attributes must not be null; GetPrinters filters both before
            // calling this constructor. Null fields keep the empty-string defaults.
            if (avatar.attributes.Location != null)
            {
                Location = avatar.attributes.Location;
            }
            if (avatar.attributes.Model != null)
            {
                Model = avatar.attributes.Model;
            }
            if (avatar.attributes.Name != null)
            {
                Name = avatar.attributes.Name;
            }
            if (avatar.href != null)
            {
                // The avatar ID is the last path segment of href, and it is placed in the avatar
                // and job URLs.
                AvatarID = avatar.href.Substring(avatar.href.LastIndexOf("/") + 1);
            }
            // If sysPrefix is null, the result is ".act.send.zpl" with nothing in front.
            SendZPLCommandName = avatar.sysPrefix + ".act.send.zpl";
        }

        /// <summary>
        /// Initialize members to an empty string
        /// </summary>
        private void Initialze()
        {
            AvatarID = string.Empty;
            WorldID = string.Empty;
            Model = string.Empty;
            Name = string.Empty;
            Location = string.Empty;
            SendZPLCommandName = string.Empty;
        }

        #region Public properties

        /// <summary>
        /// The Zatar internal avatar ID of this printer
        /// </summary>
        public string AvatarID { get; set; }

        /// <summary>
        /// The Zatar internal world ID of this avatar
        /// </summary>
        public string WorldID { get; set; }

        /// <summary>
        /// The Zatar model of this printer
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// The Zatar name of this avatar e.g. "ZPL Printer"
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The Zatar location of this printer as set in the Zatar world
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// The RESTful name of the command to send Zpl used
        /// so we don't have to calculate using the RawZatarAvatar's sysPrefix property
        /// </summary>
        public string SendZPLCommandName { get; set; }
        
        #endregion
    }
}
