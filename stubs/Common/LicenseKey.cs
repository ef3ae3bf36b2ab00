// Stand-in for outside code: the vendor's licence key. Nothing here verifies a key, so every key
// stays Unverified and is never an expired evaluation key.
namespace GrapeCity.Documents.Common
{
    /// <summary>A licence key for a product.</summary>
    public class LicenseKey : ILicense
    {
        /// <summary>Creates a key for the product with the given code.</summary>
        public LicenseKey(string productCode)
        {
        }

        /// <summary>The key text.</summary>
        public string cl { get; set; }

        /// <summary>The state of the key.</summary>
        public LicenseState h => LicenseState.Unverified;

        /// <summary>Whether the key is an expired evaluation key.</summary>
        public bool i => false;
    }
}
