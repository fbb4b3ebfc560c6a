using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Security.Principal;

namespace Seagull.Librarian.Core
{
    /// <summary>
    /// The library store behind Vault: items (folders and files with their current bytes) and their revisions in
    /// the Librarian tables of the System Database on SQL Server. The app setting LibrarianConnectionString
    /// names the database; the tables are made on first use.
    /// </summary>
    internal static class Repository
    {
        private const string Schema =
            "IF OBJECT_ID('LibrarianItems') IS NULL CREATE TABLE LibrarianItems (ItemID INT IDENTITY PRIMARY KEY, Path NVARCHAR(900) NOT NULL UNIQUE, " +
            "Name NVARCHAR(260) NOT NULL, IsDirectory BIT NOT NULL, IsDeleted BIT NOT NULL DEFAULT 0, Revision INT NOT NULL DEFAULT 0, Comment NVARCHAR(MAX), " +
            "Locked BIT NOT NULL DEFAULT 0, LockedByUser NVARCHAR(256), CreatedTime DATETIME NOT NULL, LastWriteTime DATETIME NOT NULL, Size INT NOT NULL DEFAULT 0, " +
            "Bytes VARBINARY(MAX), IsPublished BIT NOT NULL DEFAULT 0, IsInDraft BIT NOT NULL DEFAULT 0, State NVARCHAR(100), UserName NVARCHAR(256), " +
            "Computer NVARCHAR(256), Sddl NVARCHAR(MAX)); " +
            "IF OBJECT_ID('LibrarianRevisions') IS NULL CREATE TABLE LibrarianRevisions (ItemID INT NOT NULL, Revision INT NOT NULL, Bytes VARBINARY(MAX), " +
            "Size INT NOT NULL DEFAULT 0, Comment NVARCHAR(MAX), Action NVARCHAR(50), UserName NVARCHAR(256), Computer NVARCHAR(256), Time DATETIME NOT NULL, " +
            "PRIMARY KEY (ItemID, Revision));";

        private const string ItemColumns = "ItemID, Path, Name, IsDirectory, IsDeleted, Revision, Comment, Locked, LockedByUser, CreatedTime, LastWriteTime, Size, IsPublished, IsInDraft, State, UserName, Computer";

        private static bool _schemaReady;

        public static CultureInfo CultureInfo { get; set; }

        public static string GetConnectionString()
        {
            return ConfigurationManager.AppSettings["LibrarianConnectionString"] ?? "Data Source=localhost;Initial Catalog=BarTender;Integrated Security=SSPI";
        }

        public static void Connect()
        {
            using (Open())
            {
            }
        }

        private static SqlConnection Open()
        {
            var connection = new SqlConnection(GetConnectionString());
            connection.Open();
            if (!_schemaReady)
            {
                Execute(connection, Schema);
                _schemaReady = true;
            }
            return connection;
        }

        private static int Execute(SqlConnection connection, string sql, params object[] args)
        {
            using (var command = Command(connection, sql, args))
                return command.ExecuteNonQuery();
        }

        private static int Execute(string sql, params object[] args)
        {
            using (var connection = Open())
                return Execute(connection, sql, args);
        }

        /// <summary>A command whose @p0, @p1... take the arguments.</summary>
        private static SqlCommand Command(SqlConnection connection, string sql, object[] args)
        {
            var command = new SqlCommand(sql, connection);
            for (int i = 0; i < args.Length; i++)
                command.Parameters.Add(new SqlParameter("@p" + i, args[i] ?? DBNull.Value) { SqlDbType = args[i] is byte[] ? SqlDbType.VarBinary : args[i] is int ? SqlDbType.Int : args[i] is bool ? SqlDbType.Bit : args[i] is DateTime ? SqlDbType.DateTime : SqlDbType.NVarChar });
            return command;
        }

        private static List<VaultItem> Query(string sql, bool withBytes, params object[] args)
        {
            var items = new List<VaultItem>();
            using (var connection = Open())
            using (var command = Command(connection, sql, args))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = new VaultItem();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        VaultItem.Property property;
                        if (reader.IsDBNull(i) || !Enum.TryParse(reader.GetName(i), out property) || (property == VaultItem.Property.Bytes && !withBytes))
                            continue;
                        item[property] = reader.GetValue(i);
                    }
                    items.Add(item);
                }
            }
            return items;
        }

        private static string User
        {
            get { return WindowsIdentity.GetCurrent().Name; }
        }

        private static string NameOf(string path)
        {
            return path.Substring(path.TrimEnd('/').LastIndexOf('/') + 1);
        }

        private static string ParentOf(string path)
        {
            var node = new NodeString(path);
            node.Remove();
            return node.Path;
        }

        public static VaultItem Get(VString path, IEnumerable<VaultItem.Property> requestedProperties, VaultItem criteria)
        {
            bool withBytes = requestedProperties != null && requestedProperties.Contains(VaultItem.Property.Bytes);
            List<VaultItem> items = path.OptionType == VString.VStringOptionType.Revision
                ? Query("SELECT i.ItemID, i.Path, i.Name, i.IsDirectory, i.IsDeleted, r.Revision, r.Comment, i.Locked, i.LockedByUser, i.CreatedTime, r.Time AS LastWriteTime, r.Size, i.IsPublished, i.IsInDraft, i.State, r.UserName, r.Computer, r.Bytes " +
                        "FROM LibrarianItems i JOIN LibrarianRevisions r ON r.ItemID = i.ItemID WHERE i.Path = @p0 AND r.Revision = @p1", withBytes, path.Path, path.OptionValue)
                : Query("SELECT " + ItemColumns + ", Bytes FROM LibrarianItems WHERE Path = @p0", withBytes, path.Path);
            return items.FirstOrDefault(i => i.Matches(criteria));
        }

        public static VaultItem Get(int itemID, IEnumerable<VaultItem.Property> requestedProperties, VaultItem criteria)
        {
            bool withBytes = requestedProperties != null && requestedProperties.Contains(VaultItem.Property.Bytes);
            return Query("SELECT " + ItemColumns + ", Bytes FROM LibrarianItems WHERE ItemID = @p0", withBytes, itemID).FirstOrDefault(i => i.Matches(criteria));
        }

        public static bool Exists(VString path, VaultItem criteria)
        {
            return Get(path, null, criteria) != null;
        }

        public static bool HasPublishedItems()
        {
            return Query("SELECT TOP 1 ItemID FROM LibrarianItems WHERE IsPublished = 1", false).Count > 0;
        }

        /// <summary>The children of a folder (all descendants when recursive) that the filters let through; a null filter leaves that kind out.</summary>
        public static List<VaultItem> GetDirectoryListing(VString directory, IEnumerable<VaultItem.Property> requestedProperties, Filter.Test fileFilter,
            Filter.Test folderFilter, ChildType childType, bool recursive)
        {
            string prefix = directory.Path.TrimEnd('/') + "/";
            bool withBytes = requestedProperties != null && requestedProperties.Contains(VaultItem.Property.Bytes);
            return Query("SELECT " + ItemColumns + ", Bytes FROM LibrarianItems WHERE LEFT(Path, LEN(@p0)) = @p0 AND Path <> @p0 ORDER BY IsDirectory DESC, Name", withBytes, prefix)
                .Where(i => recursive || i.Path.IndexOf('/', prefix.Length) < 0)
                .Where(i => i.IsDirectory
                    ? childType != ChildType.Files && folderFilter != null && folderFilter.Passes(i)
                    : childType != ChildType.Directories && fileFilter != null && fileFilter.Passes(i))
                .ToList();
        }

        public static ReadOnlyCollection<VaultItem> GetFileHistory(VString path, IEnumerable<VaultItem.Property> requestedProperties, bool revisions)
        {
            return new ReadOnlyCollection<VaultItem>(Query(
                "SELECT i.ItemID, i.Path, i.Name, r.Revision, r.Comment, r.Action, r.UserName, r.Computer, r.Time AS LastWriteTime, r.Size FROM LibrarianItems i " +
                "JOIN LibrarianRevisions r ON r.ItemID = i.ItemID WHERE i.Path = @p0 ORDER BY r.Revision DESC", false, path.Path));
        }

        /// <summary>Checks a file in: a new item, or a new revision of an existing one (its lock is released unless KeepLocked).</summary>
        public static VaultItem Put(VString path, VaultItem transactionProperties, PutFlags flags, IEnumerable<VaultItem.Property> requestedProperties)
        {
            byte[] data = transactionProperties.FileData;
            DateTime now = DateTime.Now;
            using (var connection = Open())
            {
                if (Execute(connection, "UPDATE LibrarianItems SET Revision = Revision + 1, Comment = @p1, LastWriteTime = @p2, UserName = @p3, Computer = @p4" +
                    (data != null ? ", Bytes = @p5, Size = @p6" : "") + ((flags & PutFlags.KeepLocked) == 0 ? ", Locked = 0, LockedByUser = NULL" : "") + " WHERE Path = @p0",
                    path.Path, transactionProperties.Comment, now, User, Environment.MachineName, data, data == null ? 0 : data.Length) == 0)
                {
                    Execute(connection, "INSERT INTO LibrarianItems (Path, Name, IsDirectory, Revision, Comment, CreatedTime, LastWriteTime, Size, Bytes, UserName, Computer) " +
                        "VALUES (@p0, @p1, 0, 1, @p2, @p3, @p3, @p4, @p5, @p6, @p7)",
                        path.Path, NameOf(path.Path), transactionProperties.Comment, now, data == null ? 0 : data.Length, data, User, Environment.MachineName);
                }
                Execute(connection, "INSERT INTO LibrarianRevisions (ItemID, Revision, Bytes, Size, Comment, Action, UserName, Computer, Time) " +
                    "SELECT ItemID, Revision, Bytes, Size, Comment, 'Put', UserName, Computer, LastWriteTime FROM LibrarianItems WHERE Path = @p0", path.Path);
            }
            return Get(path, requestedProperties, null);
        }

        public static int EnableDraft(VString path)
        {
            Execute("UPDATE LibrarianItems SET IsInDraft = 1 WHERE Path = @p0", path.Path);
            var item = Get(path, null, null);
            return item == null ? 0 : item.Revision;
        }

        /// <summary>Replaces the current bytes without a new revision.</summary>
        public static void Update(VString path, byte[] data)
        {
            Execute("UPDATE LibrarianItems SET Bytes = @p1, Size = @p2, LastWriteTime = @p3 WHERE Path = @p0", path.Path, data, data.Length, DateTime.Now);
        }

        public static VaultItem Lock(VString path, bool lockItem, int? revisionNumber, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties)
        {
            Execute("UPDATE LibrarianItems SET Locked = @p1, LockedByUser = @p2 WHERE Path = @p0", path.Path, lockItem, lockItem ? User : null);
            return Get(path, requestedProperties, null);
        }

        private static int SetDeleted(VString path, bool deleted, bool recursive)
        {
            string prefix = path.Path.TrimEnd('/') + "/";
            return Execute("UPDATE LibrarianItems SET IsDeleted = @p1 WHERE Path = @p0" + (recursive ? " OR LEFT(Path, LEN(@p2)) = @p2" : ""), path.Path, deleted, prefix);
        }

        public static VaultItem Delete(VString path, VaultItem transactionProperties, DeleteFlags flags, IEnumerable<VaultItem.Property> requestedProperties)
        {
            if (SetDeleted(path, true, (flags & DeleteFlags.Recursive) != 0) == 0)
                throw new VaultException(path.Path, VaultException.Code.NotFound);
            return Get(path, requestedProperties, null);
        }

        public static VaultItem Undelete(VString path, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties)
        {
            SetDeleted(path, false, true);
            return Get(path, requestedProperties, null);
        }

        /// <summary>Renames or moves an item, with everything below it.</summary>
        public static VaultItem Rename(VString path, VString newPath, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties)
        {
            if (Get(newPath, null, null) != null)
                throw new VaultException(newPath.Path, VaultException.Code.AlreadyExists);
            string prefix = path.Path.TrimEnd('/') + "/";
            Execute("UPDATE LibrarianItems SET Path = @p1 + SUBSTRING(Path, LEN(@p0) + 1, 900), Name = CASE WHEN Path = @p0 THEN @p2 ELSE Name END " +
                "WHERE Path = @p0 OR LEFT(Path, LEN(@p3)) = @p3", path.Path, newPath.Path, NameOf(newPath.Path), prefix);
            return Get(newPath, requestedProperties, null);
        }

        /// <summary>Copies a file into a folder as a new item with one revision.</summary>
        public static VaultItem Copy(VString source, VString destinationFolder, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties)
        {
            var item = Get(source, new[] { VaultItem.Property.Bytes }, null);
            if (item == null)
                throw new VaultException(source.Path, VaultException.Code.NotFound);
            var target = new VString(destinationFolder.Path.TrimEnd('/') + "/" + item.Name);
            var put = new VaultItem { Comment = transactionProperties == null ? null : transactionProperties.Comment };
            put.FileData = item.FileData ?? new byte[0];
            return Put(target, put, PutFlags.None, requestedProperties);
        }

        /// <summary>Makes an earlier revision (or the one before the current) the current one, as a new revision.</summary>
        public static VaultItem Rollback(VString path, VaultItem transactionProperties, int? stateId, IEnumerable<VaultItem.Property> requestedProperties)
        {
            var current = Get(path, null, null);
            if (current == null)
                throw new VaultException(path.Path, VaultException.Code.NotFound);
            var old = Get(new VString(path.Path + ";r=" + (stateId ?? current.Revision - 1)), new[] { VaultItem.Property.Bytes }, null);
            if (old == null)
                throw new VaultException(Properties.Resources.ErrorRevisionNotFound, VaultException.Code.RevisionNotFound);
            var put = new VaultItem { Comment = transactionProperties == null ? null : transactionProperties.Comment };
            put.FileData = old.FileData ?? new byte[0];
            return Put(path, put, PutFlags.None, requestedProperties);
        }

        public static VaultItem CreateDirectory(VString path, IEnumerable<VaultItem.Property> requestedProperties)
        {
            if (Get(path, null, null) == null)
            {
                DateTime now = DateTime.Now;
                Execute("INSERT INTO LibrarianItems (Path, Name, IsDirectory, CreatedTime, LastWriteTime, UserName, Computer) VALUES (@p0, @p1, 1, @p2, @p2, @p3, @p4)",
                    path.Path, NameOf(path.Path), now, User, Environment.MachineName);
            }
            return Get(path, requestedProperties, null);
        }

        public static void Purge(VString path)
        {
            string prefix = path.Path.TrimEnd('/') + "/";
            Execute("DELETE FROM LibrarianRevisions WHERE ItemID IN (SELECT ItemID FROM LibrarianItems WHERE Path = @p0 OR LEFT(Path, LEN(@p1)) = @p1); " +
                "DELETE FROM LibrarianItems WHERE Path = @p0 OR LEFT(Path, LEN(@p1)) = @p1", path.Path, prefix);
        }

        public static void PurgeDeleted()
        {
            Execute("DELETE FROM LibrarianRevisions WHERE ItemID IN (SELECT ItemID FROM LibrarianItems WHERE IsDeleted = 1); DELETE FROM LibrarianItems WHERE IsDeleted = 1");
        }

        public static void PurgeAll()
        {
            Execute("DELETE FROM LibrarianRevisions; DELETE FROM LibrarianItems");
        }

        /// <summary>Writes both tables to an XML file.</summary>
        public static void Capture(string xmlFile)
        {
            var data = new DataSet("Librarian");
            using (var connection = Open())
            {
                new SqlDataAdapter("SELECT * FROM LibrarianItems", connection).Fill(data, "LibrarianItems");
                new SqlDataAdapter("SELECT * FROM LibrarianRevisions", connection).Fill(data, "LibrarianRevisions");
            }
            data.WriteXml(xmlFile, XmlWriteMode.WriteSchema);
        }

        /// <summary>Replaces the library with the content of a file written by Capture.</summary>
        public static void Restore(string xmlFile)
        {
            var data = new DataSet();
            data.ReadXml(xmlFile, XmlReadMode.ReadSchema);
            PurgeAll();
            using (var connection = Open())
            {
                Execute(connection, "SET IDENTITY_INSERT LibrarianItems ON");
                foreach (string table in new[] { "LibrarianItems", "LibrarianRevisions" })
                {
                    var columns = data.Tables[table].Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
                    foreach (DataRow row in data.Tables[table].Rows)
                        Execute(connection, string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table, string.Join(", ", columns),
                            string.Join(", ", columns.Select((c, i) => "@p" + i))), columns.Select(c => row[c] == DBNull.Value ? null : row[c]).ToArray());
                }
                Execute(connection, "SET IDENTITY_INSERT LibrarianItems OFF");
            }
        }

        /// <summary>The item's own access rules (SDDL; a leading I lets the parent's rules apply too), or null.</summary>
        public static string GetPermissions(VString path)
        {
            using (var connection = Open())
            using (var command = Command(connection, "SELECT Sddl FROM LibrarianItems WHERE Path = @p0", new object[] { path.Path }))
                return command.ExecuteScalar() as string;
        }

        public static void SetPermissions(VString path, string permissions)
        {
            Execute("UPDATE LibrarianItems SET Sddl = @p1 WHERE Path = @p0", path.Path, permissions);
        }
    }
}
