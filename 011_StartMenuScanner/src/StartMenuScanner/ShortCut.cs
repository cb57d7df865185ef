using System;
using System.IO;
using System.Text;

namespace StartMenuScanner.StartMenuScanner
{
    /// <summary>
    /// Reads a shell link (.lnk) file in the Shell Link binary format: the target path, the
    /// arguments and the icon location. Load throws on a file that is not a shell link.
    /// </summary>
    public class ShortCut
    {
        const uint HasLinkTargetIDList = 0x1, HasLinkInfo = 0x2, HasName = 0x4, HasRelativePath = 0x8,
            HasWorkingDir = 0x10, HasArguments = 0x20, HasIconLocation = 0x40, IsUnicode = 0x80,
            HasExpString = 0x200, HasExpIcon = 0x4000;
        const uint EnvironmentVariableDataBlock = 0xA0000001, IconEnvironmentDataBlock = 0xA0000007;

        public class IconLocation
        {
            public string IconPath;
            public int IconIndex;
        }

        public string Path { get; private set; } = string.Empty;
        public string Arguments { get; private set; } = string.Empty;
        public string WorkingDirectory { get; private set; } = string.Empty;
        public IconLocation Icon { get; private set; } = new IconLocation { IconPath = string.Empty };

        public void Load(string linkFileName)
        {
            using (var r = new BinaryReader(File.OpenRead(linkFileName)))
            {
                // Header: size 0x4C and the link CLSID 00021401-0000-0000-C000-000000000046.
                if (r.ReadUInt32() != 0x4C || new Guid(r.ReadBytes(16)) != new Guid("00021401-0000-0000-C000-000000000046"))
                    throw new InvalidDataException("Not a shell link: " + linkFileName);
                uint flags = r.ReadUInt32();
                r.BaseStream.Seek(0x38, SeekOrigin.Begin);
                int iconIndex = r.ReadInt32();
                r.BaseStream.Seek(0x4C, SeekOrigin.Begin);
                if ((flags & HasLinkTargetIDList) != 0)
                    r.BaseStream.Seek(r.ReadUInt16(), SeekOrigin.Current);
                string target = string.Empty;
                if ((flags & HasLinkInfo) != 0)
                    target = ReadLinkInfo(r);
                bool unicode = (flags & IsUnicode) != 0;
                if ((flags & HasName) != 0) ReadString(r, unicode);
                string relative = (flags & HasRelativePath) != 0 ? ReadString(r, unicode) : string.Empty;
                if ((flags & HasWorkingDir) != 0) WorkingDirectory = ReadString(r, unicode);
                if ((flags & HasArguments) != 0) Arguments = ReadString(r, unicode);
                string iconPath = (flags & HasIconLocation) != 0 ? ReadString(r, unicode) : string.Empty;
                // Extra data blocks: the unexpanded target and icon paths win over the plain ones.
                while (r.BaseStream.Length - r.BaseStream.Position >= 8)
                {
                    long start = r.BaseStream.Position;
                    uint size = r.ReadUInt32();
                    if (size < 8) break;
                    uint signature = r.ReadUInt32();
                    if (signature == EnvironmentVariableDataBlock && (flags & HasExpString) != 0)
                        target = ReadBlockPath(r) ?? target;
                    else if (signature == IconEnvironmentDataBlock && (flags & HasExpIcon) != 0)
                        iconPath = ReadBlockPath(r) ?? iconPath;
                    r.BaseStream.Seek(start + size, SeekOrigin.Begin);
                }
                if (target.Length == 0 && relative.Length > 0)
                    target = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(linkFileName), relative);
                Path = target;
                Icon = new IconLocation { IconPath = iconPath, IconIndex = iconIndex };
            }
        }

        static string ReadLinkInfo(BinaryReader r)
        {
            long start = r.BaseStream.Position;
            uint size = r.ReadUInt32();
            uint headerSize = r.ReadUInt32();
            uint infoFlags = r.ReadUInt32();
            r.ReadUInt32();
            uint localBasePathOffset = r.ReadUInt32();
            r.ReadUInt32();
            uint commonPathSuffixOffset = r.ReadUInt32();
            string path = string.Empty;
            if ((infoFlags & 1) != 0)
            {
                if (headerSize >= 0x24)
                {
                    uint localBasePathOffsetUnicode = r.ReadUInt32();
                    uint commonPathSuffixOffsetUnicode = r.ReadUInt32();
                    path = ReadZ(r, start + localBasePathOffsetUnicode, true) + ReadZ(r, start + commonPathSuffixOffsetUnicode, true);
                }
                else
                {
                    path = ReadZ(r, start + localBasePathOffset, false) + ReadZ(r, start + commonPathSuffixOffset, false);
                }
            }
            r.BaseStream.Seek(start + size, SeekOrigin.Begin);
            return path;
        }

        static string ReadZ(BinaryReader r, long offset, bool unicode)
        {
            r.BaseStream.Seek(offset, SeekOrigin.Begin);
            var bytes = new MemoryStream();
            for (int c = unicode ? r.ReadUInt16() : r.ReadByte(); c != 0; c = unicode ? r.ReadUInt16() : r.ReadByte())
            {
                bytes.WriteByte((byte)c);
                if (unicode) bytes.WriteByte((byte)(c >> 8));
            }
            return (unicode ? Encoding.Unicode : Encoding.Default).GetString(bytes.ToArray());
        }

        static string ReadString(BinaryReader r, bool unicode)
        {
            int count = r.ReadUInt16();
            return unicode ? Encoding.Unicode.GetString(r.ReadBytes(count * 2)) : Encoding.Default.GetString(r.ReadBytes(count));
        }

        /// <summary>
        /// A 260-byte ANSI path followed by a 520-byte Unicode path; the Unicode one when it is set.
        /// </summary>
        static string ReadBlockPath(BinaryReader r)
        {
            string ansi = Encoding.Default.GetString(r.ReadBytes(260)).Split('\0')[0];
            string unicode = Encoding.Unicode.GetString(r.ReadBytes(520)).Split('\0')[0];
            string path = unicode.Length > 0 ? unicode : ansi;
            return path.Length > 0 ? path : null;
        }
    }
}
