using System.Collections.Generic;
using GrapeCity.Documents.Text;
using SkiaSharp;

#nullable disable
namespace GrapeCity.Documents.Imaging.Skia
{
  /// <summary>
  /// Keeps the <see cref="T:SkiaSharp.SKTypeface" /> made for each <see cref="T:GrapeCity.Documents.Text.Font" />.
  /// The cache is shared by reference counting: it starts with one reference, and the typefaces are released
  /// when the last reference is.
  /// </summary>
  public class SkiaFontCache
  {
    private readonly Dictionary<Font, SKTypeface> typefaces = new Dictionary<Font, SKTypeface>();
    private int references = 1;

    /// <summary>Adds a reference to the cache.</summary>
    public void AddRef()
    {
      lock (this.typefaces)
        ++this.references;
    }

    /// <summary>Releases a reference; the last one releases the typefaces.</summary>
    public void ReleaseReference()
    {
      lock (this.typefaces)
      {
        if (--this.references > 0)
          return;
        foreach (SKTypeface skTypeface in this.typefaces.Values)
          skTypeface?.Dispose();
        this.typefaces.Clear();
      }
    }

    /// <summary>Gets the typeface of a font, loading it from the font's file the first time; null if it can't be loaded.</summary>
    public SKTypeface GetTypeface(Font font)
    {
      lock (this.typefaces)
      {
        SKTypeface skTypeface;
        if (!this.typefaces.TryGetValue(font, out skTypeface))
        {
          skTypeface = SKTypeface.FromFile(font.FileName, font.FaceIndex);
          this.typefaces.Add(font, skTypeface);
        }
        return skTypeface;
      }
    }
  }
}
