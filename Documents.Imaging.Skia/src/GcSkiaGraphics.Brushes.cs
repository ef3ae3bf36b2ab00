using System;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.SkiaInterop;
using SkiaSharp;

#nullable disable
namespace GrapeCity.Documents.Imaging.Skia
{
  public partial class GcSkiaGraphics
  {
    private const int HatchSize = 8;

    private void CheckDisposed()
    {
      if (this.canvas == null)
        throw new ObjectDisposedException(nameof (GcSkiaGraphics));
    }

    /// <summary>
    /// Fills with the hatch pattern: an 8 by 8 pixel tile of the fore colour lines on the back colour,
    /// repeated from the surface origin, whatever the current transform.
    /// </summary>
    private static void ApplyHatchBrush(SKPaint paint, HatchBrush brush, Matrix3x2 transform)
    {
      SKColor fore = SkiaConverters.ToSkiaColor(brush.ForeColor);
      using (SKBitmap tile = new SKBitmap(HatchSize, HatchSize, SKColorType.Bgra8888, SKAlphaType.Unpremul))
      {
        tile.Erase(SkiaConverters.ToSkiaColor(brush.BackColor));
        HatchStyle style = brush.HatchStyle;
        for (int i = 0; i < HatchSize; ++i)
        {
          if (style == HatchStyle.Horizontal || style == HatchStyle.Cross)
            tile.SetPixel(i, 0, fore);
          if (style == HatchStyle.Vertical || style == HatchStyle.Cross)
            tile.SetPixel(0, i, fore);
          if (style == HatchStyle.ForwardDiagonal || style == HatchStyle.DiagonalCross)
            tile.SetPixel(i, i, fore);
          if (style == HatchStyle.BackwardDiagonal || style == HatchStyle.DiagonalCross)
            tile.SetPixel(HatchSize - 1 - i, i, fore);
        }
        // the canvas draws through the transform: undo it so the tiles stay on the surface's pixel grid
        Matrix3x2 inverse;
        if (!Matrix3x2.Invert(transform, out inverse))
          inverse = Matrix3x2.Identity;
        paint.Shader = SKShader.CreateBitmap(tile, SKShaderTileMode.Repeat, SKShaderTileMode.Repeat, SkiaConverters.ToSkiaMatrix(inverse));
      }
      paint.FilterQuality = SKFilterQuality.None;
    }
  }
}
