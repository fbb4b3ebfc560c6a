using Seagull.Repository.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Seagull.Repository.Repositories.FileSystem;
using Seagull.Repository.Repositories.Librarian;
using Seagull.Repository.Repositories.Ftp;
using Seagull.Repository.Repositories.SFTP;
using Seagull.Repository.Repositories.Dropbox;
using Seagull.Repository.Repositories.WebDav;

namespace Seagull.Repository
{
    /// <summary>
    /// Provides a common interface for operations on files in a document repository.
    /// </summary>
    public abstract class RepositoryFile : RepositoryItem
    {
        /// <summary>
        /// Gets the comment for the <see cref="RepositoryFile"/>.
        /// </summary>
        /// <value>The comment.</value>
        public abstract string Comment { get; }

        /// <summary>
        /// Gets the <see cref="RepositoryFileInfo"/>.
        /// </summary>
        /// <value>The <see cref="RepositoryFileInfo"/>.</value>
        public abstract RepositoryFileInfo FileInfo { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="RepositoryFile"/> is hidden or not.
        /// </summary>
        /// <value><c>true</c> if the <see cref="RepositoryFile"/> is hidden; otherwise, <c>false</c>.</value>
        public abstract bool Hidden { get; internal set; }

        /// <summary>
        /// Gets the original name of the <see cref="RepositoryFile"/>. 
        /// When the librarian has a naming convention enabled this can contain information 
        /// about the naming that is not applied to the full name of the file in the repository.
        /// </summary>
        public abstract string TargetName { get; }

        /// <summary>
        /// Refreshes the document information contained in the <see cref="RepositoryFile"/> object.
        /// </summary>
        /// <param name="cancelToken">The <see cref="CancellationToken"/> to observe.</param>
        public abstract void Refresh(CancellationToken? cancelToken);

        /// <summary>
        /// Reads all bytes from the document specified by the full name of the 
        /// <see cref="RepositoryFile"/> and then closes the file.
        /// </summary>
        /// <param name="cancelToken">The <see cref="CancellationToken"/> to observe.</param>
        /// <returns>A byte array containing the contents of the file.</returns>
        public abstract byte[] ReadAllBytes(CancellationToken? cancelToken);

        /// <summary>
        /// Reads all text from the document specified by the full name of the 
        /// <see cref="RepositoryFile"/> and then closes the file.
        /// </summary>
        /// <param name="encoding">The expected encoding of the text in the file.</param>
        /// <param name="cancelToken">The <see cref="CancellationToken"/> to observe.</param>
        /// <param name="shareRead">Share read acccess to the file while being read. (Mainly Intended Librarian Repository)</param>
        /// <returns>A string containing the text encoded using the <paramref name="encoding"/> parameter.</returns>
        public abstract string ReadAllText(Encoding encoding, CancellationToken? cancelToken, bool shareRead = true);

        /// <summary>
        /// Writes text to the document specified by the full name of the <see cref="RepositoryFile"/> 
        /// and then closes the file.
        /// </summary>
        /// <param name="data">The data to write to the file.</param>
        /// <param name="encoding">The encoding of the text in the <paramref name="data"/> parameter.</param>
        /// <param name="cancelToken">The <see cref="CancellationToken"/> to observe.</param>
        public abstract void WriteAllText(string data, Encoding encoding, CancellationToken? cancelToken);

        /// <summary>
        /// Writes bytes to the document specified by the full name of the <see cref="RepositoryFile"/> 
        /// and then closes the file.
        /// </summary>
        /// <param name="data">The data to write to the file.</param>
        /// <param name="cancelToken">The <see cref="CancellationToken"/> to observe.</param>
        public abstract void WriteAllBytes(byte[] data, CancellationToken? cancelToken);

        /// <summary>
        /// Appends text to the document specified by the full name of the <see cref="RepositoryFile"/> 
        /// and then closes the file.
        /// </summary>
        /// <param name="data">The data to append to the file.</param>
        /// <param name="encoding">The encoding of the text in the <paramref name="data"/> parameter.</param>
        /// <param name="cancelToken">The <see cref="CancellationToken"/> to observe.</param>
        public abstract void AppendText(string data, Encoding encoding, CancellationToken? cancelToken);

        /// <summary>
        /// Appends bytes to the document specified by the full name of the <see cref="RepositoryFile"/> 
        /// and then closes the file.
        /// </summary>
        /// <param name="data">The data to append to the file.</param>
        /// <param name="cancelToken">The <see cref="CancellationToken"/> to observe.</param>
        public abstract void AppendBytes(byte[] data, CancellationToken? cancelToken);

        /// <summary>
        /// Creates a <see cref="RepositoryFile"/> with the next serlized suffix.
        /// </summary>
        /// <param name="serializedSuffix">The last suffix given to the file. E.g "Rendicion2010_231.pdf" has the suffix "231".</param>
        /// <param name="cancelToken">The <see cref="CancellationToken"/> to observe.</param>
        /// <returns>The new file path including it's new suffix</returns>
        public abstract string CreateNextSerializedSuffixFile(ref int serializedSuffix, CancellationToken? cancelToken);

        public abstract string Rename(string newFileName, CancellationToken? cancelToken);

        /// <summary>
        /// Copies an existing <see cref="RepositoryFile"/> to a new file.
        /// </summary>
        /// <param name="destination">The name of the destination file. This cannot be a directory, or an existing file.</param>
        /// <param name="overwrite">If the name of the destination file already exists, the copy operation overwrites the destination file only if this parameter is <c>true</c>. If overwrite is <c>false</c> and the destination file already exists, this operation throws an IOException.</param>
        /// <param name="cancelToken">The <see cref="CancellationToken"/> to observe.</param>
        /// <returns>The <see cref="RepositoryFile" />.</returns>
        public abstract RepositoryFile CopyTo(string destination, bool overwrite, CancellationToken? cancelToken);

        /// <summary>
        /// Moves a <see cref="RepositoryFile"/> to a new location.
        /// </summary>
        /// <param name="destination">The name of the destination file. This cannot be a directory.</param>
        /// <param name="overwrite">If the name of the destination file already exists, the move operation overwrites the destination file only if this parameter is <c>true</c>. If overwrite is <c>false</c> and the destination file already exists, this operation throws an IOException.</param>
        /// <param name="cancelToken">The <see cref="CancellationToken"/> to observe.</param>
        public abstract void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken);

        /// <summary>
        /// Deletes the <see cref="RepositoryFile"/>.
        /// </summary>
        /// <param name="cancelToken">The <see cref="CancellationToken"/> to observe.</param>
        public abstract void Delete(CancellationToken? cancelToken);

        /// <summary>
        /// Locks the element in the backend so that noone can modify it while we are working with it. Returns True if locking was successful, False otherwise.
        /// </summary>
        /// <returns></returns>
        public abstract bool Lock();

        /// <summary>
        /// Unlocks the element in the backend so that changes made so far will be updated in the repository.
        /// </summary>
        public abstract void Unlock();

        /// <summary>
        /// Returns an instance of RepositoryFile, which is a generic document repository file abstraction. 
        /// This method creates the correct derived class depending on the path of the file.
        /// </summary>
        /// <param name="uriPath"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static RepositoryFile FromPath(string uriPath) { return FromPath(uriPath, null); }

        public static RepositoryFile FromPath(string uriPath, RepositorySettings settings)
        {
            // Null and empty paths are both rejected here, so every backend below can assume a
            // non-empty path string.
            if (String.IsNullOrEmpty(uriPath))
                throw new ArgumentNullException();

            else if (Seagull.Repository.Path.HasFilePrefix(uriPath))
            {
                // File-prefixed paths are parsed as URIs so that LocalPath turns them into an
                // ordinary disk path before the file-system backend sees them.
                Uri uri = new Uri(uriPath);
                return new FileSystem_File(uri.LocalPath, settings);
            }

            else if (Seagull.Repository.Path.HasLibPrefix(uriPath)) {
                // The prefix checks run in a fixed order and the first match wins, so a path that
                // could satisfy two prefixes goes to the earlier backend.
                return new Librarian_File(uriPath, settings);
            }

            else if (Seagull.Repository.Path.HasFTPPrefix(uriPath))
            {
                return new Ftp_File(uriPath, settings);
            }
            else if (Seagull.Repository.Path.HasSFTPPrefix(uriPath))
            {
                return new SFTP_File(uriPath, settings);
            }

            else if (Seagull.Repository.Path.HasDropboxPrefix(uriPath))
            {
                return new Dropbox_File(uriPath, settings);
            }
            else if (Seagull.Repository.Path.HasWebDavPrefix(uriPath))
            {
                // WebDAV paths are passed on unchanged; the WebDAV backend itself maps the prefix
                // to an http or https address.
                return new Repositories.WebDav.WebDav_File(uriPath, settings);
            }
            

            else // If not another specific file type assume this is a local path.
                return new FileSystem_File(uriPath, settings);
        }

        /// <summary>
        /// Base constructor for all backends; derived classes receive the raw path and the
        /// settings, which may be null.
        /// </summary>
        internal RepositoryFile(string name, RepositorySettings options)
            : base(name, options)
        {
            // A new instance starts out marked as needing its document information read, since
            // nothing has been loaded yet.
            this.Reset = true;
        }

        /// <summary>
        /// Refreshes the document information contained in the <see cref="RepositoryFile"/> object.
        /// </summary>
        public void Refresh()
        {
            // The overloads without a token pass null, which means the operation runs without
            // cancellation.
            this.Refresh(null);
        }

        /// <summary>
        /// Reads all bytes from the document specified by the full name of the 
        /// <see cref="RepositoryFile"/> and then closes the file.
        /// </summary>
        /// <returns>A byte array containing the contents of the file.</returns>
        public byte[] ReadAllBytes()
        {
            return this.ReadAllBytes(null);
        }

        /// <summary>
        /// Reads all text from the document specified by the full name of the 
        /// <see cref="RepositoryFile"/> and then closes the file.
        /// </summary>
        /// <param name="encoding">The expected encoding of the text in the file.</param>
        /// <param name="shareRead">Share read acccess to the file while being read. (Mainly Intended Librarian Repository)</param>
        /// <returns>A string containing the text encoded using the <paramref name="encoding"/> parameter.</returns>
        public string ReadAllText(Encoding encoding, bool shareRead = true)
        {
            // The token is passed as null and shareRead is forwarded unchanged, so the default of
            // true applies to both overloads.
            return this.ReadAllText(encoding, null, shareRead);
        }

        /// <summary>
        /// Writes text to the document specified by the full name of the <see cref="RepositoryFile"/> 
        /// and then closes the file.
        /// </summary>
        /// <param name="data">The data to write to the file.</param>
        /// <param name="encoding">The encoding of the text in the <paramref name="data"/> parameter.</param>
        public void WriteAllText(string data, Encoding encoding)
        {
            this.WriteAllText(data, encoding, null);
        }

        /// <summary>
        /// Writes bytes to the document specified by the full name of the <see cref="RepositoryFile"/> 
        /// and then closes the file.
        /// </summary>
        /// <param name="data">The data to write to the file.</param>
        public void WriteAllBytes(byte[] data)
        {
            this.WriteAllBytes(data, null);
        }

        /// <summary>
        /// Appends text to the document specified by the full name of the <see cref="RepositoryFile"/> 
        /// and then closes the file.
        /// </summary>
        /// <param name="data">The data to append to the file.</param>
        /// <param name="encoding">The encoding of the text in the <paramref name="data"/> parameter.</param>
        public void AppendText(string data, Encoding encoding)
        {
            this.AppendText(data, encoding, null);
        }

        /// <summary>
        /// Appends bytes to the document specified by the full name of the <see cref="RepositoryFile"/> 
        /// and then closes the file.
        /// </summary>
        /// <param name="data">The data to append to the file.</param>
        public void AppendBytes(byte[] data)
        {
            this.AppendBytes(data, null);
        }
        
        /// <summary>
        /// Renames the <see cref="RepositoryFile"/>.
        /// </summary>
        /// <param name="newFileName">the new name of the file, excluding the path.</param>
        /// <returns>The full name of the renamed <see cref="RepositoryFile"/></returns>
        public string Rename(string newFileName)
        {
            // Returns the full name after the rename, not the name that was passed in.
            return this.Rename(newFileName, null);
        }

        /// <summary>
        /// Copies an existing <see cref="RepositoryFile"/> to a new file.
        /// </summary>
        /// <param name="destination">The name of the destination file. This cannot be a directory, or an existing file.</param>
        /// <param name="overwrite">If the name of the destination file already exists, the copy operation overwrites the destination file only if this parameter is <c>true</c>. If overwrite is <c>false</c> and the destination file already exists, this operation throws an IOException.</param>
        /// <returns></returns>
        public RepositoryFile CopyTo(string destination, bool overwrite)
        {
            // With overwrite false, an existing destination makes the copy fail instead of
            // replacing that file.
            return this.CopyTo(destination, overwrite, null);
        }

        /// <summary>
        /// Moves a <see cref="RepositoryFile"/> to a new location.
        /// </summary>
        /// <param name="destination">The name of the destination file. This cannot be a directory.</param>
        /// <param name="overwrite">If the name of the destination file already exists, the move operation overwrites the destination file only if this parameter is <c>true</c>. If overwrite is <c>false</c> and the destination file already exists, this operation throws an IOException.</param>
        public void MoveTo(string destination, bool overwrite)
        {
            this.MoveTo(destination, overwrite, null);
        }

        /// <summary>
        /// Deletes the <see cref="RepositoryFile"/>.
        /// </summary>
        public void Delete()
        {
            this.Delete(null);
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="RepositoryFile"/> needs to have its document information read using the <see cref="Refresh"/> method.
        /// </summary>
        /// <value><c>true</c> if it needs to be reset; otherwise, <c>false</c>.</value>
        public bool Reset { get; set; }

        /// <summary>
        /// Generates the document information.
        /// </summary>
        /// <returns></returns>
        public virtual string GenerateDocumentInformation(IDocumentInformationFormatter formatter)
        {
            // A null formatter produces an empty string instead of an exception, so callers may
            // skip formatting by passing null.
            if (formatter != null)
                return formatter.GenerateDocumentInformation(this);
            return string.Empty;
        }
    }
}
