/*
 * Performs the same check as the image-side initializer, but for HTML-to-PDF conversion. It has
 * its own registered key, its own five-use counter and a seven-entry version table, so PDF
 * conversions never spend the image counter. Validate reports an expired evaluation key or spent
 * free uses with a plain Exception, not LicenseException, so callers that catch only
 * LicenseException will miss these. CreateLicense still raises LicenseException for keys it cannot
 * accept.
 */
using System;
using System.Threading;
using GrapeCity.Documents.Common;

namespace GrapeCity.Documents.Browsing
{
  internal class PdfContextInitializer
  {
    private static LicenseKey registeredKey;
    private static int remainingFreeUses = MaxFreeUses;
    private const int MaxFreeUses = 5;
    private const string ProductCode = "<product-code>";
    private static readonly (string Key, string Version)[] ProductVersions = new (string, string)[7]
    {
      ("<product-key-1>", "v1.*"),
      ("<product-key-2>", "v2.*"),
      ("<product-key-3>", "v3.*"),
      ("<product-key-4>", "v4.*"),
      ("<product-key-5>", "v5.*"),
      ("<product-key-6>", "v6.*"),
      ("<product-key-7>", "v7.*")
    };

    internal static void Validate(ILicense license)
    {
      // A non-null argument that is not a LicenseKey is ignored, and the key stored by Register is
      // used.
      LicenseKey key = license as LicenseKey ?? PdfContextInitializer.registeredKey;
      if (key != null)
      {
        switch (key.h)
        {
          case LicenseState.Licensed:
            return;
          case LicenseState.Evaluation:
            if (key.i)
              throw new Exception("This evaluation copy of Document Solutions for PDF has expired. Contact sales@vendor.example to purchase your license. To continue using DsPdf with limitations, remove the expired evaluation license key.");
            return;
        }
      }
      // A missing key or any state other than Licensed or Evaluation lands here: five calls pass,
      // and the sixth throws.
      if (PdfContextInitializer.remainingFreeUses > 0)
      {
        Interlocked.Decrement(ref PdfContextInitializer.remainingFreeUses);
        return;
      }
      throw new Exception($"Unlicensed copy of {"Document Solutions for PDF"}. The number of PDF files generated from HTML is limited to {MaxFreeUses}. Contact {"sales@vendor.example"} to get your 30-day evaluation key.");
    }

    internal static void Register(string licenseKey, bool strict)
    {
      // Passing null leaves the current registration unchanged.
      if (licenseKey == null)
        return;
      PdfContextInitializer.registeredKey = (LicenseKey) PdfContextInitializer.CreateLicense(licenseKey, strict);
    }

    internal static ILicense CreateLicense(string licenseKey, bool strict)
    {
      if (licenseKey == null)
        return null;
      try
      {
        LicenseKey key = new LicenseKey(ProductCode);
        key.cl = licenseKey;
        // An Unverified key must pass TrustChecker.d. If it does not, the thrown Exception becomes
        // "Invalid license key" in the catch below.
        return key.h != LicenseState.Unverified || TrustChecker.d("DsPdf", key, licenseKey, PdfContextInitializer.ProductVersions, strict) ? (ILicense) key : throw new Exception();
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
