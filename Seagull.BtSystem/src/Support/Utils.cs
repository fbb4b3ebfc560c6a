using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Seagull.BtSystem.Support
{
    /// <summary>
    /// Paths and small helpers of the System Database service. Its folders lie under the common
    /// application data folder: System\Service (Config.xml), System\Service\Cache (the job queue's
    /// disk cache) and System\Service\Temp.
    /// </summary>
    public static class Utils
    {
        private const string cnsServiceFolder = "Seagull\\System\\Service";

        public static string LocalMachineName
        {
            get { return Environment.MachineName; }
        }

        /// <summary>This host's name without its domain.</summary>
        public static string SimpleHostName
        {
            get
            {
                string host = System.Net.Dns.GetHostName();
                int dot = host.IndexOf('.');
                return dot > 0 ? host.Substring(0, dot) : host;
            }
        }

        /// <summary>IDs below 1 (int.MinValue marks none) are not rows.</summary>
        public static bool IsValidID(int id)
        {
            return id > 0;
        }

        public static bool GetConfigPath(out string path)
        {
            return GetServicePath(null, out path);
        }

        /// <summary>The cache folder, ending in a separator: the job threads add their file names to it.</summary>
        public static bool GetCachePath(out string path)
        {
            bool found = GetServicePath("Cache", out path);
            if (found)
                path += Path.DirectorySeparatorChar;
            return found;
        }

        /// <summary>The default folder of backups and archives, ending in a separator: file names are added to it.</summary>
        public static bool GetArchivePath(out string path)
        {
            bool found = GetServicePath("Archive", out path);
            if (found)
                path += Path.DirectorySeparatorChar;
            return found;
        }

        public static bool GetTempPath(out string path)
        {
            return GetServicePath("Temp", out path);
        }

        private static bool GetServicePath(string sub, out string path)
        {
            path = null;
            try
            {
                string root = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                if (string.IsNullOrEmpty(root))
                    return false;
                path = Path.Combine(root, cnsServiceFolder.Replace('\\', Path.DirectorySeparatorChar));
                if (sub != null)
                    path = Path.Combine(path, sub);
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception)
            {
                path = null;
                return false;
            }
        }

        /// <summary>The display name of a maintenance plan type.</summary>
        public static string NameFromPlanType(Enum planType)
        {
            return planType.ToString();
        }

        /// <summary>Writes a format blob, stored GZip-compressed, to a file.</summary>
        public static void DecompressBlobToFile(byte[] blob, string fileName)
        {
            using (var input = new GZipStream(new MemoryStream(blob), CompressionMode.Decompress))
            using (var output = File.Create(fileName))
                input.CopyTo(output);
        }

        public static PmtMessage CreateError(string message, MsgNum id)
        {
            return new PmtMessage
            {
                Application = BtStringResources.BtStrings.IDS_DATASERVICE_NAME,
                Id = (int)id,
                Server = LocalMachineName,
                Severity = "Error",
                Text = message,
                Type = "Error"
            };
        }
    }

    /// <summary>The SHA1 hash of a text, by which texts are stored and matched.</summary>
    public static class SHA1Key
    {
        public static byte[] GenerateKey(string text)
        {
            using (var sha = SHA1.Create())
                return sha.ComputeHash(System.Text.Encoding.Unicode.GetBytes(text ?? string.Empty));
        }

        public static bool KeysEqual(byte[] a, byte[] b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i])
                    return false;
            return true;
        }
    }

    /// <summary>A set of flag bits.</summary>
    [Serializable]
    public class BitFlags
    {
        public int Flags { get; set; }

        public void Clear()
        {
            Flags = 0;
        }

        /// <summary>Sets or clears bit number bit.</summary>
        public void Toggle(int bit, bool on)
        {
            Flags = on ? (Flags | (1 << bit)) : (Flags & ~(1 << bit));
        }
    }

    /// <summary>Categories of the string resources kept in the database.</summary>
    public enum EResourceCategories
    {
        Severity,
        Category,
        Response,
        IDC_ATTR_BBQ_TYPE
    }
}
