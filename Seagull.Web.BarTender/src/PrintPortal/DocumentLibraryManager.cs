using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using System.Xml.Linq;
using Seagull.Forms;
using Seagull.Repository;

namespace Seagull.Web.BarTender.PrintPortal
{
    // Holds a collection of all of the document libraries that can
    // be used in this Print Portal application, in the form of DocumentLibrary
    // objects. Provides methods to find a document library by Guid or by name
    // and to write the library list back to the configuration file.
    // Provides an enumerator to enumerate through each document library and
    // a count property giving the number of document libraries.
    public class DocumentLibraryManager : IEnumerable<DocumentLibrary>
    {
        /// <summary>
        /// These fields are static, so every manager instance shares one list and one config path
        /// for the whole app domain.
        /// </summary>
        private static List<DocumentLibrary> _documentLibraries;
        private static string _configFilePath;
        private static object _readWriteLock = new object(); // Used to thread so that only one thread can read/write document libraries

        public DocumentLibraryManager()
        {
            // The path is worked out only once. Without a request, HostingEnvironment is used, so
            // this also works from background threads.
            if (string.IsNullOrEmpty(_configFilePath))
            {
                var basePath = string.Empty;
                if (HttpContext.Current != null)
                {
                    _configFilePath = HttpContext.Current.Server.MapPath("~/App_Data/printportal-libraries.xml");
                    basePath = HttpContext.Current.Server.MapPath("~/App_Data/");
                }
                else
                {
                    _configFilePath = HostingEnvironment.MapPath("~/App_Data/printportal-libraries.xml");
                    basePath = HostingEnvironment.MapPath("~/App_Data/");
                }

                if (!Directory.Exists(basePath))
                {
                    try
                    {
                        Directory.CreateDirectory(basePath);

                    }
                    catch (Exception exc)
                    {
                        Log.Exception(exc, "Failed to create base path for server settings.");
                    }
                }

                // This happens outside the lock. If two first requests race, the second finds the
                // file already there and CreateDefaultLibrariesList returns early.
                if (!File.Exists(_configFilePath))
                {
                    CreateDefaultLibrariesList();
                }

            }
            bool needToWriteOutConfigAfterReadingRefreshes = false;
            lock (_readWriteLock) // Don't want to modify the config list while someone is reading from it or while someone is writing to it
            {
                // The file is read only on the first construction. Later instances reuse the list,
                // and changes to the file on disk are not picked up unless WriteConfig is given a
                // list.
                if (_documentLibraries == null)
                {
                    _documentLibraries = new List<DocumentLibrary>();
                    // Attempt to load the libraries as one continuous block so that if
                    // the load process fails we can retain the library list from the
                    // previous load so that whatever state we are currently in does
                    // not change, so that we end in a stable state.
                    needToWriteOutConfigAfterReadingRefreshes = ReadConfig();
                }
            }

            // This is outside the lock because WriteConfig takes the same lock again.
            if (needToWriteOutConfigAfterReadingRefreshes)
            {
                WriteConfig(null);
            }
        }

        /// <summary>
        /// This creates a default set of document libraries, sets them to public,
        /// and saves the resulting libraries list in the default location, in the
        /// App_Data folder at the root of the application.
        /// </summary>
        private void CreateDefaultLibrariesList()
        {
            if (File.Exists(_configFilePath))
            {
                return;
            }

            // We can only reach this code block if the Doc Libraries xml could not be found

            Log.Info("Default libraries list does not exist. Regenerating now.");

            var xml = new XDocument(
                        new XElement("DocumentLibraries",
                            new XElement("DocumentLibrary",
                                    new XAttribute("Id", Guid.NewGuid()),
                                    new XElement("Name", "Documents"),
                                    new XElement("CustomName"),
                                    new XElement("Location",
                                        new XAttribute("RelativePath", "documents"),
                                        @"c:\inetpub\wwwroot\BarTender\Documents"),
                                    new XElement("UseCustomTitle", false),
                                    new XElement("UseCustomImage", false),
                                    new XElement("IsPublicRootFolder", true),
                                    new XElement("ValidVisibleUsers"))
                        )
            ); // end new XDocument()

            try
            {
                xml.Save(_configFilePath);
                Log.Info("Done regenerating and saving default document libraries list.");
            }
            catch (Exception exc)
            {
                Log.Exception(exc, "Failed to generate and save default document libraries list.");
            }
        }

        // Finds a document library associated with a given id. Returns null if the 
        // id is not found.
        public DocumentLibrary GetLibraryById(Guid id)
        {
            // These lookups take the lock, so they cannot run while ReadConfig clears and
            // refills the list.
            lock (_readWriteLock)
            foreach (var l in _documentLibraries)
            {
                if (l.Id == id)
                {
                    Log.Trace("Found matching document library for id {0}. Name={1}, Path={2}", id, l.Name, l.Location);
                    return l;
                }
            }

            Log.Info("Could not find document library for id {0}", id);
            return null;
        }

        // Finds a document library associated with a given name. Returns null if the 
        // name is not found.  DOES the search as case-insensitive
        public DocumentLibrary GetLibraryByName(string name)
        {
            return GetLibraryByName(name, false);
        }

        // Finds a document library associated with a given name. Returns null if the 
        // name is not found.
        public DocumentLibrary GetLibraryByName(string name, bool caseSensitive)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            lock (_readWriteLock)
            foreach (var l in _documentLibraries)
            {
                // By default the comparison ignores case, so "documents" finds "Documents". When
                // two names differ only in case, the first in the list wins.
                var compare = caseSensitive ? StringComparison.InvariantCulture : StringComparison.InvariantCultureIgnoreCase;
                if (string.Equals(name, l.Name, compare))
                {
                    Log.Trace("Found matching document library for name {0}. ID={1}, Path={2}", name, l.Id, l.Location);
                    return l;
                }
            }

            Log.Info("Could not find document library for name {0}", name);
            return null;
        }

        // Reads the document library configuration file. Returns true if library
        // values had to be updated after reading.
        private bool ReadConfig()
        {
            if (!File.Exists(_configFilePath))
            {
                Log.Info("Failed to read document library config. File does not exist. Path={0}", _configFilePath);
                return false; //no trouble occurred, but we didn't refresh our contents either
            }

            try
            {
                Log.Trace("Loading document library config file. Path={0}", _configFilePath);
                var xml = XDocument.Load(_configFilePath);

                var rootElement = xml.Root;
                // If the root element name is wrong, the current in-memory list is kept unchanged.
                if (rootElement.Name.ToString().ToLowerInvariant() != "documentlibraries")
                {
                    Log.Error("Could not find DocumentLibraries node in document library config file. Path={0}", _configFilePath);
                    return false;
                }

                // The list is cleared before the elements are read, so an exception part way
                // through leaves only the libraries loaded up to that point.
                _documentLibraries.Clear();
                foreach (var element in rootElement.Elements("DocumentLibrary"))
                {
                    var documentLibrary = new DocumentLibrary(element);
                    if (documentLibrary.IsValid)
                    {
                        _documentLibraries.Add(documentLibrary);
                    }
                }
                Log.Trace("Successfully loaded document library config file. Path={0}", _configFilePath);
            }
            catch (Exception exc)
            {
                Log.Exception(exc, "Failed to load document library config. Path={0}", _configFilePath);
                return false;
            }

            return UpdateLibrariesIfRelativePathsHaveChanged();
        }

        private bool UpdateLibrariesIfRelativePathsHaveChanged() // return true if we had to modify library values
        {
            string libraryBaseUri = string.Empty;
            if (HttpContext.Current != null)
            {
                libraryBaseUri = HttpContext.Current.Server.MapPath("~").Replace('/', '\\');
            }
            else
            {
                libraryBaseUri = HostingEnvironment.MapPath("~").Replace('/', '\\');
            }

            if (!libraryBaseUri.EndsWith(@"\"))
            {
                libraryBaseUri += '\\';
            }

            var needToResave = false;

            foreach (var documentLibrary in _documentLibraries)
            {
                // A library with a relative path whose location no longer sits under the
                // application root, for example after the site moved, is rebuilt from its relative
                // path. For example "docs" with the root d:\site\ becomes d:\site\docs.
                if (!string.IsNullOrEmpty(documentLibrary.RelativePath) &&
                     !documentLibrary.Location.ToLowerInvariant().StartsWith(libraryBaseUri.ToLowerInvariant()))
                    // If you have relative path set and the system library has changed (e.g. Server was moved)
                {
                    documentLibrary.Location = System.IO.Path.Combine(libraryBaseUri, documentLibrary.RelativePath.Replace('/', '\\').TrimStart('\\'));
                    documentLibrary.UpdateValue();
                    needToResave = true;
                }
            }
            return needToResave;
        }

        // Writes the document library configuration file to
        // the server.  If libraries is not NULL then we are writing out a list that doesn't
        // necessarily have to correlate exactly with the server's in memory ongoing list.
        // Returns true if successful, false otherwise.
        public bool WriteConfig(IEnumerable<DocumentLibrary> libraries)
        {
            Log.Trace("Now writing document library configuration to {0}", _configFilePath);
            var success = false;
            lock (_readWriteLock) // Don't want to write the library settings over top of one itself while currently writing them out
            {
                // With null, the shared in-memory list is saved. With a list, that list is saved
                // and then read back so memory matches the file.
                var libraryList = libraries ?? _documentLibraries;

                var xml = new XElement("DocumentLibraries");

                foreach (var library in libraryList)
                {
                    xml.Add(library.ExportToXml());
                }

                try
                {
                    var xmlDoc = new XDocument(xml);
                    xmlDoc.Save(_configFilePath);
                    success = true;
                    Log.Trace("Successfully wrote document library config to {0}", _configFilePath);
                }
                catch (Exception exc)
                {
                    Log.Exception(exc, "Failed to write document library config to {0}.", _configFilePath);
                }

                if (success && libraries != null) //if a new list was provided then the in memory list is now dirty.  Flag for reset
                {
                    // This re-read also reruns the relative-path repair, but its result is ignored
                    // here, so repaired locations are not saved again until the next write.
                    ReadConfig();
                }
            }
            return success;
        }

        // Returns the number of items holding within this data
        // structure.
        public int Count
        {
            get
            {
                return _documentLibraries.Count;
            }
        }

        #region IEnumerable<DocumentLibrary> Members

        // Returns an enumerator that iterates through each document
        // library in this data structure.
        public IEnumerator<DocumentLibrary> GetEnumerator()
        {
            return _documentLibraries.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        // Returns an enumerator that iterates through each document
        // library in this data structure.
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _documentLibraries.GetEnumerator();
        }
        #endregion
    }
}
