/*
 * Priority levels for Ssmtp messages, with 0 meaning unspecified.
 */
namespace nsoftware.ValroNix {
  public enum SsmtpPriorities {
    epUnspecified = 0,
    epNormal = 1,
    epUrgent = 2,
    epNonUrgent = 3
  }
}
