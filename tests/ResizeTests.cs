/*
 * Checks ImageResizer, both through the exe's -resize options and by calling ResizeImage and
 * newWidthHeight directly. Each test builds solid-colour or lined bitmaps in a temporary folder.
 * Output files are checked for format and size, where the copies are placed, and dark-pixel counts
 * that locate watermarks and crops.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace File_Processor.Tests
{
    public class ResizeTests
    {
        /// <summary>
        /// Writes a JPEG of one solid colour, so any dark pixel in a result comes from a watermark
        /// or a drawn line.
        /// </summary>
        private static string SaveImage(string path, int width, int height, Color color)
        {
            using (var image = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(color);
                image.Save(path, ImageFormat.Jpeg);
            }
            return path;
        }

        private static void AssertJpeg(string path, int width, int height)
        {
            using (Image image = Image.FromFile(path))
            {
                Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                Assert.Equal(new Size(width, height), image.Size);
            }
        }

        [Fact]
        public void ResizeWritesCopiesInResizedOutFolderOrOutPath()
        {
            string folder = Exe.TempFolder();
            string sub = Directory.CreateDirectory(Path.Combine(folder, "sub")).FullName;
            SaveImage(Path.Combine(folder, "a.jpg"), 400, 300, Color.White);
            SaveImage(Path.Combine(sub, "b.jpg"), 400, 300, Color.White);
            using (var png = new Bitmap(400, 300)) { png.Save(Path.Combine(folder, "c.png"), ImageFormat.Png); }

            // A fit into 100x100 from 400x300 keeps the ratio: the scale is 1/4, giving 100x75.
            // Copies go to a "resized" folder beside each source. That folder is not processed
            // again, and a PNG stays a PNG.
            Exe.Run(folder, "-path", folder, "-subfolders", "-resize", "-width", "100", "-height", "100", "-method", "fit");
            AssertJpeg(Path.Combine(folder, "resized", "a.jpg"), 100, 75);
            AssertJpeg(Path.Combine(sub, "resized", "b.jpg"), 100, 75);
            Assert.False(Directory.Exists(Path.Combine(folder, "resized", "resized")));
            using (Image png = Image.FromFile(Path.Combine(folder, "resized", "c.png"))) { Assert.Equal(ImageFormat.Png, png.RawFormat); }

            // With only a width, the height follows the ratio: 200 * 300 / 400 = 150. -out_folder
            // renames the copy folder.
            Exe.Run(folder, "-path", folder, "-resize", "-width", "200", "-out_folder", "small");
            AssertJpeg(Path.Combine(folder, "small", "a.jpg"), 200, 150);

            string outPath = Exe.TempFolder();
            // A relative -path, here with a trailing separator, is mirrored from the folder itself.
            Exe.Run(Path.GetDirectoryName(folder), "-path", Path.GetFileName(folder) + Path.DirectorySeparatorChar, "-subfolders", "-resize", "-height", "30", "-method", "crop", "-out_path", outPath);
            // Crop with only a height of 30 keeps the ratio, 40x30. -out_path puts copies there
            // and mirrors the sub folder.
            AssertJpeg(Path.Combine(outPath, "a.jpg"), 40, 30);
            AssertJpeg(Path.Combine(outPath, "sub", "b.jpg"), 40, 30);
        }

        [Fact]
        public void ExistingCopiesAreKeptUnlessOverwriteAndNonImagesFail()
        {
            string folder = Exe.TempFolder();
            SaveImage(Path.Combine(folder, "a.jpg"), 400, 300, Color.White);
            Exe.Write(folder, "notes.txt", "not an image");
            string copy = Path.Combine(folder, "resized", "a.jpg");

            string output = Exe.Run(folder, "-path", folder, "-resize", "-width", "100");
            // A file that is not an image fails, and the message names its target path in the copy
            // folder.
            Assert.Contains("Image could not be saved: " + Path.Combine(folder, "resized", "notes.txt"), output);
            AssertJpeg(copy, 100, 75);

            Exe.Run(folder, "-path", folder, "-resize", "-width", "200");
            // Without -out_overwrite an existing copy is left as it is, still 100x75.
            AssertJpeg(copy, 100, 75);

            Exe.Run(folder, "-path", folder, "-resize", "-width", "200", "-out_overwrite");
            AssertJpeg(copy, 200, 150);
        }

        [Theory]
        [InlineData(400, 300, true)]
        [InlineData(300, 400, false)]
        public void CropCenterKeepsTheMiddle(int width, int height, bool vertical)
        {
            string folder = Exe.TempFolder();
            using (var image = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
                // A 4-pixel black line through the middle of the long side.
                g.FillRectangle(Brushes.Black, vertical ? width / 2 - 2 : 0, vertical ? 0 : height / 2 - 2, vertical ? 4 : width, vertical ? height : 4);
                image.Save(Path.Combine(folder, "lined.jpg"), ImageFormat.Jpeg);
            }
            string result = Path.Combine(folder, "out.jpg");
            // From 400x300 or 300x400 to 100x100, crop-center has to drop part of the long side.
            ImageResizer.ResizeImage(Path.Combine(folder, "lined.jpg"), result, 100, 100, "crop-center");

            AssertJpeg(result, 100, 100);
            using (var image = new Bitmap(result))
            {
                int darkest = 0;
                float least = 1;
                for (int i = 0; i < 100; i++)
                {
                    // A vertical line is found along row 50 and a horizontal one along column 50.
                    // If the middle was kept, the darkest pixel lies at 49 to 51.
                    float brightness = (vertical ? image.GetPixel(i, 50) : image.GetPixel(50, i)).GetBrightness();
                    if (brightness < least) { least = brightness; darkest = i; }
                }
                Assert.InRange(darkest, 49, 51);
            }
        }

        [Fact]
        public void TextWatermarkIsDrawnBottomRightOnWideOutputsOnly()
        {
            string folder = Exe.TempFolder();
            string source = SaveImage(Path.Combine(folder, "a.jpg"), 400, 300, Color.White);
            // This overload takes only a width: 400x300 at 300 wide gives 300x225. 299 pixels is
            // just under the width where text is drawn.
            ImageResizer.ResizeImage(source, Path.Combine(folder, "wide.jpg"), 300, "Watermark");
            ImageResizer.ResizeImage(source, Path.Combine(folder, "narrow.jpg"), 299, "Watermark");

            // Dark pixels appear only right of x 150 and below y 205 on the 300x225 output, that
            // is, in the bottom-right corner.
            Assert.True(DarkPixels(Path.Combine(folder, "wide.jpg"), 150, 205) > 20);
            Assert.Equal(0, DarkPixels(Path.Combine(folder, "wide.jpg"), 0, 0, 150, 205));
            Assert.Equal(0, DarkPixels(Path.Combine(folder, "narrow.jpg"), 0, 0));
        }

        /// <summary>
        /// Counts pixels with brightness under 0.7 in columns left up to right and rows top up to
        /// bottom, bounds excluded, clipped to the image size.
        /// </summary>
        private static int DarkPixels(string path, int left, int top, int right = int.MaxValue, int bottom = int.MaxValue)
        {
            int count = 0;
            using (var image = new Bitmap(path))
            {
                for (int x = left; x < System.Math.Min(right, image.Width); x++)
                {
                    for (int y = top; y < System.Math.Min(bottom, image.Height); y++)
                    {
                        if (image.GetPixel(x, y).GetBrightness() < 0.7) { count++; }
                    }
                }
            }
            return count;
        }

        [Fact]
        public void WatermarkImageIsDrawnTopLeftOrCentred()
        {
            string folder = Exe.TempFolder();
            string source = SaveImage(Path.Combine(folder, "a.jpg"), 400, 300, Color.White);
            string mark = SaveImage(Path.Combine(folder, "mark.jpg"), 40, 20, Color.Black);
            ImageResizer.ResizeImage(source, Path.Combine(folder, "corner.jpg"), 400, 300, "fit", null, mark, null);
            ImageResizer.ResizeImage(source, Path.Combine(folder, "centre.jpg"), 400, 300, "fit", null, mark, "Center");

            // At its own size in the corner: 40x20.
            Assert.Equal(36 * 16, DarkPixels(Path.Combine(folder, "corner.jpg"), 2, 2, 38, 18));
            Assert.Equal(0, DarkPixels(Path.Combine(folder, "corner.jpg"), 42, 22));
            // Centred at 90% of the width: 360x180 from (20, 60).
            Assert.Equal(356 * 176, DarkPixels(Path.Combine(folder, "centre.jpg"), 22, 62, 378, 238));
            // No dark pixels above row 58 or left of column 18, so the mark starts near (20, 60)
            // and is not in the corner.
            Assert.Equal(0, DarkPixels(Path.Combine(folder, "centre.jpg"), 0, 0, 400, 58));
            Assert.Equal(0, DarkPixels(Path.Combine(folder, "centre.jpg"), 0, 0, 18, 300));
        }

        [Theory]
        [InlineData(100, 0, null, 100, 75)]
        [InlineData(0, 150, null, 200, 150)]
        [InlineData(800, 0, "max", 400, 300)]
        [InlineData(800, 100, "max", 133, 100)]
        [InlineData(100, 100, "fit", 100, 75)]
        [InlineData(100, 100, "crop", 100, 100)]
        [InlineData(0, 0, null, 400, 300)]
        public void NewWidthHeightFollowsTheMethod(int width, int height, string method, int expectedWidth, int expectedHeight)
        {
            // Source 400x300. A width alone gives 100x75 and a height alone 200x150. "max" with
            // width 800 does not enlarge; with 800x100 the height limits it to 133x100. "fit"
            // keeps the ratio, "crop" fills 100x100, and with no sizes given the original size is
            // kept.
            Assert.Equal(new[] { expectedWidth, expectedHeight }, ImageResizer.newWidthHeight(400, 300, width, height, method));
        }
    }
}
