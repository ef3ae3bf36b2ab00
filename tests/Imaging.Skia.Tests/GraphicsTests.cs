/*
 * Tests for GcSkiaGraphics: shapes, pen width, caps, joins and dashes, gradient, hatch and image
 * brushes, drawing images with opacity, stacked clip regions, transparency layers with blend
 * modes, transforms and interpolation, reading pixels out, one graphics per bitmap at a time, and
 * the refused license keys. Most tests draw through Draw on an opaque white surface and check
 * single pixels against the ARGB constants from BitmapTests. Each probe pixel is placed just
 * inside or just outside the expected geometry, so an assert can tell one behavior from another,
 * as the traced numbers in the comments show.
 */
using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Imaging.Skia;
using Xunit;
using static BitmapTests;

public class GraphicsTests
{
    // Draws on a white 60x60 surface and returns its pixels.
    private static GcBitmap Draw(Action<GcSkiaGraphics> draw, int w = 60, int h = 60)
    {
        using (var g = new GcSkiaGraphics(w, h, true, Color.White))
        {
            draw(g);
            return g.ToGcBitmap();
        }
    }

    private static Pen RedPen(float width = 2f) => new Pen(Color.Red, width);

    /// <summary>
    /// The three points make a right angle at (50, 10); DrawLines leaves it open, while the polygon
    /// calls close it back to (10, 10) along the diagonal.
    /// </summary>
    private static readonly PointF[] Corner = { new PointF(10, 10), new PointF(50, 10), new PointF(50, 50) };

    /// <summary>
    /// Casting to byte keeps only the low eight bits of the shifted value, e.g. 0xFF804020 gives R
    /// 0x80, G 0x40, B 0x20.
    /// </summary>
    private static byte R(uint c) => (byte)(c >> 16);
    private static byte G(uint c) => (byte)(c >> 8);
    private static byte B(uint c) => (byte)c;

    // Each shape: a pixel that it paints red and one it leaves white.
    [Fact]
    public void ShapesDrawAndFill()
    {
        var rect = new RectangleF(10, 10, 40, 40);
        // For DrawRectangle and DrawEllipse, the 2-px pen is centered on the edge at x 10, so (10,
        // 30) is red while the center stays white. The corner probes (12, 12) and (11, 11) sit
        // inside the bounding square but outside the ellipse and the rounded corner of radius 10.
        // The polygon's closing diagonal passes (30, 30), and FillPolygon covers only the triangle
        // above that diagonal, which holds (40, 20) but not (20, 40).
        var cases = new (string name, Action<GcSkiaGraphics> draw, int inX, int inY, int outX, int outY)[]
        {
            ("FillRectangle", g => g.FillRectangle(rect, Color.Red), 30, 30, 5, 5),
            ("DrawRectangle", g => g.DrawRectangle(rect, RedPen()), 10, 30, 30, 30),
            ("FillEllipse", g => g.FillEllipse(rect, new SolidBrush(Color.Red)), 30, 30, 12, 12),
            ("DrawEllipse", g => g.DrawEllipse(rect, RedPen()), 10, 30, 30, 30),
            ("FillRoundRect", g => g.FillRoundRect(rect, 10, 10, Color.Red), 30, 30, 11, 11),
            ("DrawRoundRect", g => g.DrawRoundRect(rect, 10, 10, RedPen()), 30, 10, 11, 11),
            ("DrawLine", g => g.DrawLine(new PointF(0, 30), new PointF(60, 30), RedPen()), 30, 30, 30, 35),
            ("DrawLines", g => g.DrawLines(Corner, RedPen()), 50, 30, 30, 30),
            ("DrawPolygon", g => g.DrawPolygon(Corner, RedPen()), 30, 30, 20, 40),
            ("FillPolygon", g => g.FillPolygon(Corner, Color.Red), 40, 20, 20, 40),
            ("FillPath", g =>
            {
                using (IPath path = g.CreatePath())
                {
                    path.BeginFigure(new PointF(10, 10));
                    path.AddLine(new PointF(50, 10));
                    // The curve bends in from (50, 10) to (10, 50), so (48, 48) falls outside the
                    // closed figure, while (20, 40) falls inside it.
                    path.AddBezier(new PointF(50, 30), new PointF(30, 50), new PointF(10, 50));
                    path.EndFigure(true);
                    g.FillPath(path, Color.Red);
                }
            }, 20, 40, 48, 48),
            ("DrawPath", g =>
            {
                using (IPath path = g.CreatePath())
                {
                    path.BeginFigure(new PointF(10, 10));
                    path.AddLine(new PointF(50, 50));
                    path.EndFigure(false);
                    g.DrawPath(path, RedPen());
                }
            }, 30, 30, 40, 20),
        };
        foreach (var c in cases)
        {
            using (var bmp = Draw(c.draw))
            {
                // The case name in the message shows which shape failed, since every case is
                // checked in one loop.
                Assert.True(Red == bmp[c.inX, c.inY], c.name + " in");
                Assert.True(White == bmp[c.outX, c.outY], c.name + " out");
            }
        }
    }

    [Fact]
    public void PenWidthCapsJoinsDashes()
    {
        // A 10-px pen centered on y 30 covers y 25 to 35, so (30, 26) is inside the line and (30,
        // 36) is outside it.
        using (var bmp = Draw(g => g.DrawLine(new PointF(0, 30), new PointF(60, 30), RedPen(10))))
            Assert.Equal((Red, White), (bmp[30, 26], bmp[30, 36]));
        uint Cap(PenLineCap cap, int x, int y)
        {
            using (var bmp = Draw(g => g.DrawLine(new PointF(20, 30), new PointF(40, 30), new Pen(Color.Red, 10) { LineCap = cap })))
                return bmp[x, y];
        }
        // On a line from x 20 to 40 with width 10, a flat cap ends at x 20, so (17, 30) is white.
        // A square cap adds a 5-px box, reaching (15, 25). A round cap is a radius-5 half disc
        // around (20, 30), which holds (16, 30), 4 px away, but not (15, 25), about 7.1 px away.
        Assert.Equal((White, Red, Red), (Cap(PenLineCap.Flat, 17, 30), Cap(PenLineCap.Square, 15, 25), Cap(PenLineCap.Round, 16, 30)));
        Assert.Equal(White, Cap(PenLineCap.Round, 15, 25));
        // The apex at (30, 10) is sharp, with each side about 26.6 degrees off vertical; with a
        // half width of 4, a miter tip reaches about 4 / sin 26.6 = 8.9 px above it (y about 1). A
        // round join reaches y 6, and a bevel edge reaches only about y 8.2, so y 4 separates
        // miter from the others and y 6 separates round from bevel.
        var apex = new[] { new PointF(10, 50), new PointF(30, 10), new PointF(50, 50) };
        uint Join(PenLineJoin join, int y)
        {
            using (var bmp = Draw(g => g.DrawLines(apex, new Pen(Color.Red, 8) { LineJoin = join })))
                return bmp[30, y];
        }
        Assert.Equal((Red, White, White), (Join(PenLineJoin.Miter, 4), Join(PenLineJoin.Round, 4), Join(PenLineJoin.Bevel, 4)));
        Assert.Equal((Red, White), (Join(PenLineJoin.Round, 6), Join(PenLineJoin.Bevel, 6)));
        // Dash: 3 widths on, 1 off; a custom pattern, shifted by its offset
        using (var bmp = Draw(g => g.DrawLine(new PointF(0, 30), new PointF(60, 30), new Pen(Color.Red, 2) { DashStyle = DashStyle.Dash })))
            Assert.Equal((Red, White, Red), (bmp[1, 30], bmp[7, 30], bmp[9, 30]));
        // The asserts show that the pattern and the offset are both in pen widths: {2, 2} at width
        // 2 is 4 px on and 4 px off, and an offset of 2 widths (4 px) starts in the gap, so x 0 to
        // 4 is white and x 4 to 8 is red.
        using (var bmp = Draw(g => g.DrawLine(new PointF(0, 30), new PointF(60, 30),
            new Pen(Color.Red, 2) { DashStyle = DashStyle.Custom, DashPattern = new[] { 2f, 2f }, DashOffset = 2 })))
            Assert.Equal((White, Red), (bmp[1, 30], bmp[5, 30]));
    }

    [Fact]
    public void Brushes()
    {
        var all = new RectangleF(0, 0, 60, 60);
        using (var bmp = Draw(g => g.FillRectangle(all, new LinearGradientBrush(Color.Red, Color.Blue)
            { GradientStops = new[] { new GradientStop(Color.Lime, 0.5f) } })))
        {
            // The asserts read the gradient left to right: red at the left edge, lime from the
            // middle stop at the center, blue at the right edge.
            Assert.True(R(bmp[0, 30]) > 240 && B(bmp[59, 30]) > 240 && G(bmp[30, 30]) > 240);
        }
        // With ExtendEndCircle false, nothing is painted beyond the ellipse, so the corner (1, 1)
        // keeps the white surface.
        using (var bmp = Draw(g => g.FillEllipse(all, new RadialGradientBrush(Color.Red, Color.Blue) { ExtendEndCircle = false })))
            Assert.True(R(bmp[30, 30]) > 240 && B(bmp[30, 1]) > 200 && bmp[1, 1] == White);
        var twoCircles = new RadialGradientBrush(Color.Red, Color.Blue);
        twoCircles.SetCircles(new PointF(0.5f, 0.5f), 0.5f, new PointF(0.25f, 0.5f), 0.1f);
        using (var bmp = Draw(g => g.FillRectangle(all, twoCircles)))
            Assert.True(B(bmp[15, 30]) > 240 && R(bmp[58, 30]) > 240);
        // hatch lines stay on the surface's pixel grid whatever the transform
        using (var bmp = Draw(g =>
        {
            // The surface's pixel grid fixes the hatch rows: red at y 8 and 16 and white at y 9
            // even with a 3-px translation, while x 1 lies left of the translated rectangle and
            // stays white.
            g.Transform = Matrix3x2.CreateTranslation(3, 3);
            g.FillRectangle(new RectangleF(0, 0, 20, 20), new HatchBrush(HatchStyle.Horizontal, Color.Red, Color.White));
        }, 24, 24))
        {
            Assert.Equal((Red, White, Red), (bmp[10, 8], bmp[10, 9], bmp[10, 16]));
            Assert.Equal(White, bmp[1, 8]);
        }
        using (var tile = RedBlue())
        using (var bmp = Draw(g => g.FillRectangle(all, new ImageBrush(tile))))
            Assert.Equal((Red, Blue, Red, Blue), (bmp[5, 5], bmp[15, 5], bmp[25, 15], bmp[35, 55]));
    }

    [Fact]
    public void DrawImages_WithOpacity()
    {
        using (var src = RedBlue())
        using (var skImage = src.ToSkiaImage())
        using (var gcBitmap = src.ToGcBitmap())
        using (var bmp = Draw(g =>
        {
            // The three overloads take a GcSkiaBitmap, a Skia image and a GcBitmap; at opacity 0.5
            // over white, red gives R 255 and G about 128, and blue gives R about 128 and B 255.
            g.DrawImage(src, new RectangleF(0, 0, 40, 20));
            g.DrawImage(skImage, new RectangleF(0, 20, 40, 20), 0.5f);
            g.DrawImage(gcBitmap, new RectangleF(0, 40, 40, 20), 0.5f);
        }))
        {
            Assert.Equal((Red, Blue), (bmp[5, 5], bmp[35, 15]));
            foreach (int y in new[] { 25, 45 })
            {
                uint half = bmp[5, y];
                Assert.True(R(half) == 255 && Math.Abs(G(half) - 128) < 3, half.ToString("X"));
                Assert.True(Math.Abs(R(bmp[35, y]) - 128) < 3 && B(bmp[35, y]) == 255);
            }
        }
    }

    [Fact]
    public void ClipToRectangleAndPath_RemovedInOrder()
    {
        using (var bmp = Draw(g =>
        {
            using (var rect = g.CreateClipRegion(new RectangleF(10, 10, 40, 40)))
            using (var path = g.CreatePath())
            {
                path.BeginFigure(new PointF(0, 0));
                path.AddLine(new PointF(60, 0));
                path.AddLine(new PointF(60, 60));
                using (var tri = g.CreateClipRegion(path))
                {
                    // Both clips apply at once. (40, 20) lies in the rectangle and in the triangle
                    // above the diagonal; (20, 40) lies in the rectangle but below the diagonal;
                    // (55, 5) lies in the triangle but outside the rectangle. Once both are
                    // removed, the blue fill reaches (2, 2).
                    g.SetClip(rect);
                    g.SetClip(tri);
                    g.FillRectangle(new RectangleF(0, 0, 60, 60), Color.Red);
                    g.RemoveClip(tri);
                    g.RemoveClip(rect);
                }
            }
            g.FillRectangle(new RectangleF(0, 0, 5, 5), Color.Blue);
        }))
        {
            Assert.Equal((Red, White, White, Blue), (bmp[40, 20], bmp[20, 40], bmp[55, 5], bmp[2, 2]));
        }
        using (var g = new GcSkiaGraphics(10, 10))
        {
            // Two regions built from the same rectangle are separate objects. Setting one twice
            // throws, and removing a while b was set after it throws. Removing b after a
            // transparency layer was pushed also throws, so clips come off in reverse order with
            // layers in the same stack.
            var a = g.CreateClipRegion(new RectangleF(0, 0, 5, 5));
            var b = g.CreateClipRegion(new RectangleF(0, 0, 5, 5));
            g.SetClip(a);
            Assert.Throws<Exception>(() => g.SetClip(a));
            g.SetClip(b);
            Assert.Throws<Exception>(() => g.RemoveClip(a));
            g.PushTransparencyLayer(null, 1f);
            Assert.Throws<Exception>(() => g.RemoveClip(b));
        }
    }

    [Fact]
    public void TransparencyLayersWithBlendModes()
    {
        using (var bmp = Draw(g =>
        {
            g.FillRectangle(new RectangleF(0, 0, 30, 60), Color.Red);
            // Multiply is applied when the layer is composited: blue over red gives black at (10,
            // 10), and blue over white stays blue at (40, 10); the mode is still set after the
            // pop.
            g.BlendMode = BlendMode.Multiply;
            g.PushTransparencyLayer(null, 1f);
            g.FillRectangle(new RectangleF(0, 0, 60, 30), Color.Blue);
            g.PopTransparencyLayer();
            Assert.Equal(BlendMode.Multiply, g.BlendMode);
            g.BlendMode = BlendMode.Normal;
            // This layer is bounded to the lower half at opacity 0.5, so the blue fill shows only
            // below y 30, at half strength: B 255 and R about 128 at (40, 40).
            g.PushTransparencyLayer(new RectangleF(0, 30, 60, 30), 0.5f);
            g.FillRectangle(new RectangleF(30, 0, 30, 60), Color.Blue);
            g.PopTransparencyLayer();
        }))
        {
            // red x blue = black; white x blue = blue; half blue over white; nothing beyond the layer's bounds
            Assert.Equal((0xFF000000u, Blue, Red), (bmp[10, 10], bmp[40, 10], bmp[10, 40]));
            Assert.True(B(bmp[40, 40]) == 255 && Math.Abs(R(bmp[40, 40]) - 128) < 3);
        }
    }

    [Fact]
    public void TransformAndInterpolationModes()
    {
        using (var bmp = Draw(g =>
        {
            // In System.Numerics, the left matrix of a product applies first, so the rectangle is
            // scaled to 20x20 and then moved to x 20 to 40; (15, 5) and (41, 5) stay white.
            g.Transform = Matrix3x2.CreateScale(2) * Matrix3x2.CreateTranslation(20, 0);
            g.FillRectangle(new RectangleF(0, 0, 10, 10), Color.Red);
        }))
        {
            Assert.Equal((White, Red, Red, White), (bmp[15, 5], bmp[25, 5], bmp[39, 19], bmp[41, 5]));
        }
        // Stretching a 2-pixel black and white image to 40 px leaves x 15 exactly black only with
        // nearest neighbor; linear and cubic blend it toward white.
        using (var src = new GcBitmap(2, 1, true, 96, 96, false))
        {
            src[0, 0] = 0xFF000000;
            src[1, 0] = White;
            foreach (var mode in new[] { InterpolationMode.NearestNeighbor, InterpolationMode.Linear, InterpolationMode.Cubic })
            {
                using (var bmp = Draw(g =>
                {
                    g.InterpolationMode = mode;
                    Assert.Equal(mode, g.InterpolationMode);
                    g.DrawImage(src, new RectangleF(0, 0, 40, 1));
                }, 40, 1))
                {
                    Assert.True(mode == InterpolationMode.NearestNeighbor == (bmp[15, 0] == 0xFF000000u), mode + " " + bmp[15, 0].ToString("X"));
                }
            }
        }
    }

    [Fact]
    public void SurfaceClearAndPixelsOut()
    {
        using (var g = new GcSkiaGraphics(20, 10, false, Color.Red))
        {
            g.FillRectangle(new RectangleF(10, 0, 10, 10), Color.Blue);
            // a clip that starts left of the surface keeps what lies on it
            using (var gc = g.ToGcBitmap(new Rectangle(-5, 0, 15, 10)))
                Assert.Equal((10, 10, Red), (gc.PixelWidth, gc.PixelHeight, gc[9, 9]));
            using (var gc = new GcBitmap())
            {
                // The clip (10, -2, 100, 5) is cut to x 10 to 20 and y 0 to 3, giving 10x3 with
                // blue at the origin.
                g.ToGcBitmap(gc, new Rectangle(10, -2, 100, 5));
                Assert.Equal((10, 3, Blue), (gc.PixelWidth, gc.PixelHeight, gc[0, 0]));
            }
            // The clip (-1, -1, 12, 2) is cut to x 0 to 11 and y 0 to 1, giving 11x1.
            using (var img = g.ToSkiaImage(new Rectangle(-1, -1, 12, 2)))
                Assert.Equal((11, 1), (img.SKImage.Width, img.SKImage.Height));
            // This surface is not opaque, so clearing to transparent leaves pixels of 0.
            g.Clear(Color.Transparent);
            using (var gc = g.ToGcBitmap())
                Assert.Equal(0u, gc[15, 5]);
            // A rectangle starting at x 20 lies wholly outside the 20-wide surface, so it throws.
            Assert.Throws<Exception>(() => g.ToGcBitmap(new Rectangle(20, 0, 5, 5)));
        }
        Assert.Throws<Exception>(() => new GcSkiaGraphics(0, 10));
    }

    [Fact]
    public void GraphicsOnBitmap_OneAtATime()
    {
        using (var bmp = new GcSkiaBitmap(10, 10))
        {
            // The background color fills the new graphics, so (5, 5) reads white after the red
            // fill. While this graphics is alive, a second CreateGraphics throws, and the drawing
            // is readable through the graphics before Dispose and through the bitmap after it.
            var g = bmp.CreateGraphics(Color.White);
            Assert.Equal("The bitmap already has a graphics; dispose it before creating another one.",
                Assert.Throws<Exception>(() => bmp.CreateGraphics()).Message);
            g.FillRectangle(new RectangleF(0, 0, 5, 5), Color.Red);
            using (var gc = g.ToGcBitmap())
                Assert.Equal(Red, gc[2, 2]);
            g.Dispose();
            Assert.Throws<ObjectDisposedException>(() => g.Clear(Color.Red));
            Assert.Equal((Red, White), (Px(bmp, 4, 4), Px(bmp, 5, 5)));
            using (var g2 = bmp.CreateGraphics())
                g2.FillRectangle(new RectangleF(5, 5, 5, 5), Color.Blue);
            Assert.Equal(Blue, Px(bmp, 9, 9));
        }
    }

    [Fact]
    public void Licensing_KeysRefused_UnlicensedDrawingGoesOn()
    {
        // Any key is refused with ArgumentException, statically and on each instance, yet
        // IsLicensed stays false and drawing still reaches the bitmap.
        Assert.Throws<ArgumentException>(() => GcSkiaBitmap.SetLicenseKey("any key"));
        Assert.Throws<ArgumentException>(() => GcSkiaGraphics.SetLicenseKey("any key"));
        using (var bmp = new GcSkiaBitmap(4, 4))
        {
            Assert.Throws<ArgumentException>(() => bmp.ApplyLicenseKey("any key"));
            Assert.False(bmp.IsLicensed);
            using (var g = bmp.CreateGraphics())
            {
                Assert.Throws<ArgumentException>(() => g.ApplyLicenseKey("any key"));
                Assert.False(g.IsLicensed);
                g.FillRectangle(new RectangleF(0, 0, 4, 4), Color.Red);
            }
            Assert.Equal(Red, Px(bmp, 3, 3));
        }
    }
}
