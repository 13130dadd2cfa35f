// Stands in for ShellShortcut, the outside wrapper of the Windows shell link (IShellLink) that the
// backup tool (001_IXLANO/src/Form1.cs) uses; the Windows shell is not here. Only the members Form1
// calls. Save() writes a .lnk file in the Shell Link Binary File Format ([MS-SHLLINK]): the header,
// a LinkInfo with the target as a local path, then the description and working directory strings.
using System.Diagnostics;
using System.IO;
using System.Text;

namespace IXLANO
{
    public class ShellShortcut
    {
        private readonly string m_sPath;

        public ShellShortcut(string linkPath)
        {
            m_sPath = linkPath;
        }

        public string Path { get; set; }
        public string WorkingDirectory { get; set; }
        public string Description { get; set; }
        public ProcessWindowStyle WindowStyle { get; set; }

        public void Save()
        {
            const int HasLinkInfo = 0x02, HasName = 0x04, HasWorkingDir = 0x10, IsUnicode = 0x80;
            int flags = HasLinkInfo | IsUnicode;
            if (!string.IsNullOrEmpty(Description)) flags |= HasName;
            if (!string.IsNullOrEmpty(WorkingDirectory)) flags |= HasWorkingDir;

            using (var w = new BinaryWriter(File.Create(m_sPath))) {
                // ShellLinkHeader: size, CLSID 00021401-0000-0000-C000-000000000046, flags,
                // attributes, three file times, file size, icon index, show command, hot key, reserved.
                w.Write(0x4C);
                w.Write(new System.Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                w.Write(flags);
                w.Write(0);
                w.Write(new byte[24]);
                w.Write(0);
                w.Write(0);
                w.Write(WindowStyle == ProcessWindowStyle.Maximized ? 3 : WindowStyle == ProcessWindowStyle.Minimized ? 7 : 1);
                w.Write((short)0);
                w.Write(new byte[10]);

                // LinkInfo: header (0x1C), VolumeID (fixed drive, empty label), LocalBasePath, empty CommonPathSuffix.
                byte[] basePath = Encoding.Default.GetBytes(Path + "\0");
                const int headerSize = 0x1C, volumeIdSize = 0x11;
                w.Write(headerSize + volumeIdSize + basePath.Length + 1);
                w.Write(headerSize);
                w.Write(1);                                         // VolumeIDAndLocalBasePath
                w.Write(headerSize);                                // VolumeIDOffset
                w.Write(headerSize + volumeIdSize);                 // LocalBasePathOffset
                w.Write(0);                                         // CommonNetworkRelativeLinkOffset
                w.Write(headerSize + volumeIdSize + basePath.Length); // CommonPathSuffixOffset
                w.Write(volumeIdSize);
                w.Write(3);                                         // DRIVE_FIXED
                w.Write(0);                                         // serial number
                w.Write(0x10);                                      // VolumeLabelOffset
                w.Write((byte)0);                                   // empty label
                w.Write(basePath);
                w.Write((byte)0);

                // StringData in order: NAME_STRING, WORKING_DIR; counted UTF-16 strings.
                foreach (string s in new[] { (flags & HasName) != 0 ? Description : null, (flags & HasWorkingDir) != 0 ? WorkingDirectory : null }) {
                    if (s == null) continue;
                    w.Write((short)s.Length);
                    w.Write(Encoding.Unicode.GetBytes(s));
                }
                w.Write(0);                                         // TerminalBlock
            }
        }
    }
}
