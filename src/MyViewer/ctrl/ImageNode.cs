/*
 * Builds a tree of image nodes from a path, then gives access to the leaf images in order. The
 * string constructor sorts the path with GetFileType. A ZIP or RAR file gets one child per image
 * or nested-archive entry. A nested archive is copied into memory and expanded the same way,
 * recursively. A folder gets one child per image file directly inside it, and any other path
 * becomes a leaf. GetImageNodeList flattens the leaves, and GetBitmapImage decodes one leaf from
 * its archive entry or file. Leaf entries are read from archives kept open in fields, so
 * CloseStream on the root releases them only after all images are read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using Ionic.Zip;
using System.Windows;
using System.Windows.Threading;
using NUnrar.Common;
using NUnrar.Archive;
using System.IO.Compression;
using System.Collections.Concurrent;

namespace MyViewer.ctrl
{
    /// <summary>
    /// 画像のノード.
    /// </summary>
    class ImageNode
    {
        #region プロパティです。
        /// <summary>
        /// ファイルパスです。
        /// </summary>
        public string FilePath
        {
            get
            {
                return _filePath;
            }
        }
        #endregion

        #region フィールドです。
        /// <summary>
        /// ZIPファイルの引数です。
        /// </summary>
        static ReadOptions _zipReadOption = new ReadOptions 
        {
            Encoding = Encoding.GetEncoding("shift_jis")
        };

        /// <summary>
        /// 読込対象とする拡張子です。
        /// </summary>
        static string[] _imageExtension = new string[] 
        {
            ".jpg",
            ".jpeg",
            ".gif",
            ".png",
            ".bmp",
            ".tif",
            ".tiff",
            ".ico",
            ".emf",
            ".exif"
        };


        /// <summary>
        /// ファイルタイプです。
        /// </summary>
        FileTypeEnum _fileType;

        /// <summary>
        /// 子供のリストです
        /// </summary>
        IList<ImageNode> _childNode = null;
        
        /// <summary>
        /// ファイルパスです。
        /// </summary>  
        string _filePath = string.Empty;

        /// <summary>
        /// RARのエントリです。
        /// </summary>
        RarArchiveEntry _rarEntry = null;

        /// <summary>
        /// ZIPのエントリです。
        /// </summary>
        ZipEntry _zipEntry = null;

        /// <summary>
        /// アーカイブファイルを格納したストリームです。
        /// </summary>
        Stream _archiveStream = null;

        /// <summary>
        /// ZIPファイルです。
        /// </summary>
        ZipFile _zipArchive = null;

        /// <summary>
        /// RARファイルです。
        /// </summary>
        RarArchive _rarArchive = null;
        #endregion

        #region コンストラクタです。

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="rarEntry"></param>
        public ImageNode(RarArchiveEntry rarEntry)
        {
            // The type comes only from the entry name, so a RAR entry named "inner.zip" is read as
            // ZIP, and mixed nesting works.
            _fileType = GetFileType(rarEntry.FilePath);
            _filePath = rarEntry.FilePath;

            switch (_fileType)
            {
                case FileTypeEnum.Rar:
                case FileTypeEnum.Zip:
                    // The exception leaves the node unbuilt and travels up through the parent's
                    // expansion, so the whole outer archive fails to open.
                    if (rarEntry.IsEncrypted)
                    {
                        throw new BadPasswordException();
                    }

                    // The nested archive is copied into memory so it can be rewound and read as an
                    // archive of its own; the stream is kept so CloseStream can release it.
                    _archiveStream = new MemoryStream();
                    rarEntry.WriteTo(_archiveStream);

                    switch (_fileType)
                    {
                        case FileTypeEnum.Rar:
                            ExtractRarFile(_archiveStream);
                            break;
                        case FileTypeEnum.Zip:
                            ExtractZipFile(_archiveStream);
                            break;
                    }
                    break;
                default:
                    // An image entry keeps its entry, and WriteToStream reads its bytes from it on
                    // demand.
                    _rarEntry = rarEntry;
                    break;
            }
        }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="zipEntry"></param>
        public ImageNode(ZipEntry zipEntry)
        {
            _fileType = GetFileType(zipEntry.FileName);
            _filePath = zipEntry.FileName;

            switch (_fileType)
            {
                case FileTypeEnum.Rar:
                case FileTypeEnum.Zip:

                    // Same as for a RAR entry: the nested archive is held in memory for the node's
                    // lifetime.
                    _archiveStream = new MemoryStream();
                    zipEntry.Extract(_archiveStream);

                    switch (_fileType)
                    {
                        case FileTypeEnum.Rar:
                            ExtractRarFile(_archiveStream);
                            break;
                        case FileTypeEnum.Zip:
                            ExtractZipFile(_archiveStream);
                            break;
                    }
                    break;
                default:
                    // A leaf keeps the entry, so the ZipFile it came from must still be readable
                    // when the image is requested.
                    _zipEntry = zipEntry;
                    break;
            }
        }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="filePath"></param>
        public ImageNode(string filePath)
        {
            _fileType = GetFileType(filePath);
            _filePath = filePath;

            // A Default path stays a leaf with no children, and is later read straight from disk
            // by its path.
            switch (_fileType)
            {
                case FileTypeEnum.Rar:
                    ExtractRarFile(filePath);
                    break;
                case FileTypeEnum.Zip:
                    ExtractZipFile(filePath);
                    break;
                case FileTypeEnum.Directory:
                    OpenDirectory(filePath);
                    break;
            }
        }
        #endregion

        #region パブリックメソッドです。
        /// <summary>
        /// リスト化したノードをImageNodeの一次元配列に変換する処理です。
        /// </summary>
        /// <param name="imageNodeList"></param>
        public void GetImageNodeList(List<ImageNode> imageNodeList)
        {
            // Only nodes with a null child list count as images; an archive or folder with no
            // images has an empty list and adds nothing. Leaves are appended depth-first in child
            // order, so nested-archive images appear where the archive sits among its siblings.
            if (this._childNode == null)
            {
                imageNodeList.Add(this);
            }
            else
            {
                foreach (ImageNode child in _childNode)
                {
                    child.GetImageNodeList(imageNodeList);
                }
            }
        }

        /// <summary>
        /// ファイルパスを基にファイルタイプを取得する処理です。
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static FileTypeEnum GetFileType(string filePath)
        {
            // The ZIP test runs first and uses only the extension, so a folder named "x.zip" is
            // treated as a ZIP file, not as a Directory.
            if (IsZipFile(filePath))
            {
                return FileTypeEnum.Zip;
            }
            else if (IsRarFile(filePath))
            {
                return FileTypeEnum.Rar;
            }
            else if (Directory.Exists(filePath))
            {
                return FileTypeEnum.Directory;
            }

            // Anything else, including a path that does not exist, is treated as a plain file.
            return FileTypeEnum.Default;
        }

        /// <summary>
        /// BitmapImageを作成する処理です。
        /// </summary>
        /// <returns></returns>
        public BitmapImage GetBitmapImage()
        {
            try
            {
                // OnLoad makes EndInit decode the whole image at once, so the stream can be
                // disposed when the using block ends.
                using (Stream memoryStream = new MemoryStream())
                {
                    BitmapImage bitmapImage = new BitmapImage();

                    bitmapImage.BeginInit();
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;

                    WriteToStream(memoryStream);
                    // WriteToStream leaves the position at the end; without rewinding, the decoder
                    // would find no data.
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    bitmapImage.StreamSource = memoryStream;
                    bitmapImage.EndInit();
                    // Freezing makes the bitmap read-only and usable from threads other than the
                    // one that created it.
                    bitmapImage.Freeze();

                    return bitmapImage;
                }
            }
            catch (Exception)
            {
                // A failed read or decode, including one where WriteToStream wrote nothing, gives
                // null instead of an exception.
                return null;
            }
        }

        /// <summary>
        /// ストリームを閉じます。
        /// </summary>
        public void CloseStream()
        {
            // Children are closed first, so nested archives in memory are released before the
            // archive that contains them.
            if (_childNode != null)
            {
                foreach (ImageNode child in _childNode)
                {
                    child.CloseStream();
                }
            }
            if (_archiveStream != null)
            {
                _archiveStream.Dispose();
                _archiveStream.Close();
            }
            if (_zipArchive != null)
            {
                _zipArchive.Dispose();
            }
            if (_rarArchive != null)
            {
                _rarArchive.Dispose();
            }
        }
        #endregion

        #region プライベートメソッドです。

        /// <summary>
        /// ノードを作るかどうかの比較です。
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool IsArchive(string fileName)
        {
            // Used so that nested archives become child nodes in archives, while OpenDirectory
            // uses it to skip them.
            if (IsZipFile(fileName) || IsRarFile(fileName))
            { 
                return true;
            }

            return false;
        }

        /// <summary>
        /// ZIPファイルであるかを判定する処理です。
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static bool IsZipFile(string fileName)
        {
            // The match is on the ending only and ignores case, so "A.ZIP" counts as ZIP.
            if (fileName.EndsWith(".zip", StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// RARファイルであるかを判定する処理です。
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static bool IsRarFile(string fileName)
        {
            if (fileName.EndsWith(".rar", StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// ファイルパスが画像のパスであるかを判定する処理です。
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static bool IsImage(string filePath)
        {
            // Tests each listed extension against the end of the path, ignoring case, so
            // "photo.JPG" matches ".jpg".
            foreach (var ext in _imageExtension)
            {
                if (filePath.EndsWith(ext, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// フォルダを開きます。
        /// </summary>
        /// <param name="filePath"></param>
        private void OpenDirectory(string filePath)
        {
            IList<ImageNode> childNode = new List<ImageNode>();

            // Only files directly in the folder are listed; subfolders are not entered.
            foreach(string path in Directory.GetFiles(filePath))
            {
                // Archives and non-images in the folder are skipped, so a folder gives a flat list
                // of image leaves only.
                if (Directory.Exists(path) || IsArchive(path) || !IsImage(path))
                {
                    continue;
                }

                childNode.Add(new ImageNode(path));
            }

            _childNode = childNode;
        }

        /// <summary>
        /// ZIPファイルを展開します。
        /// </summary>
        /// <param name="filePath"></param>
        private void ExtractZipFile(string filePath)
        {
            // The opened ZipFile is kept in a field because the leaf entries read from it later.
            _zipArchive = ZipFile.Read(filePath, _zipReadOption);
            try
            {
                ExtractZipFile(_zipArchive);
            }
            catch (Exception)
            {
                // A failing child, such as an encrypted nested archive, means this node is never
                // returned, so the file is closed here.
                _zipArchive.Dispose();
                throw;
            }
        }

        /// <summary>
        /// ZIPファイルを展開します。
        /// </summary>
        /// <param name="stream"></param>
        private void ExtractZipFile(Stream stream)
        {
            // The stream was just written by the entry copy and sits at its end, so it must be
            // rewound before reading.
            stream.Seek(0, SeekOrigin.Begin);
            using (ZipFile zipArchive = ZipFile.Read(stream, _zipReadOption))
            {
                ExtractZipFile(zipArchive);
            }
        }

        /// <summary>
        /// ZIPファイルを展開します。
        /// </summary>
        /// <param name="zipFile"></param>
        private void ExtractZipFile(ZipFile zipFile)
        {
            // A new list replaces _childNode, so the node counts as a container even when it ends
            // up empty.
            IList<ImageNode> childNode = new List<ImageNode>();

            foreach (ZipEntry entry in zipFile.Entries)
            {
                // Folder entries are skipped, and files that are neither images nor archives are
                // ignored; children keep the archive's entry order.
                if (entry.IsDirectory)
                {
                    continue;
                }
                else if (IsArchive(entry.FileName) || IsImage(entry.FileName))
                {
                    childNode.Add(new ImageNode(entry));
                }
            }

            _childNode = childNode;
        }


        /// <summary>
        /// RARファイルを展開します。
        /// </summary>
        /// <param name="filePath"></param>
        private void ExtractRarFile(string filePath)
        {
            // Kept in a field like _zipArchive, because leaf entries read from it later; it is
            // released in CloseStream.
            _rarArchive = RarArchive.Open(filePath);
            try
            {
                ExtractRarFile(_rarArchive);
            }
            catch (Exception)
            {
                // As for ZIP, a failing child leaves no node to close the file later.
                _rarArchive.Dispose();
                throw;
            }
        }

        /// <summary>
        /// RARファイルを展開します。
        /// </summary>
        /// <param name="stream"></param>
        private void ExtractRarFile(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            RarArchive rarArchive = RarArchive.Open(stream);
            ExtractRarFile(rarArchive);
        }

        private void ExtractRarFile(RarArchive rarArchive)
        {
            IList<ImageNode> childNode = new List<ImageNode>();

            foreach (RarArchiveEntry entry in rarArchive.Entries)
            {
                if (entry.IsDirectory)
                {
                    continue;
                }
                else if (IsArchive(entry.FilePath) || IsImage(entry.FilePath))
                {
                    // A nested archive entry is expanded inside this constructor call, so one
                    // encrypted or broken entry stops the whole expansion.
                    childNode.Add(new ImageNode(entry));
                }
            }

            _childNode = childNode;
        }

        /// <summary>
        /// ストリームに書き込みます。
        /// </summary>
        /// <param name="stream"></param>
        private void WriteToStream(Stream stream)
        {
            // The source is chosen in order: RAR entry, ZIP entry, then the file path. The first
            // two are set only for archive leaves.
            if (_rarEntry != null)
            {
                _rarEntry.WriteTo(stream);
            }
            else if (_zipEntry != null)
            {
                _zipEntry.Extract(stream);
            }
            else if (string.IsNullOrEmpty(_filePath) == false)
            {
                // Reached by folder and Default leaves, whose _filePath is a real path on disk.
                using (FileStream fileStream = File.OpenRead(_filePath))
                {
                    fileStream.CopyTo(stream);
                }
            }
        }
        #endregion

        #region 列挙型です。

        /// <summary>
        /// ファイルタイプの列挙型です。
        /// </summary>
        public enum FileTypeEnum
        {
            /// <summary>
            /// RARです。
            /// </summary>
            Rar = 0,
            /// <summary>
            /// ZIPです。
            /// </summary>
            Zip,
            /// <summary>
            /// デフォルトです。
            /// </summary>
            Default,
            /// <summary>
            /// フォルダです。
            /// </summary>
            Directory,
        }
        #endregion
    }
}
