/*
 * Describes paper margins for PDF output, with constructors for no margin, one uniform margin, a
 * horizontal/vertical pair, or four explicit sides. Every side starts at zero through its
 * initializer, so the parameterless constructor gives an all-zero margin. Values are stored
 * exactly as given, with no clamping or range check, so negative margins are kept. The
 * constructors only assign the four properties, which stay settable afterwards.
 */
namespace GrapeCity.Documents.Html
{
    /// <summary>
    /// Paper margins.
    /// </summary>
    public class PdfMargins
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfMargins"/> class.
        /// </summary>
        public PdfMargins() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfMargins"/> class
        /// with a uniform margin.
        /// </summary>
        /// <param name="uniformMargin">Margin to apply to all sides of the document.</param>
        public PdfMargins(float uniformMargin)
        {
            // Example: new PdfMargins(10) gives Left, Top, Right and Bottom all equal to 10.
            Left = uniformMargin;
            Top = uniformMargin;
            Right = uniformMargin;
            Bottom = uniformMargin;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfMargins"/> class
        /// with horizontal and vertical margins.
        /// </summary>
        /// <param name="leftRight">Margin to apply to left and right margins of the document.</param>
        /// <param name="topBottom">Margin to apply to top and bottom margins of the document.</param>
        public PdfMargins(float leftRight, float topBottom)
        {
            // The horizontal value comes first: new PdfMargins(5, 20) gives Left = Right = 5 and
            // Top = Bottom = 20.
            Left = leftRight;
            Top = topBottom;
            Right = leftRight;
            Bottom = topBottom;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfMargins"/> class
        /// with margins for all four sides.
        /// </summary>
        /// <param name="left">Left margin.</param>
        /// <param name="top">Top margin.</param>
        /// <param name="right">Right margin.</param>
        /// <param name="bottom">Bottom margin.</param>
        public PdfMargins(float left, float top, float right, float bottom)
        {
            // The order is left, top, right, bottom, not the top-first clockwise order CSS uses,
            // so (1, 2, 3, 4) means Left 1, Top 2, Right 3, Bottom 4.
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Gets or sets the left margin.
        /// </summary>
        public float Left { get; set; } = 0f;

        /// <summary>
        /// Gets or sets the top margin.
        /// </summary>
        public float Top { get; set; } = 0f;

        /// <summary>
        /// Gets or sets the right margin.
        /// </summary>
        public float Right { get; set; } = 0f;

        /// <summary>
        /// Gets or sets the bottom margin.
        /// </summary>
        public float Bottom { get; set; } = 0f;
    }
}
