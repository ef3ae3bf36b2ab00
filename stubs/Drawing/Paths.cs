// Stand-in for outside (vendor) code: the path and clip region interfaces that a graphics makes.
using System;
using System.Drawing;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// A path made by <see cref="GcGraphics.CreatePath"/>: figures of lines and Bézier curves.
    /// </summary>
    public interface IPath : IDisposable
    {
        FillMode FillMode { get; set; }

        void BeginFigure(PointF point);

        void AddLine(PointF point);

        void AddBezier(PointF control1, PointF control2, PointF end);

        /// <summary>Ends the current figure, closing it when <paramref name="close"/> is true.</summary>
        void EndFigure(bool close);

        RectangleF GetBounds();
    }

    /// <summary>
    /// A clip region made by <see cref="GcGraphics.CreateClipRegion(RectangleF)"/> or
    /// <see cref="GcGraphics.CreateClipRegion(IPath)"/>.
    /// </summary>
    public interface IClipRegion : IDisposable
    {
    }
}
