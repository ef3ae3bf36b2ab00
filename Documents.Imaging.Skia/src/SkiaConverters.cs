using System.Drawing;
using System.Numerics;
using SkiaSharp;

#nullable disable
namespace GrapeCity.Documents.SkiaInterop
{
  /// <summary>Converts drawing values to their SkiaSharp counterparts.</summary>
  internal static class SkiaConverters
  {
    internal static SKColor ToSkiaColor(Color color) => new SKColor(color.R, color.G, color.B, color.A);

    internal static SKRect ToSkiaRect(RectangleF rect) => SKRect.Create(rect.X, rect.Y, rect.Width, rect.Height);

    internal static SKPoint ToSkiaPoint(PointF point) => new SKPoint(point.X, point.Y);

    /// <summary>A row-vector matrix (x' = x*M11 + y*M21 + M31) as Skia's column-vector one.</summary>
    internal static SKMatrix ToSkiaMatrix(Matrix3x2 m) => new SKMatrix(m.M11, m.M21, m.M31, m.M12, m.M22, m.M32, 0f, 0f, 1f);
  }
}
