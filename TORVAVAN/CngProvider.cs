/*
 * Lists signing certificates from the current user's personal store and passes hash signing on to
 * SignUsingCertificate. LoadCerts builds an alias from the upper-cased common name, " - " and the
 * upper-cased serial number. It does so only for certificates that have a private key and a key
 * usage extension with the non-repudiation bit. GetSigningCertificate splits such an alias and
 * scans the store again for the matching certificate. An error on one certificate is written to
 * the console and the scan goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace TORVAVAN {
  public class CngProvider {
    public static string[] LoadCerts() {
      X509Store x509Store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
      // OpenExistingOnly opens the store without creating it; the certificate collection is taken
      // before Close and read after it.
      x509Store.Open(OpenFlags.OpenExistingOnly);
      X509Certificate2Collection certificates = x509Store.Certificates;
      x509Store.Close();
      List<string> aliases = new List<string>();
      for (int i = 0; i < certificates.Count; i++) {
        X509Certificate2 cert = certificates[i];

        try {
          Console.WriteLine(
            "Common name: " + GetSubjectShortName(cert) + " PrivateKey: " + cert.HasPrivateKey);
          Console.WriteLine("SerialNumber: " + cert.SerialNumber.ToUpper());
          if (cert.HasPrivateKey) {
            foreach (X509KeyUsageExtension extension in cert.Extensions.OfType<X509KeyUsageExtension>()) {
              Console.WriteLine("KeyUsage: " + extension.KeyUsages);
              // The mask lets the test pass when NonRepudiation is set together with other usages,
              // for example DigitalSignature | NonRepudiation.
              if ((extension.KeyUsages & X509KeyUsageFlags.NonRepudiation) == X509KeyUsageFlags.NonRepudiation) {
                aliases.Add(GetSubjectShortName(cert).ToUpper() + " - " + cert.SerialNumber.ToUpper());
              }
            }
          }
        } catch (Exception ex) {
          Console.WriteLine("Exception: " + ex);
        }
      }

      return aliases.ToArray();
    }

    public static byte[] GetCertByAlias(string alias) {
      X509Certificate2 signingCertificate = GetSigningCertificate(alias);
      return signingCertificate.GetRawCertData();
    }
    public static byte[] SignFileHash(string alias, byte[] hash) {
      try {
        X509Certificate2 signingCertificate = GetSigningCertificate(alias);
        return SignUsingCertificate.SignData(signingCertificate, hash, null);
      } catch (Exception ex) {
        Console.WriteLine("Exception: " + ex);
      }

      return null;
    }

    private static X509Certificate2 GetSigningCertificate(string alias) {
      X509Store x509Store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
      x509Store.Open(OpenFlags.OpenExistingOnly);
      X509Certificate2Collection certificates = x509Store.Certificates;
      x509Store.Close();
      for (int i = 0; i < certificates.Count; i++) {
        X509Certificate2 cert = certificates[i];

        try {
          Console.WriteLine(
            "Common name: " + GetSubjectShortName(cert).ToUpper() + " PrivateKey: " + cert.HasPrivateKey);

          // Splitting at the last '-' keeps a common name that contains hyphens whole, since the
          // hexadecimal serial has none: "TEST-USER - 0A1B" gives "TEST-USER" and "0A1B". An alias
          // with no '-' makes Substring throw; the catch logs this for each certificate and the
          // method returns null.
          string commonName = alias.Substring(0, alias.LastIndexOf("-")).Trim();
          string serial = alias.Substring(alias.LastIndexOf("-") + 1).Trim();
          // Both sides are upper-cased, so the match ignores case and accepts the aliases
          // LoadCerts produces.
          if (cert.HasPrivateKey &&
              commonName.ToUpper().Equals(GetSubjectShortName(cert).ToUpper()) &&
              serial.ToUpper().Equals(cert.SerialNumber.ToUpper())) {
            return cert;
          }

        } catch (Exception ex) {
          Console.WriteLine("Exception: " + ex);
        }

      }

      return null;
    }

    private static string GetSubjectShortName(X509Certificate2 certificate) {
      var subjectName = certificate.SubjectName.Name;
      // Returns the text after the first "CN=" up to the next comma, or the whole subject when
      // there is no CN. For "CN=Test, O=Org" the start is 3 and the comma is at 7, which gives
      // "Test".
      int startIndex = subjectName.IndexOf("CN=");
      if (startIndex == -1) {
        return subjectName;
      }
      startIndex += 3;

      var endIndex = subjectName.IndexOf(",", startIndex);
      if (endIndex == -1) {
        return subjectName.Substring(startIndex);
      }

      return subjectName.Substring(startIndex, endIndex - startIndex);
    }
  }
}
