// Stand-in for outside (vendor) code: the text members of the GcGraphics stand-in (see GcGraphics.cs).
// Drawing text as paths takes glyph outlines from the text stand-in (stubs/Text).
using GrapeCity.Documents.Text;
using SkiaSharp;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Numerics;

namespace GrapeCity.Documents.Drawing
{
    public abstract partial class GcGraphics
    {
        /// <summary>True to draw text as filled paths (glyph outlines) instead of as text.</summary>
        public bool DrawTextAsPath { get; set; }

        /// <summary>Draws a text layout with its top left corner at <paramref name="location"/>.</summary>
        public void DrawTextLayout(TextLayout layout, PointF location)
        {
            if (layout == null)
                throw new ArgumentNullException(nameof(layout));
            if (DrawTextAsPath)
                InternalDrawTextLayoutAsPath(layout, location);
            else
                InternalDrawTextLayout(layout, location);
        }

        protected abstract void InternalDrawTextLayout(TextLayout layout, PointF location);

        /// <summary>
        /// Draws each glyph run's outlines as a path (filled with the fore colour or fill brush, stroked with
        /// the stroke pen; hollow text only stroked) and its decoration lines as filled rectangles.
        /// </summary>
        protected virtual void InternalDrawTextLayoutAsPath(TextLayout layout, PointF location)
        {
            if (!layout.Truncate(TrimmingGranularity.None))
                return;
            float scale = 96f / layout.Resolution;
            foreach (TextLine line in layout.Lines)
            {
                foreach (GlyphRun run in line.GlyphRuns)
                {
                    TextFormat format = run.Format;
                    Font font = format.Font;
                    float unitsToSize = run.FontUnitsToSize * scale;
                    float x = run.Offset * scale + location.X;
                    float baseline = (line.Position + run.BaselineOffset) * scale + location.Y;
                    float length = run.Length * scale;
                    float left = run.RightToLeft ? x - length : x;
                    using (IPath path = CreatePath())
                    {
                        path.FillMode = FillMode.Winding;
                        float penX = 0f;
                        GlyphInfo glyph = run.FirstGlyph;
                        for (int i = 0; i < run.GlyphCount; i++, glyph = glyph.NextGlyph)
                        {
                            float originX;
                            if (!run.RightToLeft)
                            {
                                originX = x + penX + unitsToSize * glyph.XPlacement;
                                penX += unitsToSize * glyph.GlyphAdvance;
                            }
                            else
                            {
                                originX = x + penX - unitsToSize * glyph.aa - unitsToSize * glyph.XPlacement;
                                penX -= unitsToSize * glyph.GlyphAdvance;
                            }
                            float originY = baseline - unitsToSize * glyph.YPlacement;
                            AddGlyphOutline(path, font, glyph.GlyphIndex, p => new PointF(originX + p.X * unitsToSize, originY + p.Y * unitsToSize));
                        }
                        // decoration lines: positions are the lines' middles in font units, y up
                        void Decoration(float position, float thickness)
                        {
                            float top = baseline - (position + thickness * 0.5f) * unitsToSize;
                            path.BeginFigure(new PointF(left, top));
                            path.AddLine(new PointF(left + length, top));
                            path.AddLine(new PointF(left + length, top + thickness * unitsToSize));
                            path.AddLine(new PointF(left, top + thickness * unitsToSize));
                            path.EndFigure(true);
                        }
                        if (format.Strikethrough)
                            Decoration(font.StrikethroughPosition, font.StrikethroughThickness);
                        if (format.Underline)
                            Decoration(font.UnderlinePosition, font.UnderlineThickness);
                        if (format.DoubleUnderline)
                        {
                            Decoration(font.UnderlinePosition + font.UnderlineThickness, font.UnderlineThickness * 0.75f);
                            Decoration(font.UnderlinePosition - font.UnderlineThickness, font.UnderlineThickness * 0.75f);
                        }
                        Pen strokePen = format.StrokePen;
                        if (format.Hollow)
                        {
                            if (strokePen == null)
                            {
                                // 2% of the font size in graphic units
                                float size = format.FontSize * layout.FontScaleFactor * scale;
                                if (!format.FontSizeInGraphicUnits)
                                    size *= layout.Resolution / 72f;
                                strokePen = new Pen(format.ForeColor, size * 0.02f);
                            }
                        }
                        else if (format.FillBrush != null)
                            FillPath(path, format.FillBrush, new RectangleF(left, line.Position * scale + location.Y, length, line.Height * scale));
                        else
                            FillPath(path, format.ForeColor);
                        if (strokePen != null)
                            DrawPath(path, strokePen);
                    }
                }
            }
        }

        /// <summary>Draws glyphs of a font (advances in graphic units) with the transform <paramref name="matrix"/>.</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void DrawGlyphs(Font font, ushort[] glyphs, float[] glyphAdvances, string[] glyphUtf16, int length, Color color, Matrix3x2 matrix)
        {
            // glyphs are one unit (an em) high, y up, placed by the advances and then by the matrix
            SanitizeGlyphs(font, glyphs, length);
            float toEm = 1f / font.UnitsPerEm;
            float penX = 0f;
            using (IPath path = CreatePath())
            {
                path.FillMode = FillMode.Winding;
                for (int i = 0; i < length; i++)
                {
                    float originX = penX;
                    AddGlyphOutline(path, font, glyphs[i], p =>
                    {
                        Vector2 v = Vector2.Transform(new Vector2(originX + p.X * toEm, -p.Y * toEm), matrix);
                        return new PointF(v.X, v.Y);
                    });
                    penX += glyphAdvances[i];
                }
                FillPath(path, color);
            }
        }

        // Adds a glyph's outline (font units, y down) to a path, each point mapped by map.
        private static void AddGlyphOutline(IPath path, Font font, ushort glyph, Func<SKPoint, PointF> map)
        {
            using (SKPath outline = font.GetGlyphOutline(glyph))
            {
                if (outline == null)
                    return;
                using (SKPath.RawIterator it = outline.CreateRawIterator())
                {
                    var pts = new SKPoint[4];
                    SKPathVerb verb;
                    bool open = false;
                    while ((verb = it.Next(pts)) != SKPathVerb.Done)
                    {
                        switch (verb)
                        {
                            case SKPathVerb.Move:
                                if (open)
                                    path.EndFigure(true);
                                path.BeginFigure(map(pts[0]));
                                open = true;
                                break;
                            case SKPathVerb.Line:
                                path.AddLine(map(pts[1]));
                                break;
                            case SKPathVerb.Quad:
                                // a quadratic curve as a cubic one
                                path.AddBezier(map(new SKPoint(pts[0].X + (pts[1].X - pts[0].X) * 2f / 3f, pts[0].Y + (pts[1].Y - pts[0].Y) * 2f / 3f)),
                                    map(new SKPoint(pts[2].X + (pts[1].X - pts[2].X) * 2f / 3f, pts[2].Y + (pts[1].Y - pts[2].Y) * 2f / 3f)), map(pts[2]));
                                break;
                            case SKPathVerb.Cubic:
                                path.AddBezier(map(pts[1]), map(pts[2]), map(pts[3]));
                                break;
                            case SKPathVerb.Close:
                                path.EndFigure(true);
                                open = false;
                                break;
                        }
                    }
                    if (open)
                        path.EndFigure(true);
                }
            }
        }

        /// <summary>Replaces glyph ids that the font lacks with 0 (the missing glyph).</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected static void SanitizeGlyphs(Font font, ushort[] glyphs, int length)
        {
            int count = font.GlyphCount;
            for (int i = 0; i < length; i++)
            {
                if (glyphs[i] >= count)
                    glyphs[i] = 0;
            }
        }

        /// <summary>A span of decoration (underline or strikethrough) over glyph runs a to b of a line.</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected internal class SU
        {
            /// <summary>The first glyph run.</summary>
            public int a;
            /// <summary>The last glyph run.</summary>
            public int b;
            /// <summary>The position (font's, y up) scaled to the layout.</summary>
            public float c;
            /// <summary>The thickness.</summary>
            public float d;
            /// <summary>The length the span covers.</summary>
            public float e;
        }
    }
}
