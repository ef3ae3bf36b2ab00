// Stand-in for outside (vendor) code: the imaging library's messages that Documents.Imaging.Skia reads.
// Hidden resource names have their own name as the value.
namespace GrapeCity.Documents.Imaging.Localization
{
    public static class Strings
    {
        public static string GcBitmap_NoImage => "The GcBitmap has no image.";

        public static string gn => "gn";
    }
}
