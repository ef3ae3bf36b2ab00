// Stand-in for outside (vendor) code: the imaging licence check. No key is ever accepted: the
// validator refuses every key, nothing is licensed, and unlicensed use goes on.
using System;
using System.ComponentModel;
using System.Reflection;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// Checks licence keys. This stand-in has no way to verify a key, so it refuses every key.
    /// </summary>
    public static class LicenseValidator
    {
        /// <summary>Tells whether the caller runs at design time (<paramref name="designTime"/> or the .NET licence context says so).</summary>
        public static bool AnalyzeLicenseRuntime(Assembly caller, bool designTime)
        {
            return designTime || System.ComponentModel.LicenseManager.UsageMode == LicenseUsageMode.Designtime;
        }

        /// <summary>Checks a key; no key passes. Throws when <paramref name="throwOnError"/> is true, else returns false.</summary>
        public static bool CheckKeyFormat(bool designTime, string key, bool throwOnError)
        {
            if (!throwOnError)
                return false;
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(nameof(key));
            throw new ArgumentException("The license key is not valid.", nameof(key));
        }
    }

    /// <summary>
    /// Holds the licences of the imaging classes.
    /// </summary>
    public static class LicenseManager
    {
        private static LicenseState globalLicense;

        /// <summary>Sets the licence that objects without their own licence use.</summary>
        public static void AddGlobalLicense(string key, bool designTime)
        {
            globalLicense = new LicenseState(false);
        }

        /// <summary>Returns the licence state for a key given to one object.</summary>
        public static LicenseState TweakLicense(string key, bool designTime)
        {
            return new LicenseState(false);
        }

        /// <summary>True when the object's licence (or the global one) is valid.</summary>
        public static bool IsValid(LicenseState license)
        {
            return (license ?? globalLicense)?.IsValid ?? false;
        }

        /// <summary>The licence check before an operation: unlicensed use goes on.</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void b(LicenseState license)
        {
        }
    }
}
