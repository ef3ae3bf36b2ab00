// Stand-in for outside (vendor) code: the licence state that bitmaps and graphics carry.
namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// The licence a bitmap or graphics was made under: whether its key was accepted.
    /// </summary>
    public class LicenseState
    {
        internal LicenseState(bool valid)
        {
            IsValid = valid;
        }

        public bool IsValid { get; }
    }
}
