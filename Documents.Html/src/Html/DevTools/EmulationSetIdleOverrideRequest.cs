/*
 * States whether the emulated user counts as active and the screen as unlocked.
 */
namespace GrapeCity.Documents.Html.DevTools
{
  internal class EmulationSetIdleOverrideRequest
  {
    public bool IsUserActive { get; set; }
    public bool IsScreenUnlocked { get; set; }
  }
}
