using System;
using System.IO;
using System.IO.Compression;

namespace Seagull.IO
{
    /// <summary>
    /// A zip archive read by entry name: a document's data-entry parts (DataEntryForms.xml, DataSources.xml) or a
    /// bundle of files such as the help.
    /// </summary>
    public class XArchive : IDisposable
    {
        private readonly ZipArchive _archive;

        public XArchive(string path)
        {
            _archive = ZipFile.OpenRead(path);
        }

        /// <summary>The entry's text, or null when the archive holds no entry of that name.</summary>
        public string ExtractText(string name)
        {
            ZipArchiveEntry entry = _archive.GetEntry(name);
            if (entry == null)
                return null;
            using (var reader = new StreamReader(entry.Open()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>Writes every entry under the folder, replacing files there; false when that fails.</summary>
        public bool UnpackArchive(string folder)
        {
            try
            {
                string root = Path.GetFullPath(folder);
                foreach (ZipArchiveEntry entry in _archive.Entries)
                {
                    string target = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('\\', '/')));
                    if (entry.FullName.EndsWith("/"))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            _archive.Dispose();
        }
    }
}
