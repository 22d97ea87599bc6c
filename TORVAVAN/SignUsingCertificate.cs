/*
 * Signs a precomputed hash with a certificate's private key through the Windows CNG API. SignData
 * gets a CNG key handle from the certificate, then CreateSignature calls NCryptSignHash twice. The
 * first call passes no output buffer and learns the signature size; the second fills a buffer of
 * that size. The key handle is freed only when the acquire call reports that the caller owns it.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;

namespace TORVAVAN {
  public static class SignUsingCertificate {
    private const int AcquireOnlyNCryptKeyFlag = 0x00040000; // CRYPT_ACQUIRE_ONLY_NCRYPT_KEY_FLAG: always a CNG key handle

    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    public static byte[] SignData(X509Certificate certificate, byte[] hash, System.Security.SecureString pin) {
      if (hash == null)
        throw new ArgumentNullException("hash");

      IntPtr keyHandle = IntPtr.Zero;
      // This stays false if AcquireKey throws, so the finally frees nothing; AcquireKey releases
      // the handle itself on failure.
      bool callerFreeKey = false;
      byte[] result;
      try {
        int keySpec = 0;
        keyHandle = AcquireKey(certificate, pin, out keySpec, out callerFreeKey);
        result = CreateSignature(keyHandle, hash);
      } finally {
        if (callerFreeKey) {
          if (keyHandle != IntPtr.Zero) {
            NativeMethods.NCryptFreeObject(keyHandle);
          }
        }
      }

      return result;
    }

    private static IntPtr AcquireKey(X509Certificate certificate, System.Security.SecureString pin, out int keySpec,
      out bool callerFree) {
      IntPtr keyHandle = IntPtr.Zero;
      callerFree = false;
      keySpec = 0;

      try {
        // The flag asks for an NCrypt handle, which NCryptSignHash and NCryptFreeObject take.
        // Win32Exception with no arguments reads the last error, which SetLastError = true
        // preserves.
        bool success = NativeMethods.CryptAcquireCertificatePrivateKey(certificate.Handle, AcquireOnlyNCryptKeyFlag,
          IntPtr.Zero, ref keyHandle, ref keySpec, ref callerFree);

        if (!success) {
          throw new Win32Exception();
        }
      } catch {
        // SignData never receives the handle on failure, so it is freed here before the rethrow;
        // ownership passes to SignData only on success.
        if (callerFree && keyHandle != IntPtr.Zero) {
          NativeMethods.NCryptFreeObject(keyHandle);
        }
        throw;
      }

      return keyHandle;
    }

    private static byte[] CreateSignature(IntPtr keyHandle, byte[] hash) {
      int signatureSize = 0;

      // A null output buffer makes NCryptSignHash report the required size in signatureSize
      // without signing; a return of 0 means success.
      int error = NativeMethods.NCryptSignHash(keyHandle, IntPtr.Zero /*pPaddingInfo*/, hash, hash.Length,
        null, signatureSize, ref signatureSize, /*dwFlags*/0);

      if (error != 0) {
        throw new Win32Exception();
      }
      Console.WriteLine("Size of the signature: " + signatureSize);

      byte[] result = new byte[signatureSize];
      // This call writes the signature into result and sets signatureSize to the number of bytes
      // written.
      error = NativeMethods.NCryptSignHash(keyHandle, IntPtr.Zero /*pPaddingInfo*/, hash, hash.Length,
        result, result.Length, ref signatureSize, /*dwFlags*/0);

      if (error != 0) {
        throw new Win32Exception(error);
      }

      return result;
    }
  }

  internal static class NativeMethods {
    /// <summary>
    /// callerFree maps to a Win32 BOOL through the default bool marshalling, and the ncrypt
    /// functions return a status code where 0 means success.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("crypt32.dll", SetLastError = true)]
    internal static extern bool CryptAcquireCertificatePrivateKey(
      IntPtr certificateContext,
      Int32 flags,
      IntPtr reserved,
      ref IntPtr keyHandle,
      ref int keySpec,
      ref bool callerFree
      );

    [System.Runtime.InteropServices.DllImport("advapi32.dll")]
    internal static extern bool CryptReleaseContext(IntPtr providerHandle, int flags);

    [System.Runtime.InteropServices.DllImport("ncrypt.dll")]
    internal static extern int NCryptFreeObject(IntPtr hObject);

    [System.Runtime.InteropServices.DllImport("ncrypt.dll")]
    internal static extern int NCryptSignHash(
      IntPtr hKey,
      IntPtr pPaddingInfo,
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[]
      pbHashValue,
      int cbHashValue,
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[]
      pbSignature,
      int cbSignature,
      ref int pcbResult,
      int dwFlags
      );
  }
}
