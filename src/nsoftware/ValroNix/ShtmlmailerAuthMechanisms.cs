/*
 * Shtmlmailer authentication mechanism codes; no member has value 3 or 5.
 */
namespace nsoftware.ValroNix {
  public enum ShtmlmailerAuthMechanisms {
    amUserPassword = 0,
    amCRAMMD5 = 1,
    amNTLM = 2,
    amSASLPlain = 4,
    amKerberos = 6,
    amXOAUTH2 = 7
  }
}
