/*
 * Holds one Windows CryptoAPI provider context and one key handle, both obtained through WinSSL
 * calls. The key handle can be generated, fetched from the container or imported, and ReleaseAll
 * or the finalizer frees both handles. AcquireContextWithFlags must run first, since every key
 * method uses the provider handle. It frees any handles already held and, when the key container
 * is missing, retries by creating a new key set.
 */
using System;

using nsoftware.Sys.Internal.Public;

namespace App.Exceptions
{
internal sealed class CryptProvider
{
  private IntPtr providerHandle;
  private IntPtr keyHandle;

  internal CryptProvider()
  {
    providerHandle = IntPtr.Zero;
    keyHandle = IntPtr.Zero;
  }

  /// <summary>
  /// Frees native handles if ReleaseAll was never called; zero handles are skipped, so releasing
  /// twice does nothing the second time.
  /// </summary>
  ~CryptProvider()
  {
    ReleaseAll();
  }

  internal IntPtr GetProviderHandle()
  {
    return providerHandle;
  }

  internal IntPtr GetKeyHandle()
  {
    return keyHandle;
  }

  internal void ReleaseAll()
  {
    ReleaseContext();
    DestroyKey();
  }

  private void ReleaseContext()
  {
    // Zeroing the handle after release keeps repeated calls from releasing it again.
    if (providerHandle != IntPtr.Zero)
    {
      WinSSL.CryptReleaseContext(providerHandle, 0);
      providerHandle = IntPtr.Zero;
    }

  }

  private void DestroyKey()
  {
    if (keyHandle != IntPtr.Zero)
    {
      WinSSL.CryptDestroyKey(keyHandle);
      keyHandle = IntPtr.Zero;
    }

  }

  /// <summary>
  /// Returns the provider type for a provider name. A numeric suffix after the first colon sets the
  /// type and is cut from the name, so "My CSP:24" yields 24 and leaves "My CSP". A suffix that
  /// does not parse leaves the name whole for the name checks; empty and unknown names give
  /// PROV_RSA_FULL.
  /// </summary>
  public static uint ParseProviderName(ref String strCSP)
  {
    if (ByteSegments.IsEmpty(strCSP))
    {
      return WinSSL.PROV_RSA_FULL;
    }

    int iIndex = strCSP.IndexOf(':');
    if (iIndex > 0)
    {
      try
      {
        uint lSuffix = uint.Parse(strCSP.Substring(iIndex + 1));
        strCSP = strCSP.Substring(0, iIndex);
        return lSuffix;
      }
      catch (Exception)
      {
      }

    }

    // Names compare without regard to case; both the Base and Enhanced DSS and Diffie-Hellman
    // providers map to PROV_DSS_DH.
    if (String.Compare(strCSP, "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider", true) == 0)
    {
      return WinSSL.PROV_DSS_DH;
    }
    else if (String.Compare(strCSP, "Microsoft Base DSS Cryptographic Provider", true) == 0)
    {
      return WinSSL.PROV_DSS;
    }
    else if (String.Compare(strCSP, "Microsoft DH SChannel Cryptographic Provider", true) == 0)
    {
      return WinSSL.PROV_DH_SCHANNEL;
    }
    else if (String.Compare(strCSP, "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider", true) == 0)
    {
      return WinSSL.PROV_DSS_DH;
    }
    else if (String.Compare(strCSP, "Microsoft Enhanced RSA and AES Cryptographic Provider", true) == 0)
    {
      return WinSSL.PROV_RSA_AES;
    }
    else if (String.Compare(strCSP, "Microsoft RSA SChannel Cryptographic Provider", true) == 0)
    {
      return WinSSL.PROV_RSA_SCHANNEL;
    }

    return WinSSL.PROV_RSA_FULL;
  }

  internal void AcquireContext(String strCSP, String strContainer)
  {
    AcquireContextWithFlags(strCSP, strContainer, 0);
  }

  internal void AcquireContextWithFlags(String strCSP, String strContainer, uint lFlags)
  {
    ReleaseAll();
    String strErr;

    // An empty provider name becomes null, which CryptAcquireContext treats as the default
    // provider.
    if (strCSP != null && strCSP.Length == 0)
    {
      strCSP = null;
    }

    uint lType = ParseProviderName(ref strCSP);

    if (!WinSSL.CryptAcquireContext(ref providerHandle, strContainer, strCSP, lType, lFlags))
    {
      // With bit 0x10 set in the flags, a failed acquisition is neither retried nor reported;
      // otherwise a missing key set is created with CRYPT_NEWKEYSET, and any other error throws
      // 221.
      if ((lFlags & 0x10u) != 0x10u)
      {
        if (WinSSL.NTE_BAD_KEYSET == NSSystem.GetLastError())
        {
          if (!WinSSL.CryptAcquireContext(ref providerHandle, strContainer, strCSP, lType, WinSSL.CRYPT_NEWKEYSET | lFlags))
          {
            strErr = String.Format("Could not create new keyset: {0}", NSSystem.FormatLastError());
            throw new EngineException(221, strErr);
          }
        }
        else
        {
          strErr = String.Format("Could not acquire CSP: {0}", NSSystem.FormatLastError());
          throw new EngineException(221, strErr);
        }
      }
    }
  }

  internal IntPtr GetUserKey(int iKeyType)
  {
    if (!TryGetUserKey(iKeyType))
    {
      throw new EngineException(221, "Cannot find user key.");
    }

    return keyHandle;
  }

  internal bool TryGetUserKey(int iKeyType)
  {
    // Any key already held is destroyed first so its handle is not overwritten.
    DestroyKey();
    return WinSSL.CryptGetUserKey(providerHandle, iKeyType, ref keyHandle);
  }

  internal void GenerateKey(int iKeyType, uint lKeyLength)
  {
    GenerateKeyWithFlags(iKeyType, lKeyLength, 1);
  }

  internal void GenerateKeyWithFlags(int iKeyType, uint lKeyLength, int iExportable)
  {
    // The key length goes in the upper 16 bits of the flags: 2048 with iExportable 1 gives
    // 0x08000001.
    if (!WinSSL.CryptGenKey(providerHandle, iKeyType, (lKeyLength << 16) | (uint)iExportable, ref keyHandle))
    {
      throw new EngineException(222, "Could not generate key.");
    }

  }

  internal void ImportKey(byte[] bKeyBlob, uint lFlags)
  {
    // The thrown error carries the Windows error code from GetLastError.
    if (!WinSSL.CryptImportKey(this.providerHandle, bKeyBlob, bKeyBlob.Length, IntPtr.Zero, lFlags, ref this.keyHandle))
    {
      throw new NamedRecord(NSSystem.GetLastError(), "Could not import key.");
    }

  }
}
}
