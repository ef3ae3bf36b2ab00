using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging.Skia;
using GrapeCity.Documents.Text;
using SkiaSharp;
using Xunit;

namespace Imaging.Skia.Tests
{
    // Text in DejaVu Sans (Debian's fonts-dejavu-core) at 36 pt: 48 px on the 96 dpi graphics.
    public class TextTests
    {
        private static readonly Font Sans = Font.FromFile("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");
        private static float Em(float fontUnits) => fontUnits * 48f / Sans.UnitsPerEm;

        private static SKBitmap Draw(string text, TextFormat format, float x, float y, float? maxWidth = null,
            FlowDirection flow = FlowDirection.LeftToRight, bool asPath = false)
        {
            format.Font = Sans;
            format.FontSize = 36;
            var layout = new TextLayout { MaxWidth = maxWidth, FlowDirection = flow };
            layout.Append(text, format);
            return Draw(layout, x, y, asPath);
        }

        private static SKBitmap Draw(TextLayout layout, float x, float y, bool asPath = false)
        {
            using (var g = new GcSkiaGraphics(400, 200, false, Color.White) { DrawTextAsPath = asPath })
            {
                g.DrawTextLayout(layout, new PointF(x, y));
                return Pixels(g);
            }
        }

        private static SKBitmap Pixels(GcSkiaGraphics g)
        {
            using (GcSkiaImage image = g.ToSkiaImage())
                return SKBitmap.FromImage(image.SKImage);
        }

        // The bounds of the pixels that are not white, in a part of the bitmap.
        private static SKRectI Ink(SKBitmap bmp, int top = 0, int bottom = int.MaxValue)
        {
            int x0 = int.MaxValue, y0 = int.MaxValue, x1 = -1, y1 = -1;
            for (int y = top; y < Math.Min(bottom, bmp.Height); y++)
                for (int x = 0; x < bmp.Width; x++)
                    if (bmp.GetPixel(x, y) != SKColors.White)
                    {
                        x0 = Math.Min(x0, x); y0 = Math.Min(y0, y); x1 = Math.Max(x1, x); y1 = Math.Max(y1, y);
                    }
            return new SKRectI(x0, y0, x1 + 1, y1 + 1);
        }

        // The rows with ink in a column.
        private static int[] InkRows(SKBitmap bmp, int x)
        {
            var rows = new System.Collections.Generic.List<int>();
            for (int y = 0; y < bmp.Height; y++)
                if (bmp.GetPixel(x, y).Red < 128)
                    rows.Add(y);
            return rows.ToArray();
        }

        [Fact]
        public void DrawTextLayout_PutsGlyphsWhereTheLayoutDoes()
        {
            // "HH HH" is wider than 100 pt: the second "HH" wraps to the next line
            SKBitmap bmp = Draw("HH HH", new TextFormat { ForeColor = Color.Red }, 30, 20, maxWidth: 100);
            float baseline = 20 + Em(Sans.Ascent), lineHeight = Em(Sans.Ascent + Sans.Descent);
            SKRectI first = Ink(bmp, 0, (int)baseline + 2), second = Ink(bmp, (int)baseline + 2);
            // H: left side bearing 201, cap height 1493, advance 1542 font units
            Assert.InRange(first.Left, 30 + Em(201) - 1, 30 + Em(201) + 1);
            Assert.InRange(first.Top, baseline - Em(1493) - 1, baseline - Em(1493) + 1);
            Assert.InRange(first.Bottom, baseline - 1, baseline + 1);
            Assert.InRange(first.Right, 30 + Em(1542 * 2 - 201) - 1, 30 + Em(1542 * 2 - 201) + 1);
            Assert.Equal(first.Left, second.Left);
            Assert.Equal(first.Width, second.Width);
            Assert.InRange(second.Bottom - first.Bottom, lineHeight - 1, lineHeight + 1);
            Assert.Equal(SKColors.Red, bmp.GetPixel(first.Left + 4, first.MidY));
        }

        // Decorations over spaces, which have no ink of their own: a band at the font's position each.
        [Theory]
        [InlineData("underline")]
        [InlineData("strikethrough")]
        [InlineData("double")]
        public void DrawTextLayout_DrawsDecorationLines(string kind)
        {
            var format = new TextFormat { Underline = kind == "underline", Strikethrough = kind == "strikethrough", DoubleUnderline = kind == "double" };
            SKBitmap bmp = Draw("      ", format, 10, 10);
            float baseline = 10 + Em(Sans.Ascent);
            int[] rows = InkRows(bmp, 50);
            Assert.NotEmpty(rows);
            float middle = (rows[0] + rows[rows.Length - 1] + 1) / 2f;
            float expected = baseline - Em(kind == "strikethrough" ? Sans.StrikethroughPosition : Sans.UnderlinePosition);
            Assert.InRange(middle, expected - 1, expected + 1);
            // a double underline is two thinner lines with a gap between them
            int bands = 1;
            for (int i = 1; i < rows.Length; i++)
                if (rows[i] != rows[i - 1] + 1)
                    bands++;
            Assert.Equal(kind == "double" ? 2 : 1, bands);
            Assert.InRange(Ink(bmp).Right, 10 + Em(651 * 6) - 1, 10 + Em(651 * 6) + 1);
        }

        // Three runs of "HH" (3084 font units each) keep their own colours and back colours, in the order of
        // the flow; right to left, the first run ends at the right edge.
        [Theory]
        [InlineData(FlowDirection.LeftToRight)]
        [InlineData(FlowDirection.RightToLeft)]
        public void DrawTextLayout_DrawsEachRunInItsOwnFormat(FlowDirection flow)
        {
            var layout = new TextLayout { FlowDirection = flow };
            layout.Append("HH", new TextFormat { Font = Sans, FontSize = 36, ForeColor = Color.Red });
            layout.Append("HH", new TextFormat { Font = Sans, FontSize = 36, BackColor = Color.Yellow });
            layout.Append("HH", new TextFormat { Font = Sans, FontSize = 36, ForeColor = Color.Blue });
            SKBitmap bmp = Draw(layout, 10, 10);
            float RunLeft(int run) => 10 + Em(3084) * (flow == FlowDirection.LeftToRight ? run : 2 - run);
            // above the capitals, only the back colour has ink
            SKRectI back = Ink(bmp, 12, 13);
            Assert.InRange(back.Left, RunLeft(1) - 1, RunLeft(1) + 1);
            Assert.InRange(back.Right, RunLeft(1) + Em(3084) - 1, RunLeft(1) + Em(3084) + 1);
            Assert.Equal(SKColors.Yellow, bmp.GetPixel(back.MidX, 12));
            // the middle of the first H's stem (201 to 403 font units) of each run
            int stem = (int)(10 + Em(Sans.Ascent) - Em(700));
            Assert.Equal(SKColors.Red, bmp.GetPixel((int)(RunLeft(0) + Em(302)), stem));
            Assert.Equal(SKColors.Black, bmp.GetPixel((int)(RunLeft(1) + Em(302)), stem));
            Assert.Equal(SKColors.Blue, bmp.GetPixel((int)(RunLeft(2) + Em(302)), stem));
        }

        // An underline over runs of 36 and 18 pt on one line is one line: the same rows under both runs,
        // from the first run's start to the second's end.
        [Fact]
        public void DrawTextLayout_JoinsTheUnderlineOfRunsOfDifferentSizes()
        {
            var layout = new TextLayout();
            layout.Append("   ", new TextFormat { Font = Sans, FontSize = 36, Underline = true });
            layout.Append("   ", new TextFormat { Font = Sans, FontSize = 18, Underline = true });
            SKBitmap bmp = Draw(layout, 10, 10);
            int[] large = InkRows(bmp, (int)(10 + Em(651))), small = InkRows(bmp, (int)(10 + Em(651 * 3.5f)));
            Assert.NotEmpty(large);
            Assert.Equal(large, small);
            SKRectI ink = Ink(bmp);
            Assert.InRange(ink.Left, 9, 11);
            Assert.InRange(ink.Right, 10 + Em(651 * 4.5f) - 1, 10 + Em(651 * 4.5f) + 1);
        }

        [Fact]
        public void DrawTextLayout_FillsGlyphsWithABrush()
        {
            var brush = new LinearGradientBrush(Color.Red, new PointF(0, 0), Color.Blue, new PointF(1, 0));
            SKBitmap bmp = Draw("HHHHHH", new TextFormat { FillBrush = brush }, 10, 10);
            SKRectI ink = Ink(bmp);
            SKColor left = bmp.GetPixel(ink.Left + 3, ink.MidY), right = bmp.GetPixel(ink.Right - 4, ink.MidY);
            Assert.True(left.Red > 200 && left.Blue < 60, left.ToString());
            Assert.True(right.Blue > 200 && right.Red < 60, right.ToString());
        }

        // Hollow text strokes the outlines: the middle of H's stem (201 to 403 font units) stays white.
        [Fact]
        public void DrawTextLayout_DrawsHollowTextWithAStrokePen()
        {
            var format = new TextFormat { Hollow = true, StrokePen = new Pen(Color.Blue, 1) };
            SKBitmap bmp = Draw("H", format, 10, 10);
            int y = (int)(10 + Em(Sans.Ascent) - Em(400));
            Assert.Equal(SKColors.White, bmp.GetPixel((int)(10 + Em(302)), y));
            SKColor edge = bmp.GetPixel((int)(10 + Em(201)), y);
            Assert.True(edge.Blue > 200 && edge.Red < 128, edge.ToString());
        }

        // As paths, text has the ink that it has drawn as text.
        [Fact]
        public void DrawTextLayout_DrawsTextAsPaths()
        {
            var format = new TextFormat { ForeColor = Color.Green, Underline = true };
            SKBitmap text = Draw("Hog", format, 10, 10), paths = Draw("Hog", format, 10, 10, asPath: true);
            SKRectI a = Ink(text), b = Ink(paths);
            Assert.True(Math.Abs(a.Left - b.Left) <= 1 && Math.Abs(a.Top - b.Top) <= 1 && Math.Abs(a.Right - b.Right) <= 1 && Math.Abs(a.Bottom - b.Bottom) <= 1, $"{a} {b}");
            int same = 0, inked = 0;
            for (int y = 0; y < text.Height; y++)
                for (int x = 0; x < text.Width; x++)
                    if (text.GetPixel(x, y).Green < 200)
                    {
                        inked++;
                        if (paths.GetPixel(x, y).Green < 200)
                            same++;
                    }
            Assert.True(same > inked * 0.95, $"{same} of {inked}");
        }

        [Fact]
        public void DrawGlyphs_DrawsGlyphIdsAtTheirAdvances()
        {
            ushort h = Sans.GetGlyph('H');
            float advance = 1542f / Sans.UnitsPerEm;
            using (var g = new GcSkiaGraphics(200, 100, false, Color.White))
            {
                // glyph space is y up, one em high: 48 px glyphs with the baseline at y = 70
                g.DrawGlyphs(Sans, new[] { h, h }, new[] { advance * 1.5f, advance }, null, 2, Color.Blue,
                    Matrix3x2.CreateScale(48, -48) * Matrix3x2.CreateTranslation(10, 70));
                SKBitmap bmp = Pixels(g);
                SKRectI ink = Ink(bmp);
                Assert.InRange(ink.Left, 10 + Em(201) - 1, 10 + Em(201) + 1);
                Assert.InRange(ink.Bottom, 69, 71);
                Assert.InRange(ink.Top, 70 - Em(1493) - 1, 70 - Em(1493) + 1);
                // the second H starts one and a half advances on
                Assert.InRange(ink.Right, 10 + Em(1542 * 2.5f - 201) - 1, 10 + Em(1542 * 2.5f - 201) + 1);
                Assert.Equal(SKColors.Blue, bmp.GetPixel(ink.Left + 4, ink.MidY));
            }
        }

        // Right to left, a line starts at the right edge: "W." puts W at the right and the dot to its left.
        [Fact]
        public void DrawTextLayout_LaysOutRightToLeft()
        {
            SKBitmap bmp = Draw("W.", new TextFormat(), 10, 10, maxWidth: 200, flow: FlowDirection.RightToLeft);
            SKRectI ink = Ink(bmp);
            float right = 10 + 200 * 96f / 72f;
            Assert.InRange(ink.Right, right - 2, right + 1);
            SKRectI top = Ink(bmp, ink.Top, ink.Top + 4);
            Assert.True(top.Left > ink.Left + Em(300), $"{top} {ink}");
        }
    }
}
