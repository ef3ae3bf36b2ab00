// Stand-in for outside (vendor) code: the image interfaces and enums the parts name.
using System;
using System.IO;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// An image that can be drawn: its size, resolution and pixels as a <see cref="GcBitmap"/>.
    /// </summary>
    public interface IImage : IDisposable
    {
        bool Disposed { get; }
        int Width { get; }
        int Height { get; }
        float HorizontalResolution { get; }
        float VerticalResolution { get; }
        FlipRotateAction Rotation { get; }
        Exif.ExifProfile ExifProfile { get; }

        /// <summary>Returns the pixels; <paramref name="disposeResult"/> tells the caller to dispose the result.</summary>
        GcBitmap ToGcBitmap(out bool disposeResult);

        GcBitmap ToGcBitmap(bool supportAlphaZero, out bool disposeResult);

        /// <summary>Copies the pixels into <paramref name="destBmp"/>.</summary>
        void ToGcBitmap(GcBitmap destBmp);
    }

    /// <summary>
    /// A source that can give its image as a JPEG stream.
    /// </summary>
    public interface IJpegStreamSource
    {
        /// <summary>Returns the image encoded as JPEG at the given quality (0-100), positioned at 0.</summary>
        MemoryStream fy(int quality);
    }

    /// <summary>
    /// Flips and rotations of an image.
    /// </summary>
    public enum FlipRotateAction
    {
        None = 0,
    }
}

namespace GrapeCity.Documents.Imaging.Exif
{
    /// <summary>
    /// The EXIF data of an image (the parts keep no EXIF data, so this stand-in holds none).
    /// </summary>
    public class ExifProfile
    {
    }
}
