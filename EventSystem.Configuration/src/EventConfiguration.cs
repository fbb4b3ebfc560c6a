using System.Reflection;
using System.Resources;

namespace EventSystem.Configuration
{
    /// <summary>
    ///   Reads the texts of the messages assembly (the one the EventRouter builds its events from).
    /// </summary>
    public class EventConfiguration
    {
        private string _messagesPath;
        private ResourceManager _messagesResx;

        /// <summary>
        ///   Path of the messages assembly.
        /// </summary>
        public string MessagesPath
        {
            get { return _messagesPath; }
            set
            {
                _messagesPath = value;
                _messagesResx = null;
            }
        }

        /// <summary>
        ///   Returns the text of a resource ID of the messages assembly, for example a category ID,
        ///   or the ID itself when the assembly has no such string.
        /// </summary>
        public string TranslateMessageResource(string resourceID)
        {
            if (_messagesResx == null)
            {
                // Like the router, the resources are the assembly's first .resources.
                Assembly messagesAssembly = Assembly.LoadFrom(_messagesPath);
                string[] names = messagesAssembly.GetManifestResourceNames();
                _messagesResx = new ResourceManager(names[0].Remove(names[0].IndexOf(".resources")), messagesAssembly);
            }
            return _messagesResx.GetString(resourceID) ?? resourceID;
        }
    }
}
