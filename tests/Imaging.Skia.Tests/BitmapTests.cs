/*
 * Tests for GcSkiaBitmap: creating and clearing it, loading it whole or clipped from a file,
 * stream, GcBitmap or Image, saving PNG, JPEG and WEBP, cloning, resizing, clipping, discarding,
 * converting out, and the errors. Most tests start from RedBlue's 20x10 half-red, half-blue bitmap
 * and check pixels near the column 9/10 border, reading them through Px so that every check also
 * goes through ToGcBitmap. A clip rectangle that reaches past the image is cut down to the image,
 * as the size asserts show, while one lying wholly outside throws.
 */
using System;
using System.Drawing;
using System.IO;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Imaging.Skia;
using SkiaSharp;
using Xunit;

public class BitmapTests
{
    /// <summary>
    /// Colors are packed ARGB with alpha in the top byte, as GcBitmap's indexer returns them;
    /// GraphicsTests imports these constants through using static.
    /// </summary>
    internal const uint Red = 0xFFFF0000, Blue = 0xFF0000FF, White = 0xFFFFFFFF;

    // A 20x10 bitmap: left half red, right half blue.
    internal static GcSkiaBitmap RedBlue()
    {
        var bmp = new GcSkiaBitmap(20, 10);
        bmp.Clear(Color.Red);
        // Only x 10 to 19 is cleared to blue, so column 9 stays red and column 10 is blue; later
        // asserts test both sides of this border.
        bmp.Clear(Color.Blue, new Rectangle(10, 0, 10, 10));
        return bmp;
    }

    /// <summary>
    /// Each call copies the whole bitmap into a new GcBitmap to read one [x, y] pixel and then
    /// disposes that copy.
    /// </summary>
    internal static uint Px(GcSkiaBitmap bmp, int x, int y)
    {
        using (var gc = bmp.ToGcBitmap())
            return gc[x, y];
    }

    [Fact]
    public void CreateAndClear()
    {
        using (var bmp = RedBlue())
        {
            Assert.Equal(20, bmp.PixelWidth);
            // The two-argument constructor gives a bitmap that is not opaque; the third argument
            // true makes it opaque, and that flag carries over to ToGcBitmap.
            Assert.False(bmp.Opaque);
            Assert.Equal(Red, Px(bmp, 9, 5));
            Assert.Equal(Blue, Px(bmp, 10, 5));
        }
        using (var bmp = new GcSkiaBitmap(4, 4, true))
        {
            bmp.Clear(Color.Red);
            Assert.True(bmp.Opaque);
            using (var gc = bmp.ToGcBitmap())
                Assert.Equal((true, Red), (gc.Opaque, gc[3, 3]));
        }
    }

    [Fact]
    public void LoadFromFileAndStream_WholeAndClipped()
    {
        string file = Path.GetTempFileName();
        try
        {
            using (var src = RedBlue())
                src.SaveAsPng(file);
            using (var bmp = new GcSkiaBitmap(file))
                Assert.Equal(Blue, Px(bmp, 19, 9));
            // The clip (8, 2, 4, 100) on a 20x10 image is cut to height 10 - 2 = 8, giving 4x8;
            // local x 1 is source x 9 (red) and local x 2 is source x 10 (blue).
            using (var bmp = new GcSkiaBitmap(file, new Rectangle(8, 2, 4, 100)))
            {
                Assert.Equal((4, 8), (bmp.PixelWidth, bmp.PixelHeight));
                Assert.Equal(Red, Px(bmp, 1, 0));
                Assert.Equal(Blue, Px(bmp, 2, 0));
            }
            using (var fs = File.OpenRead(file))
            using (var bmp = new GcSkiaBitmap(fs))
                Assert.Equal(Red, Px(bmp, 0, 0));
            using (var fs = File.OpenRead(file))
            using (var bmp = new GcSkiaBitmap(fs, new Rectangle(-5, 0, 15, 3)))
            {
                Assert.Equal((10, 3), (bmp.PixelWidth, bmp.PixelHeight));
                Assert.Equal(Red, Px(bmp, 9, 2));
            }
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void LoadClipped_WebpDecodesTheSubset()
    {
        // WEBP decodes a subset itself (PNG is cut after decoding): the subset lands in the right place
        var ms = new MemoryStream();
        using (var src = RedBlue())
            src.SaveAsWebp(ms, new WebpOptions { Lossless = true });
        ms.Position = 0;
        // The clip (8, 2, 4, 4) has to map to source x 8 to 11, so the red-to-blue border must
        // fall between local x 1 and 2 whether the decoder or a later cut produced the subset.
        using (var bmp = new GcSkiaBitmap(ms, new Rectangle(8, 2, 4, 4)))
        {
            Assert.Equal((4, 4), (bmp.PixelWidth, bmp.PixelHeight));
            Assert.Equal(Red, Px(bmp, 1, 3));
            Assert.Equal(Blue, Px(bmp, 2, 3));
        }
    }

    [Fact]
    public void FromGcBitmapAndFromImage()
    {
        using (var gc = new GcBitmap(3, 2, false, 96, 96, false))
        {
            // The unpremultiplied half-alpha value must come back unchanged, and pixels never set
            // read 0.
            gc[1, 1] = 0x80FF0000; // half transparent red, not premultiplied
            using (var bmp = new GcSkiaBitmap(gc))
            {
                Assert.Equal((3, 2), (bmp.PixelWidth, bmp.PixelHeight));
                Assert.Equal(0x80FF0000u, Px(bmp, 1, 1));
                Assert.Equal(0u, Px(bmp, 0, 0));
            }
        }
        var ms = new MemoryStream();
        using (var src = RedBlue())
            src.SaveAsPng(ms);
        using (var img = GrapeCity.Documents.Drawing.Image.FromBytes(ms.ToArray()))
        using (var bmp = new GcSkiaBitmap(img, new Rectangle(10, 0, 5, 5)))
            Assert.Equal(Blue, Px(bmp, 0, 0));
        using (var img = GrapeCity.Documents.Drawing.Image.FromStream(new MemoryStream(ms.ToArray())))
        using (var bmp = new GcSkiaBitmap(img))
            Assert.Equal(Red, Px(bmp, 0, 0));
    }

    [Fact]
    public void FromImage_NotSupportedFormatThrows()
    {
        // The buffer carries only the "BM" BMP signature; Image accepts it, and GcSkiaBitmap
        // refuses it with a message naming the Bmp format.
        var bmpFile = new byte[64];
        bmpFile[0] = (byte)'B';
        bmpFile[1] = (byte)'M';
        using (var img = GrapeCity.Documents.Drawing.Image.FromBytes(bmpFile))
            Assert.Contains("Bmp", Assert.Throws<Exception>(() => new GcSkiaBitmap(img)).Message);
    }

    [Fact]
    public void SaveAsPngJpegWebp_ToFileAndStream()
    {
        string file = Path.GetTempFileName();
        try
        {
            using (var bmp = RedBlue())
            {
                // Each entry saves once to a stream with explicit options and once to a file with
                // defaults; both outputs are checked for their encoded format and for a blue pixel
                // at (15, 5).
                var saves = new (Action<Stream> toStream, Action<string> toFile, SKEncodedImageFormat format)[]
                {
                    (s => bmp.SaveAsPng(s, new PngOptions { ZLibLevel = 9 }), f => bmp.SaveAsPng(f), SKEncodedImageFormat.Png),
                    (s => bmp.SaveAsJpeg(s, new JpegOptions { Quality = 100 }), f => bmp.SaveAsJpeg(f), SKEncodedImageFormat.Jpeg),
                    (s => bmp.SaveAsWebp(s, new WebpOptions { Lossless = true }), f => bmp.SaveAsWebp(f), SKEncodedImageFormat.Webp),
                };
                foreach (var save in saves)
                {
                    var ms = new MemoryStream();
                    save.toStream(ms);
                    save.toFile(file);
                    foreach (var bytes in new[] { ms.ToArray(), File.ReadAllBytes(file) })
                    {
                        using (var codec = SKCodec.Create(new MemoryStream(bytes)))
                            Assert.Equal(save.format, codec.EncodedFormat);
                        using (var decoded = SKBitmap.Decode(bytes))
                        {
                            Assert.Equal(20, decoded.Width);
                            var c = decoded.GetPixel(15, 5);
                            // The loose thresholds leave room for JPEG's lossy color shifts.
                            Assert.True(c.Blue > 240 && c.Red < 15, save.format + " " + c);
                        }
                    }
                }
                // the options reach the encoder
                var low = new MemoryStream();
                var high = new MemoryStream();
                // A smaller file at quality 5 than at 100 shows that JpegOptions.Quality reaches
                // the encoder.
                bmp.SaveAsJpeg(low, new JpegOptions { Quality = 5 });
                bmp.SaveAsJpeg(high, new JpegOptions { Quality = 100 });
                Assert.True(low.Length < high.Length);
            }
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void CloneResizeClipDiscard()
    {
        using (var bmp = RedBlue())
        {
            using (var clone = bmp.Clone())
            {
                // The source changes after cloning while the clone still reads red, so the clone
                // holds its own pixels.
                bmp.Clear(Color.White, new Rectangle(0, 0, 1, 1));
                Assert.Equal(Red, Px(clone, 0, 0));
            }
            // Shrinking to 4x2 maps local x 3 to the right half of the source, which is blue.
            using (var small = bmp.Resize(4, 2, SKFilterQuality.High))
            {
                Assert.Equal((4, 2), (small.PixelWidth, small.PixelHeight));
                Assert.Equal(Blue, Px(small, 3, 1));
            }
            // The clip (-3, 5, 12, 50) covers x -3 to 9, cut to 0 to 9 (width 9), and y 5 to 55,
            // cut to 5 to 10 (height 5); local (8, 4) is source (8, 9), which is red. The white
            // pixel from the earlier Clear lies above y 5, outside this clip.
            using (var clip = bmp.Clip(new Rectangle(-3, 5, 12, 50)))
            {
                Assert.Equal((9, 5), (clip.PixelWidth, clip.PixelHeight));
                Assert.Equal(Red, Px(clip, 8, 4));
                // the clip is a copy: clearing it leaves the source as it was
                clip.Clear(Color.White);
                Assert.Equal(Red, Px(bmp, 0, 5));
            }
            // After DiscardImage, HasImage is false and the width is 0; Errors_ZeroSizeAndNoImage
            // shows that most other calls then throw.
            bmp.DiscardImage();
            Assert.False(bmp.HasImage);
            Assert.Equal(0, bmp.PixelWidth);
        }
    }

    [Fact]
    public void ToGcBitmapAndToSkiaImage()
    {
        using (var bmp = RedBlue())
        {
            // The clip (8, 0, 4, 2) maps local x 1 to source x 9 (red) and local x 2 to source x
            // 10 (blue).
            using (var gc = bmp.ToGcBitmap(new Rectangle(8, 0, 4, 2)))
                Assert.Equal((4, 2, Red, Blue), (gc.PixelWidth, gc.PixelHeight, gc[1, 0], gc[2, 1]));
            using (var gc = new GcBitmap(1, 1, true, 96, 96, false))
            {
                // Writing into an existing 1x1 GcBitmap resizes it to the source size; the clip
                // (15, 5, 100, 100) then resizes it to 20 - 15 by 10 - 5, which is 5x5.
                bmp.ToGcBitmap(gc);
                Assert.Equal((20, 10, Blue), (gc.PixelWidth, gc.PixelHeight, gc[19, 0]));
                bmp.ToGcBitmap(gc, new Rectangle(15, 5, 100, 100));
                Assert.Equal((5, 5, Blue), (gc.PixelWidth, gc.PixelHeight, gc[0, 0]));
            }
            using (var img = bmp.ToSkiaImage(new Rectangle(10, 0, 3, 3)))
            using (var sk = SKBitmap.FromImage(img.SKImage))
                Assert.Equal((3, SKColors.Blue), (sk.Width, sk.GetPixel(0, 0)));
            using (var img = bmp.ToSkiaImage())
                Assert.Equal(20, img.SKImage.Width);
        }
    }

    [Fact]
    public void Errors_ZeroSizeAndNoImage()
    {
        Assert.Throws<Exception>(() => new GcSkiaBitmap(0, 5));
        using (var bmp = RedBlue())
        {
            // A rectangle starting at x 25 lies wholly to the right of the 20-wide bitmap, so
            // there is nothing left to keep, and it throws, unlike the partly outside rectangles
            // above.
            Assert.Throws<Exception>(() => bmp.ToGcBitmap(new Rectangle(25, 0, 5, 5)));
            Assert.Throws<Exception>(() => bmp.Resize(0, 1));
            bmp.DiscardImage();
            // Each of these six calls throws on a discarded bitmap with the same message.
            foreach (Action call in new Action[] { () => bmp.ToGcBitmap(), () => bmp.Clone(), () => bmp.CreateGraphics(),
                () => bmp.SaveAsPng(new MemoryStream()), () => bmp.Clear(Color.Red), () => bmp.ToSkiaImage() })
                Assert.Equal("The bitmap has no image.", Assert.Throws<Exception>(call).Message);
        }
        using (var gc = new GcBitmap())
            Assert.Throws<Exception>(() => new GcSkiaBitmap(gc));
    }
}
