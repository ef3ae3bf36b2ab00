/*
 * Decides whether one HTML-to-image conversion may go ahead. Validate uses the key passed in, or
 * else the key stored process-wide by Register. If neither settles the case, it draws on a static
 * counter of five free uses and throws LicenseException once they are spent. CreateLicense builds
 * the key from its string and turns every failure other than LicenseException into an "Invalid
 * license key" error.
 */
using System;
using System.Threading;
using GrapeCity.Documents.Common;

namespace GrapeCity.Documents.Browsing
{
  internal class ContextInitializer
  {
    private static LicenseKey registeredKey;
    private static int remainingFreeUses = MaxFreeUses;
    private const int MaxFreeUses = 5;
    private const string ProductCode = "<product-code>";
    private static readonly (string Key, string Version)[] ProductVersions = new (string, string)[6]
    {
      ("<product-key-1>", "v2.*"),
      ("<product-key-2>", "v3.*"),
      ("<product-key-3>", "v4.*"),
      ("<product-key-4>", "v5.*"),
      ("<product-key-5>", "v6.*"),
      ("<product-key-6>", "v7.*")
    };

    internal static void Validate(ILicense license)
    {
      // An argument of any other ILicense type is treated like null, and the registered key is
      // used instead.
      LicenseKey key = license as LicenseKey ?? ContextInitializer.registeredKey;
      if (key != null)
      {
        switch (key.h)
        {
          case LicenseState.Licensed:
            return;
          case LicenseState.Evaluation:
            if (key.i)
              throw new LicenseException("This evaluation copy of Document Solutions for Imaging has expired. Contact sales@vendor.example to purchase your license. To continue using DsImaging with limitations, remove the expired evaluation license key.");
            return;
        }
      }
      // Any state other than Licensed or Evaluation, and a missing key, reaches this counter:
      // calls one to five pass and decrement it, and the sixth throws.
      if (ContextInitializer.remainingFreeUses > 0)
      {
        Interlocked.Decrement(ref ContextInitializer.remainingFreeUses);
        return;
      }
      throw new LicenseException($"Unlicensed copy of {"Document Solutions for Imaging"}. The number of images generated from HTML is limited to {MaxFreeUses}. Contact {"sales@vendor.example"} to get your 30-day evaluation key.");
    }

    internal static void Register(string licenseKey, bool strict)
    {
      // A null key returns early, so an earlier registration stays in effect.
      if (licenseKey == null)
        return;
      ContextInitializer.registeredKey = (LicenseKey) ContextInitializer.CreateLicense(licenseKey, strict);
    }

    internal static ILicense CreateLicense(string licenseKey, bool strict)
    {
      if (licenseKey == null)
        return null;
      try
      {
        LicenseKey key = new LicenseKey(ProductCode);
        key.cl = licenseKey;
        // An Unverified key is returned only if TrustChecker.d accepts it. Otherwise the bare
        // Exception is caught below and rethrown as LicenseException.
        return key.h != LicenseState.Unverified || TrustChecker.d("DsImaging", key, licenseKey, ContextInitializer.ProductVersions, strict) ? (ILicense) key : throw new Exception();
      }
      catch (LicenseException)
      {
        throw;
      }
      catch
      {
        throw new LicenseException("Invalid license key.");
      }
    }
  }
}
