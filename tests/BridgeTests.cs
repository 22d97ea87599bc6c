/*
 * A class fixture puts four self-signed certificates into CurrentUser\My once for all tests here
 * and registers the proxies. Each test then calls the CngProvider or SignUsingCertificate natives
 * through Bridge.CallStatic, as Java would, and checks what comes back against the certificates'
 * public keys. For a certificate that is missing or unusable, the tests expect LoadCerts to leave
 * it out, GetCertByAlias to throw and SignFileHash to give null.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using net.sf.jni4net;
using Xunit;

namespace TORVAVAN.Tests {
  // Adds signing certificates (RSA, EC), one without NonRepudiation and one without its private key to
  // CurrentUser\My, registers the proxies as the Java program does, and removes the certificates again.
  public class StoreFixture : IDisposable {
    /// <summary>
    /// These instances are kept so that Dispose can remove them and the tests can build aliases and
    /// verify signatures with their public keys.
    /// </summary>
    public readonly X509Certificate2 Rsa, Ec, NoNonRepudiation, NoKey;

    public StoreFixture() {
      Bridge.RegisterAssembly(typeof(CngProvider_).Assembly);
      Rsa = Add("CN=Jan-Novak Rsa, O=Test", RSA.Create(2048), X509KeyUsageFlags.NonRepudiation);
      Ec = Add("CN=Jan-Novak Ec", ECDsa.Create(ECCurve.NamedCurves.nistP256), X509KeyUsageFlags.NonRepudiation);
      NoNonRepudiation = Add("CN=No NonRepudiation", RSA.Create(2048), X509KeyUsageFlags.DigitalSignature);
      // With withKey false, only RawData is loaded, so the stored certificate has no private key.
      NoKey = Add("CN=No Key", RSA.Create(2048), X509KeyUsageFlags.NonRepudiation, false);
    }

    private static X509Certificate2 Add(string subject, AsymmetricAlgorithm key, X509KeyUsageFlags usage,
      bool withKey = true) {
      CertificateRequest request = key is RSA rsa
        ? new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
        : new CertificateRequest(subject, (ECDsa)key, HashAlgorithmName.SHA256);
      // The usage flag is the only difference between Rsa and NoNonRepudiation, so LoadCerts
      // leaving out the latter shows that it filters on NonRepudiation.
      request.CertificateExtensions.Add(new X509KeyUsageExtension(usage, true));
      using X509Certificate2 created = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
      // The PFX round trip with PersistKeySet keeps the private key with the certificate that is
      // added to the store.
      X509Certificate2 cert = withKey
        ? X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null,
          X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet)
        : X509CertificateLoader.LoadCertificate(created.RawData);
      using X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
      store.Open(OpenFlags.ReadWrite);
      store.Add(cert);
      return cert;
    }

    public void Dispose() {
      using X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
      store.Open(OpenFlags.ReadWrite);
      // This runs once, after every test in BridgeTests, because the fixture is shared through
      // IClassFixture.
      store.RemoveRange(new X509Certificate2Collection(new[] { Rsa, Ec, NoNonRepudiation, NoKey }));
    }
  }

  public class BridgeTests : IClassFixture<StoreFixture> {
    /// <summary>
    /// Per its name, this is the prefix that the RSA test puts before the bare hash, so
    /// SignFileHash receives the full structure for RSA but only the hash for EC.
    /// </summary>
    private static readonly byte[] Sha256DigestInfo = Convert.FromHexString("3031300d060960864801650304020105000420");
    private static readonly byte[] Hash = SHA256.HashData("a file to sign"u8.ToArray());
    private readonly StoreFixture store;

    public BridgeTests(StoreFixture store) {
      this.store = store;
    }

    private static object Call(Type type, string javaName, params object[] args) {
      return Bridge.CallStatic(type, javaName, args);
    }

    private static string Alias(string commonName, X509Certificate2 cert) {
      return commonName + " - " + cert.SerialNumber;
    }

    [Fact]
    public void LoadCertsListsOnlyCertificatesWithKeyAndNonRepudiation() {
      string[] aliases = (string[])Call(typeof(CngProvider), "LoadCerts");

      Assert.Contains(Alias("JAN-NOVAK RSA", store.Rsa), aliases);
      Assert.Contains(Alias("JAN-NOVAK EC", store.Ec), aliases);
      Assert.DoesNotContain(aliases, alias => alias.StartsWith("NO NONREPUDIATION") || alias.StartsWith("NO KEY"));
    }

    [Fact]
    public void GetCertByAliasReturnsDerAndThrowsForUnknownAlias() {
      Assert.Equal(store.Rsa.RawData, Call(typeof(CngProvider), "GetCertByAlias", Alias("jan-novak rsa", store.Rsa)));
      // Invoke would wrap an exception thrown straight out of the native in
      // TargetInvocationException. This exact NullReferenceException must therefore be the one
      // handed to ThrowExisting and rethrown by CallStatic.
      Assert.Throws<NullReferenceException>(() => Call(typeof(CngProvider), "GetCertByAlias", "NOBODY - 01"));
    }

    [Fact]
    public void SignFileHashSignsWithRsaAndEcKeys() {
      byte[] rsaSignature = (byte[])Call(typeof(CngProvider), "SignFileHash", Alias("JAN-NOVAK RSA", store.Rsa),
        Sha256DigestInfo.Concat(Hash).ToArray());
      byte[] ecSignature = (byte[])Call(typeof(CngProvider), "SignFileHash", Alias("JAN-NOVAK EC", store.Ec), Hash);

      // Both signatures are checked against the bare Hash, so the RSA signature must be PKCS#1
      // over the DigestInfo-prefixed input.
      Assert.True(store.Rsa.GetRSAPublicKey().VerifyHash(Hash, rsaSignature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
      Assert.True(store.Ec.GetECDsaPublicKey().VerifyHash(Hash, ecSignature));
    }

    [Fact]
    public void SignDataSignsWithTheGivenCertificate() {
      // The certificate object itself crosses the bridge as a handle, with null as the third
      // argument.
      byte[] signature = (byte[])Call(typeof(SignUsingCertificate), "SignData", store.Ec, Hash, null);

      Assert.True(store.Ec.GetECDsaPublicKey().VerifyHash(Hash, signature));
    }

    [Fact]
    public void NullHashUnknownAliasOrFailedSigningGivesNoSignature() {
      Assert.Throws<ArgumentNullException>(() => Call(typeof(SignUsingCertificate), "SignData", store.Rsa, null, null));
      Assert.Null(Call(typeof(CngProvider), "SignFileHash", Alias("JAN-NOVAK RSA", store.Rsa), null));
      // a hash as long as the 2048-bit key: its size is given, signing it fails
      Assert.Null(Call(typeof(CngProvider), "SignFileHash", Alias("JAN-NOVAK RSA", store.Rsa), new byte[256]));
      // An unknown alias gives null here, whereas GetCertByAlias throws for it.
      Assert.Null(Call(typeof(CngProvider), "SignFileHash", "NOBODY - 01", Hash));
    }
  }
}
