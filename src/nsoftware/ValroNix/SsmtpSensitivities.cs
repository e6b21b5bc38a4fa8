/*
 * Sensitivity levels for Ssmtp messages, with 0 meaning unspecified.
 */
namespace nsoftware.ValroNix {
  public enum SsmtpSensitivities {
    esUnspecified = 0,
    esPersonal = 1,
    esPrivate = 2,
    esCompanyConfidential = 3
  }
}
