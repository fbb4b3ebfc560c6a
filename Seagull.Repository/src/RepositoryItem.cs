using System;
using System.IO;
using Seagull.Repository.Exceptions;
using System.Threading;
using Seagull.Repository.Properties;
using System.Drawing;
using Seagull.Drawing.Imaging;

namespace Seagull.Repository
{
    /// <summary>
    /// Base class for all repository items.
    /// </summary>
    public abstract class RepositoryItem
    {
        RepositorySettings _settings;

        /// <summary>
        /// These are the defaults for the preview overloads that take no size or colour.
        /// </summary>
        protected static readonly Size _defaultPreviewSize = new Size(400, 400);
        protected static readonly Color _defaultBackgroundColor = Color.FromArgb(112, 112, 112);

        /// <summary>
        /// Initializes a new instance of the <see cref="Seagull.Repository.RepositoryItem"/> class.
        /// </summary>
        public RepositoryItem(string name, RepositorySettings settings)
        {
            // FullName starts equal to Name. Subclasses set the real full path.
            Name = name;
            FullName = name;
            _settings = settings;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// The full name.
        /// </summary>
        public string FullName { get; protected set; }

        /// <summary>
        /// Returns the Uri of this RepositoryItem.
        /// E.g. DirectoryInfo returns "file://"
        /// </summary>
        public Uri Uri { get; protected set; }

        /// <summary>
        /// Determines whether this instance exists.        
        /// </summary>
        public bool Exists() { return this.Exists(default(CancellationToken?)); }

        /// <summary>
        /// Determines whether this instance exists. Allows passing a <see cref="System.Threading.CancellationToken"/>.
        /// </summary>
        /// <param name="cancelToken">A CancellationToken to stop all work</param>
        public abstract bool Exists(CancellationToken? cancelToken);

        /// <summary>
        /// Returns the file permissions of the current user
        /// on success.
        /// </summary>
        public RepositoryItemPermissions GetPermissions() { return GetPermissions(default(CancellationToken?)); }
        /// <summary>
        /// A null token means no cancellation can be requested.
        /// </summary>
        public abstract RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken);

        /// <summary>
        /// Disposes a RepositoryItem, such as RepositoryFile objects
        /// from memory.
        /// </summary>
        public abstract void CleanUp();

        /// <summary>
        /// Gets the settings.
        /// </summary>
        public RepositorySettings Settings
        {
            get
            {
                return _settings;
            }
            set
            {
                // The hook runs after the value is set, so overrides see the new settings.
                _settings = value;
                OnSettingsChange();
            }
        }

        /// <summary>
        /// This runs on every assignment, even when the same settings are assigned again.
        /// </summary>
        internal virtual void OnSettingsChange() { }

        /// <summary>
        /// Generates a preview image of this item.
        /// </summary>
        public virtual Image GetPreview() { return GetPreview(_defaultPreviewSize, _defaultBackgroundColor); }
        public virtual Image GetPreview(Color backgroundColor) { return GetPreview(_defaultPreviewSize, backgroundColor); }
        public abstract Image GetPreview(Size thumbnailSize, Color backgroundColor);
    }
}
