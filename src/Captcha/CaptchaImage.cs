/*
 * Draws a six-character text challenge onto a bitmap and keeps both the text and the picture for
 * callers to read. Resize stores a size and then calls Generate. Generate picks the characters
 * with a cryptographic generator and does the drawing with two pseudo-random sources: a
 * time-seeded local one for font, colors, warp and dots, and RandomSource for hatch styles. The
 * static constructor fills the shared character set before any instance can draw. Close releases
 * the current bitmap.
 */
namespace Captcha {
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO.Compression;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;

    /// <summary>
    /// Represents a class to generate image captchas.
    /// </summary>
    internal class CaptchaImage {
        /// <summary>
        /// Stays null until the first Resize, because only Generate assigns it.
        /// </summary>
        private string captchaText;
        internal Size ImageSize;
        /// <summary>
        /// Replaced only after a new bitmap is fully drawn, so Image never exposes a half-drawn
        /// picture.
        /// </summary>
        private Bitmap currentImage;
        private readonly string[] fontNames = new string[] { "Verdana", "Arial", "Courier New", "Comic Sans MS", string.Empty };
        private Color[] backgroundColors;
        private Color[] textColors;
        /// <summary>
        /// Shared by all instances and filled once by the static constructor. Generate reads its
        /// entries as characters.
        /// </summary>
        internal static ArrayList characterSet;
        /// <summary>
        /// Used only by GetRandomEnumValue, separately from the time-seeded Random inside Generate.
        /// </summary>
        internal Random RandomSource;

        /// <summary>
        /// Gets generated text within the captcha.
        /// </summary>
        public string Text {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return captchaText;
            }
        }

        /// <summary>
        /// Gets current Bitmap source of the captcha.
        /// </summary>
        public Bitmap Image {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return currentImage;
            }
        }

        /// <summary>
        /// Sets image size of the captcha.
        /// </summary>
        /// <param name="size">Image dimension.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Resize(Size size) {
            // Setting ImageSize directly does not redraw; this method stores the size and
            // regenerates both the text and the image.
            ImageSize = size;
            Generate();
        }


        /// <summary>
        /// Destructor method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        ~CaptchaImage() {
            // Passes false, so the finalizer leaves the bitmap alone; only Close disposes it.
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by the captcha.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close() {
            // Finalization is suppressed first, so the bitmap is released exactly once, by the
            // call below.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Releases the resources used by the captcha.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void Dispose(bool disposing) {
            if (disposing && currentImage != null) {
                currentImage.Dispose();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Generate() {
            // Seeded from the current millisecond, so two calls in the same millisecond of
            // different seconds get the same layout. The text itself comes from the generator
            // below.
            Random random = new Random(DateTime.Now.Millisecond);
            captchaText = "";
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) {
                byte[] buffer = new byte[4];
                for (int i = 0; i < 6; i++) {
                    rng.GetBytes(buffer);
                    // Four random bytes become a uint that is reduced modulo the set size. With 72
                    // entries, a value of 1000 picks index 1000 % 72 = 64, which is a digit.
                    captchaText += characterSet[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)characterSet.Count)];
                }
            }
            string fontname = fontNames[random.Next(0, 4)];

            Bitmap image = new Bitmap(ImageSize.Width, ImageSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            Graphics graphics = Graphics.FromImage(image);
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            Rectangle rect = new Rectangle(Point.Empty, ImageSize);
            HatchBrush brush = new HatchBrush(GetRandomEnumValue<HatchStyle>(), GetInverseColor(backgroundColors[random.Next(0, 7)]), Color.White);
            graphics.FillRectangle(brush, rect);
            float fontSize = 140f;
            Font font = null;
            SizeF sizeF;
            // The size is lowered before the first measure, so 139 is the first size tried. The
            // loop stops at the first size whose measured width fits the image width. Each
            // discarded font is disposed.
            do {
                fontSize -= 1f;
                if (font != null) font.Dispose();
                font = new Font(fontname, fontSize);
                sizeF = graphics.MeasureString(captchaText, font);
            } while (sizeF.Width > rect.Width);
            StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            GraphicsPath graphicsPath = new GraphicsPath();
            // The path is built at 1.3 times the fitted size and centered in the rectangle, so it
            // can extend past the measured width before the warp pulls it in.
            graphicsPath.AddString(captchaText, font.FontFamily, (int)font.Style, font.Size * 1.3f, rect, format);
            // Each corner is pulled inward by up to an eighth of the side. For a 200 by 80 image,
            // x offsets reach 199/8 = 24.875 and y offsets reach 79/8 = 9.875.
            PointF[] dstPoints = new[] { new PointF(random.Next(rect.Width) / 8f, random.Next(rect.Height) / 8f), new PointF(rect.Width - random.Next(rect.Width) / 8f, random.Next(rect.Height) / 8f), new PointF(random.Next(rect.Width) / 8f, rect.Height - random.Next(rect.Height) / 8f), new PointF(rect.Width - random.Next(rect.Width) / 8f, rect.Height - random.Next(rect.Height) / 8f) };
            Matrix matrix = new Matrix();
            matrix.Translate(0f, 0f);
            graphicsPath.Warp(dstPoints, rect, matrix, WarpMode.Perspective, 30f);
            brush.Dispose();
            brush = new HatchBrush(GetRandomEnumValue<HatchStyle>(), textColors[random.Next(0, 3)], Color.Black);
            graphics.FillPath(brush, graphicsPath);
            Color noiseColor = backgroundColors[random.Next(0, 7)];
            brush.Dispose();
            brush = new HatchBrush(GetRandomEnumValue<HatchStyle>(), noiseColor, GetInverseColor(noiseColor));
            int largerSide = Math.Max(rect.Width, rect.Height);
            // The dot count scales with area. For 200 by 80, that is 16000 / 70 = 228 dots.
            int dotCount = (int)((rect.Width * rect.Height) / 70f);
            for (int i = 0; i < dotCount; i++) {
                int x = random.Next(rect.Width);
                int y = random.Next(rect.Height);
                // For a longer side of 200, 200 / 60 = 3, so the dots are 1 to 3 pixels. A side
                // under 60 gives Next(0), which returns 0, so every dot is 1 pixel.
                int dotSize = random.Next(largerSide / 60) + 1;
                graphics.FillEllipse(brush, x, y, dotSize, dotSize);
            }
            font.Dispose();
            brush.Dispose();
            format.Dispose();
            graphicsPath.Dispose();
            matrix.Dispose();
            graphics.Dispose();
            // The old bitmap is released only after the new one is complete. Any failure here is
            // swallowed, so the new image is still stored below.
            if (currentImage != null) {
                try {
                    currentImage.Dispose();
                    GC.ReRegisterForFinalize(currentImage);
                    GC.WaitForFullGCComplete(500);
                } catch {
                }
            }
            this.currentImage = image;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CaptchaImage() {
            // Digits are added twice, giving 72 entries. Each digit has a 2/72 chance per
            // character, while each letter has 1/72.
            characterSet = new ArrayList();
            for (char c = 'a'; c <= 'z'; c++) {
                characterSet.Add(c);
            }
            for (char c = '0'; c <= '9'; c++) {
                characterSet.Add(c);
            }
            for (char c = 'A'; c <= 'Z'; c++) {
                characterSet.Add(c);
            }
            for (char c = '0'; c <= '9'; c++) {
                characterSet.Add(c);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private T GetRandomEnumValue<T>() {
            // Draws from every value GetValues returns, using the instance's RandomSource.
            T[] cs = (T[])Enum.GetValues(typeof(T));
            return cs[this.RandomSource.Next(0, cs.Length)];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Color GetInverseColor(Color color) {
            // Each channel becomes 255 minus the channel, with alpha fixed at 250. For example,
            // Orange (255,165,0) becomes (0,90,255).
            return Color.FromArgb(250, (Color.White.R - color.R), (Color.White.G - color.G), (Color.White.B - color.B));
        }

        ///<summary>
        ///Initializes a new instance of the CaptchaImage class.
        ///</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CaptchaImage() {
            // Generate reads these arrays by index, so they must be set before the first Resize.
            backgroundColors = new Color[] { Color.Orange, Color.Green, Color.Gold, Color.YellowGreen, Color.GreenYellow, Color.DeepPink, Color.CornflowerBlue, Color.FromArgb(255, 0, 200, 0) };
            textColors = new Color[] { Color.Black, Color.Maroon, Color.Red, Color.Crimson };
            RandomSource = new Random();
        }
    }
}
