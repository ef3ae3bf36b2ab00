/*
 * Keeps one SkiaSharp SKBitmap as the pixel store, along with its width, height and opacity, and
 * handles creating, decoding, converting, copying and encoding it. Images come in through
 * CreateImage (a blank bitmap), the Load methods (decoded with SKCodec, optionally clipped), a
 * Drawing Image (re-loaded from its file, stream or bytes) or a GcBitmap (premultiplied first if
 * needed, then copied). They go out as PNG, JPEG or WEBP, as a GcBitmap (un-premultiplied unless
 * opaque), as a GcSkiaImage, or as new GcSkiaBitmap objects from Clone, Resize and Clip; each
 * derived object carries this instance's license state. DiscardImage clears skBmp and its size
 * fields together and disposes any attached Graphics. The FontCache setter reference-counts a
 * shared cache, which Dispose releases.
 */
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Imaging.Exif;
using GrapeCity.Documents.Imaging.Skia;
using GrapeCity.Documents.Imaging.Skia.Localization;
using GrapeCity.Documents.SkiaInterop;
using SkiaSharp;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace GrapeCity.Documents.Imaging.Skia
{
    /// <summary>
    /// Represents a Skia bitmap.
    /// </summary>
    public class GcSkiaBitmap : IImage, IDisposable, IJpegStreamSource
    {
        /// <summary>
        /// Shared counter for all instances, bumped atomically by the parameterless constructor;
        /// the first instance gets ID 1.
        /// </summary>
        private static int nextId;
        /// <summary>
        /// Null whenever there is no image; width, height and opaque describe it and are reset to
        /// 0, 0 and false when it is discarded.
        /// </summary>
        private SKBitmap? skBmp;
        /// <summary>
        /// Set by ApplyLicenseKey or copied from a source GcBitmap, and passed on to every
        /// GcBitmap, GcSkiaImage and GcSkiaBitmap this instance produces.
        /// </summary>
        private LicenseState license;
        /// <summary>
        /// Assigned through the internal Graphics setter; while it is non-null, CreateGraphics
        /// throws, and DiscardImage disposes it.
        /// </summary>
        private GcSkiaGraphics? graphics;
        /// <summary>
        /// Holds one reference on the cache, taken by the FontCache setter and released in
        /// Dispose(true).
        /// </summary>
        private SkiaFontCache? fontCache;
        private readonly int innerId;
        private int width;
        private int height;
        /// <summary>
        /// Set by Dispose(bool) on both the explicit and the finalizer path; CreateImage, both Load
        /// methods and the FontCache setter check it.
        /// </summary>
        private bool isDisposed;
        private bool opaque;

        /// <summary>
        /// NoInlining keeps this method's own frame, so GetCallingAssembly reports the assembly
        /// that called SetLicenseKey rather than a caller further up.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLicenseKey(string key)
        {
            // The key format is checked against the caller's runtime info before the key is added
            // as a global license.
            var runtimeInfo = LicenseValidator.AnalyzeLicenseRuntime(Assembly.GetCallingAssembly(), false);
            LicenseValidator.CheckKeyFormat(runtimeInfo, key, true);

            LicenseManager.AddGlobalLicense(key, runtimeInfo);
        }

        /// <summary>
        /// Same calling-assembly requirement as SetLicenseKey, but the resulting license state is
        /// stored only in this instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyLicenseKey(string key)
        {
            var runtimeInfo = LicenseValidator.AnalyzeLicenseRuntime(Assembly.GetCallingAssembly(), false);
            LicenseValidator.CheckKeyFormat(runtimeInfo, key, true);

            license = LicenseManager.TweakLicense(key, runtimeInfo);
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsLicensed
        {
            get
            {
                // Whether this instance counts as licensed depends only on the license field,
                // however it was set.
                return LicenseManager.IsValid(license);
            }
        }

        internal LicenseState License
        {
            get => license;
            set => license = value;
        }


        /// <summary>
        /// 创建GcSkiaBitmap的新实例。
        /// </summary>
        public GcSkiaBitmap()
        {
            // Every public constructor chains here, so each instance gets a distinct ID even when
            // constructed concurrently.
            innerId = Interlocked.Increment(ref nextId);
        }

        /// <summary>
        /// 创建GcSkiaBitmap的新实例。
        /// </summary>
        /// <param name="pixelWidth">位图宽度。</param>
        /// <param name="pixelHeight">位图高度。</param>
        /// <param name="opaque">如果内部位图不具有自己的Alpha通道，则为true。</param>
        public GcSkiaBitmap(int pixelWidth, int pixelHeight, bool opaque = false)
            : this()
        {
            // CreateImage throws for a non-positive size or more than 536870911 pixels.
            CreateImage(pixelWidth, pixelHeight, opaque);
        }

        /// <summary>
        /// 使用流创建GcSkiaBitmap的新实例。
        /// </summary>
        /// <param name="stream">图像流。</param>
        /// <param name="clipRect">流上要加载的区域，或为null以加载整个流。</param>
        public GcSkiaBitmap(Stream stream, Rectangle? clipRect = null)
            : this()
        {
            Load(stream, clipRect);
        }

        /// <summary>
        /// 使用文件名创建GcSkiaBitmap的新实例。
        /// </summary>
        /// <param name="filePath">图像文件名。</param>
        /// <param name="clipRect">文件上要加载的区域，或为null以加载整个文件。</param>
        public GcSkiaBitmap(string filePath, Rectangle? clipRect = null)
            : this()
        {
            Load(filePath, clipRect);
        }

        /// <summary>
        /// 使用Image创建GcSkiaBitmap的新实例。
        /// </summary>
        /// <param name="image">图像。</param>
        /// <param name="clipRect">从图像中取出的区域，或为null以加载整个图像。</param>
        public GcSkiaBitmap(GrapeCity.Documents.Drawing.Image image, Rectangle? clipRect = null)
            : this()
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }
            if (!image.Initialized)
            {
                throw new ObjectDisposedException(nameof(image));
            }

            // Only JPEG, PNG and GIF encodings are re-decoded through Load; any other encoding
            // throws.
            ImageEncoding encoding = image.Encoding;
            switch (encoding)
            {
                case ImageEncoding.Jpeg:
                case ImageEncoding.Png:
                case ImageEncoding.Gif:
                {
                    // A binding not listed here leaves the new bitmap without an image rather than
                    // throwing.
                    switch (image.Binding)
                    {
                        case ImageBinding.File:
                            Load(image.FilePath, clipRect);
                            break;
                        case ImageBinding.Stream:
                            // The shared stream is rewound to where the image data begins, because
                            // earlier reads may have moved it; the stream's position is left
                            // wherever decoding stops.
                            image.Stream.Seek(image.StreamStartPosition, SeekOrigin.Begin);
                            Load(image.Stream, clipRect);
                            break;
                        case ImageBinding.InMemory:
                            // The in-memory bytes are wrapped in a temporary stream, which is
                            // disposed once Load has decoded them.
                            using (var ms = new MemoryStream(image.InMemoryData))
                            {
                                Load(ms, clipRect);
                            }

                            break;
                    }

                    break;
                }
                default:
                    throw new Exception(string.Format(Strings.NotSupportedImageFormat, encoding));
            }
        }

        /// <summary>
        /// 使用GcBitmap创建GcSkiaBitmap的新实例。GcSkiaBitmap将复制GcBitmap的像素数据。
        /// </summary>
        /// <param name="bmp">作为源的GcBitmap。</param>
        public GcSkiaBitmap(GcBitmap bmp)
            : this()
        {
            if (bmp == null)
            {
                throw new ArgumentNullException(nameof(bmp));
            }

            if (!bmp.HasImage)
            {
                throw new Exception(Documents.Imaging.Localization.Strings.GcBitmap_NoImage);
            }

            // The new bitmap inherits the source GcBitmap's license state.
            license = bmp.License;

            GcBitmap? premultiplied = null;
            // Alpha handling: an opaque source is declared Opaque, a premultiplied one is used as
            // is, and a straight-alpha one is premultiplied first, because the Skia view below
            // always declares non-opaque data as Premul.
            SKAlphaType alphaType = SKAlphaType.Premul;
            if (bmp.Opaque)
            {
                alphaType = SKAlphaType.Opaque;
            }
            else if (!bmp.Premultiplied)
            {
                // bmp is rebound to the converted clone, so the size and RawData read below come
                // from the premultiplied pixels.
                premultiplied = bmp.Clone(false, false);
                premultiplied.ConvertToPremultipliedAlpha();
                bmp = premultiplied;
            }

            CreateImage(bmp.PixelWidth, bmp.PixelHeight, bmp.Opaque);
            // Describes the GcBitmap's raw buffer as 8-bit BGRA with the chosen alpha type, so
            // Skia can read it directly.
            SKImageInfo info = new SKImageInfo(bmp.PixelWidth, bmp.PixelHeight, SKColorType.Bgra8888, alphaType);
            using (SKBitmap skBmp = new SKBitmap(info))
            {
                // The temporary SKBitmap is pointed at bmp.RawData, and CopyTo converts into
                // this.skBmp, which uses the platform color type that CreateImage just allocated.
                skBmp.InstallPixels(info, bmp.RawData);
                skBmp.CopyTo(this.skBmp, SKImageInfo.PlatformColorType);
            }

            // The premultiplied clone is needed only for the copy above; it is null when no
            // conversion happened.
            premultiplied?.Dispose();
        }

        /// <summary>
        /// Takes ownership of an existing SKBitmap, reading size and opacity from its Info; Clone
        /// and Resize use this.
        /// </summary>
        private GcSkiaBitmap(SKBitmap skBmp)
            : this()
        {
            var info = skBmp.Info;
            this.skBmp = skBmp;
            width = info.Width;
            height = info.Height;
            opaque = info.AlphaType == SKAlphaType.Opaque;
        }

        /// <summary>
        /// 使用SkiaSharp.SKBitmap创建GcSkiaBitmap的新实例。
        /// </summary>
        /// <param name="skBmp">要用于初始化GcSkiaBitmap的SkiaSharp.SKBitmap</param>
        /// <param name="pixelWidth">位图宽度。应匹配skBmp中像素区域对应的宽度。</param>
        /// <param name="pixelHeight">位图高度。应匹配skBmp中像素区域对应的高度。</param>
        /// <param name="opaque">如果skBmp的AlphaType为Opaque，则为true。否则为false。</param>
        internal GcSkiaBitmap(SKBitmap skBmp, int pixelWidth, int pixelHeight, bool opaque)
            : this()
        {
            // Stores the given size and opacity as they are, without checking them against
            // skBmp.Info; Clip passes the size it extracted.
            this.skBmp = skBmp;
            width = pixelWidth;
            height = pixelHeight;
            this.opaque = opaque;
        }

        #region IDisposable

        /// <summary>
        /// 释放GcSkiaBitmap。
        /// </summary>
        public void Dispose()
        {
            // Repeated calls do nothing once the instance is disposed.
            if (!isDisposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// 析构器。
        /// </summary>
        ~GcSkiaBitmap()
        {
            // The finalizer passes false, so only isDisposed is set; skBmp, graphics and the font
            // cache are not touched on this path.
            Dispose(false);
        }

        /// <summary>
        /// 释放GcSkiaBitmap。
        /// </summary>
        /// <param name="disposing">在析构期间为false，否则为true。</param>
        protected virtual void Dispose(bool disposing)
        {
            // Managed resources are released only on an explicit Dispose: the image and graphics
            // via DiscardImage, then the font cache reference.
            if (disposing)
            {
                DiscardImage();

                fontCache?.ReleaseReference();
                fontCache = null;
            }

            isDisposed = true;
        }

        /// <summary>
        /// 获取GcSkiaBitmap是否已释放。
        /// </summary>
        public bool IsDisposed => isDisposed;

        /// <summary>
        /// As an IImage, this bitmap always reports 96 DPI, no rotation and no EXIF profile.
        /// </summary>
        bool IImage.Disposed => isDisposed;
        int IImage.Width => width;
        int IImage.Height => height;
        float IImage.HorizontalResolution => 96;
        float IImage.VerticalResolution => 96;
        FlipRotateAction IImage.Rotation => FlipRotateAction.None;
        ExifProfile? IImage.ExifProfile => null;
        GcBitmap IImage.ToGcBitmap(out bool disposeResult)
        {
            // The returned GcBitmap is a newly created conversion, so the caller is told to
            // dispose it.
            disposeResult = true;
            return ToGcBitmap();
        }

        GcBitmap IImage.ToGcBitmap(bool supportAlphaZero, out bool disposeResult)
        {
            disposeResult = true;
            return ToGcBitmap();
        }

        void IImage.ToGcBitmap(GcBitmap destBmp)
        {
            ToGcBitmap(destBmp);
        }

        /// <summary>
        /// Encodes the current image as JPEG at the given quality, which the JpegOptions setter
        /// clamps to 0–100, and rewinds the new stream to 0 so the caller reads from the start; the
        /// caller owns the stream.
        /// </summary>
        MemoryStream IJpegStreamSource.fy(int quality)
        {
            MemoryStream ms = new MemoryStream();
            SaveAsJpeg(ms, new JpegOptions { Quality = quality });
            ms.Position = 0;
            return ms;
        }

        #endregion

        /// <summary>
        /// 获取内部的SkiaSharp.SKBitmap。
        /// </summary>
        /// <returns>持有像素数据的SKBitmap。如果没有图像，则为null。</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SKBitmap? SKBitmap => skBmp;

        /// <summary>
        /// 返回此GcSkiaBitmap的唯一内部ID。如果将同一个实例用于图形和填充模式，则此ID可用于判断重复的图像。
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int InnerID => innerId;

        /// <summary>
        /// 获取此GcSkiaBitmap是否有SkiaSharp.SKBitmap。
        /// </summary>
        public bool HasImage => skBmp != null;

        /// <summary>
        /// [预留]
        /// </summary>
        public GcSkiaGraphics? Graphics
        {
            // The setter is internal, so only code inside this assembly can attach or detach a
            // graphics object.
            get => graphics;
            internal set => graphics = value;
        }

        /// <summary>
        /// 位图宽度。
        /// </summary>
        public int PixelWidth => width;

        /// <summary>
        /// 位图高度。
        /// </summary>
        public int PixelHeight => height;

        /// <summary>
        /// 如果内部图像不具有自身的Alpha通道数据，则返回true。
        /// </summary>
        public bool Opaque => opaque;

        /// <summary>
        /// [预留]
        /// </summary>
        public SkiaFontCache? FontCache
        {
            get => fontCache;
            set
            {
                // After dispose the cache can no longer be changed, so no reference is taken that
                // Dispose would never release.
                if (isDisposed)
                {
                    throw new ObjectDisposedException(this.GetType().ToString());
                }

                // The old cache is released and the new one gets a reference only when the
                // instance changes, so assigning the same cache twice leaves its count unchanged;
                // assigning null only releases.
                var cache = fontCache;
                if (!ReferenceEquals(cache, value))
                {
                    cache?.ReleaseReference();
                    fontCache = value;
                    value?.AddRef();
                }
            }
        }

        /// <summary>
        /// 创建特定大小的新内部SkiaSharp.SKBitmap。内部图像被切换掉的同时，所有对该图像的引用仍保持不变。
        /// </summary>
        /// <param name="pixelWidth">宽度。</param>
        /// <param name="pixelHeight">高度。</param>
        /// <param name="opaque">如果内部图像不具有自己的Alpha通道，则为true。</param>
        public void CreateImage(int pixelWidth, int pixelHeight, bool opaque = false)
        {
            // Disposed instances cannot get a new image.
            if (isDisposed)
            {
                throw new ObjectDisposedException(this.GetType().ToString());
            }

            if (pixelWidth <= 0 || pixelHeight <= 0)
            {
                throw new Exception(Strings.ZeroImageSize);
            }

            // Multiplying in long avoids int overflow: 50000 × 50000 = 2,500,000,000 would wrap as
            // int but here is correctly found to be over the 536870911 limit and rejected.
            long pixelCount = (long)pixelWidth * pixelHeight;
            if (pixelCount > 536870911L)
            {
                throw new Exception(string.Format(Strings.TooManyPixels, pixelCount, 536870911, nameof(GcSkiaBitmap)));
            }

            // The old bitmap and any Graphics drawing into it are disposed before the new
            // allocation, so references to this GcSkiaBitmap now see the new image.
            DiscardImage();

            // Opaque bitmaps get the Opaque alpha type and all others Premul, using the platform's
            // native color type.
            SKImageInfo info = new SKImageInfo(pixelWidth, pixelHeight, SKImageInfo.PlatformColorType, opaque ? SKAlphaType.Opaque : SKAlphaType.Premul);
            skBmp = new SKBitmap(info, info.RowBytes);

            width = pixelWidth;
            height = pixelHeight;
            this.opaque = opaque;
        }

        /// <summary>
        /// 删除内部图像。之后创建Graphics时将抛出异常。
        /// </summary>
        public void DiscardImage()
        {
            // With no image this does nothing, and in that case an attached graphics object is not
            // disposed.
            var bmp = skBmp;
            if (bmp != null)
            {
                // The graphics object is disposed before the bitmap it draws into.
                graphics?.Dispose();
                bmp.Dispose();
                skBmp = null;
                width = 0;
                height = 0;
                opaque = false;
            }
        }

        /// <summary>
        /// 创建Graphics对象。
        /// </summary>
        /// <param name="backColor">如果非null，则用指定的颜色填充背景。</param>
        /// <returns>创建的Graphics对象。</returns>
        public GcSkiaGraphics CreateGraphics(Color? backColor = null)
        {
            // A graphics object needs an image, and only one may be attached at a time.
            if (skBmp == null)
            {
                throw new Exception(Strings.ImageRequired);
            }

            if (graphics != null)
            {
                throw new Exception(Strings.TooManyGraphics);
            }

            var g = new GcSkiaGraphics(this);
            // Without a color, the bitmap's existing pixels are kept as the starting content.
            if (backColor != null)
            {
                g.Clear(backColor.Value);
            }

            return g;
        }

        /// <summary>
        /// 从流分配内部位图。
        /// </summary>
        /// <param name="stream">图像数据流。</param>
        /// <param name="clipRect">流上要加载的区域，或为null以加载整个流。</param>
        public void Load(Stream stream, Rectangle? clipRect = null)
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(this.GetType().ToString());
            }

            // An unreadable stream is rejected before the current image is discarded.
            if (!stream.CanRead)
            {
                throw new Exception(Strings.CannotReadImageFromStream);
            }

            // The current image is discarded before decoding, so a failed load leaves the instance
            // with no image.
            DiscardImage();

            SKCodec? codec = null;
            try
            {
                // Any codec result other than Success throws; a null codec with Success leaves the
                // instance empty without an error.
                codec = SKCodec.Create(stream, out var res);
                if (res != SKCodecResult.Success)
                {
                    throw new Exception(string.Format(Strings.ImageLoadingFailed, res));
                }

                if (codec != null)
                {
                    Load(codec, clipRect);
                }
            }
            finally
            {
                // Only the codec is disposed here; the stream stays open and remains the caller's.
                codec?.Dispose();
            }
        }

        /// <summary>
        /// 从文件分配内部位图。
        /// </summary>
        /// <param name="filePath">图像文件名。</param>
        /// <param name="clipRect">文件上要加载的区域，或为null以加载整个文件。</param>
        public void Load(string filePath, Rectangle? clipRect = null)
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(this.GetType().ToString());
            }

            // As with the stream overload, the existing image is gone even if the file then fails
            // to decode.
            DiscardImage();

            SKCodec? codec = null;
            try
            {
                codec = SKCodec.Create(filePath, out var res);
                if (res != SKCodecResult.Success)
                {
                    throw new Exception(string.Format(Strings.ImageLoadingFailed, res));
                }

                if (codec != null)
                {
                    Load(codec, clipRect);
                }
            }
            finally
            {
                codec?.Dispose();
            }
        }

        /// <summary>
        /// Decodes either the whole image or a clipped part of it into a new SKBitmap, then sets
        /// skBmp and the size fields only after decoding succeeds.
        /// </summary>
        private void Load(SKCodec codec, Rectangle? clipRect)
        {
            var info = codec.Info;

            // Unpremultiplied sources are decoded as premultiplied so that every loaded bitmap
            // uses the same alpha form as CreateImage.
            if (info.AlphaType == SKAlphaType.Unpremul)
            {
                info.AlphaType = SKAlphaType.Premul;
            }

            // Clearing the color space asks the codec for pixels without a target color space.
            info.ColorSpace = null;

            SKBitmap bmp;
            int width, height;
            SKCodecResult codecResult;

            if (clipRect == null)
            {
                // FromDecoder

                width = info.Width;
                height = info.Height;
                if (0 >= width || 0 >= height)
                {
                    throw new Exception(Strings.ZeroImageSize);
                }

                bmp = new SKBitmap(info);
                codecResult = codec.GetPixels(info, bmp.GetPixels(), info.RowBytes, default(SKCodecOptions));
            }
            else
            {
                // The clip is clamped to the image: for a 100×80 image and a clip of (-10, 70, 50,
                // 20), x becomes 0 with width 40, and 70 + 20 > 80 cuts the height to 10, giving a
                // 40×10 region at (0, 70).
                Rectangle r = clipRect.Value;
                int x = r.X, y = r.Y;
                width = r.Width;
                height = r.Height;
                if (x < 0)
                {
                    width += x;
                    x = 0;
                }
                if (y < 0)
                {
                    height += y;
                    y = 0;
                }
                if (x + width > info.Width)
                {
                    width = info.Width - x;
                }
                if (y + height > info.Height)
                {
                    height = info.Height - y;
                }

                if (0 >= width || 0 >= height)
                {
                    throw new Exception(Strings.ZeroImageSize);
                }

                SKCodecOptions options = new SKCodecOptions();
                // The subset is in source coordinates, while the destination bitmap is only the
                // clipped size.
                options.Subset = new SKRectI(x, y, x + width, y + height);
                bmp = new SKBitmap(width, height, info.ColorType, info.AlphaType);

                codecResult = codec.GetPixels(bmp.Info, bmp.GetPixels(), bmp.RowBytes, options);
                // some decoders don't support subset so we do it ourselves.
                if (codecResult == SKCodecResult.Unimplemented)
                {
                    // The fallback decodes the whole image into a temporary bitmap and extracts
                    // the region from it; IncompleteInput is accepted here too, and a failed
                    // extraction is reported as Unimplemented.
                    using (var copy = new SKBitmap(info))
                    {
                        codecResult = codec.GetPixels(info, copy.GetPixels(), info.RowBytes, default(SKCodecOptions));
                        if ((codecResult == SKCodecResult.Success || codecResult == SKCodecResult.IncompleteInput)
                            && copy.ExtractSubset(bmp, options.Subset!.Value))
                        {
                            codecResult = SKCodecResult.Success;
                        }
                        else
                        {
                            codecResult = SKCodecResult.Unimplemented;
                        }
                    }
                }
            }

            // IncompleteInput is treated as usable, so a truncated file still yields whatever the
            // codec managed to decode.
            if (codecResult != SKCodecResult.Success && codecResult != SKCodecResult.IncompleteInput)
            {
                bmp.Dispose();
                throw new Exception(string.Format(Strings.ImageLoadingFailed, codecResult));
            }

            this.skBmp = bmp;

            this.width = width;
            this.height = height;
            // Opacity comes from the codec's alpha type, so a Premul or Unpremul source is
            // recorded as not opaque.
            this.opaque = info.AlphaType == SKAlphaType.Opaque;
        }

        /// <summary>
        /// 将内部SkiaSharp.SKBitmap以PNG格式保存到流。
        /// </summary>
        /// <param name="stream">用于写入PNG编码的图像。</param>
        /// <param name="options">PNG选项，或为null以应用默认选项。</param>
        public void SaveAsPng(Stream stream, PngOptions? options = null)
        {
            if (skBmp == null)
            {
                throw new Exception(Strings.ImageRequired);
            }

            // PeekPixels gives a pixmap over the bitmap's pixels for the encoder; the encoded data
            // is written at the stream's current position, and the stream is neither rewound nor
            // closed.
            using (var pixmap = skBmp.PeekPixels())
            using (var data = pixmap.Encode((options ?? PngOptions.Default).ToEncoderOptions()))
            {
                data.SaveTo(stream);
            }
        }

        /// <summary>
        /// 将内部SkiaSharp.SKBitmap以PNG格式保存到文件。
        /// </summary>
        /// <param name="filePath">文件名。</param>
        /// <param name="options">PNG选项，或为null以应用默认选项。</param>
        public void SaveAsPng(string filePath, PngOptions? options = null)
        {
            if (skBmp == null)
            {
                throw new Exception(Strings.ImageRequired);
            }

            using (var pixmap = skBmp.PeekPixels())
            using (var data = pixmap.Encode((options ?? PngOptions.Default).ToEncoderOptions()))
            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                data.SaveTo(fs);
            }
        }

        /// <summary>
        /// 将内部SkiaSharp.SKBitmap以JPEG格式保存到流。
        /// </summary>
        /// <param name="stream">用于写入JPEG编码的图像。</param>
        /// <param name="options">Jpeg选项，或为null以应用默认选项。</param>
        public void SaveAsJpeg(Stream stream, JpegOptions? options = null)
        {
            if (skBmp == null)
            {
                throw new Exception(Strings.ImageRequired);
            }

            // Without options, JPEG uses the shared default of quality 95.
            using (var pixmap = skBmp.PeekPixels())
            using (var data = pixmap.Encode((options ?? JpegOptions.Default).ToEncoderOptions()))
            {
                data.SaveTo(stream);
            }
        }

        /// <summary>
        /// 将内部SkiaSharp.SKBitmap以JPEG格式保存到文件。
        /// </summary>
        /// <param name="filePath">文件名。</param>
        /// <param name="options">Jpeg选项，或为null以应用默认选项。</param>
        public void SaveAsJpeg(string filePath, JpegOptions? options = null)
        {
            if (skBmp == null)
            {
                throw new Exception(Strings.ImageRequired);
            }

            using (var pixmap = skBmp.PeekPixels())
            using (var data = pixmap.Encode((options ?? JpegOptions.Default).ToEncoderOptions()))
            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                data.SaveTo(fs);
            }
        }

        /// <summary>
        /// 将GcSkiaBitmap保存为WEBP文件。
        /// </summary>
        /// <param name="stream">用于写入WEBP格式图像的流。</param>
        /// <param name="options">WEBP选项，或为null以应用默认选项。</param>
        public void SaveAsWebp(Stream stream, WebpOptions? options = null)
        {
            if (skBmp == null)
            {
                throw new Exception(Strings.ImageRequired);
            }

            // Without options, WEBP uses the shared default: lossy at quality 75.
            using (var pixmap = skBmp.PeekPixels())
            using (var data = pixmap.Encode((options ?? WebpOptions.Default).ToEncoderOptions()))
            {
                data.SaveTo(stream);
            }
        }

        /// <summary>
        /// 将GcSkiaBitmap保存为WEBP文件。
        /// </summary>
        /// <param name="filePath">文件名。</param>
        /// <param name="options">WEBP选项，或为null以应用默认选项。</param>
        public void SaveAsWebp(string filePath, WebpOptions? options = null)
        {
            if (skBmp == null)
            {
                throw new Exception(Strings.ImageRequired);
            }

            using (var pixmap = skBmp.PeekPixels())
            using (var data = pixmap.Encode((options ?? WebpOptions.Default).ToEncoderOptions()))
            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                data.SaveTo(fs);
            }
        }

        // GcBitmap使用非预乘的alpha。


        /// <summary>
        /// 从内部SkiaSharp.SKBitmap创建新的GcBitmap。
        /// </summary>
        /// <param name="clipRect">SkiaSharp.SKBitmap上要导入的区域，或为null以导入整个图像。</param>
        /// <returns>包含图像数据副本的GcBitmap。</returns>
        public GcBitmap ToGcBitmap(Rectangle? clipRect = null)
        {
            // A local copy of the field is checked and used for the rest of the call.
            var skBmp = this.skBmp;
            if (skBmp == null)
            {
                throw new Exception(Strings.ImageRequired);
            }

            if (clipRect == null)
            {
                return ConvertToGcBitmap(skBmp, license);
            }

            // Unlike Load, this clamp uses Right and Bottom: for a 100×80 image and a clip of (20,
            // 10, 200, 50), w = min(100, 220) − 20 = 80 and h = min(80, 60) − 10 = 50; a negative
            // X keeps x at 0 and w = min(width, Right), dropping the part left of zero.
            Rectangle r = clipRect.Value;
            int x = 0, y = 0;
            int w = Math.Min(width, r.Right);
            int h = Math.Min(height, r.Bottom);
            if (r.X >= 0)
            {
                w -= r.X;
                x = r.X;
            }
            if (r.Y >= 0)
            {
                h -= r.Y;
                y = r.Y;
            }

            if (w <= 0 || h <= 0)
            {
                throw new Exception(Strings.ZeroImageSize);
            }

            GcBitmap ret;
            // The source Info keeps its color and alpha type and takes only the clipped size for
            // the destination.
            var info = skBmp.Info;
            info.Width = w;
            info.Height = h;

            using (var dest = new SKBitmap(info, info.RowBytes))
            {
                // ExtractSubset gives dest a view of the region, which is then converted while
                // dest is still alive.
                skBmp.ExtractSubset(dest, new SKRectI(x, y, x + w, y + h));
                ret = ConvertToGcBitmap(dest, license);
            }

            return ret;
        }

        /// <summary>
        /// Produces a new GcBitmap from any SKBitmap, using the caller's license state for the
        /// result.
        /// </summary>
        internal static GcBitmap ConvertToGcBitmap(SKBitmap skBmp, LicenseState license)
        {
            var info = skBmp.Info;

            // Ensure that the bitmap has a BGRA 8888 format with 32-bit precision
            SKBitmap? converted = null;
            // A Skia bitmap whose row stride differs from the minimum for its width (for example,
            // an extracted subset) or whose format is not BGRA is first copied into a tightly
            // packed BGRA bitmap, so the pixel pointer can be read as a plain array.
            if (skBmp.RowBytes != info.RowBytes || info.ColorType != SKColorType.Bgra8888)
            {
                converted = new SKBitmap(info.Width, info.Height, SKColorType.Bgra8888, info.AlphaType, null);
                skBmp.CopyTo(converted, SKColorType.Bgra8888);
                skBmp = converted;
            }

            GcBitmap ret;
            bool opaque = info.AlphaType == SKAlphaType.Opaque;
            // The wrapper only views the Skia pixels for the Clone call and is disposed straight
            // after it; ret is the clone.
            using (GcBitmap wrap = new GcBitmap(skBmp.GetPixels(), info.Width, info.Height, opaque, true, 96f, 96f))
            {
                ret = wrap.Clone(false, false);
            }

            ret.License = license;
            if (!opaque)
            {
                // Skia pixels here are premultiplied unless opaque, so the alpha is undone for the
                // GcBitmap result.
                ret.ConvertFromPremultipliedAlpha();
            }

            // The converted copy, if one was made, is disposed only after its pixels have been
            // cloned.
            converted?.Dispose();
            return ret;
        }

        /// <summary>
        /// 将内部SkiaSharp.SKBitmap复制到GcBitmap中。
        /// </summary>
        /// <param name="gcBitmap">要将数据复制到的GcBitmap。</param>
        /// <param name="clipRect">源图像上要复制的区域，或为null以复制整个图像。</param>
        public void ToGcBitmap(GcBitmap gcBitmap, Rectangle? clipRect = null)
        {
            if (gcBitmap == null)
            {
                throw new ArgumentNullException(nameof(gcBitmap));
            }

            var skBmp = this.skBmp;
            if (skBmp == null)
            {
                throw new Exception(Strings.ImageRequired);
            }

            if (clipRect == null)
            {
                CopyToGcBitmap(skBmp, gcBitmap);
                return;
            }

            // Same clamping as the returning ToGcBitmap overload, using Right and Bottom.
            Rectangle r = clipRect.Value;
            int x = 0, y = 0;
            int w = Math.Min(width, r.Right);
            int h = Math.Min(height, r.Bottom);
            if (r.X >= 0)
            {
                w -= r.X;
                x = r.X;
            }
            if (r.Y >= 0)
            {
                h -= r.Y;
                y = r.Y;
            }

            if (w <= 0 || h <= 0)
            {
                throw new Exception(Strings.ZeroImageSize);
            }

            var info = skBmp.Info;
            info.Width = w;
            info.Height = h;

            using (var dest = new SKBitmap(info, info.RowBytes))
            {
                skBmp.ExtractSubset(dest, new SKRectI(x, y, x + w, y + h));
                CopyToGcBitmap(dest, gcBitmap);
            }
        }

        /// <summary>
        /// Same steps as ConvertToGcBitmap, but the pixels are cloned into the caller's destBmp and
        /// no license state is set on it.
        /// </summary>
        internal static void CopyToGcBitmap(SKBitmap skBmp, GcBitmap destBmp)
        {
            var info = skBmp.Info;

            // Ensure that the bitmap has a BGRA 8888 format with 32-bit precision
            SKBitmap? converted = null;
            if (skBmp.RowBytes != info.RowBytes || info.ColorType != SKColorType.Bgra8888)
            {
                converted = new SKBitmap(info.Width, info.Height, SKColorType.Bgra8888, info.AlphaType, null);
                skBmp.CopyTo(converted, SKColorType.Bgra8888);
                skBmp = converted;
            }

            bool opaque = info.AlphaType == SKAlphaType.Opaque;
            using (GcBitmap wrap = new GcBitmap(skBmp.GetPixels(), info.Width, info.Height, opaque, true, 96f, 96f))
            {
                wrap.Clone(destBmp, false, false);
            }

            if (!opaque)
            {
                // The un-premultiply runs on destBmp after the copy, so it applies to the copied
                // pixels.
                destBmp.ConvertFromPremultipliedAlpha();
            }

            converted?.Dispose();
        }

        /// <summary>
        /// 将内部SkiaSharp.SKBitmap复制到SkiaSharp.SKImage中。
        /// </summary>
        /// <param name="clipRect">源图像上要复制的区域，或为null以复制整个图像。</param>
        /// <returns>包含图像数据的GcSkiaImage。</returns>
        public GcSkiaImage ToSkiaImage(Rectangle? clipRect = null)
        {
            var skBmp = this.skBmp;
            if (skBmp == null)
            {
                throw new Exception(Strings.ImageRequired);
            }

            if (clipRect == null)
            {
                // The whole-bitmap image receives this instance's license state.
                return new GcSkiaImage(SKImage.FromBitmap(skBmp)) { License = license, };
            }

            // Same clamping as ToGcBitmap, using Right and Bottom.
            Rectangle r = clipRect.Value;
            int x = 0, y = 0;
            int w = Math.Min(width, r.Right);
            int h = Math.Min(height, r.Bottom);
            if (r.X >= 0)
            {
                w -= r.X;
                x = r.X;
            }
            if (r.Y >= 0)
            {
                h -= r.Y;
                y = r.Y;
            }

            if (w <= 0 || h <= 0)
            {
                throw new Exception(Strings.ZeroImageSize);
            }

            var info = skBmp.Info;
            info.Width = w;
            info.Height = h;

            SKBitmap dest = new SKBitmap(info, info.RowBytes);
            skBmp.ExtractSubset(dest, new SKRectI(x, y, x + w, y + h));
            GcSkiaImage ret = new GcSkiaImage(SKImage.FromBitmap(dest))
            {
                License = license,
            };
            // The temporary subset bitmap is disposed once the SKImage has been created from it.
            dest.Dispose();
            return ret;
        }

        /// <summary>
        /// 复制整个内部SkiaSharp.SKBitmap。
        /// </summary>
        /// <returns>SkiaSharp.SKBitmap的副本。</returns>
        public GcSkiaBitmap Clone()
        {
            var skBmp = this.skBmp;
            if (skBmp == null)
            {
                throw new Exception(Strings.ImageRequired);
            }

            // Copy keeps the source color type; the private constructor reads size and opacity
            // back from the copy.
            return new GcSkiaBitmap(skBmp.Copy(skBmp.Info.ColorType)) { License = this.license, };
        }

        /// <summary>
        /// 将内部SkiaSharp.SKBitmap调整为特定大小并复制。
        /// </summary>
        /// <param name="targetWidth">目标图片宽度。</param>
        /// <param name="targetHeight">目标图片高度。</param>
        /// <param name="resizeQuality">调整大小的质量，取决于Skia实现的质量。</param>
        /// <returns>SkiaSharp.SKBitmap的副本。</returns>
        public GcSkiaBitmap Resize(int targetWidth, int targetHeight, ResizeQuality resizeQuality = ResizeQuality.Medium)
        {
            var skBmp = this.skBmp;
            if (skBmp == null)
            {
                throw new Exception(Strings.ImageRequired);
            }

            // Non-positive target sizes are rejected before Skia is asked to resize.
            if (targetWidth <= 0 || targetHeight <= 0)
            {
                throw new Exception(Strings.ZeroImageSize);
            }

            // Only the size changes in the target Info, so the resized bitmap keeps the source's
            // color and alpha type.
            var info = skBmp.Info;
            info.Width = targetWidth;
            info.Height = targetHeight;
            return new GcSkiaBitmap(skBmp.Resize(info, resizeQuality)) { License = this.license, };
        }

        /// <summary>
        /// 复制与指定矩形的交集部分。
        /// </summary>
        /// <param name="rect">矩形区域。</param>
        /// <returns>新的GcSkiaBitmap。</returns>
        public GcSkiaBitmap Clip(Rectangle rect)
        {
            var skBmp = this.skBmp;
            if (skBmp == null)
            {
                throw new Exception(Strings.ImageRequired);
            }

            // Clamped like Load's clip: for a 100×80 image and rect (90, -5, 30, 20), w becomes 10
            // and h becomes 15 at (90, 0).
            int x = rect.X, y = rect.Y;
            int w = rect.Width, h = rect.Height;

            if (x < 0)
            {
                w += x;
                x = 0;
            }

            if (y < 0)
            {
                h += y;
                y = 0;
            }

            if (x + w > width)
            {
                w = width - x;
            }
            if (y + h > height)
            {
                h = height - y;
            }

            if (w <= 0 || h <= 0)
            {
                throw new Exception(Strings.ZeroImageSize);
            }

            var srcInfo = skBmp.Info;
            srcInfo.Width = w;
            srcInfo.Height = h;
            SKBitmap dstBmp;
            using (var subset = new SKBitmap(srcInfo, srcInfo.RowBytes))
            {
                skBmp.ExtractSubset(subset, new SKRectI(x, y, x + w, y + h));
                // Copy gives dstBmp its own pixels, so disposing subset, which only views skBmp's
                // pixels, leaves the result valid.
                dstBmp = subset.Copy();
            }
            // The clipped copy keeps this instance's opacity flag and license state.
            return new GcSkiaBitmap(dstBmp, w, h, opaque) { License = this.license, };
        }

        /// <summary>
        /// 清除底层位图。
        /// </summary>
        /// <param name="color">要使用的颜色，可能有透明度。</param>
        /// <param name="clipRect">要清除的区域，或为null以清除整个图像。</param>
        public void Clear(Color color, Rectangle? clipRect = null)
        {
            var skBmp = this.skBmp;
            if (skBmp == null)
            {
                throw new Exception(Strings.ImageRequired);
            }

            if (clipRect == null)
            {
                // Without a clip rectangle the whole bitmap is filled with the converted color,
                // including any transparency.
                skBmp.Erase(SkiaConverters.ToSkiaColor(color));
                return;
            }

            Rectangle r = clipRect.Value;
            // The rectangle's Right and Bottom become the exclusive edges of the Skia rect, which
            // is passed to Erase without clamping.
            skBmp.Erase(SkiaConverters.ToSkiaColor(color), new SKRectI(r.X, r.Y, r.Right, r.Bottom));
        }
    }
}
