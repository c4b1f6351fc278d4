/*
 * Checks -renameToDateTaken on JPEGs built in memory with a hand-written EXIF block, and on a .MOV
 * whose date comes from its last write time. The resulting names are compared as a sorted list.
 * The tests cover a clash of equal dates, names that already conform, photos without a usable
 * date, and the -test and -silent output modes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace File_Processor.Tests
{
    public class RenameTests
    {
        /// <summary>
        /// A JPEG whose EXIF holds one date: tag 306 in IFD0, or DateTimeDigitized (0x9004) in the Exif IFD.
        /// </summary>
        private static string SavePhoto(string folder, string name, int tag, string date)
        {
            // Offsets are traced from the layout: an IFD is a 2-byte count, one 12-byte entry and
            // a 4-byte next offset. So IFD0 at 8 ends at 8 + 18 = 26, and an Exif IFD at 26 ends
            // at 44, where its date then starts.
            var tiff = new MemoryStream();
            using (var w = new BinaryWriter(tiff))
            {
                bool digitized = tag != 306;
                w.Write(new byte[] { 0x49, 0x49, 42, 0 });
                w.Write(8);
                // IFD0 at 8, one entry; the date or the Exif IFD starts at 26.
                w.Write((short)1); w.Write((short)(digitized ? 0x8769 : 306)); w.Write((short)(digitized ? 4 : 2)); w.Write(digitized ? 1 : 20); w.Write(26); w.Write(0);
                if (digitized) { w.Write((short)1); w.Write((short)tag); w.Write((short)2); w.Write(20); w.Write(44); w.Write(0); }
                w.Write(Encoding.ASCII.GetBytes(date + "\0"));
            }
            byte[] exif = tiff.ToArray();
            var jpeg = new MemoryStream();
            using (var image = new Bitmap(8, 8)) { image.Save(jpeg, ImageFormat.Jpeg); }
            byte[] plain = jpeg.ToArray();
            // The JPEG segment length counts its own 2 length bytes and the 6 bytes of "Exif\0\0"
            // as well as the TIFF data, hence the extra 8.
            int length = exif.Length + 8;
            byte[] app1 = new byte[] { 0xFF, 0xE1, (byte)(length >> 8), (byte)length }.Concat(Encoding.ASCII.GetBytes("Exif\0\0")).Concat(exif).ToArray();
            string path = Path.Combine(folder, name);
            // The APP1 segment goes right after the 2-byte start-of-image marker, ahead of the
            // rest of the saved JPEG.
            File.WriteAllBytes(path, plain.Take(2).Concat(app1).Concat(plain.Skip(2)).ToArray());
            return path;
        }

        private static string[] Names(string folder)
        {
            return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void PhotosAndVideosAreRenamedToTheDateTaken()
        {
            string folder = Exe.TempFolder();
            SavePhoto(folder, "a.jpg", 0x9004, "2012:05:01 10:00:00");
            SavePhoto(folder, "b.jpg", 0x9004, "2012:05:01 10:00:00");
            SavePhoto(folder, "c.jpg", 306, "2010:01:02 03:04:05");
            File.SetLastWriteTime(Exe.Write(folder, "d.MOV", "video"), new DateTime(2011, 3, 4, 5, 6, 7));

            // a and b share a date, so one of them gets ".2" before the extension. c has only tag
            // 306 and still gets its date. The video takes its last write time and a lowercase
            // extension.
            Exe.Run(folder, "-path", folder, "-renameToDateTaken");
            Assert.Equal(new[] { "2010-01-02 03.04.05.jpg", "2011-03-04 05.06.07.mov", "2012-05-01 10.00.00.2.jpg", "2012-05-01 10.00.00.jpg" }, Names(folder));
        }

        [Fact]
        public void ConformingNamesAndUndatedPhotosStay()
        {
            string folder = Exe.TempFolder();
            // A name that already begins with a date of this pattern is kept, even though its EXIF
            // holds a different date.
            SavePhoto(folder, "2000-01-01 00.00.00 trip.jpg", 0x9004, "2012:05:01 10:00:00");
            // No date can be read from this tag, so plain.jpg keeps its name.
            SavePhoto(folder, "plain.jpg", 0x9000, "no date in this tag");
            string output = Exe.Run(folder, "-path", folder, "-renameToDateTaken");
            Assert.Contains("2000-01-01 00.00.00 trip.jpg already conforms", output);
            Assert.Equal(new[] { "2000-01-01 00.00.00 trip.jpg", "plain.jpg" }, Names(folder));
        }

        [Fact]
        public void TestModePrintsAndSilentModeIsQuiet()
        {
            string folder = Exe.TempFolder();
            SavePhoto(folder, "a.jpg", 0x9004, "2012:05:01 10:00:00");
            string output = Exe.Run(folder, "-path", folder, "-renameToDateTaken", "-test");
            // -test prints each planned rename, with the new name after a path separator, and
            // renames nothing.
            Assert.Contains("a.jpg --> " + Path.DirectorySeparatorChar + "2012-05-01 10.00.00.jpg", output);
            Assert.Equal(new[] { "a.jpg" }, Names(folder));

            output = Exe.Run(folder, "-path", folder, "-renameToDateTaken", "-silent");
            // -silent still renames but prints no "-->" lines.
            Assert.DoesNotContain("-->", output);
            Assert.Equal(new[] { "2012-05-01 10.00.00.jpg" }, Names(folder));
        }
    }
}
