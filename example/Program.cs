using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using net.sf.jni4net;

namespace TORVAVAN {
  // Does the Java program's part: through the jni4net bridge and the TORVAVAN.j4n proxies, lists the signing
  // certificates of CurrentUser\My and signs the SHA-256 of a file with each.
  public static class Example {
    /// <summary>
    /// Returns 2 for a wrong number of arguments.
    /// </summary>
    public static int Main(string[] args) {
      if (args.Length < 1 || args.Length > 2) {
        Console.Error.WriteLine("usage: dotnet run --project example -- <file> [<certificate.pfx>]");
        return 2;
      }
      // The PFX key is persisted so that LoadCerts can find it. The certificate stays in the store
      // after the run.
      if (args.Length == 2) {
        X509Certificate2 pfx = X509CertificateLoader.LoadPkcs12FromFile(args[1], null,
          X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
        using X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(pfx);
      }
      // The 32-byte SHA-256 is passed unchanged to every alias, with no DigestInfo.
      byte[] hash = SHA256.HashData(File.ReadAllBytes(args[0]));
      // Must come first: CallStatic looks the natives up by type and throws for an unregistered
      // one.
      Bridge.RegisterAssembly(typeof(CngProvider_).Assembly);
      foreach (string alias in (string[])Bridge.CallStatic(typeof(CngProvider), "LoadCerts")) {
        byte[] cert = (byte[])Bridge.CallStatic(typeof(CngProvider), "GetCertByAlias", alias);
        byte[] signature = (byte[])Bridge.CallStatic(typeof(CngProvider), "SignFileHash", alias, hash);
        // A null signature means that signing failed.
        Console.WriteLine(alias + "\t" + cert.Length + "\t" + (signature == null ? "null" : Convert.ToHexString(signature)));
      }
      return 0;
    }
  }
}
