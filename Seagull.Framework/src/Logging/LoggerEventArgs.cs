/*
 * Event data for logging: a mutable map of field names to string values that handlers can read or
 * add to.
 */
using System;
using System.Collections.Generic;

namespace Seagull.Framework.Logging
{
    public class LoggerEventArgs : EventArgs
    {
        private Dictionary<string, string> _fieldsDictionary = new Dictionary<string, string>();
        public LoggerEventArgs()
        {
        }

        /// <summary>
        /// Returns the same dictionary every time, so entries added by one handler are visible to
        /// later ones.
        /// </summary>
        public Dictionary<string, string> Fields
        {
            get
            {
                return _fieldsDictionary;
            }
        }
    }
}
