// Stand-in for outside code: the vendor's text layout. Not a text engine: text appended in one format
// is laid out into lines that break at new lines and, when MaxWidth is set, wrap at spaces; each line
// is one glyph run, glyph ids and advances from the font through SkiaSharp (no shaping, no kerning).
// A right-to-left layout reverses each line: its first glyph is at the right.
using System.Collections.Generic;
using System.Text;

namespace GrapeCity.Documents.Text
{
    /// <summary>A line of a <see cref="TextLayout"/>.</summary>
    public class TextLine
    {
        /// <summary>The top of the line in the layout.</summary>
        public float Position { get; internal set; }

        public float Height { get; internal set; }

        /// <summary>The line's runs in the order of the text.</summary>
        public GlyphRun[] GlyphRuns { get; internal set; }
    }

    /// <summary>Text in one format laid out into lines.</summary>
    public class TextLayout
    {
        private readonly StringBuilder text = new StringBuilder();
        private readonly List<TextLine> lines = new List<TextLine>();
        private TextFormat defaultFormat;
        private bool laidOut;

        /// <summary>Creates a layout measured in units of 1/<paramref name="resolution"/> inch (72: points; 96: pixels).</summary>
        public TextLayout(float resolution = 72f)
        {
            Resolution = resolution;
        }

        /// <summary>The units of the layout per inch.</summary>
        public float Resolution { get; }

        /// <summary>The width the lines wrap at; null for no wrapping.</summary>
        public float? MaxWidth { get; set; }

        public FlowDirection FlowDirection { get; set; }

        public float FontScaleFactor { get; set; } = 1f;

        public float ContentX { get; private set; }

        public float ContentY { get; private set; }

        public float ContentWidth { get; private set; }

        public float ContentHeight { get; private set; }

        public IReadOnlyList<TextLine> Lines => lines;

        /// <summary>Appends text; the layout's text takes this format.</summary>
        public void Append(string value, TextFormat format)
        {
            defaultFormat = format;
            text.Append(value);
            laidOut = false;
        }

        /// <summary>Trims what doesn't fit (the stand-in trims nothing); false if there is nothing to draw.</summary>
        public bool Truncate(TrimmingGranularity granularity)
        {
            if (!laidOut)
                PerformLayout();
            return lines.Count > 0;
        }

        /// <summary>Lays out the text into lines.</summary>
        private void PerformLayout()
        {
            lines.Clear();
            laidOut = true;
            ContentX = ContentY = ContentWidth = ContentHeight = 0f;
            TextFormat format = defaultFormat;
            Font font = format?.Font;
            if (font == null || text.Length == 0)
                return;
            float size = format.FontSize * FontScaleFactor;
            if (!format.FontSizeInGraphicUnits)
                size *= Resolution / 72f;
            float unitsToSize = size / font.UnitsPerEm;
            float widthLimit = MaxWidth.HasValue ? MaxWidth.Value / unitsToSize : float.MaxValue;
            float y = 0f;
            foreach (string paragraph in text.ToString().Replace("\r\n", "\n").Split('\n'))
            {
                List<GlyphInfo> glyphs = new List<GlyphInfo>();
                List<bool> spaces = new List<bool>();
                for (int i = 0; i < paragraph.Length; i += char.IsSurrogatePair(paragraph, i) ? 2 : 1)
                {
                    int cp = char.ConvertToUtf32(paragraph, i);
                    ushort glyph = font.GetGlyph(cp);
                    float advance = font.GetGlyphAdvance(glyph);
                    glyphs.Add(new GlyphInfo { GlyphIndex = glyph, GlyphAdvance = advance, aa = advance });
                    spaces.Add(cp == ' ');
                }
                // greedy wrapping at the last space before the glyph that passes the width
                int start = 0, breakAt = -1;
                float width = 0f, breakWidth = 0f;
                for (int k = 0; k < glyphs.Count; k++)
                {
                    if (spaces[k] && k > start && !spaces[k - 1])
                    {
                        breakAt = k;
                        breakWidth = width;
                    }
                    if (!spaces[k] && breakAt > start && width + glyphs[k].GlyphAdvance > widthLimit)
                    {
                        AddLine(glyphs.GetRange(start, breakAt - start), breakWidth, format, font, unitsToSize, ref y);
                        for (start = breakAt; spaces[start]; start++)
                        {
                        }
                        width = 0f;
                        for (int j = start; j < k; j++)
                            width += glyphs[j].GlyphAdvance;
                    }
                    width += glyphs[k].GlyphAdvance;
                }
                AddLine(glyphs.GetRange(start, glyphs.Count - start), width, format, font, unitsToSize, ref y);
            }
            ContentHeight = y;
            if (FlowDirection == FlowDirection.RightToLeft)
            {
                // each line starts at the right edge and runs leftwards
                float layoutWidth = MaxWidth ?? ContentWidth;
                foreach (TextLine line in lines)
                    line.GlyphRuns[0].Offset = layoutWidth;
                ContentX = layoutWidth - ContentWidth;
            }
        }

        private void AddLine(List<GlyphInfo> glyphs, float width, TextFormat format, Font font, float unitsToSize, ref float y)
        {
            for (int i = 0; i + 1 < glyphs.Count; i++)
                glyphs[i].NextGlyph = glyphs[i + 1];
            GlyphRun run = new GlyphRun(format, unitsToSize, glyphs, FlowDirection == FlowDirection.RightToLeft)
            {
                BaselineOffset = font.Ascent * unitsToSize,
                LineSection = new LineSection(),
            };
            TextLine line = new TextLine
            {
                Position = y,
                Height = (font.Ascent + font.Descent + font.LineGap) * unitsToSize,
                GlyphRuns = new[] { run },
            };
            lines.Add(line);
            y += line.Height;
            if (width * unitsToSize > ContentWidth)
                ContentWidth = width * unitsToSize;
        }
    }
}
