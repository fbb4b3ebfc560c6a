using System;
using System.IO;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The tests write the machine's local security settings file; it is put back afterwards.
    /// </summary>
    public sealed class SettingsFixture : IDisposable
    {
        // As the library names it (backslashes resolve under MONO_IOMAP=all).
        public static readonly string Folder =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Seagull Security";
        public static readonly string LocalFile = Folder + "\\SecuritySettings.xml";

        private readonly byte[] _saved;

        public SettingsFixture()
        {
            if (File.Exists(LocalFile))
                _saved = File.ReadAllBytes(LocalFile);
        }

        public void Dispose()
        {
            if (_saved != null)
                File.WriteAllBytes(LocalFile, _saved);
            else
                File.Delete(LocalFile);
        }
    }

    [CollectionDefinition("LocalSettings")]
    public class LocalSettingsCollection : ICollectionFixture<SettingsFixture>
    {
    }
}
