// The option and quality enums that this library passes straight to SkiaSharp are SkiaSharp's own.
global using JpegDownsample = SkiaSharp.SKJpegEncoderDownsample;
global using JpegAlphaOption = SkiaSharp.SKJpegEncoderAlphaOption;
global using PngFilterFlags = SkiaSharp.SKPngEncoderFilterFlags;
global using ResizeQuality = SkiaSharp.SKFilterQuality;
