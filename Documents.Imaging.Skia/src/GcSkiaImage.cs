/*
 * Wraps a SkiaSharp SKImage so that IImage consumers can read its size and turn it into a
 * GcBitmap. The image comes from one of two places: an SKImage the wrapper takes ownership of, or
 * a copy of a GcBitmap's BGRA pixels, which also carries the bitmap's licence state. Dispose
 * releases the SKImage and clears the field. After that, Disposed reports true, and the size and
 * conversion members throw ObjectDisposedException through the Image property. Each conversion
 * goes through a temporary SKBitmap, which is disposed once its pixels are copied.
 */
using GrapeCity.Documents.Imaging.Exif;
using SkiaSharp;
using System;
using System.ComponentModel;

namespace GrapeCity.Documents.Imaging.Skia
{
    /// <summary>
    /// Represents an image over a SkiaSharp.SKImage.
    /// </summary>
    public class GcSkiaImage : IImage, IDisposable
    {
        private SKImage? skImage;
        private LicenseState license;

        /// <summary>
        /// Creates a GcSkiaImage over an SKImage; the GcSkiaImage takes ownership of the SKImage.
        /// </summary>
        /// <param name="skImage">The SKImage.</param>
        public GcSkiaImage(SKImage skImage)
        {
            this.skImage = skImage ?? throw new ArgumentNullException(nameof(skImage));
        }

        /// <summary>
        /// Creates a GcSkiaImage with a copy of the pixels of a GcBitmap.
        /// </summary>
        /// <param name="bmp">The source GcBitmap.</param>
        public GcSkiaImage(GcBitmap bmp)
        {
            if (bmp == null)
            {
                throw new ArgumentNullException(nameof(bmp));
            }

            if (!bmp.HasImage)
            {
                throw new Exception(Documents.Imaging.Localization.Strings.GcBitmap_NoImage);
            }

            // Opaque is checked before premultiplied. A bitmap that is not opaque but
            // premultiplied gets Premul, and one that is neither gets Unpremul.
            SKAlphaType alphaType = bmp.Opaque ? SKAlphaType.Opaque : bmp.Premultiplied ? SKAlphaType.Premul : SKAlphaType.Unpremul;
            var info = new SKImageInfo(bmp.PixelWidth, bmp.PixelHeight, SKColorType.Bgra8888, alphaType);
            // The pixels are copied, so the image does not depend on the GcBitmap's buffer. For
            // Bgra8888 the row stride is width times 4, so 400 pixels give 1600 bytes per row.
            skImage = SKImage.FromPixelCopy(info, bmp.RawData, info.RowBytes);
            // This state is handed on when the image is converted back to a GcBitmap. An image
            // built from an SKImage keeps the default state.
            license = bmp.License;
        }

        internal LicenseState License
        {
            get => license;
            set => license = value;
        }

        /// <summary>
        /// Gets the SkiaSharp.SKImage, or null after Dispose.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SKImage? SKImage => skImage;

        /// <summary>
        /// Releases the SKImage.
        /// </summary>
        public void Dispose()
        {
            skImage?.Dispose();
            skImage = null;
        }

        /// <summary>
        /// Every size and conversion member reads the image through here, so after Dispose they
        /// throw instead of using a released SKImage.
        /// </summary>
        private SKImage Image => skImage ?? throw new ObjectDisposedException(nameof(GcSkiaImage));

        bool IImage.Disposed => skImage == null;
        int IImage.Width => Image.Width;
        int IImage.Height => Image.Height;
        /// <summary>
        /// The resolution is fixed at 96 in both directions, with no rotation and no EXIF data.
        /// </summary>
        float IImage.HorizontalResolution => 96;
        float IImage.VerticalResolution => 96;
        FlipRotateAction IImage.Rotation => FlipRotateAction.None;
        ExifProfile? IImage.ExifProfile => null;

        GcBitmap IImage.ToGcBitmap(out bool disposeResult)
        {
            // The result is always a new bitmap, so the caller owns it and must dispose it.
            disposeResult = true;
            using (SKBitmap skBmp = SKBitmap.FromImage(Image))
            {
                return GcSkiaBitmap.ConvertToGcBitmap(skBmp, license);
            }
        }

        GcBitmap IImage.ToGcBitmap(bool supportAlphaZero, out bool disposeResult)
        {
            return ((IImage)this).ToGcBitmap(out disposeResult);
        }

        /// <summary>
        /// This fills the caller's bitmap instead of creating one, so the caller keeps ownership of
        /// destBmp.
        /// </summary>
        void IImage.ToGcBitmap(GcBitmap destBmp)
        {
            using (SKBitmap skBmp = SKBitmap.FromImage(Image))
            {
                GcSkiaBitmap.CopyToGcBitmap(skBmp, destBmp);
            }
        }
    }
}
