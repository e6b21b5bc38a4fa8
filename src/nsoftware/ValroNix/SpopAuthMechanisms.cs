/*
 * Spop authentication mechanism codes from 0 to 6, including APOP.
 */
namespace nsoftware.ValroNix {
  public enum SpopAuthMechanisms {
    amUserPassword = 0,
    amCRAMMD5 = 1,
    amNTLM = 2,
    amAPOP = 3,
    amSASLPlain = 4,
    amSASLDigestMD5 = 5,
    amKerberos = 6
  }
}
