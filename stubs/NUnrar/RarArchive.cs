// Stand-in for NUnrar's RarArchive, which no registry here serves: only the members that
// MyViewer calls, reading the archive through SharpCompress.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnrar.Common;

namespace NUnrar.Archive
{
    /// <summary>
    /// RARファイルです。
    /// </summary>
    public class RarArchive : IDisposable
    {
        /// <summary>
        /// SharpCompressのRARファイルです。
        /// </summary>
        readonly SharpCompress.Archives.Rar.IRarArchive _archive;

        RarArchive(SharpCompress.Archives.Rar.IRarArchive archive)
        {
            _archive = archive;
        }

        /// <summary>
        /// エントリをファイル内の順に返します。
        /// </summary>
        public IEnumerable<RarArchiveEntry> Entries
        {
            get
            {
                return _archive.Entries
                    .Select(entry => new RarArchiveEntry((SharpCompress.Archives.Rar.RarArchiveEntry)entry));
            }
        }

        /// <summary>
        /// ファイルパスからRARファイルを開きます。
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static RarArchive Open(string filePath)
        {
            // The file is opened here, so Dispose closes it.
            return new RarArchive(SharpCompress.Archives.Rar.RarArchive.OpenArchive(filePath,
                SharpCompress.Readers.ReaderOptions.ForFilePath));
        }

        /// <summary>
        /// シーク可能なストリームからRARファイルを開きます。ストリームは呼び出し元が閉じます。
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static RarArchive Open(Stream stream)
        {
            return new RarArchive(SharpCompress.Archives.Rar.RarArchive.OpenArchive(stream, null));
        }

        /// <summary>
        /// パスから開いたファイルを閉じます。
        /// </summary>
        public void Dispose()
        {
            _archive.Dispose();
        }
    }
}
