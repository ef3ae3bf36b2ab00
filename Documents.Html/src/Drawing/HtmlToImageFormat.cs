using System.Drawing;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// Represents a HTML to image converter format.
    /// </summary>
    public class HtmlToImageFormat
    {
        int m_maxTopMargin;
        int m_maxBottomMargin;
        int m_maxLeftMargin;
        int m_maxRightMargin;
        Color m_color = Color.White;
        bool m_fullPage;
        Size m_windowSize = new Size(800, 600);
        int m_maxWindowWidth = 1200;
        int m_maxWindowHeight = 1600;
        RectangleF? m_clip;
        float m_scale=1.0f;
        /// <summary>
        /// Specifies how image is to be converted from html.
        /// </summary>
        /// <param name="fullPage">Specifies whether the entire page is to be captured as image.</param>
        /// <param name="trimMargins">If true. white space around the image is trimmed automatically.</param>
        public HtmlToImageFormat(bool fullPage, bool trimMargins = true)
        {
            FullPage = fullPage;
            if (!trimMargins)
            {
                MaxTopMargin = -1;
                MaxBottomMargin = -1;
                MaxLeftMargin = -1;
                MaxRightMargin = -1;
            }
        }

        /// <summary>
        /// Specify top margin.
        /// <list type="bullet">
        /// <item>
        /// <description>If the value &lt; 0, it will be trimmed.</description>
        /// </item>
        /// <item>
        /// <description>
        /// If the value == 0, it will be default.</description>
        /// </item>
        /// <item>
        /// <description>
        /// If the value &gt; 0, height will be increased to apply specified MaxTopMargin value.</description>
        /// </item>
        /// </list>
        /// </summary>
        public int MaxTopMargin
        {
            get
            {
                return m_maxTopMargin;
            }
            set
            {
                m_maxTopMargin = value;
            }
        }

        /// <summary>
        /// Specify bottom margin.
        /// <list type="bullet">
        /// <item>
        /// <description>If the value &lt; 0, it will be trimmed.</description>
        /// </item>
        /// <item>
        /// <description>
        /// If the value == 0, it will be default.</description>
        /// </item>
        /// <item>
        /// <description>
        /// If the value &gt; 0, height will be increased to apply specified MaxBottomMargin value.</description>
        /// </item>
        /// </list>
        /// </summary>
        public int MaxBottomMargin
        {
            get
            {
                return m_maxBottomMargin;
            }
            set
            {
                m_maxBottomMargin = value;
            }
        }

        /// <summary>
        /// Specify left margin.
        /// <list type="bullet">
        /// <item>
        /// <description>If the value &lt; 0, it will be trimmed.</description>
        /// </item>
        /// <item>
        /// <description>
        /// If the value == 0, it will be default.</description>
        /// </item>
        /// <item>
        /// <description>
        /// If the value &gt; 0, width will be increased to apply specified MaxLeftMargin value.</description>
        /// </item>
        /// </list>
        /// </summary>
        public int MaxLeftMargin
        {
            get
            {
                return m_maxLeftMargin;
            }
            set
            {
                m_maxLeftMargin = value;
            }
        }

        /// <summary>
        /// Specify right margin.
        /// <list type="bullet">
        /// <item>
        /// <description>If the value &lt; 0, it will be trimmed.</description>
        /// </item>
        /// <item>
        /// <description>
        /// If the value == 0, it will be default.</description>
        /// </item>
        /// <item>
        /// <description>
        /// If the value &gt; 0, width will be increased to apply specified MaxRightMargin value.</description>
        /// </item>
        /// </list>
        /// </summary>
        public int MaxRightMargin
        {
            get
            {
                return m_maxRightMargin;
            }
            set
            {
                m_maxRightMargin = value;
            }
        }

        /// <summary>
        /// Background color of the page. Default value is <see cref="Color.White" />. 
        /// </summary>
        public Color DefaultBackgroundColor
        {
            get
            {
                return m_color;
            }
            set
            {
                m_color = value;
            }
        }

        /// <summary>
        /// Specifies whether the scrollable portion of the page is to be converted as image.
        /// </summary>
        public bool FullPage
        {
            get
            {
                return m_fullPage;
            }
            set
            {
                m_fullPage = value;
            }
        }

        /// <summary>
        /// Specifies the size of viewport when the <see cref="FullPage"/> property is equal to <c>true</c>.
        /// </summary>
        /// <remarks>
        /// By default width is 800 and height is 600. When <see cref="FullPage"/> is <c>false</c>, the <see cref="MaxWindowWidth"/> and <see cref="MaxWindowHeight"/> properties are used instead.
        /// </remarks>
        public Size WindowSize
        {
            get
            {
                return m_windowSize;
            }
            set
            {
                m_windowSize = value;
            }
        }

        /// <summary>
        /// Specifies the maximum width of the viewport when the <see cref="FullPage"/> property is equal to <c>false</c>, .
        /// </summary>
        /// <remarks>
        /// Default value is 1200. Use <see cref="WindowSize"/> property to set the window size to some common value.
        /// </remarks>
        public int MaxWindowWidth
        {
            get
            {
                return m_maxWindowWidth;
            }
            set
            {
                m_maxWindowWidth = value;
            }
        }

        /// <summary>
        /// Specifies the maximum height of the viewport when the <see cref="FullPage"/> property is equal to <c>false</c>, .
        /// </summary>
        /// <remarks>
        /// Default value is 1600. Use <see cref="WindowSize"/> property to set the window size to some common value.
        /// </remarks>
        public int MaxWindowHeight
        {
            get
            {
                return m_maxWindowHeight;
            }
            set
            {
                m_maxWindowHeight = value;
            }
        }

        /// <summary>
        /// Specifies an area of a page to generate an image from either a full page screenshot or the current viewport.
        /// </summary>
        public RectangleF? Clip { get => m_clip; set => m_clip = value; }

        /// <summary>
        /// Specifies the scale of the generated image.
        /// </summary>
        public float Scale { get => m_scale; set => m_scale = value; }

        internal static HtmlToImageFormat Default= new HtmlToImageFormat(true, true);
    }

}
