// Stand-in for NUnrar's RarArchiveEntry, which no registry here serves: only the members that
// MyViewer calls, reading the entry through SharpCompress.
using System.IO;

namespace NUnrar.Common
{
    /// <summary>
    /// RARファイルのエントリです。
    /// </summary>
    public class RarArchiveEntry
    {
        /// <summary>
        /// SharpCompressのエントリです。
        /// </summary>
        readonly SharpCompress.Archives.Rar.RarArchiveEntry _entry;

        internal RarArchiveEntry(SharpCompress.Archives.Rar.RarArchiveEntry entry)
        {
            _entry = entry;
        }

        /// <summary>
        /// アーカイブ内のパスです。
        /// </summary>
        public string FilePath
        {
            get
            {
                return _entry.Key;
            }
        }

        /// <summary>
        /// フォルダのエントリであるかです。
        /// </summary>
        public bool IsDirectory
        {
            get
            {
                return _entry.IsDirectory;
            }
        }

        /// <summary>
        /// 暗号化されているかです。
        /// </summary>
        public bool IsEncrypted
        {
            get
            {
                return _entry.IsEncrypted;
            }
        }

        /// <summary>
        /// 展開した内容をストリームに書き込みます。
        /// </summary>
        /// <param name="stream"></param>
        public void WriteTo(Stream stream)
        {
            using (Stream entryStream = _entry.OpenEntryStream())
            {
                entryStream.CopyTo(stream);
            }
        }
    }
}
