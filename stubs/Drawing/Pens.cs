// Stand-in for outside (vendor) code: pens, brushes and the drawing enums that the graphics reads.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace GrapeCity.Documents.Drawing
{
    public enum PenLineCap
    {
        Flat,
        Square,
        Round,
    }

    public enum PenLineJoin
    {
        Miter,
        Bevel,
        Round,
    }

    public enum DashStyle
    {
        Solid,
        Dash,
        Dot,
        DashDot,
        DashDotDot,
        /// <summary>The pattern is <see cref="Pen.DashPattern"/>.</summary>
        Custom,
    }

    public enum FillMode
    {
        /// <summary>Even-odd rule.</summary>
        Alternate,
        /// <summary>Non-zero winding rule.</summary>
        Winding,
    }

    public enum BlendMode
    {
        Normal,
        Multiply,
        Screen,
        Overlay,
        Darken,
        Lighten,
        ColorDodge,
        ColorBurn,
        HardLight,
        SoftLight,
        Difference,
        Exclusion,
        Hue,
        Saturation,
        Color,
        Luminosity,
    }

    public enum InterpolationMode
    {
        NearestNeighbor,
        Linear,
        Cubic,
    }

    public enum HatchStyle
    {
        Horizontal,
        Vertical,
        ForwardDiagonal,
        BackwardDiagonal,
        Cross,
        DiagonalCross,
    }

    [System.Flags]
    public enum GcGraphicsFeatures
    {
        TransparencyLayers = 1,
        Path = 2,
    }

    /// <summary>
    /// Draws lines: colour, width, caps, joins and dashes. Dash lengths are in pen widths.
    /// </summary>
    public class Pen
    {
        public Pen(Color color, float width = 1f)
        {
            Color = color;
            Width = width;
        }

        public Color Color { get; set; }
        public float Width { get; set; }
        public PenLineCap LineCap { get; set; }
        public PenLineJoin LineJoin { get; set; }
        public float MiterLimit { get; set; } = 10f;
        public DashStyle DashStyle { get; set; }

        /// <summary>The dash and gap lengths (in pen widths) used when <see cref="DashStyle"/> is Custom.</summary>
        public float[] DashPattern { get; set; }

        /// <summary>The distance (in pen widths) into the dash pattern at which a line starts.</summary>
        public float DashOffset { get; set; }
    }

    /// <summary>The dash patterns of the predefined dash styles, in pen widths.</summary>
    public static class GraphicsPath
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static readonly float[] a = { 3f, 1f };           // Dash
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static readonly float[] b = { 1f, 1f };           // Dot
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static readonly float[] c = { 3f, 1f, 1f, 1f };   // DashDot
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static readonly float[] d = { 3f, 1f, 1f, 1f, 1f, 1f }; // DashDotDot
    }

    public abstract class Brush
    {
    }

    public class SolidBrush : Brush
    {
        public SolidBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    /// <summary>A colour at an offset (0 to 1) of a gradient.</summary>
    public class GradientStop
    {
        public GradientStop(Color color, float offset)
        {
            Color = color;
            Offset = offset;
        }

        public Color Color { get; set; }
        public float Offset { get; set; }
    }

    /// <summary>
    /// A linear gradient. Start and end points are relative to the filled bounds (0,0 top left; 1,1 bottom right).
    /// </summary>
    public class LinearGradientBrush : Brush
    {
        public LinearGradientBrush(Color startColor, Color endColor)
            : this(startColor, new PointF(0f, 0f), endColor, new PointF(1f, 0f))
        {
        }

        public LinearGradientBrush(Color startColor, PointF startPoint, Color endColor, PointF endPoint)
        {
            StartColor = startColor;
            StartPoint = startPoint;
            EndColor = endColor;
            EndPoint = endPoint;
        }

        public Color StartColor { get; set; }
        public Color EndColor { get; set; }
        public PointF StartPoint { get; set; }
        public PointF EndPoint { get; set; }
        public IList<GradientStop> GradientStops { get; set; }
    }

    /// <summary>
    /// A radial gradient from <see cref="GradientOrigin"/> (relative to the filled bounds) to the circle around
    /// the bounds; or, when <see cref="SetCircles"/> was called, between two circles.
    /// </summary>
    public class RadialGradientBrush : Brush
    {
        private PointF startCenter, endCenter;
        private float startRadius, endRadius;

        public RadialGradientBrush(Color startColor, Color endColor)
        {
            StartColor = startColor;
            EndColor = endColor;
        }

        public Color StartColor { get; set; }
        public Color EndColor { get; set; }
        public IList<GradientStop> GradientStops { get; set; }

        /// <summary>True to paint beyond the end circle with the end colour; else nothing is painted there.</summary>
        public bool ExtendEndCircle { get; set; } = true;

        /// <summary>True when the end circle reaches the corners of the bounds; else it touches the longer side.</summary>
        public bool CoverRectangle { get; set; }

        public PointF GradientOrigin { get; set; } = new PointF(0.5f, 0.5f);

        /// <summary>True when the gradient runs between the two circles given to <see cref="SetCircles"/>.</summary>
        public bool HasCircles { get; private set; }

        /// <summary>
        /// Makes the gradient run from a start circle to an end circle. Centres are relative to the filled bounds,
        /// radii to the longer side of the bounds.
        /// </summary>
        public void SetCircles(PointF startCenter, float startRadius, PointF endCenter, float endRadius)
        {
            this.startCenter = startCenter;
            this.startRadius = startRadius;
            this.endCenter = endCenter;
            this.endRadius = endRadius;
            HasCircles = true;
        }

        /// <summary>
        /// The two circles in the coordinates of <paramref name="bounds"/>; with the smaller circle first, and
        /// <paramref name="reverse"/> (and <paramref name="swap"/>) true when that turned the circles round.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void a(RectangleF bounds, out PointF point1, out PointF point2, out float r1, out float r2, out bool reverse, out bool swap)
        {
            float side = System.Math.Max(bounds.Width, bounds.Height);
            point1 = new PointF(bounds.X + bounds.Width * startCenter.X, bounds.Y + bounds.Height * startCenter.Y);
            point2 = new PointF(bounds.X + bounds.Width * endCenter.X, bounds.Y + bounds.Height * endCenter.Y);
            r1 = startRadius * side;
            r2 = endRadius * side;
            reverse = swap = r1 > r2;
            if (swap)
            {
                (point1, point2) = (point2, point1);
                (r1, r2) = (r2, r1);
            }
        }
    }

    /// <summary>A two-colour pattern of lines, fixed to the page (8 by 8 pixel cells).</summary>
    public class HatchBrush : Brush
    {
        public HatchBrush(HatchStyle hatchStyle, Color foreColor, Color backColor)
        {
            HatchStyle = hatchStyle;
            ForeColor = foreColor;
            BackColor = backColor;
        }

        public HatchStyle HatchStyle { get; set; }
        public Color ForeColor { get; set; }
        public Color BackColor { get; set; }
    }

    /// <summary>Fills with an image tiled from the top left corner of the filled bounds.</summary>
    public class ImageBrush : Brush
    {
        public ImageBrush(Imaging.IImage image)
        {
            Image = image;
        }

        public Imaging.IImage Image { get; set; }
    }
}
