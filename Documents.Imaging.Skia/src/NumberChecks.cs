using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Text;

#nullable disable
namespace GrapeCity.Documents.Imaging.Skia
{
  /// <summary>Checks of the numbers that the graphics is given.</summary>
  internal static class NumberChecks
  {
    /// <summary>True if the value is not a usable number (NaN or infinite).</summary>
    internal static bool fn(float value) => float.IsNaN(value) || float.IsInfinity(value);

    /// <summary>Throws if a rectangle has a value that is not a usable number.</summary>
    internal static void fl(RectangleF value)
    {
      if (NumberChecks.fn(value.X) || NumberChecks.fn(value.Y) || NumberChecks.fn(value.Width) || NumberChecks.fn(value.Height))
        throw new ArgumentException("The rectangle has a value that is not a number.", nameof (value));
    }

    /// <summary>Throws if a matrix has a value that is not a usable number.</summary>
    internal static void fm(Matrix3x2 value)
    {
      if (NumberChecks.fn(value.M11) || NumberChecks.fn(value.M12) || NumberChecks.fn(value.M21) || NumberChecks.fn(value.M22) || NumberChecks.fn(value.M31) || NumberChecks.fn(value.M32))
        throw new ArgumentException("The matrix has a value that is not a number.", nameof (value));
    }

    /// <summary>The width of the outline of hollow text that has no stroke pen: 2% of the font size in graphic units.</summary>
    internal static float fd(TextFormat format, TextLayout layout)
    {
      float size = format.FontSize * layout.FontScaleFactor;
      if (!format.FontSizeInGraphicUnits)
        size *= layout.Resolution / 72f;
      return size * (96f / layout.Resolution) * 0.02f;
    }
  }
}
