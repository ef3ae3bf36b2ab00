namespace GrapeCity.Documents.Imaging.Skia.Localization
{
    /// <summary>
    /// The messages of the Skia imaging classes.
    /// </summary>
    internal static class Strings
    {
        internal static string ZeroImageSize => "The image width and height must be greater than zero.";

        /// <summary>{0}: the pixel count, {1}: the largest pixel count, {2}: the class.</summary>
        internal static string TooManyPixels => "The image has {0} pixels, more than the {1} that {2} allows.";

        internal static string ImageRequired => "The bitmap has no image.";

        internal static string TooManyGraphics => "The bitmap already has a graphics; dispose it before creating another one.";

        internal static string CannotReadImageFromStream => "Cannot read the image from a stream that is not readable.";

        /// <summary>{0}: the decoder's result.</summary>
        internal static string ImageLoadingFailed => "Loading the image failed: {0}.";

        /// <summary>{0}: the image encoding.</summary>
        internal static string NotSupportedImageFormat => "The image format {0} is not supported.";

        internal static string ClipRegionRemovedInWrongOrder => "Clip regions and transparency layers must be removed in the reverse order of their creation.";

        internal static string ClipRegionIsInUse => "The clip region is already in use.";
    }
}
