/*
 * Builds and checks device-signed license requests. SignRequest fills a request with the device's
 * public key, a Unix-seconds timestamp and a 32-byte random hex nonce, then signs the bytes from
 * RequestBytes. VerifyRequest checks field shapes and verifies the signature over those same
 * bytes, so both sides depend on RequestBytes serializing identically.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Aster.Licensing;

public static class LicenseProtocol
{
    public const string Issuer = "aster-license-server";
    public const string Audience = "aster-desktop";
    public const int MaximumLeaseSeconds = 86_400;
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    public static string Hash(string value) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
    public static string KeyHash(string publicKey) => Convert.ToHexStringLower(SHA256.HashData(Convert.FromBase64String(publicKey)));
    /// <summary>
    /// The license key is signed only as its SHA-256 hex, after a leading constant 1; reordering
    /// these elements changes the bytes and invalidates existing signatures.
    /// </summary>
    public static byte[] RequestBytes(SignedLicenseRequest request) => JsonSerializer.SerializeToUtf8Bytes(new object[] { 1, request.Operation, Hash(request.LicenseKey), request.DeviceId, request.DevicePublicKey, request.Timestamp, request.Nonce }, Json);
    public static SignedLicenseRequest SignRequest(string operation, string key, string deviceId, ECDsa deviceKey, DateTimeOffset now)
    {
        // The key is trimmed before signing, and RequestBytes hashes LicenseKey exactly as stored.
        var request = new SignedLicenseRequest(operation, key.Trim(), deviceId, Convert.ToBase64String(deviceKey.ExportSubjectPublicKeyInfo()), now.ToUnixTimeSeconds(), Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32)), "");
        // Signature is excluded from RequestBytes, so setting it afterwards with `with` leaves the
        // signed bytes unchanged.
        return request with { Signature = Convert.ToBase64String(deviceKey.SignData(RequestBytes(request), HashAlgorithmName.SHA256)) };
    }
    public static bool VerifyRequest(SignedLicenseRequest request)
    {
        try
        {
            if (request.Operation is not ("activate" or "refresh" or "deactivate") || string.IsNullOrWhiteSpace(request.LicenseKey) || request.LicenseKey.Length > 200
                || !IsHexHash(request.DeviceId) || !IsHexHash(request.Nonce) || request.DevicePublicKey.Length > 256 || request.Signature.Length > 128) return false;
            using var ecdsa = ECDsa.Create();
            var publicKey = Convert.FromBase64String(request.DevicePublicKey);
            ecdsa.ImportSubjectPublicKeyInfo(publicKey, out var bytesRead);
            // Requiring bytesRead to equal the whole buffer rejects trailing data, and the
            // key-size and curve-OID checks accept only NIST P-256 keys.
            return bytesRead == publicKey.Length && ecdsa.KeySize == 256 && ecdsa.ExportParameters(false).Curve.Oid.Value == ECCurve.NamedCurves.nistP256.Oid.Value && ecdsa.VerifyData(RequestBytes(request), Convert.FromBase64String(request.Signature), HashAlgorithmName.SHA256);
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException or ArgumentException or NullReferenceException) { return false; }
    }
    /// <summary>
    /// Accepts exactly 64 lowercase hex characters, the shape Hash produces; null fails via
    /// ?.Length.
    /// </summary>
    public static bool IsHexHash(string value) => value?.Length == 64 && value.All(c => c is >= '0' and <= '9' or >= 'a' and <= 'f');
}
