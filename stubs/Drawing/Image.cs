// Stand-in for outside (vendor) code: an encoded image held as a file, a stream or bytes.
using System;
using System.IO;

namespace GrapeCity.Documents.Drawing
{
    public enum ImageEncoding
    {
        Unknown,
        Jpeg,
        Png,
        Gif,
        Bmp,
    }

    public enum ImageBinding
    {
        File,
        Stream,
        InMemory,
    }

    /// <summary>
    /// An encoded image, not decoded: where its bytes are and their format (found from the first bytes).
    /// </summary>
    public class Image : IDisposable
    {
        private Image()
        {
        }

        public static Image FromFile(string filePath)
        {
            using (var fs = File.OpenRead(filePath))
                return new Image { Binding = ImageBinding.File, FilePath = filePath, Encoding = Detect(fs), Initialized = true };
        }

        /// <summary>The image in the stream from its current position; the stream must stay open while the image is used.</summary>
        public static Image FromStream(Stream stream)
        {
            long start = stream.Position;
            var encoding = Detect(stream);
            stream.Position = start;
            return new Image { Binding = ImageBinding.Stream, Stream = stream, StreamStartPosition = start, Encoding = encoding, Initialized = true };
        }

        public static Image FromBytes(byte[] data)
        {
            using (var ms = new MemoryStream(data, false))
                return new Image { Binding = ImageBinding.InMemory, InMemoryData = data, Encoding = Detect(ms), Initialized = true };
        }

        private static ImageEncoding Detect(Stream stream)
        {
            var h = new byte[12];
            int n = stream.Read(h, 0, h.Length);
            if (n >= 3 && h[0] == 0xFF && h[1] == 0xD8 && h[2] == 0xFF)
                return ImageEncoding.Jpeg;
            if (n >= 8 && h[0] == 0x89 && h[1] == 'P' && h[2] == 'N' && h[3] == 'G')
                return ImageEncoding.Png;
            if (n >= 4 && h[0] == 'G' && h[1] == 'I' && h[2] == 'F' && h[3] == '8')
                return ImageEncoding.Gif;
            if (n >= 2 && h[0] == 'B' && h[1] == 'M')
                return ImageEncoding.Bmp;
            return ImageEncoding.Unknown;
        }

        /// <summary>False once the image is disposed.</summary>
        public bool Initialized { get; private set; }

        public ImageEncoding Encoding { get; private set; }
        public ImageBinding Binding { get; private set; }
        public string FilePath { get; private set; }
        public Stream Stream { get; private set; }
        public long StreamStartPosition { get; private set; }
        public byte[] InMemoryData { get; private set; }

        public void Dispose()
        {
            Initialized = false;
            Stream = null;
            InMemoryData = null;
        }
    }
}
