/*
 * Importance levels for Ssmtp messages, with 0 meaning unspecified.
 */
namespace nsoftware.ValroNix {
  public enum SsmtpImportances {
    miUnspecified = 0,
    miHigh = 1,
    miNormal = 2,
    miLow = 3
  }
}
