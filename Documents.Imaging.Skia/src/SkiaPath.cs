/*
 * Maps the library's figure-building IPath calls onto a SkiaSharp SKPath. BeginFigure moves to a
 * start point, AddLine and AddBezier extend the figure, and EndFigure closes it only when asked.
 * Dispose releases the SKPath and leaves NativePath null.
 */
using System;
using System.Drawing;
using GrapeCity.Documents.Drawing;
using SkiaSharp;

#nullable disable
namespace GrapeCity.Documents.SkiaInterop
{
  /// <summary>An <see cref="T:GrapeCity.Documents.Drawing.IPath" /> over a <see cref="T:SkiaSharp.SKPath" />.</summary>
  internal class SkiaPath : IPath, IDisposable
  {
    private SKPath path = new SKPath();

    /// <summary>Gets the SkiaSharp path.</summary>
    internal SKPath NativePath => this.path;

    public FillMode FillMode
    {
      // Any fill type other than EvenOdd, including the inverse ones, reads back as Winding.
      get => this.path.FillType == SKPathFillType.EvenOdd ? FillMode.Alternate : FillMode.Winding;
      set => this.path.FillType = value == FillMode.Alternate ? SKPathFillType.EvenOdd : SKPathFillType.Winding;
    }

    public void BeginFigure(PointF point) => this.path.MoveTo(point.X, point.Y);

    public void AddLine(PointF point) => this.path.LineTo(point.X, point.Y);

    public void AddBezier(PointF control1, PointF control2, PointF end) => this.path.CubicTo(control1.X, control1.Y, control2.X, control2.Y, end.X, end.Y);

    public void EndFigure(bool close)
    {
      if (close)
        this.path.Close();
    }

    /// <summary>Closes the current figure.</summary>
    internal void Close() => this.path.Close();

    public RectangleF GetBounds()
    {
      // TightBounds follows the curves themselves, not their control points, so a Bézier's bounds
      // can be smaller than its control polygon.
      SKRect bounds = this.path.TightBounds;
      return new RectangleF(bounds.Left, bounds.Top, bounds.Width, bounds.Height);
    }

    public void Dispose()
    {
      // The null-conditional call lets Dispose run more than once without failing.
      this.path?.Dispose();
      this.path = null;
    }
  }
}
