// Stand-in for outside (vendor) code: a small GcBitmap and GcBitmapGraphics with the members the
// parts call. Pixels are BGRA, 0xAARRGGBB as uint, in unmanaged memory; decoding, encoding and
// drawing are handed on to SkiaSharp.
using GrapeCity.Documents.Imaging.Exif;
using SkiaSharp;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// A bitmap of 32-bit BGRA pixels (not premultiplied unless <see cref="Premultiplied"/> says so).
    /// </summary>
    public class GcBitmap : IImage, IDisposable
    {
        private IntPtr data;
        private bool ownsData;
        private int width;
        private int height;
        private float dpiX = 96f;
        private float dpiY = 96f;
        private bool disposed;

        /// <summary>Creates a bitmap without an image.</summary>
        public GcBitmap()
        {
        }

        /// <summary>Creates a bitmap from the bytes of an encoded image (PNG, JPEG, WEBP, GIF, BMP...).</summary>
        public GcBitmap(byte[] imageBytes)
        {
            Load(imageBytes, 0);
        }

        /// <summary>Creates a bitmap from an image file.</summary>
        /// <param name="fileName">The image file.</param>
        /// <param name="frameIndex">The frame to load (for multi-frame images).</param>
        /// <param name="dpi">The resolution to set, or null for 96 DPI.</param>
        /// <param name="premultiplied">True to keep the pixels with premultiplied alpha.</param>
        public GcBitmap(string fileName, int frameIndex, float? dpi, bool premultiplied)
        {
            Load(File.ReadAllBytes(fileName), frameIndex);
            if (dpi.HasValue)
                SetDpi(dpi.Value);
            if (premultiplied)
                ConvertToPremultipliedAlpha();
        }

        /// <summary>Creates a bitmap with a new image of the given size, all pixels zero.</summary>
        public GcBitmap(int pixelWidth, int pixelHeight, bool opaque, float dpiX, float dpiY, bool premultiplied)
        {
            CreateImage(pixelWidth, pixelHeight, opaque, dpiX, dpiY);
            Premultiplied = premultiplied;
        }

        /// <summary>Creates a bitmap over pixel memory owned by the caller (no copy is made).</summary>
        public GcBitmap(IntPtr pixels, int pixelWidth, int pixelHeight, bool opaque, bool premultiplied, float dpiX, float dpiY)
        {
            data = pixels;
            width = pixelWidth;
            height = pixelHeight;
            Opaque = opaque;
            Premultiplied = premultiplied;
            this.dpiX = dpiX;
            this.dpiY = dpiY;
        }

        /// <summary>The pixel memory (4 bytes a pixel, rows without padding).</summary>
        public IntPtr RawData => data;

        public bool HasImage => data != IntPtr.Zero;
        public int PixelWidth => width;
        public int PixelHeight => height;
        public float DpiX => dpiX;

        /// <summary>The width in device independent pixels (1/96 inch) at the bitmap's resolution.</summary>
        public float Width => width * 96f / dpiX;

        /// <summary>The height in device independent pixels (1/96 inch) at the bitmap's resolution.</summary>
        public float Height => height * 96f / dpiY;

        /// <summary>True when the alpha channel is ignored (every pixel opaque).</summary>
        public bool Opaque { get; set; }

        /// <summary>True when the colour channels are premultiplied by alpha.</summary>
        public bool Premultiplied { get; private set; }

        public LicenseState License { get; set; }

        public void SetDpi(float dpi)
        {
            SetDpi(dpi, dpi);
        }

        public void SetDpi(float dpiX, float dpiY)
        {
            if (!(dpiX > 0f) || !(dpiY > 0f))
                throw new ArgumentOutOfRangeException(nameof(dpiX));
            this.dpiX = dpiX;
            this.dpiY = dpiY;
        }

        /// <summary>Creates (or re-creates) the image, all pixels zero.</summary>
        public void CreateImage(int pixelWidth, int pixelHeight, bool opaque, float dpiX = 96f, float dpiY = 96f)
        {
            if (pixelWidth <= 0 || pixelHeight <= 0)
                throw new ArgumentException("The image size must be positive.");
            DiscardImage();
            long size = (long)pixelWidth * pixelHeight * 4;
            data = Marshal.AllocHGlobal(new IntPtr(size));
            ownsData = true;
            unsafe
            {
                new Span<byte>((void*)data, checked((int)size)).Clear();
            }
            width = pixelWidth;
            height = pixelHeight;
            Opaque = opaque;
            Premultiplied = false;
            SetDpi(dpiX, dpiY);
        }

        /// <summary>Releases the image; the bitmap then has no image.</summary>
        public void DiscardImage()
        {
            if (ownsData && data != IntPtr.Zero)
                Marshal.FreeHGlobal(data);
            data = IntPtr.Zero;
            ownsData = false;
            width = 0;
            height = 0;
        }

        /// <summary>Loads an encoded image (decoded by SkiaSharp) into the bitmap.</summary>
        public void Load(byte[] imageBytes, int frameIndex = 0)
        {
            if (imageBytes == null)
                throw new ArgumentNullException(nameof(imageBytes));
            using (var skData = SKData.CreateCopy(imageBytes))
            using (var codec = SKCodec.Create(skData))
            {
                if (codec == null)
                    throw new ArgumentException("The image format is not supported.");
                var ci = codec.Info;
                bool opaque = ci.AlphaType == SKAlphaType.Opaque;
                CreateImage(ci.Width, ci.Height, opaque, 96f, 96f);
                var info = new SKImageInfo(ci.Width, ci.Height, SKColorType.Bgra8888, opaque ? SKAlphaType.Opaque : SKAlphaType.Unpremul);
                var result = codec.GetPixels(info, data, info.RowBytes, new SKCodecOptions(frameIndex));
                if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput)
                {
                    DiscardImage();
                    throw new ArgumentException("The image could not be decoded: " + result + ".");
                }
            }
        }

        private void CheckImage()
        {
            if (data == IntPtr.Zero)
                throw new InvalidOperationException("The bitmap has no image.");
        }

        private unsafe Span<uint> Pixels
        {
            get
            {
                CheckImage();
                return new Span<uint>((void*)data, width * height);
            }
        }

        /// <summary>Gets or sets a pixel as 0xAARRGGBB.</summary>
        public uint this[int x, int y]
        {
            get
            {
                if ((uint)x >= (uint)width || (uint)y >= (uint)height)
                    throw new ArgumentOutOfRangeException(x < 0 || x >= width ? nameof(x) : nameof(y));
                return Pixels[y * width + x];
            }
            set
            {
                if ((uint)x >= (uint)width || (uint)y >= (uint)height)
                    throw new ArgumentOutOfRangeException(x < 0 || x >= width ? nameof(x) : nameof(y));
                Pixels[y * width + x] = value;
            }
        }

        /// <summary>Fills the whole image with a colour (0xAARRGGBB, not premultiplied).</summary>
        public void Clear(uint color)
        {
            if (Premultiplied)
                color = Premultiply(color);
            Pixels.Fill(color);
        }

        public void Clear(Color color)
        {
            Clear((uint)color.ToArgb());
        }

        /// <summary>
        /// Returns the smallest rectangle that holds every pixel differing from the given background colour,
        /// or an empty rectangle when all pixels are that colour.
        /// </summary>
        public Rectangle GetContentRect(uint backColor)
        {
            var px = Pixels;
            int left = width, top = height, right = -1, bottom = -1;
            for (int y = 0; y < height; y++)
            {
                var row = px.Slice(y * width, width);
                for (int x = 0; x < width; x++)
                {
                    if (row[x] != backColor)
                    {
                        if (x < left) left = x;
                        if (x > right) right = x;
                        if (y < top) top = y;
                        bottom = y;
                    }
                }
            }
            if (right < 0)
                return Rectangle.Empty;
            return new Rectangle(left, top, right - left + 1, bottom - top + 1);
        }

        /// <summary>
        /// Copies a block of pixels from <paramref name="src"/> at (srcX, srcY) to this bitmap at (dstX, dstY).
        /// The block is cut to both images and to <paramref name="clipRect"/> when given.
        /// </summary>
        public void BitBlt(GcBitmap src, int dstX, int dstY, Rectangle? clipRect, int width, int height, int srcX, int srcY)
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));
            var d = new Rectangle(dstX, dstY, width, height);
            d.Intersect(new Rectangle(0, 0, this.width, this.height));
            if (clipRect.HasValue)
                d.Intersect(clipRect.Value);
            var s = new Rectangle(srcX + d.X - dstX, srcY + d.Y - dstY, d.Width, d.Height);
            s.Intersect(new Rectangle(0, 0, src.width, src.height));
            d = new Rectangle(dstX + s.X - srcX, dstY + s.Y - srcY, s.Width, s.Height);
            if (d.Width <= 0 || d.Height <= 0)
                return;
            var sp = src.Pixels;
            var dp = Pixels;
            for (int y = 0; y < d.Height; y++)
                sp.Slice((s.Y + y) * src.width + s.X, s.Width).CopyTo(dp.Slice((d.Y + y) * this.width + d.X, d.Width));
        }

        /// <summary>Returns a new bitmap with a copy of the pixels in the given rectangle (cut to the image).</summary>
        /// <param name="rect">The rectangle to keep.</param>
        /// <param name="inPlace">True to cut this bitmap itself and return it.</param>
        public GcBitmap Clip(Rectangle rect, bool inPlace)
        {
            CheckImage();
            rect.Intersect(new Rectangle(0, 0, width, height));
            if (rect.Width <= 0 || rect.Height <= 0)
                throw new ArgumentException("The clip rectangle does not overlap the image.");
            var ret = new GcBitmap(rect.Width, rect.Height, Opaque, dpiX, dpiY, Premultiplied) { License = License };
            ret.BitBlt(this, 0, 0, null, rect.Width, rect.Height, rect.X, rect.Y);
            if (!inPlace)
                return ret;
            DiscardImage();
            data = ret.data;
            ownsData = true;
            width = ret.width;
            height = ret.height;
            ret.ownsData = false;
            ret.data = IntPtr.Zero;
            return this;
        }

        /// <summary>Returns a copy of the bitmap.</summary>
        /// <param name="makeOpaque">True to make every pixel of the copy opaque.</param>
        /// <param name="premultiply">True to give the copy premultiplied alpha.</param>
        public GcBitmap Clone(bool makeOpaque, bool premultiply)
        {
            var ret = new GcBitmap();
            Clone(ret, makeOpaque, premultiply);
            return ret;
        }

        /// <summary>Copies the bitmap into <paramref name="dest"/>, re-creating its image.</summary>
        public void Clone(GcBitmap dest, bool makeOpaque, bool premultiply)
        {
            if (dest == null)
                throw new ArgumentNullException(nameof(dest));
            CheckImage();
            dest.CreateImage(width, height, Opaque, dpiX, dpiY);
            Pixels.CopyTo(dest.Pixels);
            dest.Premultiplied = Premultiplied;
            dest.License = License;
            if (premultiply)
                dest.ConvertToPremultipliedAlpha();
            if (makeOpaque)
            {
                var px = dest.Pixels;
                for (int i = 0; i < px.Length; i++)
                    px[i] |= 0xFF000000u;
                dest.Opaque = true;
            }
        }

        private static uint Premultiply(uint c)
        {
            uint a = c >> 24;
            if (a == 255)
                return c;
            uint r = ((c >> 16) & 0xFF) * a / 255, g = ((c >> 8) & 0xFF) * a / 255, b = (c & 0xFF) * a / 255;
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        /// <summary>Multiplies the colour channels by alpha.</summary>
        public void ConvertToPremultipliedAlpha()
        {
            if (Premultiplied)
                return;
            var px = Pixels;
            if (!Opaque)
                for (int i = 0; i < px.Length; i++)
                    px[i] = Premultiply(px[i]);
            Premultiplied = true;
        }

        /// <summary>Divides the colour channels by alpha (the pixels are read as premultiplied).</summary>
        public void ConvertFromPremultipliedAlpha()
        {
            var px = Pixels;
            if (!Opaque)
            {
                for (int i = 0; i < px.Length; i++)
                {
                    uint c = px[i];
                    uint a = c >> 24;
                    if (a == 255)
                        continue;
                    if (a == 0)
                    {
                        px[i] = 0;
                        continue;
                    }
                    uint r = Math.Min(255u, (((c >> 16) & 0xFF) * 255 + a / 2) / a);
                    uint g = Math.Min(255u, (((c >> 8) & 0xFF) * 255 + a / 2) / a);
                    uint b = Math.Min(255u, ((c & 0xFF) * 255 + a / 2) / a);
                    px[i] = (a << 24) | (r << 16) | (g << 8) | b;
                }
            }
            Premultiplied = false;
        }

        /// <summary>Creates a graphics that draws on this bitmap.</summary>
        public GcBitmapGraphics CreateGraphics()
        {
            CheckImage();
            return new GcBitmapGraphics(this);
        }

        // A premultiplied SKBitmap copy of the pixels.
        internal SKBitmap ToSKBitmap()
        {
            CheckImage();
            var skBmp = new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, Opaque ? SKAlphaType.Opaque : SKAlphaType.Premul));
            using (var pm = new SKPixmap(PixelInfo, data, width * 4))
                pm.ReadPixels(skBmp.Info, skBmp.GetPixels(), skBmp.RowBytes);
            return skBmp;
        }

        // The SkiaSharp description of the pixel memory.
        internal SKImageInfo PixelInfo => new SKImageInfo(width, height, SKColorType.Bgra8888,
            Opaque ? SKAlphaType.Opaque : Premultiplied ? SKAlphaType.Premul : SKAlphaType.Unpremul);

        public void Dispose()
        {
            if (!disposed)
            {
                DiscardImage();
                disposed = true;
                GC.SuppressFinalize(this);
            }
        }

        ~GcBitmap()
        {
            DiscardImage();
        }

        bool IImage.Disposed => disposed;
        int IImage.Width => width;
        int IImage.Height => height;
        float IImage.HorizontalResolution => dpiX;
        float IImage.VerticalResolution => dpiY;
        FlipRotateAction IImage.Rotation => FlipRotateAction.None;
        ExifProfile IImage.ExifProfile => null;

        // The bitmap itself: the caller must not dispose it (disposeResult is false).
        GcBitmap IImage.ToGcBitmap(out bool disposeResult)
        {
            disposeResult = false;
            return this;
        }

        GcBitmap IImage.ToGcBitmap(bool supportAlphaZero, out bool disposeResult)
        {
            disposeResult = false;
            return this;
        }

        void IImage.ToGcBitmap(GcBitmap destBmp)
        {
            Clone(destBmp, false, false);
        }
    }

    /// <summary>
    /// Draws on a <see cref="GcBitmap"/>. Coordinates are in device independent pixels (1/96 inch);
    /// a unit is (SurfaceResolution ?? Resolution) / 96 pixels.
    /// </summary>
    public class GcBitmapGraphics
    {
        private readonly GcBitmap bitmap;

        internal GcBitmapGraphics(GcBitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        /// <summary>The resolution of the target bitmap (DPI).</summary>
        public float Resolution => bitmap.DpiX;

        /// <summary>A resolution that overrides <see cref="Resolution"/> for drawing, or null.</summary>
        public float? SurfaceResolution { get; set; }

        /// <summary>Draws an image into the rectangle (scaled to fit it).</summary>
        public void DrawImage(GcBitmap image, RectangleF destRect)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));
            float scale = (SurfaceResolution ?? Resolution) / 96f;
            using (var target = bitmap.ToSKBitmap())
            using (var src = image.ToSKBitmap())
            {
                using (var canvas = new SKCanvas(target))
                using (var paint = new SKPaint { FilterQuality = SKFilterQuality.High, IsAntialias = true })
                {
                    canvas.DrawBitmap(src, new SKRect(destRect.Left * scale, destRect.Top * scale, destRect.Right * scale, destRect.Bottom * scale), paint);
                }
                target.PeekPixels().ReadPixels(bitmap.PixelInfo, bitmap.RawData, bitmap.PixelWidth * 4);
            }
        }
    }
}
