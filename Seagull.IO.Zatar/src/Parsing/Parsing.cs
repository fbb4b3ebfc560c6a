/*
 * Plain data holders for raw Zatar responses, with lowercase property names and no logic of their
 * own. RawZatarWorld is turned into ZatarWorld, and RawZatarPrintResponse into
 * ZatarPrintJobStatus. Both conversions take the ID from the last segment of href.
 */
using System;

namespace Seagull.IO.Zatar.Parsing
{
    /// <summary>
    /// Users, Avatars, AvatarsGroups and AvatarsProfiles share one shape, an href string and an
    /// integer length.
    /// </summary>
    public class Users
    {
        public string href { get; set; }
        public int length { get; set; }
    }

    public class Avatars
    {
        public string href { get; set; }
        public int length { get; set; }
    }

    public class AvatarsGroups
    {
        public string href { get; set; }
        public int length { get; set; }
    }

    public class AvatarsProfiles
    {
        public string href { get; set; }
        public int length { get; set; }

    }

    public class RawZatarWorld
    {
        public string permission { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Typed as object, so these two time fields accept any value shape without conversion.
        /// </summary>
        public object lastTimeModified { get; set; }
        public object creationTime { get; set; }
        public Users users { get; set; }
        public Avatars avatars { get; set; }
        public AvatarsGroups avatarsGroups { get; set; }
        public AvatarsProfiles avatarsProfiles { get; set; }
        public string href { get; set; }
    }

    public class Attributes
    {
        public string Name { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Type { get; set; }
        public string Location { get; set; }
    }

    public class RawZatarAvatar
    {
        public string avatarDefinitionId { get; set; }
        public Attributes attributes { get; set; }
        public string lastUpdatedTime { get; set; }
        public string href { get; set; }
        public string homeWorld { get; set; }
        public string sysPrefix { get; set; }
    }

    public class RawZatarPrintResponse
    {
        public string requestingUser { get; set; }
        public string startTime { get; set; }
        /// <summary>
        /// ZatarPrintJobStatus matches this case-insensitively against pending, processing,
        /// completed and failed, and it must not be null there.
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// ZatarPrintJobStatus parses this as a date with the current culture and uses the current
        /// UTC time when parsing fails.
        /// </summary>
        public string lastUpdatedTime { get; set; }
        public string command { get; set; }
        public string developerMessage { get; set; }
        public object properties { get; set; }
        public string href { get; set; }
    }
}
