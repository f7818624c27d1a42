/*
 * Issues and checks signed license lease tokens. Sign serializes a lease to UTF-8 JSON with the
 * shared LicenseProtocol.Json options, signs those bytes with ECDSA over SHA-256, and joins both
 * parts as Base64 with a dot. Verify reverses this: it checks the signature before parsing, then
 * requires a matching issuer, audience, product and device and a current time window, returning
 * null on any failure.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Aster.Licensing;

public static class TokenSigner
{
    public static string Sign(LicenseLease lease, ECDsa privateKey)
    {
        byte[] leaseData = JsonSerializer.SerializeToUtf8Bytes(lease, LicenseProtocol.Json);
        string signature = Convert.ToBase64String(privateKey.SignData(leaseData, HashAlgorithmName.SHA256));
        // Base64 never contains a dot, so a well-formed token splits into exactly two segments.
        return $"{Convert.ToBase64String(leaseData)}.{signature}";
    }

    public static LicenseLease? Verify(string token, string publicKey, string productId, string deviceId, string deviceKeyHash, DateTimeOffset now)
    {
        try
        {
            if (token.Length > 8192) return null;
            var segments = token.Split('.');
            if (segments.Length != 2) return null;
            byte[] data = Convert.FromBase64String(segments[0]);
            using ECDsa key = ECDsa.Create();
            byte[] publicKeyDer = Convert.FromBase64String(publicKey);
            key.ImportSubjectPublicKeyInfo(publicKeyDer, out int bytesRead);
            // Rejects trailing bytes after the key and any key other than P-256.
            if (bytesRead != publicKeyDer.Length || key.KeySize != 256 || key.ExportParameters(false).Curve.Oid.Value != ECCurve.NamedCurves.nistP256.Oid.Value) return null;
            if (!key.VerifyData(data, Convert.FromBase64String(segments[1]), HashAlgorithmName.SHA256)) return null;
            var lease = JsonSerializer.Deserialize<LicenseLease>(data, LicenseProtocol.Json);
            long nowUnix = now.ToUnixTimeSeconds();
            // Times are Unix seconds; IssuedAt may lead now by 120 s, and lifetime is capped at
            // one day, so IssuedAt 1000 with ExpiresAt 87401 (86401 s) fails.
            if (lease is null || lease.Issuer != "aster-license-server" || lease.Audience != "aster-desktop" || lease.ProductId != productId ||
                string.IsNullOrEmpty(lease.Subject) || lease.DeviceId != deviceId || lease.DeviceKeyHash != deviceKeyHash ||
                lease.IssuedAt < 0 || lease.NotBefore < lease.IssuedAt || lease.IssuedAt > nowUnix + 120 ||
                lease.NotBefore > nowUnix || lease.ExpiresAt <= nowUnix || lease.ExpiresAt <= lease.NotBefore || lease.ExpiresAt - lease.IssuedAt > 86400 ||
                (lease.Membership is not null && !lease.Membership.IsValid(lease.ExpiresAt))) return null;
            return lease;
        }
        catch (Exception ex) when (ex is CryptographicException or FormatException or JsonException or ArgumentException or NullReferenceException)
        {
            return null;
        }
    }
}
