/*
 * Holds JPEG encoder settings: quality, clamped to 0–100 with 95 as the default, plus downsampling
 * and alpha handling, converted to Skia's encoder options when saving.
 */
using System;
using SkiaSharp;

namespace GrapeCity.Documents.Imaging.Skia
{
    public class JpegOptions
    {
        private int quality = 95;
        private JpegDownsample downsample;
        private JpegAlphaOption alphaOption;

        public int Quality
        {
            get => quality;
            // Out-of-range values are clamped: 150 becomes 100 and -5 becomes 0.
            set => quality = Math.Max(0, Math.Min(100, value));
        }

        public JpegDownsample Downsample
        {
            get => downsample;
            set => downsample = value;
        }

        public JpegAlphaOption AlphaOption
        {
            get => alphaOption;
            set => alphaOption = value;
        }

        internal SKJpegEncoderOptions ToEncoderOptions()
        {
            return new SKJpegEncoderOptions(quality, downsample, alphaOption);
        }

        /// <summary>
        /// A shared default instance, used when a save call gets null options.
        /// </summary>
        internal static readonly JpegOptions Default = new JpegOptions();
    }
}
