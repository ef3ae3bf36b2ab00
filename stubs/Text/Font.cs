// Stand-in for outside code: the vendor's font, a face loaded from a font file whose glyphs and
// metrics are read through SkiaSharp. Metrics are in font units (y up, as the font's tables give them).
using System;
using System.IO;
using SkiaSharp;

namespace GrapeCity.Documents.Text
{
    /// <summary>A font face loaded from a .ttf/.otf file.</summary>
    public class Font
    {
        private readonly SKTypeface typeface;
        private readonly SKFont unitFont;

        private Font(string fileName, int faceIndex, SKTypeface typeface)
        {
            FileName = fileName;
            FaceIndex = faceIndex;
            this.typeface = typeface;
            UnitsPerEm = typeface.UnitsPerEm;
            // an SKFont one em in size measures in font units
            unitFont = new SKFont(typeface, UnitsPerEm) { Hinting = SKFontHinting.None, Subpixel = true, LinearMetrics = true };
            SKFontMetrics m = unitFont.Metrics;
            Ascent = -m.Ascent;
            Descent = m.Descent;
            LineGap = m.Leading;
            // Skia gives the top of the underline and the bottom of the strikeout, y down; these are their middles, y up
            UnderlineThickness = m.UnderlineThickness ?? UnitsPerEm * 0.05f;
            UnderlinePosition = -((m.UnderlinePosition ?? UnitsPerEm * 0.1f) + UnderlineThickness * 0.5f);
            StrikethroughThickness = m.StrikeoutThickness ?? UnderlineThickness;
            StrikethroughPosition = -((m.StrikeoutPosition ?? -UnitsPerEm * 0.25f) - StrikethroughThickness * 0.5f);
            uint[] tags = typeface.GetTableTags();
            IsColorFont = Array.IndexOf(tags, Tag("COLR")) >= 0 || Array.IndexOf(tags, Tag("CBDT")) >= 0 || Array.IndexOf(tags, Tag("sbix")) >= 0 || Array.IndexOf(tags, Tag("SVG ")) >= 0;
            PostScript = Array.IndexOf(tags, Tag("CFF ")) >= 0 || Array.IndexOf(tags, Tag("CFF2")) >= 0;
            // 'post' table: italicAngle is a 16.16 fixed number at offset 4
            if (typeface.TryGetTableData(Tag("post"), out byte[] post) && post.Length >= 8)
                ItalicAngle = ((post[4] << 24) | (post[5] << 16) | (post[6] << 8) | post[7]) / 65536f;
        }

        /// <summary>Loads the first (or the given) face of a font file.</summary>
        public static Font FromFile(string path, int faceIndex = 0)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("Font file not found.", path);
            SKTypeface typeface = SKTypeface.FromFile(path, faceIndex);
            if (typeface == null)
                throw new ArgumentException("Not a font file: " + path, nameof(path));
            return new Font(path, faceIndex, typeface);
        }

        private static uint Tag(string s) => (uint)(s[0] << 24 | s[1] << 16 | s[2] << 8 | s[3]);

        /// <summary>The file the font was loaded from.</summary>
        public string FileName { get; }

        /// <summary>The index of the face in the file.</summary>
        public int FaceIndex { get; }

        public int UnitsPerEm { get; }

        public int GlyphCount => typeface.GlyphCount;

        public float Ascent { get; }

        public float Descent { get; }

        public float LineGap { get; }

        public float UnderlinePosition { get; }

        public float UnderlineThickness { get; }

        public float StrikethroughPosition { get; }

        public float StrikethroughThickness { get; }

        /// <summary>The slant of the face in degrees (0 for an upright face).</summary>
        public float ItalicAngle { get; }

        public int WeightClass => typeface.FontWeight;

        public bool FontBold => typeface.IsBold;

        /// <summary>True if the face itself is italic.</summary>
        public bool cc => typeface.IsItalic;

        /// <summary>True if the font has colour glyphs (COLR, CBDT, sbix or SVG tables).</summary>
        public bool IsColorFont { get; }

        /// <summary>True if the glyphs are PostScript (CFF) outlines.</summary>
        public bool PostScript { get; }

        /// <summary>The glyph of a Unicode code point (0 when the font lacks it).</summary>
        public ushort GetGlyph(int codePoint) => unitFont.GetGlyph(codePoint);

        /// <summary>The advance of a glyph in font units.</summary>
        public float GetGlyphAdvance(ushort glyph)
        {
            float[] widths = new float[1];
            unitFont.GetGlyphWidths(new ushort[] { glyph }, widths, Span<SKRect>.Empty, null);
            return widths[0];
        }

        /// <summary>The outline of a glyph in font units, y down.</summary>
        public SKPath GetGlyphOutline(ushort glyph) => unitFont.GetGlyphPath(glyph);
    }
}
