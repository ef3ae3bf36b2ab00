// Stand-in for outside code: the vendor's text format (font, size, colours and decorations of text).
using System.Drawing;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Text
{
    /// <summary>The format of the text appended to a <see cref="TextLayout"/>.</summary>
    public class TextFormat
    {
        public Font Font { get; set; }

        /// <summary>The font size in points (or in graphic units when <see cref="FontSizeInGraphicUnits"/> is set).</summary>
        public float FontSize { get; set; } = 12f;

        public bool FontSizeInGraphicUnits { get; set; }

        public Color ForeColor { get; set; } = Color.Black;

        /// <summary>The colour behind the text (transparent: none).</summary>
        public Color BackColor { get; set; } = Color.Transparent;

        /// <summary>A brush that fills the glyphs instead of <see cref="ForeColor"/>.</summary>
        public Brush FillBrush { get; set; }

        /// <summary>A pen that strokes the glyphs' outlines.</summary>
        public Pen StrokePen { get; set; }

        /// <summary>Draws only the glyphs' outlines.</summary>
        public bool Hollow { get; set; }

        public bool Underline { get; set; }

        public bool DoubleUnderline { get; set; }

        public bool Strikethrough { get; set; }

        /// <summary>Synthesizes italic when the font is upright.</summary>
        public bool FontItalic { get; set; }

        /// <summary>Synthesizes bold when the font is not bold.</summary>
        public bool FontBold { get; set; }

        /// <summary>Scales the glyphs' width.</summary>
        public float CharWidthFactor { get; set; } = 1f;

        /// <summary>The colours of a colour font's palette (the stand-in passes them on, unused).</summary>
        public Color[] Palette { get; set; }

        public bool UnderlineOrDoubleUnderline => Underline || DoubleUnderline;

        /// <summary>True if the text has a decoration line.</summary>
        public bool aa => Underline || DoubleUnderline || Strikethrough;

        /// <summary>True if the glyphs' width is scaled.</summary>
        public bool ad => CharWidthFactor != 1f;
    }
}
