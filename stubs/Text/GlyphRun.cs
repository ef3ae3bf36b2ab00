// Stand-in for outside code: the vendor's glyph runs, the pieces of a laid out line that share a format.
// Sizes are in the layout's units; glyph advances and placements in font units.
using System.Collections.Generic;

namespace GrapeCity.Documents.Text
{
    /// <summary>A glyph of a run, linked to the next one.</summary>
    public class GlyphInfo
    {
        public ushort GlyphIndex { get; set; }

        /// <summary>The advance in font units.</summary>
        public float GlyphAdvance { get; set; }

        public float XPlacement { get; set; }

        public float YPlacement { get; set; }

        /// <summary>The glyph's width from its origin, in font units, that a right-to-left run draws it back by.</summary>
        public float aa { get; set; }

        public GlyphInfo NextGlyph { get; set; }
    }

    /// <summary>A section of a line (the stand-in has one per line).</summary>
    public class LineSection
    {
    }

    /// <summary>An object placed inline in text (the stand-in makes none).</summary>
    public class InlineObject
    {
    }

    /// <summary>Glyphs of one format on a line.</summary>
    public class GlyphRun
    {
        internal GlyphRun(TextFormat format, float fontUnitsToSize, List<GlyphInfo> glyphs, bool rightToLeft)
        {
            Format = format;
            FontUnitsToSize = fontUnitsToSize;
            GlyphCount = glyphs.Count;
            FirstGlyph = glyphs.Count > 0 ? glyphs[0] : null;
            float advance = 0f;
            foreach (GlyphInfo glyph in glyphs)
                advance += glyph.GlyphAdvance;
            Length = advance * fontUnitsToSize;
            RightToLeft = rightToLeft;
        }

        public TextFormat Format { get; }

        /// <summary>The length of the run along the line.</summary>
        public float Length { get; }

        /// <summary>Where the run starts on the line: its left edge, or its right edge when <see cref="RightToLeft"/>.</summary>
        public float Offset { get; internal set; }

        /// <summary>The baseline's distance from the top of the line.</summary>
        public float BaselineOffset { get; internal set; }

        /// <summary>The factor from font units to the layout's units.</summary>
        public float FontUnitsToSize { get; }

        public int GlyphCount { get; }

        public GlyphInfo FirstGlyph { get; }

        public bool RightToLeft { get; }

        public LineSection LineSection { get; internal set; }

        public bool IsTab { get; }

        public TabStopLeader TabStopLeader { get; }

        public InlineObject InlineObject { get; }

        /// <summary>True if the run draws no decoration lines.</summary>
        public bool p { get; }

        /// <summary>True if the run's decoration line is drawn once along its whole span (at the span's first run).</summary>
        public bool q { get; }

        /// <summary>True if the run's decoration line is filled as a rectangle rather than stroked.</summary>
        public bool r { get; }
    }
}
