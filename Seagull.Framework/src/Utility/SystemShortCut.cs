using System.IO;
using System.Text;

namespace Seagull.Framework.Utility
{
    public static class SystemShortCut
    {
        /// <summary>
        /// The local target path a shell link (.lnk) file points to, read from the link's LinkInfo block;
        /// the link's own path when it holds no local target.
        /// </summary>
        public static string GetRealFilePath(string linkFile)
        {
            using (var reader = new BinaryReader(File.OpenRead(linkFile)))
            {
                reader.BaseStream.Seek(0x14, SeekOrigin.Begin);
                uint flags = reader.ReadUInt32();
                reader.BaseStream.Seek(0x4C, SeekOrigin.Begin);
                if ((flags & 0x1) != 0)
                    reader.BaseStream.Seek(reader.ReadUInt16(), SeekOrigin.Current);
                if ((flags & 0x2) == 0)
                    return linkFile;
                long linkInfoStart = reader.BaseStream.Position;
                reader.BaseStream.Seek(linkInfoStart + 16, SeekOrigin.Begin);
                uint localBasePathOffset = reader.ReadUInt32();
                reader.BaseStream.Seek(linkInfoStart + localBasePathOffset, SeekOrigin.Begin);
                var path = new StringBuilder();
                for (byte b = reader.ReadByte(); b != 0; b = reader.ReadByte())
                    path.Append((char)b);
                return path.Length > 0 ? path.ToString() : linkFile;
            }
        }
    }
}
