/*
 * Resizes an image file into a new bitmap, optionally cropping it, adding a text or logo
 * watermark, and saving it at encoder quality 100. The ResizeImage overloads all funnel into the
 * eight-parameter version, which defaults the method to "crop-center". Target size comes from
 * newWidthHeight. Its overloads accept a path, a loaded Image or raw dimensions, and all end in
 * the five-integer version that holds the sizing rules. newWidth and newHeight return element 0 or
 * 1 of that result. The recognised methods are "max", "fit", "crop" and "crop-center"; with both
 * sides given, any other string stretches the image to the exact box.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.Security.Cryptography;
using ExifLib;

namespace File_Processor
{
    public static class ImageResizer
    {

        public static void ResizeImage(string filePath, string savePath) { ResizeImage(filePath, savePath, 0, 0); }
        public static void ResizeImage(string filePath, string savePath, int width) { ResizeImage(filePath, savePath, width, 0); }
        public static void ResizeImage(string filePath, string savePath, int width, int height) { ResizeImage(filePath, savePath, width, height, null); }
        public static void ResizeImage(string filePath, string savePath, int width, string WatermarkText) { ResizeImage(filePath, savePath, width, 0, null, WatermarkText); }
        public static void ResizeImage(string filePath, string savePath, int width, int height, string ResizeMethod) { ResizeImage(filePath, savePath, width, height, ResizeMethod, null); }
        public static void ResizeImage(string filePath, string savePath, int width, int height, string ResizeMethod, string WatermarkText) { ResizeImage(filePath, savePath, width, height, ResizeMethod, WatermarkText, null, null); }

        /// <summary>
        /// Every failure, including a missing source, ends in the empty catch at the end, so
        /// callers can learn of failure only by checking whether savePath exists. A null savePath
        /// renders the image but writes nothing.
        /// </summary>
        public static void ResizeImage(string filePath, string savePath, int width, int height, string ResizeMethod, string WatermarkText, string WatermarkFilePath, string WatermarkFilePosition)
        {
            try
            {
                if (ResizeMethod == null) { ResizeMethod = "crop-center"; }

                // Thrown only to reach the catch below and abandon the work.
                if (!File.Exists(filePath)) { throw new Exception("file not found"); }

                // Stays an empty rectangle unless one of the crop branches below sets it.
                System.Drawing.Rectangle CropBox = new System.Drawing.Rectangle();

                System.Drawing.Image original = System.Drawing.Image.FromFile(filePath);
                int newWidth; int newHeight;
                int[] widthHeight = newWidthHeight(original, width, height, ResizeMethod);
                newWidth = widthHeight[0]; newHeight = widthHeight[1];

                // Crop boxes are computed only when both sides are requested. TempWidth is the
                // source's width at the target height, and TempHeight its height at the target
                // width. A 1000x800 source into 400x200 gives TempWidth 250 and TempHeight 320.
                if (width > 0 && height > 0)
                {
                    int TempWidth = original.Width * newHeight / original.Height;
                    int TempHeight = original.Height * newWidth / original.Width;

                    // A target that is proportionally wider than the source means the image is
                    // scaled to the full width and its extra height spills past the bitmap. In the
                    // example, 400 > 250, so the box is 400x320.
                    if (newWidth > TempWidth)
                    {
                        if (ResizeMethod == "crop-center")
                        {
                            // A negative offset shifts the image, drawn at its scaled size, up so
                            // its middle lands in the box; e.g. TempHeight 400 and newHeight 300
                            // give myY -50.
                            int myY = -((TempHeight - newHeight) / 2);
                            CropBox = new System.Drawing.Rectangle(0, myY, newWidth, TempHeight);

                        }
                        if (ResizeMethod == "crop")
                        {
                            // "crop" keeps the top edge and lets the bottom overflow, where it is
                            // clipped.
                            CropBox = new System.Drawing.Rectangle(0, 0, newWidth, TempHeight);
                        }
                    }
                    else
                    {
                        // Otherwise the source is proportionally wider, so it fills the height and
                        // is centred horizontally. TempWidth 500 and newWidth 400 give myX -50.
                        if (ResizeMethod == "crop-center")
                        {
                            int myX = -((TempWidth - newWidth) / 2);
                            CropBox = new System.Drawing.Rectangle(myX, 0, TempWidth, newHeight);
                        }
                        if (ResizeMethod == "crop")
                        {
                            // Keeps the left edge and lets the right side overflow.
                            CropBox = new System.Drawing.Rectangle(0, 0, TempWidth, newHeight);
                        }
                    }
                }

                // The output always has exactly the computed size, and anything drawn outside it
                // is clipped.
                System.Drawing.Bitmap Output_file = new System.Drawing.Bitmap(newWidth, newHeight);
                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(Output_file);

                g.CompositingQuality = CompositingQuality.HighQuality;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;

                // Crop modes draw the whole source into CropBox. Every other case scales the whole
                // source into the output rectangle, distorting it if the aspect ratios differ.
                if (width > 0 && height > 0 && (ResizeMethod == "crop" || ResizeMethod == "crop-center"))
                {
                    g.DrawImage(original, CropBox, new System.Drawing.Rectangle(0, 0, original.Width, original.Height), GraphicsUnit.Pixel);

                }
                else
                {
                    g.DrawImage(original, new System.Drawing.Rectangle(0, 0, newWidth, newHeight));
                }



                // The text watermark is drawn only on outputs at least 300 pixels wide. It uses
                // 10-point bold Verdana in translucent black, right-aligned 10 pixels from the
                // right edge, in a box starting 20 pixels above the bottom.
                if (newWidth >= 300 && !string.IsNullOrEmpty(WatermarkText))
                {
                    System.Drawing.StringFormat drawFormat = new System.Drawing.StringFormat();
                    drawFormat.Alignment = StringAlignment.Far;
                    int waterMarkSize = 10;
                    g.DrawString(WatermarkText, new System.Drawing.Font("verdana", waterMarkSize, System.Drawing.FontStyle.Bold), new System.Drawing.SolidBrush(Color.FromArgb(160, 0, 0, 0)), new System.Drawing.Rectangle(0, newHeight - 20, newWidth - 10, newHeight), drawFormat);
                }

                if ((!string.IsNullOrEmpty(WatermarkFilePath))&&File.Exists(WatermarkFilePath))
                {

                    Bitmap WaterMark = new Bitmap(WatermarkFilePath);

                    // "Center" scales the logo to 90% of the output width, keeps its aspect ratio
                    // and centres it. Any other position, including null, draws the logo unscaled
                    // at the top-left corner.
                    if (WatermarkFilePosition == "Center")
                    {
                        int TargetLogoWidth = (int)(newWidth * 0.9);
                        int TargetLogoHeight = TargetLogoWidth * WaterMark.Height / WaterMark.Width;
                        g.DrawImage(WaterMark, (newWidth / 2) - (TargetLogoWidth / 2), (newHeight / 2) - (TargetLogoHeight / 2), TargetLogoWidth, TargetLogoHeight);
                        
                    }
                    else
                    {
                        g.DrawImage(WaterMark, 0, 0, WaterMark.Width, WaterMark.Height);
                    }
                    WaterMark.Dispose();

                }
                    
   

                // The source format is read before the source is disposed, because the encoder is
                // chosen from it below.
                System.Drawing.Imaging.ImageFormat original_imgFormat = original.RawFormat;
                original.Dispose();
                g.Dispose();
                if (savePath != null)
                {
                    ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
                    EncoderParameters encParams = new EncoderParameters(1);
                    encParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                    // The encoder follows the source format; a format without an encoder is saved
                    // with the second installed encoder, JPEG.
                    Output_file.Save(savePath, Array.Find(info, codec => codec.FormatID == original_imgFormat.Guid) ?? info[1], encParams);
                }
                Output_file.Dispose();
            }
            catch { }
        }


        public static int newWidth(string filePath) { return newWidthHeight(filePath, 0, 0)[0]; }
        public static int newWidth(string filePath, int width) { return newWidthHeight(filePath, width, 0)[0]; }
        public static int newWidth(string filePath, int width, int height) { return newWidthHeight(filePath, width, height)[0]; }
        public static int newWidth(string filePath, int width, int height, string ResizeMethod) { return newWidthHeight(filePath, width, height, ResizeMethod)[0]; }

        public static int newHeight(string filePath) { return newWidthHeight(filePath, 0, 0)[1]; }
        public static int newHeight(string filePath, int width) { return newWidthHeight(filePath, width, 0)[1]; }
        public static int newHeight(string filePath, int width, int height) { return newWidthHeight(filePath, width, height)[1]; }
        public static int newHeight(string filePath, int width, int height, string ResizeMethod) { return newWidthHeight(filePath, width, height, ResizeMethod)[1]; }

        public static int[] newWidthHeight(string filePath) { return newWidthHeight(filePath, 0, 0, null); }
        public static int[] newWidthHeight(string filePath, int width) { return newWidthHeight(filePath, width, 0, null); }
        public static int[] newWidthHeight(string filePath, int width, int height) { return newWidthHeight(filePath, width, height, null); }
        /// <summary>
        /// Loads the file only to read its dimensions and then disposes it. Unlike ResizeImage, a
        /// missing or unreadable file throws to the caller.
        /// </summary>
        public static int[] newWidthHeight(string filePath, int width, int height, string ResizeMethod)
        {
            System.Drawing.Image image = System.Drawing.Image.FromFile(filePath);
            int[] widthHeight = newWidthHeight(image, width, height, ResizeMethod);
            image.Dispose();
            return widthHeight;
        }


        public static int[] newWidthHeight(System.Drawing.Image image) { return newWidthHeight(image, 0, 0, null); }
        public static int[] newWidthHeight(System.Drawing.Image image, int width) { return newWidthHeight(image, width, 0, null); }
        public static int[] newWidthHeight(System.Drawing.Image image, int width, int height) { return newWidthHeight(image, width, height, null); }
        public static int[] newWidthHeight(System.Drawing.Image image, int width, int height, string ResizeMethod) { return newWidthHeight(image.Width, image.Height, width, height, ResizeMethod); }



        public static int[] newWidthHeight(int original_width, int original_height, int requested_width) { return newWidthHeight(original_width, original_height, requested_width, 0, null); }
        public static int[] newWidthHeight(int original_width, int original_height, int requested_width, int requested_height) { return newWidthHeight(original_width, original_height, requested_width, requested_height, null); }
        public static int newWidth(int original_width, int original_height, int requested_width, int requested_height) { return newWidthHeight(original_width, original_height, requested_width, requested_height, null)[0]; }
        public static int newHeight(int original_width, int original_height, int requested_width, int requested_height) { return newWidthHeight(original_width, original_height, requested_width, requested_height, null)[1]; }

        public static int newWidth(int original_width, int original_height, int requested_width, int requested_height, string ResizeMethod) { return newWidthHeight(original_width, original_height, requested_width, requested_height, ResizeMethod)[0]; }
        public static int newHeight(int original_width, int original_height, int requested_width, int requested_height, string ResizeMethod) { return newWidthHeight(original_width, original_height, requested_width, requested_height, ResizeMethod)[1]; }

        /// <summary>
        /// With only a width, the height follows the aspect ratio: 1000x800 at width 500 gives
        /// 500x400. "max" first caps the width at the original, so images are never enlarged. A
        /// height alone works the same way in reverse. Divisions truncate toward zero.
        /// </summary>
        public static int[] newWidthHeight(int original_width, int original_height, int requested_width, int requested_height, string ResizeMethod)
        {
            int newWidth = 0; int newHeight = 0;

            if (requested_width > 0 && requested_height <= 0)// if only width is specified
            { if (ResizeMethod == "max") { newWidth = requested_width > original_width ? original_width : requested_width; } else { newWidth = requested_width; } if (original_width > 0) { newHeight = original_height * newWidth / original_width; } }
            else if (requested_width <= 0 && requested_height > 0)//if only height is specified
            { if (ResizeMethod == "max") { newHeight = requested_height > original_height ? original_height : requested_height; } else { newHeight = requested_height; } if (original_height > 0) { newWidth = original_width * newHeight / original_height; } }
            else if (requested_width > 0 && requested_height > 0)//if width and height is specified
            {
                newWidth = requested_width; newHeight = requested_height;
                // "max" caps each side at the original before the fit step below.
                if (ResizeMethod == "max")
                {
                    newWidth = requested_width > original_width ? original_width : requested_width;
                    newHeight = requested_height > original_height ? original_height : requested_height;
                }
                // Shrinks whichever side breaks the aspect ratio. For 1000x800 into 500x500, the
                // width check gives 1000*500/800 = 625, which is not below 500, so the height
                // becomes 800*500/1000 = 400 and the result is 500x400.
                if ((ResizeMethod == "fit" || ResizeMethod == "max") && original_height > 0 && original_width > 0)
                {
                    if (newWidth > (original_width * newHeight / original_height))
                    {
                        newWidth = original_width * newHeight / original_height;
                    }
                    else
                    {
                        newHeight = original_height * newWidth / original_width;
                    }
                }
            }
            else
            {
                // With no positive size requested, the original dimensions are kept, so the image
                // is only re-encoded.
                newWidth = original_width;
                newHeight = original_height;
            }
            return new int[2] { newWidth, newHeight }; //return as [witdth,height]
        }







    }
}
