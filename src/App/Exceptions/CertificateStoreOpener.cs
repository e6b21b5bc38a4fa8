/*
 * Opens a certificate store via CertOpenStore with the caller's flags and name; a zero handle
 * throws CodedException 271 carrying the last system error text.
 */
using nsoftware.Sys.Internal.Public;

namespace App.Exceptions
{
  internal sealed class CertificateStoreOpener
  {
    internal static System.IntPtr OpenStore(int storeFlags, string storeName)
    {
      System.IntPtr storeHandle = WinSSL.CertOpenStore(10, 0, System.IntPtr.Zero, storeFlags, storeName);
      if (storeHandle == System.IntPtr.Zero)
      {
        string errorMessage = "Cannot open certificate store: " + NSSystem.FormatLastError();
        throw new CodedException(271, errorMessage);
      }
      return storeHandle;
    }
  }
}
