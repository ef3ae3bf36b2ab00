// Stand-in for outside (vendor) code: the base of the graphics classes. Its public draw and fill
// calls hand on to the Internal members that a graphics (such as GcSkiaGraphics) overrides.
using GrapeCity.Documents.Imaging;
using System;
using System.Drawing;
using System.Numerics;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// A surface to draw on in graphic units (1/96 inch unless <see cref="Resolution"/> says otherwise).
    /// </summary>
    public abstract partial class GcGraphics : IDisposable
    {
        public abstract float Resolution { get; set; }

        public abstract float? SurfaceResolution { get; }

        public abstract Matrix3x2 Transform { get; set; }

        public abstract GcGraphicsFeatures Features { get; }

        public BlendMode BlendMode
        {
            get => GetBlendMode();
            set => SetBlendMode(value);
        }

        public InterpolationMode InterpolationMode
        {
            get => GetInterpolationMode();
            set => SetInterpolationMode(value);
        }

        public abstract bool IsBlendModeSupported(BlendMode blendMode);

        protected abstract BlendMode GetBlendMode();

        protected abstract void SetBlendMode(BlendMode value);

        public abstract bool IsInterpolationModeSupported(InterpolationMode interpolationMode);

        protected abstract InterpolationMode GetInterpolationMode();

        protected abstract void SetInterpolationMode(InterpolationMode value);

        /// <summary>Starts a layer; what is drawn on it is blended onto the surface (with the opacity) when it is popped.</summary>
        public abstract void PushTransparencyLayer(RectangleF? contentBounds, float opacity);

        public abstract void PopTransparencyLayer();

        public IPath CreatePath() => InternalCreatePath();

        public IClipRegion CreateClipRegion(RectangleF bounds) => InternalCreateClipRegion(bounds);

        public IClipRegion CreateClipRegion(IPath path) => InternalCreateClipRegion(path);

        /// <summary>Clips drawing to the region until <see cref="RemoveClip"/>; regions are removed in reverse order.</summary>
        public void SetClip(IClipRegion clipRegion) => InternalSetClip(clipRegion);

        public void RemoveClip(IClipRegion clipRegion) => InternalRemoveClip(clipRegion);

        public void DrawLine(PointF p1, PointF p2, Pen pen) => InternalDrawLine(p1, p2, pen);

        public void DrawLines(PointF[] points, Pen pen) => InternalDrawLines(points, pen);

        public void DrawPolygon(PointF[] points, Pen pen) => InternalDrawPolygon(points, pen);

        public void FillPolygon(PointF[] points, Brush brush, FillMode fillMode = FillMode.Alternate, RectangleF? brushBounds = null, Matrix3x2? brushTransform = null)
            => InternalFillPolygon(points, brush, fillMode, brushBounds, brushTransform);

        public void FillPolygon(PointF[] points, Color color, FillMode fillMode = FillMode.Alternate) => InternalFillPolygon(points, color, fillMode);

        public void DrawRectangle(RectangleF bounds, Pen pen) => InternalDrawRectangle(bounds, pen);

        public void FillRectangle(RectangleF bounds, Brush brush, RectangleF? brushBounds = null, Matrix3x2? brushTransform = null)
            => InternalFillRectangle(bounds, brush, brushBounds, brushTransform);

        public void FillRectangle(RectangleF bounds, Color color) => InternalFillRectangle(bounds, color);

        public void DrawEllipse(RectangleF bounds, Pen pen) => InternalDrawEllipse(bounds, pen);

        public void FillEllipse(RectangleF bounds, Brush brush, RectangleF? brushBounds = null, Matrix3x2? brushTransform = null)
            => InternalFillEllipse(bounds, brush, brushBounds, brushTransform);

        public void FillEllipse(RectangleF bounds, Color color) => InternalFillEllipse(bounds, color);

        public void DrawRoundRect(RectangleF bounds, float radiusX, float radiusY, Pen pen) => InternalDrawRoundRect(bounds, radiusX, radiusY, pen);

        public void FillRoundRect(RectangleF bounds, float radiusX, float radiusY, Brush brush, RectangleF? brushBounds = null, Matrix3x2? brushTransform = null)
            => InternalFillRoundRect(bounds, radiusX, radiusY, brush, brushBounds, brushTransform);

        public void FillRoundRect(RectangleF bounds, float radiusX, float radiusY, Color color) => InternalFillRoundRect(bounds, radiusX, radiusY, color);

        public void DrawPath(IPath path, Pen pen) => InternalDrawPath(path, pen);

        public void FillPath(IPath path, Brush brush, RectangleF? brushBounds = null, Matrix3x2? brushTransform = null)
            => InternalFillPath(path, brush, brushBounds, brushTransform);

        public void FillPath(IPath path, Color color) => InternalFillPath(path, color);

        /// <summary>Draws an image stretched to the rectangle, with an opacity from 0 to 1.</summary>
        public void DrawImage(IImage image, RectangleF destRect, float opacity = 1f)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));
            InternalDrawImage(destRect, image, opacity);
        }

        protected abstract IPath InternalCreatePath();

        protected abstract IClipRegion InternalCreateClipRegion(RectangleF bounds);

        protected abstract IClipRegion InternalCreateClipRegion(IPath graphicsPath);

        protected abstract void InternalSetClip(IClipRegion clipRegion);

        protected abstract void InternalRemoveClip(IClipRegion clipRegion);

        protected abstract void InternalDrawLine(PointF p1, PointF p2, Pen pen);

        protected abstract void InternalDrawLines(PointF[] points, Pen pen);

        protected abstract void InternalDrawPolygon(PointF[] points, Pen pen);

        protected abstract void InternalFillPolygon(PointF[] points, Brush brush, FillMode fillMode, RectangleF? brushBounds, Matrix3x2? brushTransform);

        protected abstract void InternalFillPolygon(PointF[] points, Color color, FillMode fillMode);

        protected abstract void InternalDrawRectangle(RectangleF bounds, Pen pen);

        protected abstract void InternalFillRectangle(RectangleF bounds, Brush brush, RectangleF? brushBounds, Matrix3x2? brushTransform);

        protected abstract void InternalFillRectangle(RectangleF bounds, Color color);

        protected abstract void InternalDrawEllipse(RectangleF bounds, Pen pen);

        protected abstract void InternalFillEllipse(RectangleF bounds, Brush brush, RectangleF? brushBounds, Matrix3x2? brushTransform);

        protected abstract void InternalFillEllipse(RectangleF bounds, Color color);

        protected abstract void InternalDrawRoundRect(RectangleF bounds, float radiusX, float radiusY, Pen pen);

        protected abstract void InternalFillRoundRect(RectangleF bounds, float radiusX, float radiusY, Brush brush, RectangleF? brushBounds, Matrix3x2? brushTransform);

        protected abstract void InternalFillRoundRect(RectangleF bounds, float radiusX, float radiusY, Color color);

        protected abstract void InternalDrawPath(IPath path, Pen pen);

        protected abstract void InternalFillPath(IPath path, Brush brush, RectangleF? brushBounds, Matrix3x2? brushTransform);

        protected abstract void InternalFillPath(IPath path, Color color);

        protected abstract void InternalDrawImage(RectangleF dstRect, IImage image, float opacity);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
