using System;

namespace Seagull.IO.Zatar
{
    /// <summary>
    /// A convenience class to hold authentication credentials
    /// </summary>
    public class ZatarAuthenticationInformation
    {
        #region Public properties

        /// <summary>
        /// The Zatar authentication token
        /// </summary>
        public string AuthenticationToken { get; set; }

        /// <summary>
        /// The Zatar authentication token resource id, used for validating authentication tokens
        /// </summary>
        public string AuthenticationTokenResourceID { get; set; }

        /// <summary>
        /// The time at which the authentication expires, according to Zatar server time
        /// </summary>
        public DateTime AuthenticationExpireTime { get; set; }

        /// <summary>
        /// The Zatar account email address
        /// </summary>
        public string ZatarEmail { get; set; }

        /// <summary>
        /// The Zatar account password
        /// </summary>
        public string ZatarPassword { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ZatarAuthenticationInformation()
        {
            AuthenticationToken = string.Empty;
            AuthenticationTokenResourceID = string.Empty;
            // This default is local time, while server expiry times are stored as UTC.
            AuthenticationExpireTime = DateTime.Now;
            ZatarEmail = string.Empty;
            ZatarPassword = string.Empty;
        }

        #endregion
    }
}
