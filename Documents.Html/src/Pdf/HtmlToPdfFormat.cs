/*
 * Holds the settings used when HTML is rendered to PDF and then placed on a GcPdfGraphics: page
 * background color, whether background graphics are printed, browser window size, print scale, and
 * whether the full page or a bounded page is used. Defaults are a white background, backgrounds
 * printed, an 800×600 window and scale 1.
 */
using System.Drawing;

namespace GrapeCity.Documents.Pdf {
    /// <summary>
    /// HTMLをPDFに出力する際の詳細指定を行います
    /// </summary>
    public class HtmlToPdfFormat {
        /// <summary>
        /// ページの背景色を指定します。
        /// XMLページを出力する場合、無指定だと白背景になります。
        /// </summary>
        public Color DefaultBackgroundColor { get; set; } = Color.White;
        
        /// <summary>
        /// 背景色及び背景画像を出力するかどうかを取得または設定します。
        /// </summary>
        public bool DisplayBackgroundGraphics { get; set; } = true;

        /// <summary>
        /// HTML表示領域の大きさ
        /// </summary>
        public Size WindowSize { get; set; } = new Size(800, 600);

        /// <summary>
        /// ページを印刷するために使用されるスケール係数
        /// </summary>
        public float Scale { get; set; } = 1;

        /// <summary>
        /// <para>指定したParent要素から最も外側のBox要素までの範囲(ページに収まる大きさ)が出力対象とするならTrue、ページサイズいっぱいか出力対象とするならFalse</para>
        /// <para>※一旦、内部の状態をページ最大に拡張して要素サイズを計算してからPDF出力を開始するため、Falseにしてもページに収まらない場合がある。</para>
        /// <para>(「width」:1000%などブラウザ依存の値を指定している場合、合わせて「HtmlToPdfFormat.WindowSize」を800×600から100×100などに狭めることで、ページサイズを適正化する事が出来ます。)</para>
        /// </summary>
		public bool FullPage { get; set; }

        /// <summary>
        /// FullPage=Falseの場合のみ有効な、PDF出力の横幅上限
        /// </summary>
        public float? MaxPageWidth { get; set; }

        /// <summary>
        /// FullPage=Falseの場合のみ有効な、PDF出力の縦幅上限
        /// </summary>
        public float? MaxPageHeight { get; set; }

        /// <summary>
        /// FullPage=Trueのデフォルトの初期設定
        /// </summary>
        internal static HtmlToPdfFormat DefaultFormat = new HtmlToPdfFormat(true);

        /// <summary>
        /// HTMLをPDFに出力する際の詳細指定を行います
        /// </summary>
        /// <param name="fullPage">
        /// <para>指定したParent要素から最も外側のBox要素までの範囲(ページに収まる大きさ)が出力対象とするならTrue、ページサイズいっぱいか出力対象とするならFalse</para>
        /// <para>※一旦、内部の状態をページ最大に拡張して要素サイズを計算してからPDF出力を開始するため、Falseにしてもページに収まらない場合がある。</para>
        /// <para>(「width」:1000%などブラウザ依存の値を指定している場合、合わせて「HtmlToPdfFormat.WindowSize」を800×600から100×100などに狭めることで、ページサイズを適正化する事が出来ます。)</para>
        /// </param>
        public HtmlToPdfFormat(bool fullPage) {
            // The constructor sets only FullPage; every other property keeps its initializer, so
            // new HtmlToPdfFormat(false) gives 200×200 point pages in GcPdfGraphicsExt unless
            // MaxPageWidth and MaxPageHeight are set.
            FullPage = fullPage;
        }
    }
}
