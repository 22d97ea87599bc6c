/* Stand-in for the three Windows CNG functions that SignUsingCertificate calls by P/Invoke
 * (crypt32.dll CryptAcquireCertificatePrivateKey, ncrypt.dll NCryptFreeObject and NCryptSignHash),
 * written on OpenSSL's libcrypto. The certificate handle is .NET's OpenSSL X509*;
 * its key is read from the PFX that .NET keeps for CurrentUser\My, named by the SHA-1 thumbprint. */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/ec.h>
#include <openssl/evp.h>
#include <openssl/pkcs12.h>
#include <openssl/rsa.h>
#include <openssl/x509.h>

int CryptAcquireCertificatePrivateKey(X509 *cert, int flags, void *reserved, EVP_PKEY **key, int *keySpec,
                                      int *callerFree) {
  unsigned char sha1[EVP_MAX_MD_SIZE];
  unsigned int length = 0;
  char path[4096];
  const char *home = getenv("HOME");
  int n = snprintf(path, sizeof path, "%s/.dotnet/corefx/cryptography/x509stores/my/", home ? home : "");
  if (!X509_digest(cert, EVP_sha1(), sha1, &length)) {
    errno = EINVAL;
    return 0;
  }
  for (unsigned int i = 0; i < length; i++) n += snprintf(path + n, sizeof path - n, "%02X", sha1[i]);
  snprintf(path + n, sizeof path - n, ".pfx");

  FILE *file = fopen(path, "rb");
  PKCS12 *p12 = file ? d2i_PKCS12_fp(file, NULL) : NULL;
  EVP_PKEY *pkey = NULL;
  if (file) fclose(file);
  if (p12) PKCS12_parse(p12, "", &pkey, NULL, NULL);
  PKCS12_free(p12);
  if (!pkey) {
    errno = ENOENT;
    return 0;
  }
  *key = pkey;
  *keySpec = (int)0xFFFFFFFF; /* CERT_NCRYPT_KEY_SPEC */
  *callerFree = 1;
  return 1;
}

int NCryptFreeObject(EVP_PKEY *key) {
  EVP_PKEY_free(key);
  return 0;
}

int NCryptSignHash(EVP_PKEY *key, void *paddingInfo, const unsigned char *hash, int hashLength,
                   unsigned char *signature, int signatureLength, int *result, int flags) {
  int ec = EVP_PKEY_get_base_id(key) == EVP_PKEY_EC;
  int half = (EVP_PKEY_get_bits(key) + 7) / 8;
  size_t size = ec ? 2 * (size_t)half : (size_t)EVP_PKEY_get_size(key);
  if (!signature) {
    *result = (int)size;
    return 0;
  }

  int status = -1;
  unsigned char *out = malloc(EVP_PKEY_get_size(key));
  size_t outLength = EVP_PKEY_get_size(key);
  EVP_PKEY_CTX *ctx = EVP_PKEY_CTX_new(key, NULL);
  if (out && ctx && EVP_PKEY_sign_init(ctx) > 0 &&
      (ec || EVP_PKEY_CTX_set_rsa_padding(ctx, RSA_PKCS1_PADDING) > 0) &&
      EVP_PKEY_sign(ctx, out, &outLength, hash, hashLength) > 0) {
    unsigned char *whole = out;
    if (ec) { /* DER SEQUENCE { r, s } to r || s, each padded to the curve's size, as CNG gives it */
      const unsigned char *der = out;
      ECDSA_SIG *sig = d2i_ECDSA_SIG(NULL, &der, (long)outLength);
      whole = sig ? malloc(size) : NULL;
      if (whole && (BN_bn2binpad(ECDSA_SIG_get0_r(sig), whole, half) != half ||
                    BN_bn2binpad(ECDSA_SIG_get0_s(sig), whole + half, half) != half)) {
        free(whole);
        whole = NULL;
      }
      ECDSA_SIG_free(sig);
      outLength = size;
    }
    if (whole) {
      if (outLength > (size_t)signatureLength) outLength = (size_t)signatureLength;
      memcpy(signature, whole, outLength);
      *result = (int)outLength;
      status = 0;
    }
    if (whole != out) free(whole);
  }
  EVP_PKEY_CTX_free(ctx);
  free(out);
  return status;
}
