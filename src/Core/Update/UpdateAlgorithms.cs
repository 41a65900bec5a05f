/*
 * Identifies the update signature algorithm; spelled differently from the license identifier.
 */
namespace BRAVANIA.Core.Update;

/// <summary>签名算法标识（SHA-256/RSA）。</summary>
public static class UpdateAlgorithms
{
    public const string RsaSha256 = "RsaSha256";
}
