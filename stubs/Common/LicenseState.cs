// Stand-in for outside code: the states of the vendor's licence key.
namespace GrapeCity.Documents.Common
{
    /// <summary>The state of a <see cref="LicenseKey"/>.</summary>
    public enum LicenseState
    {
        /// <summary>The key was not verified.</summary>
        Unverified,
        /// <summary>The key licenses the product.</summary>
        Licensed,
        /// <summary>The key is an evaluation key.</summary>
        Evaluation
    }
}
