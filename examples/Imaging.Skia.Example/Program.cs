// Draws shapes and a line of text on a GcSkiaGraphics and saves them as a PNG.
// Usage: dotnet run --project examples/Imaging.Skia.Example -- [out.png]
using System;
using System.Drawing;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging.Skia;
using GrapeCity.Documents.Text;

// Draws filled and outlined shapes with gradient, hatch and dashed-pen styles on a 400×300 bitmap
// with a white background, adds a line of text, and writes the result as a PNG. The first
// argument, if given, is the output path, and out.png is used otherwise. The graphics is disposed
// at the end of its block, before the bitmap is saved.
string path = args.Length > 0 ? args[0] : "out.png";
using (var bitmap = new GcSkiaBitmap(400, 300))
{
    using (var g = bitmap.CreateGraphics(Color.White))
    {
        g.FillRectangle(new RectangleF(20, 20, 160, 100), new LinearGradientBrush(Color.Gold, Color.OrangeRed));
        g.FillEllipse(new RectangleF(220, 20, 160, 100), new RadialGradientBrush(Color.White, Color.SteelBlue));
        // The 12, 12 values are the corner radii, horizontal and vertical.
        g.DrawRoundRect(new RectangleF(20, 140, 160, 60), 12, 12, new Pen(Color.SeaGreen, 4) { DashStyle = DashStyle.Dash });
        g.FillPolygon(new[] { new PointF(300, 140), new PointF(380, 200), new PointF(220, 200) }, new HatchBrush(HatchStyle.DiagonalCross, Color.Purple, Color.Lavender));
        g.DrawLine(new PointF(20, 220), new PointF(380, 220), new Pen(Color.Black, 2));

        var text = new TextLayout(96);
        // The font file is loaded from a fixed path, so it has to exist on the machine that runs
        // this.
        text.Append("Hello from GcSkiaGraphics", new TextFormat { Font = Font.FromFile("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"), FontSize = 20, ForeColor = Color.Black });
        g.DrawTextLayout(text, new PointF(20, 245));
    }
    bitmap.SaveAsPng(path);
}
Console.WriteLine("Wrote " + path);
