/*
 * Holds WEBP encoder settings: lossy or lossless compression and a quality clamped to 0–100,
 * defaulting to lossy at 75.
 */
using System;
using SkiaSharp;

namespace GrapeCity.Documents.Imaging.Skia
{
    public class WebpOptions
    {
        private int quality = 75;
        private bool lossless = false;

        public int Quality
        {
            get => quality;
            // Clamped like JPEG quality: 120 becomes 100 and -3 becomes 0.
            set => quality = Math.Max(0, Math.Min(100, value));
        }

        public bool Lossless
        {
            get => lossless;
            set => this.lossless = value;
        }

        internal SKWebpEncoderOptions ToEncoderOptions()
        {
            // The quality value is passed to Skia in both the lossy and lossless modes.
            return new SKWebpEncoderOptions(lossless ? SKWebpEncoderCompression.Lossless : SKWebpEncoderCompression.Lossy, this.quality);
        }

        internal static readonly WebpOptions Default = new WebpOptions();
    }
}
