// Stand-in for outside code: the vendor's text layout. Not a text engine: text appended in several
// formats is laid out into lines that break at new lines and, when MaxWidth is set, wrap at spaces; a
// line holds one glyph run for each stretch of one format, glyph ids and advances from each format's
// font through SkiaSharp (no shaping, no kerning, no bidi). A right-to-left layout reverses each line:
// its first glyph is at the right.
using System;
using System.Collections.Generic;
using System.Linq;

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

    /// <summary>Text in one or more formats laid out into lines.</summary>
    public class TextLayout
    {
        private readonly List<KeyValuePair<string, TextFormat>> pieces = new List<KeyValuePair<string, TextFormat>>();
        private readonly List<TextLine> lines = new List<TextLine>();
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

        /// <summary>Appends text in its own format.</summary>
        public void Append(string value, TextFormat format)
        {
            pieces.Add(new KeyValuePair<string, TextFormat>(value, format));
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
            if (pieces.Sum(p => p.Key.Length) == 0 || pieces.Exists(p => p.Value?.Font == null))
                return;
            float widthLimit = MaxWidth ?? float.MaxValue;
            float y = 0f;
            List<GlyphInfo> glyphs = new List<GlyphInfo>();
            List<TextFormat> formats = new List<TextFormat>();
            List<bool> spaces = new List<bool>();
            float Advance(int k) => glyphs[k].GlyphAdvance * UnitsToSize(formats[k]);
            // a paragraph's lines: greedy wrapping at the last space before the glyph that passes the width
            void AddParagraph(TextFormat emptyFormat)
            {
                int start = 0, breakAt = -1;
                float width = 0f;
                for (int k = 0; k < glyphs.Count; k++)
                {
                    if (spaces[k] && k > start && !spaces[k - 1])
                        breakAt = k;
                    if (!spaces[k] && breakAt > start && width + Advance(k) > widthLimit)
                    {
                        AddLine(glyphs, formats, start, breakAt, emptyFormat, ref y);
                        for (start = breakAt; spaces[start]; start++)
                        {
                        }
                        width = 0f;
                        for (int j = start; j < k; j++)
                            width += Advance(j);
                    }
                    width += Advance(k);
                }
                AddLine(glyphs, formats, start, glyphs.Count, emptyFormat, ref y);
                glyphs.Clear();
                formats.Clear();
                spaces.Clear();
            }
            TextFormat format = null;
            foreach (KeyValuePair<string, TextFormat> piece in pieces)
            {
                string value = piece.Key.Replace("\r\n", "\n");
                format = piece.Value;
                for (int i = 0; i < value.Length; i += char.IsSurrogatePair(value, i) ? 2 : 1)
                {
                    if (value[i] == '\n')
                    {
                        AddParagraph(format);
                        continue;
                    }
                    int cp = char.ConvertToUtf32(value, i);
                    ushort glyph = format.Font.GetGlyph(cp);
                    float advance = format.Font.GetGlyphAdvance(glyph);
                    glyphs.Add(new GlyphInfo { GlyphIndex = glyph, GlyphAdvance = advance, aa = advance });
                    formats.Add(format);
                    spaces.Add(cp == ' ');
                }
            }
            AddParagraph(format);
            ContentHeight = y;
            if (FlowDirection == FlowDirection.RightToLeft)
            {
                // each line starts at the right edge and its runs run leftwards
                float layoutWidth = MaxWidth ?? ContentWidth;
                foreach (TextLine line in lines)
                {
                    float x = layoutWidth;
                    foreach (GlyphRun run in line.GlyphRuns)
                    {
                        run.Offset = x;
                        x -= run.Length;
                    }
                }
                ContentX = layoutWidth - ContentWidth;
            }
        }

        /// <summary>The factor from a format's font units to the layout's units.</summary>
        private float UnitsToSize(TextFormat format)
        {
            float size = format.FontSize * FontScaleFactor;
            if (!format.FontSizeInGraphicUnits)
                size *= Resolution / 72f;
            return size / format.Font.UnitsPerEm;
        }

        // Adds the line of glyphs start to end: a run for each stretch of one format (an empty line is one
        // empty run), on the baseline of the largest ascent, as high as its highest run.
        private void AddLine(List<GlyphInfo> glyphs, List<TextFormat> formats, int start, int end, TextFormat emptyFormat, ref float y)
        {
            List<GlyphRun> runs = new List<GlyphRun>();
            LineSection section = new LineSection();
            float offset = 0f, ascent = 0f, height = 0f;
            for (int i = start; i < end || runs.Count == 0;)
            {
                TextFormat format = i < end ? formats[i] : emptyFormat;
                int next = i;
                while (next < end && formats[next] == format)
                    next++;
                List<GlyphInfo> runGlyphs = glyphs.GetRange(i, next - i);
                for (int k = 0; k + 1 < runGlyphs.Count; k++)
                    runGlyphs[k].NextGlyph = runGlyphs[k + 1];
                Font font = format.Font;
                float unitsToSize = UnitsToSize(format);
                GlyphRun run = new GlyphRun(format, unitsToSize, runGlyphs, FlowDirection == FlowDirection.RightToLeft)
                {
                    Offset = offset,
                    LineSection = section,
                };
                runs.Add(run);
                offset += run.Length;
                ascent = Math.Max(ascent, font.Ascent * unitsToSize);
                height = Math.Max(height, (font.Ascent + font.Descent + font.LineGap) * unitsToSize);
                i = next;
            }
            foreach (GlyphRun run in runs)
                run.BaselineOffset = ascent;
            lines.Add(new TextLine { Position = y, Height = height, GlyphRuns = runs.ToArray() });
            y += height;
            if (offset > ContentWidth)
                ContentWidth = offset;
        }
    }
}
