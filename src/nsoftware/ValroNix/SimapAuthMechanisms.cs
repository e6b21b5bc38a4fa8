/*
 * Simap authentication mechanism codes; no member has value 3.
 */
namespace nsoftware.ValroNix {
  public enum SimapAuthMechanisms {
    amUserPassword = 0,
    amCRAMMD5 = 1,
    amNTLM = 2,
    amSASLPlain = 4,
    amSASLDigestMD5 = 5,
    amKerberos = 6,
    amXOAUTH2 = 7
  }
}
