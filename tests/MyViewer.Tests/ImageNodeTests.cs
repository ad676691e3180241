/*
 * Checks how ImageNode turns a zip, a rar, a folder or a single image into a flat list of pages,
 * including archives nested in archives, and what bytes each page yields. xUnit builds a new
 * instance for each test, so the constructor and Dispose give every test its own empty temp folder
 * and remove it afterwards. ZipBytes builds zips in memory, and PageBytes reaches the private
 * WriteToStream by reflection so page content can be compared without decoding it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Ionic.Zip;
using MyViewer.ctrl;
using Xunit;

namespace MyViewer.Tests
{
    public class ImageNodeTests : IDisposable
    {
        /// <summary>
        /// Holds sample.rar and locked.rar next to the test binaries.
        /// </summary>
        static readonly string DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so parallel test classes never share
        /// a folder.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "MyViewerTests_" + Guid.NewGuid().ToString("N"));

        public ImageNodeTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Opens a path the way MainWindow.OpenFile does and returns the flat page list.
        /// </summary>
        static List<ImageNode> Open(string path)
        {
            var pages = new List<ImageNode>();
            new ImageNode(path).GetImageNodeList(pages);
            return pages;
        }

        /// <summary>
        /// The bytes GetBitmapImage decodes for a page (its WPF decoder does not run here).
        /// </summary>
        static byte[] PageBytes(ImageNode page)
        {
            using (var stream = new MemoryStream())
            {
                // If WriteToStream is renamed or becomes static, GetMethod returns null and Invoke
                // fails with NullReferenceException.
                typeof(ImageNode).GetMethod("WriteToStream", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(page, new object[] { stream });
                return stream.ToArray();
            }
        }

        static byte[] ZipBytes(Action<ZipFile> fill)
        {
            // Entry names are written as Shift_JIS, so the Japanese cover name has to come back
            // intact through ImageNode.
            using (var zip = new ZipFile(Encoding.GetEncoding("shift_jis")))
            using (var stream = new MemoryStream())
            {
                // Entries must be added before Save, which writes everything added so far into the
                // stream.
                fill(zip);
                zip.Save(stream);
                return stream.ToArray();
            }
        }

        [Fact]
        public void OpeningAZipListsOnlyItsImagesWithNestedArchivesFlattenedInEntryOrder()
        {
            byte[] inner = Encoding.ASCII.GetBytes("inner page");
            string path = Path.Combine(_folder, "book.zip");
            File.WriteAllBytes(path, ZipBytes(zip =>
            {
                zip.AddEntry("表紙.png", Encoding.ASCII.GetBytes("cover"));
                zip.AddEntry("notes.txt", "not an image");
                zip.AddDirectoryByName("chapter");
                zip.AddEntry("inner.zip", ZipBytes(innerZip => innerZip.AddEntry("in0.jpg", inner)));
                zip.AddEntry("inner.rar", File.ReadAllBytes(Path.Combine(DataFolder, "sample.rar")));
                zip.AddEntry("last.BMP", new byte[] { 1 });
            }));

            var pages = Open(path);

            // The expected order keeps entry order: the inner zip's page sits where inner.zip was,
            // and the rar's pages keep the rar's own order. notes.txt and the chapter directory
            // are dropped, and last.BMP shows that the extension test ignores case.
            Assert.Equal(new[] { "表紙.png", "in0.jpg", "p10.png", "p2.png", "in1.png", "last.BMP" }, pages.Select(page => page.FilePath));
            // pages[1] is in0.jpg from the nested zip, so its bytes must match what was stored.
            Assert.Equal(inner, PageBytes(pages[1]));
            // pages[4] is in1.png, three levels deep (zip in rar in zip).
            Assert.Equal(72, PageBytes(pages[4]).Length);
        }

        [Fact]
        public void OpeningARarListsItsImagesAndTheImagesOfTheZipInside()
        {
            string path = Path.Combine(DataFolder, "sample.rar");
            var root = new ImageNode(path);
            var pages = new List<ImageNode>();
            root.GetImageNodeList(pages);

            // p10 comes before p2, so the pages are not sorted by name.
            Assert.Equal(new[] { "p10.png", "p2.png", "in1.png" }, pages.Select(page => page.FilePath));
            byte[] p2 = PageBytes(pages[1]);
            Assert.Equal(72, p2.Length);
            // The page starts with the PNG signature bytes, so the rar content was really
            // unpacked.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, p2.Take(4));
            Assert.Equal(72, PageBytes(pages[2]).Length);

            // CloseStream, as MainWindow calls it before opening the next file, lets go of the file.
            root.CloseStream();
            // Opening with FileShare.None throws IOException while any other handle is open, so
            // this line passes only if CloseStream let go of the file.
            new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
        }

        [Fact]
        public void OpeningAFolderListsOnlyTheImagesDirectlyInIt()
        {
            string image = Path.Combine(_folder, "a.png");
            File.WriteAllBytes(image, new byte[] { 7 });
            File.WriteAllBytes(Path.Combine(_folder, "b.JPG"), new byte[] { 8 });
            File.WriteAllText(Path.Combine(_folder, "c.txt"), "text");
            File.WriteAllBytes(Path.Combine(_folder, "d.zip"), ZipBytes(zip => zip.AddEntry("z.png", "z")));
            Directory.CreateDirectory(Path.Combine(_folder, "sub"));
            File.WriteAllBytes(Path.Combine(_folder, "sub", "e.png"), new byte[] { 9 });

            var pages = Open(_folder);

            // Folder listing order is not fixed, hence OrderBy. c.txt is not an image, d.zip is
            // not opened, and sub/e.png is not searched.
            Assert.Equal(new[] { "a.png", "b.JPG" }, pages.Select(page => Path.GetFileName(page.FilePath)).OrderBy(name => name));
            // A single image is opened as its folder and found again by its full path.
            var chosen = pages.Single(page => page.FilePath == image);
            Assert.Equal(new byte[] { 7 }, PageBytes(chosen));
        }

        [Fact]
        public void GetFileTypeTakesTheArchiveExtensionBeforeTheDisk()
        {
            string folderNamedZip = Path.Combine(_folder, "x.zip");
            Directory.CreateDirectory(folderNamedZip);
            string image = Path.Combine(_folder, "a.png");
            File.WriteAllBytes(image, new byte[] { 1 });

            // x.zip is a directory on disk yet is classed as Zip.
            Assert.Equal(ImageNode.FileTypeEnum.Zip, ImageNode.GetFileType(folderNamedZip));
            // The file does not exist and the extension is upper-case, yet it is still classed as
            // Rar.
            Assert.Equal(ImageNode.FileTypeEnum.Rar, ImageNode.GetFileType(Path.Combine(_folder, "missing.RAR")));
            Assert.Equal(ImageNode.FileTypeEnum.Directory, ImageNode.GetFileType(_folder));
            Assert.Equal(ImageNode.FileTypeEnum.Default, ImageNode.GetFileType(image));
            Assert.Equal(ImageNode.FileTypeEnum.Default, ImageNode.GetFileType(Path.Combine(_folder, "missing")));
        }

        [Fact]
        public void AnEncryptedArchiveInsideAnArchiveThrowsBadPassword()
        {
            string zipPath = Path.Combine(_folder, "locked.zip");
            File.WriteAllBytes(zipPath, ZipBytes(zip =>
            {
                zip.AddEntry("p1.png", "page");
                // DotNetZip applies Password only to entries added after it is set, so p1.png
                // stays plain and only inner.zip is encrypted.
                zip.Password = "secret";
                zip.AddEntry("inner.zip", ZipBytes(innerZip => innerZip.AddEntry("in1.png", "in")));
            }));

            // The exception is expected from the constructor itself, before GetImageNodeList is
            // ever called.
            Assert.Throws<BadPasswordException>(() => new ImageNode(Path.Combine(DataFolder, "locked.rar")));
            Assert.Throws<BadPasswordException>(() => new ImageNode(zipPath));
        }
    }
}
