using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Seagull.Framework.About.Controller;

namespace Seagull.Framework.About.Presentation
{
    /// <summary>
    /// Form whose content comes from named properties; each SetProperty call merges the given
    /// values and shows them again.
    /// </summary>
    public abstract class RtfFormBase : Form, IControllerForm
    {
        private readonly PropertyCollection _properties = new PropertyCollection();

        public Form Form
        {
            get { return this; }
        }

        public void SetProperty(PropertyCollection properties)
        {
            foreach (DictionaryEntry entry in properties)
            {
                _properties[entry.Key] = entry.Value;
            }
            if (Get("CenterOnScreen", false))
            {
                StartPosition = FormStartPosition.CenterScreen;
            }
            ApplyProperties();
        }

        /// <summary>
        /// A value read from a settings file is text and is converted to the type asked for.
        /// </summary>
        protected T Get<T>(string name, T defaultValue)
        {
            object value = _properties[name];
            if (value is T)
            {
                return (T)value;
            }
            var text = value as string;
            return text != null ? (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text) : defaultValue;
        }

        protected abstract void ApplyProperties();
    }
}
