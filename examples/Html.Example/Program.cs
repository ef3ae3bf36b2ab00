// Turns an HTML file into a PNG and a PDF through Chromium.
// Usage: dotnet run --project examples/Html.Example -- <chromium path> <html file> [output folder]
using System;
using System.IO;
using GrapeCity.Documents.Html;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: Html.Example <chromium path> <html file> [output folder]");
    return 1;
}
var htmlFile = Path.GetFullPath(args[1]);
var outDir = Directory.CreateDirectory(args.Length > 2 ? args[2] : ".").FullName;
var name = Path.GetFileNameWithoutExtension(htmlFile);

// Running as root needs Chromium's sandbox turned off.
using var browser = new GcHtmlBrowser(args[0], new LaunchOptions { RunWithNoSandbox = true });
using var page = browser.NewPage(new Uri(htmlFile));
if (page == null)
{
    Console.Error.WriteLine($"Could not load {htmlFile}");
    return 1;
}
var png = Path.Combine(outDir, name + ".png");
var pdf = Path.Combine(outDir, name + ".pdf");
page.SaveAsPng(png, new PngOptions { FullPage = true });
page.SaveAsPdf(pdf, new PdfOptions { FullPage = true });
Console.WriteLine($"Wrote {png} and {pdf}");
return 0;
