/*
 * Represents one file on an FTP server as a RepositoryFile. Each operation builds an FtpWebRequest
 * through FtpUtilities for a single FTP command (NLST, LIST, SIZE, RETR, STOR, APPE, RENAME, DELE,
 * MDTM) using Settings, sends it and closes the response. Most operations first call Exists, which
 * sends NLST, and throw FileNotFoundException when the file is missing. Three cached values follow
 * FullName: _uri is its parsed form, _fileInfo comes from the first LIST line and _preview holds
 * the icon thumbnail. Refresh rebuilds or clears these, and Rename and MoveTo call it after
 * changing the name. Destinations for Rename, CopyTo and MoveTo are resolved against _uri and must
 * stay on the same host and user.
 */
using System.Net;
using Seagull.Framework.Utility;

namespace Seagull.Repository.Repositories.Ftp
{
  using System;
  using System.Drawing;
  using System.IO;
  using System.Security.AccessControl;
  using System.Text;
  using System.Threading;
  using Seagull.Framework.Utility;
  using Seagull.Repository.Exceptions;
  using Seagull.Repository.Interfaces;

  internal class Ftp_File : RepositoryFile
  {
    // Properties /////////////////////////////////////////////////////////////////////////////
    private Color _lastPreviewColor = _defaultBackgroundColor;

    /// <summary>
    /// Cached thumbnail. Refresh drops it and CleanUp disposes it.
    /// </summary>
    private Image _preview;
    /// <summary>
    /// Parsed form of FullName. Relative destinations are resolved against it and it is checked in
    /// ThrowIfDifferentAuthority. Refresh rebuilds it from FullName.
    /// </summary>
    private Uri _uri;
    /// <summary>
    /// Parsed from the first LIST line. It stays null until the first Refresh; the FileInfo getter
    /// triggers that Refresh.
    /// </summary>
    private Ftp_FileInfo _fileInfo;

    #region Constructors

    /// <summary>
    /// Name is cut to the last path segment. When settings is null they are derived from the URI.
    /// Otherwise MergeUriSettings is called on the caller's instance, and that same object is kept
    /// as Settings.
    /// </summary>
    internal Ftp_File(string name, RepositorySettings settings)
      : base(name, settings)
    {
      Name = Path.GetFileName(name);
      // Uri(string) throws UriFormatException for a relative string, so FullName must already be
      // an absolute ftp URI.
      _uri = new Uri(FullName);

      if (settings == null)
      {
        Settings = RepositorySettings.FromUri(_uri);
      }
      else
      {
        settings.MergeUriSettings(_uri);
        Settings = settings;
      }
    }

    #endregion

    #region Base

    /// <summary>
    /// The thumbnail is the shell icon for the file name, so the file contents are never
    /// downloaded. The cache is reused only when both the size and the colour match. When no icon
    /// is found, null is returned and the old cache is left as it is. Example: a 32x32 icon
    /// requested at 64x64 is resized onto a brush of backgroundColor, while a request at 32x32
    /// takes the bitmap unchanged.
    /// </summary>
    public override Image GetPreview(Size thumbnailSize, Color backgroundColor)
    {
      if (_preview == null || thumbnailSize != _preview.Size
        || backgroundColor != _lastPreviewColor)
      {
        Icon icon = FileUtility.GetFileIcon(Name, true, false);
        if (icon == null)
        {
          return null;
        }

        if (thumbnailSize.Equals(icon.Size))
        {
          _preview = icon.ToBitmap();
        }
        else
        {
          _preview = ImageUtility.ResizeImage(icon.ToBitmap()
            , thumbnailSize, true, new SolidBrush(backgroundColor));
        }

        _lastPreviewColor = backgroundColor;
      }

      return _preview;
    }

    public override string Comment
    {
      get
      {
        return string.Empty;
      }
    }
    /// <summary>
    /// The getter loads the value on first use through Refresh(null), which can throw
    /// FileNotFoundException. The setter silently ignores null and any type other than
    /// Ftp_FileInfo.
    /// </summary>
    public override RepositoryFileInfo FileInfo
    {
      get
      {
        if (_fileInfo == null)
        {
          Refresh(null);
        }

        return _fileInfo;
      }
      internal set
      {
        if (value != null && value is Ftp_FileInfo)
        {
          _fileInfo = value as Ftp_FileInfo;
        }
      }
    }

    /// <summary>
    /// FTP files are always reported as not hidden, and assigning the property throws.
    /// </summary>
    public override bool Hidden
    {
      get
      {
        return false;
      }
      internal set
      {
        throw new NotSupportedException();
      }
    }

    /// <summary>
    /// Read is granted when RETR opens a data connection; Write when an empty APPE succeeds.
    /// Failures of either probe are swallowed and just leave that flag unset.
    /// </summary>
    public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
    {
      RepositoryItemPermissions perms = RepositoryItemPermissions.None;
      if (!Exists(cancelToken))
      {
        throw new FileNotFoundException("{0} does not exist".FormatWith(FullName));
      }

      try
      {
        // A failing SIZE jumps straight to the catch, which leaves Read unset even when RETR would
        // have worked.
        FtpWebResponse response = FtpUtilities.SendFTPRequest(
          FtpUtilities.CreateFTPWebRequest(FullName, "SIZE", Settings), cancelToken);
        long size = response.ContentLength;
        response.Close();

        // Read permission check
        response = FtpUtilities.SendFTPRequest(
          FtpUtilities.CreateFTPWebRequest(FullName, "RETR", Settings), cancelToken);
        // Only status 150 (OpeningData) grants Read. Any other success reply, such as 125, leaves
        // Read unset.
        if (response.StatusCode == FtpStatusCode.OpeningData)
        {
          perms |= RepositoryItemPermissions.Read;
        }
        response.Close();
      }
      catch
      {
      }
      try
      {
        // Write permission check
        FtpWebRequest webRequest = FtpUtilities.CreateFTPWebRequest(FullName, "APPE", Settings);
        // Opening and closing the request stream with nothing written appends no data, so the
        // file's content is kept.
        using (FtpUtilities.GetRequestStream(webRequest, cancelToken))
        {
          // do nothing.
        }
        // GetResponse completes the APPE exchange. A refusal from the server arrives here as a
        // WebException, and the empty catch below swallows it.
        FtpWebResponse response = (FtpWebResponse)webRequest.GetResponse();
        response.Close();

        perms |= RepositoryItemPermissions.Write;
      }
      catch
      { }

      return perms;
    }

    public override string TargetName
    {
      get
      {
        return FullName;
      }
    }

    /// <summary>
    /// Sets the base Reset flag, drops the preview and rebuilds _uri, then parses the first line
    /// that LIST returns for the file. An existing _fileInfo is updated in place rather than
    /// replaced, so references already handed out stay current. Cancellation passes through
    /// unchanged. Every other failure, including the RepositoryException thrown inside the try,
    /// reaches the caller as FileNotFoundException.
    /// </summary>
    public override void Refresh(CancellationToken? cancelToken)
    {
      Reset = true;
      _preview = null;
      _uri = new Uri(FullName);

      try
      {
        StringReader reader = new StringReader(GetDirectoryDetails(FullName, cancelToken));
        string details = reader.ReadLine();
        if (string.IsNullOrEmpty(details))
        {
          throw new FileNotFoundException(Properties.Resources.Msg_FileSystem_FileNotFound, FullName);
        }

        if (_fileInfo == null)
        {
          _fileInfo = new Ftp_FileInfo(details);
        }
        else
        {
          _fileInfo.UpdateFileDetails(details);
        }

        if (!_fileInfo.Ftp.Supported)
        {
          throw new RepositoryException(Properties.Resources.Msg_FileSystem_FileNotFound, FullName);
        }
      }
      catch (Exception ex)
      {
        if (ex is OperationCanceledException)
        {
          throw;
        }

        throw new FileNotFoundException(Properties.Resources.Msg_FileSystem_FileNotFound, FullName);
      }
    }

    /// <summary>
    /// The NLST reply is trimmed of trailing CR and LF and then compared case-insensitively with
    /// the file name. Example: a reply of "report.txt\r\n" for ".../Report.TXT" gives true. A reply
    /// listing several names never matches. Only a ConnectFailure is rethrown; any other
    /// WebException counts as "does not exist".
    /// </summary>
    public override bool Exists(CancellationToken? cancelToken)
    {
      bool result;
      try
      {
        string fileName = FtpUtilities.GetResponseString(
          FtpUtilities.CreateFTPWebRequest(TargetName, "NLST", Settings), cancelToken).TrimEnd('\r', '\n');
        result = string.Compare(fileName, Seagull.Repository.Path.GetFileName(TargetName), true) == 0;
      }
      catch (WebException ex)
      {
        if (ex.Status == WebExceptionStatus.ConnectFailure)
          throw;
        result = false;
      }

      return result;
    }

    public override void CleanUp()
    {
      if (_preview != null)
      {
        _preview.Dispose();
        _preview = null;
      }
    }

    /// <summary>
    /// SIZE supplies the byte count, and RETR then reads at most that many bytes. A size of zero or
    /// less returns null, not an empty array. The finally closes the response even when reading
    /// throws.
    /// </summary>
    public override byte[] ReadAllBytes(CancellationToken? cancelToken)
    {
      if (!Exists(cancelToken))
      {
        throw new FileNotFoundException("{0} does not exist".FormatWith(FullName));
      }

      FtpWebResponse response = FtpUtilities.SendFTPRequest(
        FtpUtilities.CreateFTPWebRequest(FullName, "SIZE", Settings), cancelToken);
      int size = (int)response.ContentLength;
      response.Close();

      if (size > 0)
      {
        response = FtpUtilities.SendFTPRequest(
          FtpUtilities.CreateFTPWebRequest(FullName, "RETR", Settings), cancelToken);
        using (BinaryReader reader = new BinaryReader(response.GetResponseStream()))
        {
          try
          {
            return reader.ReadBytes(size);
          }
          finally
          {
            response.Close();
          }
        }
      }

      return null;
    }

    /// <summary>
    /// No SIZE request is sent here; the whole RETR stream is decoded. StreamReader(Stream,
    /// Encoding) still detects a byte-order mark, and a mark found in the data overrides encoding.
    /// </summary>
    public override string ReadAllText(Encoding encoding, CancellationToken? cancelToken, bool shareRead)
    {
      if (!Exists(cancelToken))
      {
        throw new FileNotFoundException("{0} does not exist".FormatWith(FullName));
      }

      FtpWebResponse response = FtpUtilities.SendFTPRequest(
        FtpUtilities.CreateFTPWebRequest(FullName, "RETR", Settings), cancelToken);

      using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
      {
        return reader == null ? string.Empty : reader.ReadToEnd();
      }
    }

    public override string Rename(string newFileName, CancellationToken? cancelToken)
    {
      if (!Exists(cancelToken))
      {
        throw new FileNotFoundException("{0} does not exist".FormatWith(FullName));
      }

      Uri targetUri = new Uri(_uri, newFileName.Replace('\\', '/'));
      ThrowIfDifferentAuthority(targetUri);

      string originalParent = Seagull.Repository.Path.GetDirectory(Uri.UnescapeDataString(_uri.AbsolutePath));
      string targetParent = Seagull.Repository.Path.GetDirectory(Uri.UnescapeDataString(targetUri.AbsolutePath));

      string originalFileName = Seagull.Repository.Path.GetFileName(FullName);
      if (string.Compare(originalParent, targetParent, true) != 0)
      {
        throw new RepositoryException(Properties.Resources.Msg_FileSystem_CannotRenameDifferentFolders
          , FullName, newFileName);
      }

      // RENAME receives only the unescaped last segment, for example "c.txt", not a path.
      newFileName = Seagull.Repository.Path.GetFileName(Uri.UnescapeDataString(targetUri.AbsolutePath));

      if (string.Compare(originalFileName, newFileName, true) != 0)
      {
        SendMoveFileRequest(FullName, newFileName, cancelToken);

        // Cancellation is checked after the server-side rename but before the local name is
        // updated.
        if (cancelToken != null)
        {
          cancelToken.Value.ThrowIfCancellationRequested();
        }

        ChangeName(targetUri.ToString());
        Refresh(cancelToken);
      }

      return FullName;
    }

    /// <summary>
    /// The copy runs through the client: RETR streams from the source and STOR writes to the
    /// target. The returned Ftp_File shares Settings, and its FileInfo is not loaded yet.
    /// </summary>
    public override RepositoryFile CopyTo(string destination, bool overwrite, CancellationToken? cancelToken)
    {
      if (!Exists(cancelToken))
      {
        throw new FileNotFoundException("{0} does not exist".FormatWith(FullName));
      }

      Uri targetUri = new Uri(_uri, destination.Replace('\\', '/'));
      ThrowIfDifferentAuthority(targetUri);

      Ftp_File result = new Ftp_File(targetUri.ToString(), Settings);

      bool targetExists = result.Exists(cancelToken);
      if (!overwrite)
      {
        if (targetExists)
        {
          throw new RepositoryException(Properties.Resources.Msg_FileSystem_FileExists
            , targetUri.ToString());
        }
      }

      FtpWebResponse response = FtpUtilities.SendFTPRequest(
        FtpUtilities.CreateFTPWebRequest(FullName, "SIZE", Settings), cancelToken);
      // Bytes are copied in 2048-byte chunks until the SIZE count is reached or the data ends.
      int size = (int)response.ContentLength;
      response.Close();

      //2048 is the buffer, we want, So that we can download in 2Kb's units.
      response = FtpUtilities.SendFTPRequest(
        FtpUtilities.CreateFTPWebRequest(FullName, "RETR", Settings), cancelToken);
      using (BinaryReader reader = new BinaryReader(response.GetResponseStream()))
      {
        FtpWebRequest webRequest = FtpUtilities.CreateFTPWebRequest(targetUri.ToString(), "STOR", Settings);
        using (BinaryWriter writer = new BinaryWriter(FtpUtilities.GetRequestStream(webRequest, cancelToken)))
        {
          do
          {
            byte[] bytes = reader.ReadBytes(2048);
            if (bytes.Length == 0)
            {
              break;
            }
            writer.Write(bytes);
            // Example: SIZE 5000 is read as chunks of 2048, 2048 and 904, after which size reaches
            // 0 and the loop ends.
            size = size - bytes.Length;
          }
          while (size > 0);
        }
      }
      response.Close();

      return result;
    }

    /// <summary>
    /// Moves the file with a single RENAME. On reply 553 (ActionNotTakenFilenameNotAllowed) with
    /// overwrite set, the target is deleted and the loop retries once. overwrite is cleared first,
    /// so a second failure is rethrown. A successful pass reaches the break.
    /// </summary>
    public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
    {
      if (!Exists(cancelToken))
      {
        throw new FileNotFoundException("{0} does not exist".FormatWith(FullName));
      }

      Uri targetUri = new Uri(_uri, destination.Replace('\\', '/'));
      ThrowIfDifferentAuthority(targetUri);

      for (int i = 0; i < 2; i++)
      {
        try
        {
          SendMoveFileRequest(FullName, _uri.MakeRelativeUri(targetUri).ToString(), cancelToken);
          if (cancelToken != null)
          {
            cancelToken.Value.ThrowIfCancellationRequested();
          }
          ChangeName(targetUri.ToString());
          Refresh(cancelToken);
        }
        catch (WebException ex)
        {
          FtpWebResponse response = ex.Response as FtpWebResponse;
          if (response.StatusCode == FtpStatusCode.ActionNotTakenFilenameNotAllowed && overwrite != false)
          {
            Delete(targetUri.ToString(), cancelToken);
            overwrite = false;
            continue;
          }
          else
          {
            throw;
          }
        }

        break;
      }
    }

    /// <summary>
    /// A file that does not exist is a no-op, not an error.
    /// </summary>
    public override void Delete(CancellationToken? cancelToken)
    {
      if (Exists(cancelToken))
      {
        Delete(FullName, cancelToken);
      }
    }

    public override bool Lock()
    {
      throw new NotSupportedException("Ftp_File doesn't support Lock()");
    }

    public override void Unlock()
    {
      throw new NotSupportedException("Ftp_File doesn't support Unlock()");
    }
    #endregion


    #region Methods

    #region Support

    /// <summary>
    /// targetFile is passed on as given: a bare name from Rename, or a path relative to the source
    /// from MoveTo.
    /// </summary>
    private void SendMoveFileRequest(string sourceFile, string targetFile, CancellationToken? cancelToken)
    {
      FtpWebRequest webRequest = FtpUtilities.CreateFTPWebRequest(sourceFile, "RENAME", Settings);
      webRequest.RenameTo = targetFile;

      FtpUtilities.GetResponse(webRequest, cancelToken);
    }

    /// <summary>
    /// Returns the whole LIST reply as text; Refresh uses only its first line.
    /// </summary>
    private string GetDirectoryDetails(string path, CancellationToken? cancelToken)
    {
      FtpWebRequest listRequest = FtpUtilities.CreateFTPWebRequest(path, "LIST", Settings);
      using (StreamReader reader = new StreamReader(FtpUtilities.GetResponseStream(listRequest, cancelToken)))
      {
        return reader == null ? string.Empty : reader.ReadToEnd();
      }
    }

    /// <summary>
    /// Sends MDTM and returns the LastModified value that FtpWebResponse parsed from the reply.
    /// </summary>
    public DateTime GetFileTimestamp(string path, CancellationToken? cancelToken)
    {
      FtpWebResponse timestampResponse = FtpUtilities.SendFTPRequest(
        FtpUtilities.CreateFTPWebRequest(path, "MDTM", Settings), cancelToken);
      return timestampResponse.LastModified;
    }

    /// <summary>
    /// Rejects targets whose host differs, or whose user info conflicts with Settings.
    /// </summary>
    private void ThrowIfDifferentAuthority(Uri targetUri)
    {
      if (!FtpUtilities.IsSameAuthority(_uri, targetUri) || !IsSameUserInfo(targetUri))
      {
        throw new RepositoryException(Properties.Resources.Msg_FTP_DifferentAuthority, targetUri.OriginalString, FullName);
      }
    }

    private bool IsSameUserInfo(Uri targetUri)
    {
      bool noName = Settings == null || Settings.Authorization == null
        || string.IsNullOrWhiteSpace(Settings.Authorization.UserName);

      string uriUser = noName ? null
        : Settings.Authorization.Password.SecureValue.Length > 0
        && !string.IsNullOrEmpty(Settings.Authorization.UserName)
          ? "{0}:{1}".FormatWith(Settings.Authorization.UserName, Settings.Authorization.Password.Value)
          : Settings.Authorization.UserName;

      return string.IsNullOrEmpty(targetUri.UserInfo) || noName || targetUri.UserInfo == uriUser;
    }

    /// <summary>
    /// Shared by the public Delete and by MoveTo, where it clears the target. Unlike the public
    /// overload, it sends DELE without calling Exists first.
    /// </summary>
    private void Delete(string fileName, CancellationToken? cancelToken)
    {
      try
      {
        FtpUtilities.SendFTPRequest(
          FtpUtilities.CreateFTPWebRequest(fileName, "DELE", Settings), cancelToken).Close();
      }
      catch (WebException ex)
      {
        if (ex.Response != null && ex.Response is FtpWebResponse)
        {
          FtpWebResponse response = (FtpWebResponse)ex.Response;
          // A 550 refusal is turned into a RepositoryException; every other failure of DELE is
          // rethrown.
          if (response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable
            && response.StatusDescription.Contains("550"))
          {
            throw new RepositoryException("Server does not allow deletion of files.");
          }
        }
        throw;
      }
    }

    /// <summary>
    /// Only FullName and Name change here. Rename and MoveTo call Refresh next, and that rebuilds
    /// _uri from the new FullName.
    /// </summary>
    private void ChangeName(string newNameUri)
    {
      FullName = new Uri(FtpUtilities.NormalizePath(newNameUri, Settings.Connection)).ToString();
      Name = Seagull.Repository.Path.GetFileName(FullName);
    }

    /// <summary>
    /// STOR replaces the file contents. Unlike the append methods, no Refresh follows, so FileInfo
    /// keeps the values from the last Refresh.
    /// </summary>
    public override void WriteAllBytes(byte[] data, CancellationToken? cancelToken)
    {
      WriteDataToFile(data, FileMode.OpenOrCreate, cancelToken);
    }

    public override void WriteAllText(string data, Encoding encoding, CancellationToken? cancelToken)
    {
      WriteTextToFile(data, encoding, FileMode.OpenOrCreate, cancelToken);
    }

    public override void AppendBytes(byte[] data, CancellationToken? cancelToken)
    {
      WriteDataToFile(data, FileMode.Append, cancelToken);
      Refresh(cancelToken);
    }

    public override void AppendText(string data, Encoding encoding, CancellationToken? cancelToken)
    {
      WriteTextToFile(data, encoding, FileMode.Append, cancelToken);
      Refresh(cancelToken);
    }

    public override string CreateNextSerializedSuffixFile(ref int serializedSuffix, CancellationToken? cancelToken)
    {
      throw new NotSupportedException("Ftp_File doesn't support CreateNextSerializedSuffixFile()");
    }

    /// <summary>
    /// Only OpenOrCreate (STOR) and Append (APPE) are mapped, and these are the only modes passed
    /// in by the callers in this class.
    /// </summary>
    private void WriteTextToFile(string data, Encoding encoding, FileMode writeMode, CancellationToken? cancelToken)
    {
      FtpWebRequest webRequest = null;
      if (writeMode == FileMode.OpenOrCreate)
      {
        webRequest = FtpUtilities.CreateFTPWebRequest(FullName, "STOR", Settings);
      }
      else if (writeMode == FileMode.Append)
      {
        webRequest = FtpUtilities.CreateFTPWebRequest(FullName, "APPE", Settings);
      }

      using (Stream inputStream = FtpUtilities.GetRequestStream(webRequest, cancelToken))
      {
        // The bytes go without a preamble, so an appended text gets no byte-order mark mid-file.
        byte[] bytes = encoding.GetBytes(data);
        inputStream.Write(bytes, 0, bytes.Length);
      }

      // The response is requested only after the request stream is closed, because the upload must
      // finish before the server sends its completion reply. A refusal surfaces here as a
      // WebException.
      FtpWebResponse response = (FtpWebResponse)webRequest.GetResponse();
      response.Close();
    }

    private void WriteDataToFile(byte[] data, FileMode writeMode, CancellationToken? cancelToken)
    {
      FtpWebRequest webRequest = null;
      if (writeMode == FileMode.OpenOrCreate)
      {
        webRequest = FtpUtilities.CreateFTPWebRequest(FullName, "STOR", Settings);
      }
      else if (writeMode == FileMode.Append)
      {
        webRequest = FtpUtilities.CreateFTPWebRequest(FullName, "APPE", Settings);
      }

      using (Stream inputStream = FtpUtilities.GetRequestStream(webRequest, cancelToken))
      {
        inputStream.Write(data, 0, data.Length);
      }

      FtpWebResponse response = (FtpWebResponse)webRequest.GetResponse();
      response.Close();
    }
    #endregion

    #endregion
  }
}
