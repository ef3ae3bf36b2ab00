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
    internal static bool IsNotFinite(float value) => float.IsNaN(value) || float.IsInfinity(value);

    /// <summary>Throws if a rectangle has a value that is not a usable number.</summary>
    internal static void CheckRectangle(RectangleF value)
    {
      if (NumberChecks.IsNotFinite(value.X) || NumberChecks.IsNotFinite(value.Y) || NumberChecks.IsNotFinite(value.Width) || NumberChecks.IsNotFinite(value.Height))
        throw new ArgumentException("The rectangle has a value that is not a number.", nameof (value));
    }

    /// <summary>Throws if a matrix has a value that is not a usable number.</summary>
    internal static void CheckMatrix(Matrix3x2 value)
    {
      if (NumberChecks.IsNotFinite(value.M11) || NumberChecks.IsNotFinite(value.M12) || NumberChecks.IsNotFinite(value.M21) || NumberChecks.IsNotFinite(value.M22) || NumberChecks.IsNotFinite(value.M31) || NumberChecks.IsNotFinite(value.M32))
        throw new ArgumentException("The matrix has a value that is not a number.", nameof (value));
    }

    /// <summary>The width of the outline of hollow text that has no stroke pen: 2% of the font size in graphic units.</summary>
    internal static float HollowTextOutlineWidth(TextFormat format, TextLayout layout)
    {
      float size = format.FontSize * layout.FontScaleFactor;
      if (!format.FontSizeInGraphicUnits)
        size *= layout.Resolution / 72f;
      return size * (96f / layout.Resolution) * 0.02f;
    }
  }
}
