// Stand-in for outside (vendor) code: the licence state that bitmaps and graphics carry.
namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// The licence a bitmap or graphics was made under: a key and whether it was accepted.
    /// </summary>
    public class LicenseState
    {
        internal LicenseState(string key, bool valid)
        {
            Key = key;
            IsValid = valid;
        }

        public string Key { get; }

        public bool IsValid { get; }
    }
}
