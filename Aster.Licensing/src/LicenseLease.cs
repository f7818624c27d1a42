/*
 * The signed records of the licence protocol: a device-signed licence request, and the lease a
 * server signs into a token, with the membership that the lease may carry.
 */
namespace Aster.Licensing;

/// <summary>
/// Timestamp is in Unix seconds; SignRequest fills Signature last, over every other member.
/// </summary>
public sealed record SignedLicenseRequest(
    string Operation,
    string LicenseKey,
    string DeviceId,
    string DevicePublicKey,
    long Timestamp,
    string Nonce,
    string Signature);

/// <summary>
/// All times are Unix seconds.
/// </summary>
public sealed record LicenseLease(
    string Issuer,
    string Audience,
    string ProductId,
    string Subject,
    string DeviceId,
    string DeviceKeyHash,
    long IssuedAt,
    long NotBefore,
    long ExpiresAt,
    LicenseMembership? Membership);

public sealed record LicenseMembership(string Plan, long ValidUntil)
{
    /// <summary>
    /// True only for a named plan that runs at least until the lease expires.
    /// </summary>
    public bool IsValid(long leaseExpiresAt) => !string.IsNullOrWhiteSpace(Plan) && ValidUntil >= leaseExpiresAt;
}
