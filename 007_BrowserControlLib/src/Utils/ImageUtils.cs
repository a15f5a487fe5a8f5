/*
 * Scales images into thumbnails saved in a target folder, and reuses an existing file when one
 * with the same computed name is already there. ResizeImageWithOverlay loads the source, scales it
 * with CreateResizedBitmap and derives the output name from the scaled size. It draws the optional
 * bottom-right overlay and saves only when that file does not exist yet. The CreateResizedBitmap
 * overloads differ only in their defaults of no padding and a white background.
 */
namespace BrowserControlLib.Utils
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;

    public class ImageUtils
    {
        /// <summary>
        /// Same as ResizeImageWithOverlay with no overlay.
        /// </summary>
        public static string ResizeImage(string sourceImg, int maxWidth, int maxHeight, string targetFolder, bool expandToFit)
        {
            return ResizeImageWithOverlay(sourceImg, maxWidth, maxHeight, targetFolder, expandToFit, null);
        }

        public static string ResizeImageWithOverlay(string sourceImg, int maxWidth, int maxHeight, string targetFolder, bool expandToFit, string overlayImgPath)
        {
            if (!File.Exists(sourceImg))
            {
                // A missing source file gives null rather than an exception, so callers must check
                // the result.
                return null;
            }
            Image img = Image.FromFile(sourceImg);
            // Scaling happens before the file lookup because the output name depends on the scaled
            // width and height.
            Bitmap bitmap = CreateResizedBitmap(img, maxWidth, maxHeight, expandToFit, System.Drawing.Color.White);
            // check whether thumbnail generated before or not
            // filename - format {originalFilename}-{width}x{height}.{ext}
            string newFilename = string.Format("{0}-{1}x{2}{3}", Path.GetFileName(sourceImg), bitmap.Width, bitmap.Height, Path.GetExtension(sourceImg));
            // The name keeps the full source file name, so photo.jpg scaled to 200x150 becomes
            // photo.jpg-200x150.jpg inside targetFolder.
            newFilename = Path.Combine(targetFolder, newFilename);
            if (File.Exists(newFilename))
            {
                bitmap.Dispose();
                img.Dispose();
                return newFilename;
            }

            if (overlayImgPath != null && overlayImgPath.Length > 0)
            {
                bitmap = DrawOverlayIconToBitmap(bitmap, overlayImgPath);
            }

            // Saving with the source's RawFormat keeps the thumbnail in the same image format as
            // the original, which is why the source image is disposed only after this call.
            try
            {
                bitmap.Save(newFilename, img.RawFormat);
            }
            finally
            {
                bitmap.Dispose();
                img.Dispose();
            }
            return newFilename;
        }

        // higher quality
        public static Bitmap CreateResizedBitmap(Image img, int maxWidth, int maxHeight, bool expandToFit, System.Drawing.Color bgColor)
        {
            double height = img.Height;
            double width = img.Width;
            // Width drives the scale when the image is at least as wide in proportion as the box,
            // or when only maxWidth is given; otherwise height does. For example, 800x600 into
            // 200x200 gives usingWidth true and scaledLength = 600/800*200 = 150, so the result is
            // 200x150, while a 600x800 source gives 150x200 and 800x600 into 400x100 gives 133x100.
            bool usingWidth = maxWidth > 0 && (maxHeight == 0 || width * maxHeight >= height * maxWidth); // scaling according to it's width
            int newWidth = maxWidth;
            int newHeight = maxHeight;
            double scaledLength;
            if (usingWidth)
            {
                scaledLength = height / width * maxWidth;
                // Math.Round without a mode rounds halves to even, so 112.5 becomes 112.
                newHeight = Convert.ToInt32(Math.Round(scaledLength, 0));
            }
            else
            {
                scaledLength = width / height * maxHeight;
                newWidth = Convert.ToInt32(Math.Round(scaledLength, 0));
            }
            int destX = 0, destY = 0;
            Bitmap bitmap;
            if (expandToFit)
            {
                bitmap = new Bitmap(maxWidth, maxHeight);
                // Integer division centers the scaled image on the full maxWidth by maxHeight
                // canvas: 200x150 on 200x200 gives destX 0 and destY 25, leaving 25-pixel bands of
                // bgColor above and below.
                destX = (maxWidth - newWidth) / 2;
                destY = (maxHeight - newHeight) / 2;
            }
            else
            {
                bitmap = new Bitmap(newWidth, newHeight);
            }
            
            Graphics graphic = Graphics.FromImage(bitmap);
            graphic.SmoothingMode = SmoothingMode.HighQuality;
            graphic.CompositingQuality = CompositingQuality.HighQuality;
            graphic.InterpolationMode = InterpolationMode.High;

            // Clearing first fills the padding and any transparent source pixels with bgColor.
            graphic.Clear(bgColor);

            Rectangle destRect = new Rectangle(destX, destY, newWidth, newHeight);
            graphic.DrawImage(img, destRect, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
            graphic.Dispose();
            return bitmap;
        }

        public static Bitmap CreateResizedBitmap(Image img, int maxWidth, int maxHeight)
        {
         return CreateResizedBitmap(img, maxWidth, maxHeight, false, System.Drawing.Color.White);
        }

        public static Bitmap CreateResizedBitmap(Image img, int maxWidth, int maxHeight, System.Drawing.Color bgColor)
        {
         return CreateResizedBitmap(img, maxWidth, maxHeight, false, bgColor);
        }

        private static Bitmap DrawOverlayIconToBitmap(Bitmap bitmap, string overLayIconPath)
        {
            Graphics graphics = Graphics.FromImage(bitmap);

            Image overlayIcon = Image.FromFile(overLayIconPath);

            // The icon is drawn at its own size with its lower-right corner on the bitmap's
            // lower-right corner; the bitmap is changed in place and the same instance is
            // returned.
            graphics.DrawImage(overlayIcon, new Point(bitmap.Size.Width - overlayIcon.Width, bitmap.Size.Height - overlayIcon.Height));
            overlayIcon.Dispose();
            graphics.Dispose();

            return bitmap;
        }
    }
}
