/*
 * Viewport size to emulate, a mobile flag, and a scale factor that stays 1 unless it is set.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class EmulationSetDeviceMetricsOverrideRequest
  {
    public int Width { get; set; }
    public int Height { get; set; }
    public bool Mobile { get; set; }
    public decimal DeviceScaleFactor { get; set; } = 1;
  }
}
