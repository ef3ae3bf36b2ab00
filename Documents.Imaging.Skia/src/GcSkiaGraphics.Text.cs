using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.SkiaInterop;
using GrapeCity.Documents.Text;
using SkiaSharp;

#nullable disable
namespace GrapeCity.Documents.Imaging.Skia
{
  /// <summary>The text members of <see cref="T:GrapeCity.Documents.Imaging.Skia.GcSkiaGraphics" />.</summary>
  public partial class GcSkiaGraphics
  {
    /// <summary>Fills the background of the runs of a line whose format has a back colour.</summary>
    private void InternalDrawTextLineBackground(
      TextLayout layout,
      float scale,
      TextLine line,
      float originX,
      float originY)
    {
      foreach (GlyphRun glyphRun in line.GlyphRuns)
      {
        Color backColor = glyphRun.Format.BackColor;
        if (backColor.A == 0 || 0.0f >= glyphRun.Length)
          continue;
        float width = glyphRun.Length * scale;
        float x = glyphRun.Offset * scale + originX;
        if (glyphRun.RightToLeft)
          x -= width;
        using (SKPaint paint = this.CreateColorPaint(backColor))
          this.canvas.DrawRect(x, line.Position * scale + originY, width, line.Height * scale, paint);
      }
    }

    /// <summary>
    /// Draws a line of a right-to-left layout. Each run carries its direction and starts at its right edge,
    /// so the line is drawn as a left-to-right one is.
    /// </summary>
    private void DrawTextLineRightToLeft(
      TextLayout layout,
      float scale,
      TextLine line,
      float originX,
      float originY,
      RectangleF contentBounds,
      List<GcGraphics.SU> strikeouts,
      List<GcGraphics.SU> underlines)
    {
      this.DrawTextLineLeftToRight(layout, scale, line, originX, originY, contentBounds, strikeouts, underlines);
    }

    /// <summary>The glyphs of a run and their positions from the run's origin on the baseline, in graphic units.</summary>
    private static void GetGlyphPositions(GlyphRun glyphRun, float unitsToSize, out ushort[] glyphs, out SKPoint[] points)
    {
      int glyphCount = glyphRun.GlyphCount;
      glyphs = new ushort[glyphCount];
      points = new SKPoint[glyphCount];
      bool rightToLeft = glyphRun.RightToLeft;
      GlyphInfo glyphInfo = glyphRun.FirstGlyph;
      float advance = 0.0f;
      for (int index = 0; index < glyphCount; ++index)
      {
        glyphs[index] = glyphInfo.GlyphIndex;
        float x = advance;
        float placement = unitsToSize * glyphInfo.XPlacement;
        if (!rightToLeft)
        {
          advance += unitsToSize * glyphInfo.GlyphAdvance;
        }
        else
        {
          advance -= unitsToSize * glyphInfo.GlyphAdvance;
          x -= unitsToSize * glyphInfo.aa;
          placement = -placement;
        }
        points[index] = new SKPoint(x + placement, -unitsToSize * glyphInfo.YPlacement);
        glyphInfo = glyphInfo.NextGlyph;
      }
    }

    /// <summary>The outline of a run's glyphs as a path, from the run's origin on the baseline, in graphic units.</summary>
    private IPath GetGlyphRunOutline(GlyphRun glyphRun, Font font, float unitsToSize)
    {
      ushort[] glyphs;
      SKPoint[] points;
      GcSkiaGraphics.GetGlyphPositions(glyphRun, unitsToSize, out glyphs, out points);
      SkiaPath path = new SkiaPath();
      SKTypeface skTypeface = this.FontCache.GetTypeface(font);
      using (SKFont skFont = new SKFont(skTypeface, font.UnitsPerEm * unitsToSize, 1f, 0.0f))
      {
        for (int index = 0; index < glyphs.Length; ++index)
        {
          using (SKPath glyphPath = skFont.GetGlyphPath(glyphs[index]))
          {
            if (glyphPath != null)
              path.NativePath.AddPath(glyphPath, points[index].X, points[index].Y);
          }
        }
      }
      return path;
    }

    /// <summary>
    /// Draws a decoration line once along its whole span: at the span's first run, from that run's start
    /// over the span's length (in the direction of the run).
    /// </summary>
    private void DrawDecorationSpan(
      GcGraphics.SU span,
      int index,
      GlyphRun glyphRun,
      float lineThickness,
      float y,
      float x1,
      float x2,
      float unitsToSize)
    {
      if (index != span.a)
        return;
      float length = span.e * (unitsToSize / glyphRun.FontUnitsToSize);
      if (!glyphRun.RightToLeft)
        x2 = x1 + length;
      else
        x1 = x2 - length;
      SKPaint skPaint = new SKPaint();
      skPaint.Style = SKPaintStyle.Stroke;
      skPaint.Color = SkiaConverters.ToSkiaColor(glyphRun.Format.ForeColor);
      skPaint.BlendMode = this.skBlendMode;
      skPaint.StrokeWidth = lineThickness;
      skPaint.IsAntialias = true;
      using (SKPaint paint = skPaint)
        this.canvas.DrawLine(new SKPoint(x1, y), new SKPoint(x2, y), paint);
    }

    /// <summary>Draws a run's decoration line as a filled rectangle centred on y.</summary>
    private void DrawRunDecoration(
      GlyphRun glyphRun,
      float lineThickness,
      float y,
      float x1,
      float x2,
      float unitsToSize)
    {
      using (SKPaint paint = this.CreateColorPaint(glyphRun.Format.ForeColor))
        this.canvas.DrawRect(x1, y - lineThickness * 0.5f, x2 - x1, lineThickness, paint);
    }

    /// <summary>
    /// Draws the leader of a tab from (x, y) on the baseline over its length, leftwards when right to left:
    /// dots on the baseline, hyphens at the strikethrough's height, or a line at the underline's.
    /// </summary>
    private void DrawTabLeader(
      Font font,
      TabStopLeader leader,
      Color color,
      bool rightToLeft,
      float unitsToSize,
      float length,
      float x,
      float y)
    {
      float thickness = font.UnderlineThickness * unitsToSize;
      float x1 = rightToLeft ? x - length : x;
      SKPaint skPaint = new SKPaint();
      skPaint.Style = SKPaintStyle.Stroke;
      skPaint.Color = SkiaConverters.ToSkiaColor(color);
      skPaint.BlendMode = this.skBlendMode;
      skPaint.IsAntialias = !this.aliased;
      switch (leader)
      {
        case TabStopLeader.Dot:
          thickness *= 1.5f;
          y -= thickness * 0.5f;
          skPaint.StrokeCap = SKStrokeCap.Round;
          skPaint.PathEffect = SKPathEffect.CreateDash(new float[] { 0.0f, thickness * 3f }, 0.0f);
          break;
        case TabStopLeader.Hyphen:
          y -= font.StrikethroughPosition * unitsToSize;
          skPaint.PathEffect = SKPathEffect.CreateDash(new float[] { thickness * 4f, thickness * 3f }, 0.0f);
          break;
        case TabStopLeader.Underscore:
          y -= font.UnderlinePosition * unitsToSize;
          break;
        default:
          skPaint.Dispose();
          return;
      }
      skPaint.StrokeWidth = thickness;
      using (SKPaint paint = skPaint)
        this.canvas.DrawLine(new SKPoint(x1, y), new SKPoint(x1 + length, y), paint);
    }

    /// <summary>
    /// Draws a run of a colour font (TrueType outlines): Skia draws the glyphs' colour layers, and the
    /// layers that take the text colour in <paramref name="color" />; <paramref name="pen" /> (synthetic bold)
    /// strokes the outlines. Skia draws the font's own palette.
    /// </summary>
    private void DrawColorGlyphRun(GlyphRun glyphRun, Font font, float unitsToSize, Color color, Color[] palette, Pen pen)
    {
      ushort[] glyphs;
      SKPoint[] points;
      GcSkiaGraphics.GetGlyphPositions(glyphRun, unitsToSize, out glyphs, out points);
      using (SKFont skFont = new SKFont(this.FontCache.GetTypeface(font), font.UnitsPerEm * unitsToSize, 1f, 0.0f))
      {
        using (SKTextBlobBuilder skTextBlobBuilder = new SKTextBlobBuilder())
        {
          skTextBlobBuilder.AddPositionedRun(new ReadOnlySpan<ushort>(glyphs), skFont, new ReadOnlySpan<SKPoint>(points));
          using (SKTextBlob text = skTextBlobBuilder.Build())
          {
            using (SKPaint paint = this.CreateColorPaint(color))
              this.canvas.DrawText(text, 0.0f, 0.0f, paint);
          }
        }
      }
      if (pen == null)
        return;
      using (IPath path = this.GetGlyphRunOutline(glyphRun, font, unitsToSize))
        this.DrawPath(path, pen);
    }

    /// <summary>Draws a run of a colour font with PostScript (CFF) outlines; Skia draws these as it does TrueType ones.</summary>
    private void DrawCffColorGlyphRun(GlyphRun glyphRun, Font font, float unitsToSize, Color color, Color[] palette, Pen pen)
    {
      this.DrawColorGlyphRun(glyphRun, font, unitsToSize, color, palette, pen);
    }
  }
}
