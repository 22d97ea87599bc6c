using System;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;

namespace TORVAVAN {
  public static class SignUsingCertificate {
    private const int Flag = 0x00040000; // CRYPT_ACQUIRE_ONLY_NCRYPT_KEY_FLAG: always a CNG key handle

    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    public static byte[] SignData(X509Certificate certificate, byte[] hash, System.Security.SecureString pin) {
      if (hash == null)
        throw new ArgumentNullException("hash");

      IntPtr providerHandle = IntPtr.Zero;
      bool callerFreeProvider = false;
      byte[] result;
      try {
        int keySpec = 0;
        providerHandle = AcquireKey(certificate, pin, out keySpec, out callerFreeProvider);
        result = CreateSignature(providerHandle, hash);
      } finally {
        if (callerFreeProvider) {
          if (providerHandle != IntPtr.Zero) {
            NativeMethods.NCryptFreeObject(providerHandle);
          }
        }
      }

      return result;
    }

    private static IntPtr AcquireKey(X509Certificate certificate, System.Security.SecureString pin, out int keySpec,
      out bool callerFree) {
      IntPtr providerHandle = IntPtr.Zero;
      callerFree = false;
      keySpec = 0;

      try {
        bool success = NativeMethods.CryptAcquireCertificatePrivateKey(certificate.Handle, Flag,
          IntPtr.Zero, ref providerHandle, ref keySpec, ref callerFree);

        if (!success) {
          throw new Win32Exception();
        }
      } catch {
        if (callerFree && providerHandle != IntPtr.Zero) {
          NativeMethods.NCryptFreeObject(providerHandle);
        }
        throw;
      }

      return providerHandle;
    }

    private static byte[] CreateSignature(IntPtr providerHandle, byte[] hash) {
      int signatureSize = 0;

      int error = NativeMethods.NCryptSignHash(providerHandle, IntPtr.Zero /*pPaddingInfo*/, hash, hash.Length,
        null, signatureSize, ref signatureSize, /*dwFlags*/0);

      if (error != 0) {
        throw new Win32Exception();
      }
      Console.WriteLine("Size of the signature: " + signatureSize);

      byte[] result = new byte[signatureSize];
      error = NativeMethods.NCryptSignHash(providerHandle, IntPtr.Zero /*pPaddingInfo*/, hash, hash.Length,
        result, result.Length, ref signatureSize, /*dwFlags*/0);

      if (error != 0) {
        throw new Win32Exception(error);
      }

      return result;
    }
  }

  internal static class NativeMethods {
    [System.Runtime.InteropServices.DllImport("crypt32.dll", SetLastError = true)]
    internal static extern bool CryptAcquireCertificatePrivateKey(
      IntPtr certificateContext,
      Int32 flags,
      IntPtr reserved,
      ref IntPtr providerHandle,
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
