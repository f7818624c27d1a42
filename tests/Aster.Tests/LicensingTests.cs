/*
 * Tests of device-signed licence requests and server-signed lease tokens.
 */
using System.Security.Cryptography;
using Aster.Licensing;

namespace Aster.Tests;

public sealed class LicensingTests
{
    /// <summary>
    /// Unix seconds shared by every signing and verification time below.
    /// </summary>
    private const long Now = 1_800_000_000;
    private static readonly string DeviceId = LicenseProtocol.Hash("device-1");
    private static readonly string DeviceKeyHash = LicenseProtocol.Hash("device-key-1");

    [Fact]
    public void SignedRequestVerifiesUntilASignedFieldChanges()
    {
        using var deviceKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // The key is padded with spaces; the next line shows SignRequest trims it before signing.
        var request = LicenseProtocol.SignRequest("activate", "  KEY-1234  ", DeviceId, deviceKey, DateTimeOffset.FromUnixTimeSeconds(Now));

        Assert.Equal("KEY-1234", request.LicenseKey);
        Assert.True(LicenseProtocol.VerifyRequest(request));
        // Each with copy changes one signed member and keeps the old Signature, so each must fail.
        Assert.False(LicenseProtocol.VerifyRequest(request with { Operation = "refresh" }));
        Assert.False(LicenseProtocol.VerifyRequest(request with { LicenseKey = "KEY-1235" }));
        Assert.False(LicenseProtocol.VerifyRequest(request with { Timestamp = Now + 1 }));
    }

    [Fact]
    public void UnknownOperationAndBlankKeyDoNotVerify()
    {
        using var deviceKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var now = DateTimeOffset.FromUnixTimeSeconds(Now);

        // Both requests are signed normally, so the refusal of an unknown operation or a blank key
        // comes from VerifyRequest itself.
        Assert.False(LicenseProtocol.VerifyRequest(LicenseProtocol.SignRequest("upgrade", "KEY-1234", DeviceId, deviceKey, now)));
        Assert.False(LicenseProtocol.VerifyRequest(LicenseProtocol.SignRequest("activate", "   ", DeviceId, deviceKey, now)));
    }

    [Fact]
    public void LeaseTokenVerifiesForItsProductDeviceAndKey()
    {
        using var serverKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // The membership runs to Now + 7200, past the lease expiry at Now + 3600, so IsValid
        // holds.
        var lease = Lease(new LicenseMembership("pro", Now + 7200));

        var verified = TokenSigner.Verify(TokenSigner.Sign(lease, serverKey), PublicKey(serverKey), "aster", DeviceId, DeviceKeyHash, DateTimeOffset.FromUnixTimeSeconds(Now));

        // Record equality compares every member, including the nested membership record.
        Assert.Equal(lease, verified);
    }

    [Fact]
    public void LeaseTokenIsRefusedForAnotherDeviceLateOtherKeyOrShortMembership()
    {
        using var serverKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        using var otherKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var publicKey = PublicKey(serverKey);
        var token = TokenSigner.Sign(Lease(null), serverKey);
        LicenseLease? Verify(string signed, string deviceId, long now) =>
            TokenSigner.Verify(signed, publicKey, "aster", deviceId, DeviceKeyHash, DateTimeOffset.FromUnixTimeSeconds(now));

        // A lease with no membership still verifies.
        Assert.NotNull(Verify(token, DeviceId, Now));
        Assert.Null(Verify(token, LicenseProtocol.Hash("device-2"), Now));
        // Now + 3600 equals ExpiresAt, so a token is refused at its expiry second itself.
        Assert.Null(Verify(token, DeviceId, Now + 3600));
        // This token is signed by another key but checked against serverKey's public key.
        Assert.Null(Verify(TokenSigner.Sign(Lease(null), otherKey), DeviceId, Now));
        // A membership ending at Now + 3599, one second before the lease expires, fails IsValid,
        // so the token is refused.
        Assert.Null(Verify(TokenSigner.Sign(Lease(new LicenseMembership("pro", Now + 3599)), serverKey), DeviceId, Now));
    }

    /// <summary>
    /// IssuedAt and NotBefore sit 60 s before Now, so the token is already valid at Now.
    /// </summary>
    private static LicenseLease Lease(LicenseMembership? membership) =>
        new(LicenseProtocol.Issuer, LicenseProtocol.Audience, "aster", "user-1", DeviceId, DeviceKeyHash,
            Now - 60, Now - 60, Now + 3600, membership);

    /// <summary>
    /// Base64 of the DER SubjectPublicKeyInfo, the public key form that TokenSigner.Verify is given
    /// here.
    /// </summary>
    private static string PublicKey(ECDsa key) => Convert.ToBase64String(key.ExportSubjectPublicKeyInfo());
}
