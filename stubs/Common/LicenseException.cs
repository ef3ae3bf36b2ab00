// Stand-in for outside code: the vendor's licence exception.
using System;

namespace GrapeCity.Documents.Common
{
    /// <summary>The exception thrown when a licence key is refused or the free uses are spent.</summary>
    public class LicenseException : Exception
    {
        /// <summary>Creates the exception with a message.</summary>
        public LicenseException(string message) : base(message)
        {
        }
    }
}
