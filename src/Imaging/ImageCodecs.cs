/*
 * Turns bitmaps, icons and images into byte arrays held in memory. The static constructor runs
 * once, when the class is first used. It scans the codecs that GDI+ reports and keeps up to three
 * of them, chosen by their FormatDescription. EncodeImage picks one of those stored codecs by
 * image type, or falls back to the built-in JPEG format when JpegCodec was not found. The other
 * two methods ignore the stored codecs and use the built-in JPEG or PNG formats.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.IO;
using Startup;
using VisualJS.Web.Forms;

namespace Imaging
{
    static class ImageCodecs
    {
        /// <summary>
        /// True only when the scan filled JpegCodec; EncodeImage uses it to choose between the
        /// stored codecs and the built-in JPEG format.
        /// </summary>
        static internal bool HasJpegCodec;
        static internal ImageCodecInfo JpegCodec;
        static internal ImageCodecInfo OtherCodec;
        static internal ImageCodecInfo PngCodec;


        [MethodImpl(MethodImplOptions.NoInlining)]
        static ImageCodecs()
        {
            Bootstrap.Touch();
            JpegCodec = null;
            OtherCodec = null;
            PngCodec = null;
            var imageEncoders = ImageCodecInfo.GetImageDecoders();
            // Each match overwrites the earlier one, so the last codec passing a test wins. The
            // third test is reached only when the first two fail, and it matches on upper-cased
            // text by containment rather than by equality.
            foreach (var encoder in imageEncoders)
                if (encoder.FormatDescription == z.ResourceStrings.awr(53556))
                    JpegCodec = encoder;
                else if (encoder.FormatDescription == z.ResourceStrings.awr(53568))
                    OtherCodec = encoder;
                else if (encoder.FormatDescription.ToUpper().Contains(z.ResourceStrings.awr(53578)))
                    PngCodec = encoder;
            if (JpegCodec == null)
            {
                HasJpegCodec = false;
            }
            else
                HasJpegCodec = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BitmapToJpegBytes(Bitmap bitmap, out byte[] binaryData)
        {
            var ms = new MemoryStream();
            bitmap.Save(ms, ImageFormat.Jpeg);
            binaryData = ms.ToArray();
            ms.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void IconToPngBytes(Icon icon, out byte[] b)
        {
            var stream = new MemoryStream();
            // The icon is written out and read back with Image.FromStream, which gives an Image
            // that Save can write again as PNG.
            icon.Save(stream);
            Image image = Image.FromStream(stream);
            MemoryStream pngStream = new MemoryStream();
            image.Save(pngStream, ImageFormat.Png);
            b = pngStream.ToArray();
            pngStream.Close();
            // The source stream is closed only after the PNG is written, because an Image made by
            // FromStream keeps reading its stream while it is in use.
            stream.Close();
            image.Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void EncodeImage(Image img, out byte[] binaryData, int quality, PictureBox.ImageType imageType = PictureBox.ImageType.JPG)
        {
            var ms = new MemoryStream();
            if (HasJpegCodec)
            {
                var myEncoderParameters = new EncoderParameters();
                // The one quality parameter, widened to long, is passed to whichever stored codec
                // the image type selects.
                var myEncoderParameter = new EncoderParameter(Encoder.Quality, (long)quality);
                myEncoderParameters.Param = new[] {myEncoderParameter};
                if (imageType == PictureBox.ImageType.JPG)
                    img.Save(ms, JpegCodec, myEncoderParameters);
                else if (imageType == PictureBox.ImageType.PNG)
                    img.Save(ms, PngCodec, myEncoderParameters);
                else img.Save(ms, OtherCodec, myEncoderParameters);
            }
            else
                img.Save(ms, ImageFormat.Jpeg);
            
            binaryData = ms.ToArray();
            ms.Close();
        }

    }
}
