/*
 * Holds PNG encoder settings: filter flags and a zlib level clamped to 0–9, defaulting to all
 * filters and level 7.
 */
using System;
using SkiaSharp;

namespace GrapeCity.Documents.Imaging.Skia
{
    public class PngOptions
    {
        private PngFilterFlags filterFlags = PngFilterFlags.AllFilters;
        private int zlibLevel = 7;

        public PngFilterFlags FilterFlags
        {
            get => filterFlags;
            set => filterFlags = value;
        }

        public int ZLibLevel
        {
            get => zlibLevel;
            // Out-of-range levels are clamped: 12 becomes 9 and -1 becomes 0.
            set => zlibLevel = Math.Max(0, Math.Min(9, value));
        }

        internal SKPngEncoderOptions ToEncoderOptions()
        {
            return new SKPngEncoderOptions(filterFlags, zlibLevel);
        }

        /// <summary>
        /// A shared default instance, used when a save call gets null options.
        /// </summary>
        internal static readonly PngOptions Default = new PngOptions();
    }
}
