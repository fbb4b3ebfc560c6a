/*
 * Wraps one WebDAV resource as a repository file. The constructor merges settings from the URL and
 * configures a WebDavClient with credentials and certificate-check options. UpdateName then
 * derives two addresses: the http(s) _url used for every request, and the webdav: FullName shown
 * to callers. Most operations run their client call through AsyncTaskHelper with the caller's
 * cancellation token, and turn the client's FileNotFoundException into
 * RepositoryFileNotFoundException. The server object and file info are cached lazily and cleared
 * by RefreshObject, which Refresh, AppendBytes and MoveTo call. Copies and moves are refused when
 * the destination resolves to a different base URL.
 */
using Seagull.CloudStorage;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Repository.Properties;
using System;
using System.Text;
using System.Drawing;
using System.Threading;
using System.IO;
namespace Seagull.Repository.Repositories.WebDav
{
    class WebDav_File:RepositoryFile
    {
        /// <summary>
        /// Server-side object cached by DavObject; null means it has not been fetched yet or was
        /// discarded by RefreshObject.
        /// </summary>
        WebDavObject _davObject;
        WebDavClient _davClient;
        /// <summary>
        /// The http or https address sent to the client, set only by UpdateName; FullName keeps the
        /// webdav: form.
        /// </summary>
        string _url;
        public WebDav_File(string url, RepositorySettings settings):base(url,settings)
        {
            // Without settings, every value comes from the URL; otherwise the caller's settings
            // are combined with what the URL carries.
            if (settings == null)
                Settings = RepositorySettings.FromUri(new Uri(url));
            else
            {
                settings.MergeUriSettings(new Uri(url));
                Settings = settings;
            }

            _davClient = new WebDavClient();
            
            // Credentials are copied only when Authorization is present, so without it the client
            // keeps its own defaults.
            if (Settings.Authorization != null)
            {
                _davClient.Username = Settings.Authorization.UserName;
                _davClient.Password = Settings.Authorization.Password;
            }

            if (Settings.Connection != null)
            {
                _davClient.CheckCRL = Settings.Connection.CheckCRL;
                _davClient.CheckOCSP = Settings.Connection.CheckOCSP;
            }
            // This must run after Settings is assigned, because GetHttpAddressFromWebDavUri reads
            // Settings.Connection to choose https or http.
            UpdateName(url);
        }

        public override string Comment
        {
            get { throw new NotSupportedException(); }
        }

        WebDav_FileInfo _fileInfo;
        public override RepositoryFileInfo FileInfo
        {
            get 
            {
                // The first read contacts the server through Refresh and can throw
                // RepositoryFileNotFoundException.
                if (_fileInfo == null)
                    Refresh(); 
                return _fileInfo; 
            }
            // The as-cast stores null for any other info type, so the next get reloads from the
            // server.
            internal set { _fileInfo = value as WebDav_FileInfo; }
        }

        public override bool Hidden
        {
            get
            {
                throw new NotSupportedException();
                
            }
            internal set
            {
                throw new NotSupportedException();
            }
        }

        public override string TargetName
        {
            // Reading this fetches the server object on first use.
            get { return DavObject.FullUrl; }
        }

        public override void Refresh(System.Nullable<System.Threading.CancellationToken> cancelToken)
        {
            // Refresh discards both caches and reloads them from the server.
            AsyncTaskHelper.RunActionAsync( () =>
            {
                try 
                {
                    RefreshObject();
                }
                catch(FileNotFoundException) 
                { 
                    throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, FullName);
                }
                

            }, cancelToken);
        }

        public override byte[] ReadAllBytes(System.Nullable<System.Threading.CancellationToken> cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<byte[]>(() =>
            {
                try
                {
                    return _davClient.GetFile(_url);
                }
                catch (FileNotFoundException) 
                {
                    throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, FullName);
                }
            }, cancelToken);

        }

        public override string ReadAllText(Encoding encoding, CancellationToken? cancelToken, bool shareRead = true)
        {
            // The whole file is downloaded and then decoded; shareRead has no effect here.
            return encoding.GetString(this.ReadAllBytes(cancelToken));
        }

        public override void WriteAllText(string data, Encoding encoding, CancellationToken? cancelToken)
        {
            this.WriteAllBytes(encoding.GetBytes(data), cancelToken);
        }

        public override void WriteAllBytes(byte[] data, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                try 
                {
                    // Unlike AppendBytes, this leaves the cached object and info as they were, so
                    // FileInfo keeps old values until Refresh.
                    _davClient.UploadFile(_url, data);
                }
                catch (FileNotFoundException)
                {
                    throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, FullName);
                }
            }, cancelToken);
        }

        public override void AppendText(string data, Encoding encoding, CancellationToken? cancelToken)
        {
            this.AppendBytes(encoding.GetBytes(data), cancelToken);
        }

        public override void AppendBytes(byte[] data, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                try
                {
                    _davClient.AppendData(_url, data);
                    // Reloading after the append lets FileInfo reflect the new content.
                    RefreshObject();
                }
                catch (FileNotFoundException)
                {
                    throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, FullName);
                }
            }, cancelToken);
        }

        public override string CreateNextSerializedSuffixFile(ref int serializedSuffix, CancellationToken? cancelToken)
        {
            throw new NotSupportedException();
        }

        public override string Rename(string newFileName, CancellationToken? cancelToken)
        {
            MoveTo(newFileName,false,cancelToken);
            return FullName;
        }

        public override RepositoryFile CopyTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {        
            // Converting to http(s) first lets the host comparison below match the form stored in
            // _url.
            if (Seagull.Repository.Path.HasWebDavPrefix(destination))
                destination = GetHttpAddressFromWebDavUri(destination);
            
            // A null base means the destination is relative; it is then resolved against this
            // file's URL and the host is read again.
            var host = WebDavClient.GetBaseURLFromURL(destination);
            var origin = WebDavClient.GetBaseURLFromURL(_url);
            if (host == null)
            {
                destination = GetFullUrlFromRelativeUrl(_url, destination);
                host = WebDavClient.GetBaseURLFromURL(destination);
            }
            // The host check throws before any request is sent.
            if (!origin.Equals(host, StringComparison.CurrentCultureIgnoreCase))
                throw new RepositoryException("Can not move to another host.");
            
            return AsyncTaskHelper.RunFuncAsync<RepositoryFile>(() =>
            {
                try
                {
                    _davClient.CopyFile(_url, destination, overwrite);
                    // The returned file shares this Settings object and points at the copy; this
                    // instance still refers to the source.
                    return new WebDav_File(destination, this.Settings);
                }
                catch (FileNotFoundException)
                {
                    throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, this.FullName);
                }
                catch (IOException)
                {
                    // Every IOException from the client is reported as an existing destination.
                    throw new RepositoryFileAlreadyExistsException(Resources.Msg_FileSystem_FileExists, destination);
                }
                catch (SeagullCloudException) 
                {
                    // Cloud exceptions pass through unchanged; this clause must stay before catch
                    // (Exception), which would otherwise wrap them.
                    throw;
                }
                catch (Exception)
                {
                    throw new RepositoryException("Could not move file. Please make sure that the destination folder exists and is writable.");
                }
            }, cancelToken);
        }

        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            if (Seagull.Repository.Path.HasWebDavPrefix(destination))
                destination = GetHttpAddressFromWebDavUri(destination);
            
            var host = WebDavClient.GetBaseURLFromURL(destination);
            var origin = WebDavClient.GetBaseURLFromURL(_url);
            if (host == null)
            {
                destination = GetFullUrlFromRelativeUrl(_url, destination);
                host = WebDavClient.GetBaseURLFromURL(destination);
            }
            if (!origin.Equals(host, StringComparison.CurrentCultureIgnoreCase))
                throw new RepositoryException("Can not move to another host.");
            
            AsyncTaskHelper.RunActionAsync(() =>
            {
                try 
                {
                    _davClient.MoveFile(_url, destination, overwrite);
                    // UpdateName must come before RefreshObject, because DavObject fetches from
                    // _url, which only now names the destination. If MoveFile throws, the name
                    // stays unchanged.
                    UpdateName(destination);
                    RefreshObject();
                }
                catch (FileNotFoundException)
                {
                    throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, this.FullName);
                }
                catch (IOException)
                {
                    throw new RepositoryFileAlreadyExistsException(Resources.Msg_FileSystem_FileExists, destination);
                }
                catch (SeagullCloudException)
                {
                    throw;
                }
                catch (Exception)
                {
                    throw new RepositoryException("Could not move file. Please make sure that the destination folder exists and is writable.");
                }
            }, cancelToken);
        }

        public override void Delete(CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                try 
                {
                    // The cached object and info are left in place after deletion.
                    _davClient.Delete(_url);
                }
                catch (FileNotFoundException)
                {
                    throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, this.FullName);
                }
                catch (SeagullCloudException)
                {
                    throw;
                }
                
            }, cancelToken);
        }

        public override bool Lock()
        {
            // Fetches the server object first if it is not cached.
            return DavObject.Lock();
        }

        public override void Unlock()
        {
            DavObject.UnLock();
        }
       
        public override bool Exists(System.Nullable<System.Threading.CancellationToken> cancelToken)
        {
            try
            {
                // Any exception counts as absent, including cancellation and connection errors. A
                // successful check also refreshes the caches.
                this.Refresh(cancelToken);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            var perms = RepositoryItemPermissions.None;
            try
            {
                // Read is granted only if the full download succeeds, so probing a large file
                // costs a complete transfer.
                this.ReadAllBytes(cancelToken);
                perms |= RepositoryItemPermissions.Read;
            }catch
            {}
            try
            {
                String randomName = System.IO.Path.GetRandomFileName();
                string tempFolderPath=new Uri(new Uri(_url),randomName).ToString();
                _davClient.UploadFile(tempFolderPath, new byte[]{0});
                // Write is set before the delete, so a failed delete still reports Write and may
                // leave the probe file behind.
                perms |= RepositoryItemPermissions.Write;
                _davClient.Delete(tempFolderPath);
            }
            catch{}
            return perms;
        }

        public override void CleanUp()
        {
            throw new NotSupportedException();
        }

        WebDavObject DavObject
        {
            get
            {
                if (_davObject == null)
                {
                    try
                    {
                        // The fetched object stays cached until RefreshObject clears it.
                        _davObject = _davClient.GetFileObject(_url);
                    }
                    catch (FileNotFoundException) 
                    {
                        throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, FullName);
                    }
                }
                return _davObject;
            }
        }

        void RefreshObject()
        {
            _fileInfo = null;
            // Clearing _davObject forces the getter below to fetch again. If that fetch throws,
            // both fields stay null, so the next FileInfo read retries.
            _davObject = null;
            _fileInfo = new WebDav_FileInfo(DavObject);
        }

        string GetFullUrlFromRelativeUrl(string originalUrl, string relativeUrl)
        {
            Uri original = new Uri(originalUrl);
            // Standard Uri resolution applies: "../b.txt" climbs one folder and "/b.txt" resolves
            // to the host root.
            return new Uri(original, relativeUrl).ToString();
        }

        string GetHttpAddressFromWebDavUri(string webdavUri)
        {
            if (Settings.Connection!= null && Settings.Connection.UseSecureConnectionIfPossible )
                return webdavUri.Replace("webdav:", "https:");
            return webdavUri.Replace("webdav:", "http:");
        }

        internal static string GetWebDavUriFromHttpAddress(string httpAddress)
        {
            // Both schemes map to webdav:, dropping the secure flag; GetHttpAddressFromWebDavUri
            // restores it from Settings on the way back.
            if(httpAddress.StartsWith("https:"))
                return httpAddress.Replace("https:", "webdav:");
            return httpAddress.Replace("http:", "webdav:");
        }

        void UpdateName(string uri)
        {
            if (Seagull.Repository.Path.HasWebDavPrefix(uri))
            {
                // For webdav: input only _url changes; FullName keeps the value it already had.
                _url = GetHttpAddressFromWebDavUri(uri);
            }
            else if(uri.StartsWith("http"))
            {
                _url = uri; 
                FullName = GetWebDavUriFromHttpAddress(uri);
            }
            

            Uri myUri = new Uri(uri);
            // LocalPath unescapes percent codes, so "%20" in the URL becomes a space in Name.
            Name = Seagull.Repository.Path.GetFileName(myUri.LocalPath);
        }

        public override System.Drawing.Image GetPreview(System.Drawing.Size thumbnailSize, System.Drawing.Color backgroundColor)
        {
            throw new NotSupportedException();
        }
    }
}
