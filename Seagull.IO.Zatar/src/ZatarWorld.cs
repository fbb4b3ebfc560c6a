/*
 * Builds a world from its raw response, replacing a null name with an empty string and taking the
 * ID from the text after the last slash in href.
 */
using Seagull.IO.Zatar.Parsing;

namespace Seagull.IO.Zatar
{
    public class ZatarWorld
    {
        public string WorldName { get; set; }
        public string WorldID { get; set; }

        public ZatarWorld(RawZatarWorld rawWorld)
        {
            WorldName = rawWorld.name != null ? rawWorld.name : string.Empty;
            WorldID = rawWorld.href != null ? rawWorld.href.Substring(rawWorld.href.LastIndexOf("/") + 1) : string.Empty;
        }
    }
}
