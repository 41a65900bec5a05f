/*
 * Holds offline license constants: the signature algorithm identifier, the license and request
 * format versions, and the RSA public key compiled into the runtime.
 */
namespace BRAVANIA.Core.License;

/// <summary>
/// 离线许可算法。
/// </summary>
public static class OfflineLicenseAlgorithms
{
    public const string RsaSha256 = "RSA_SHA256";
}

/// <summary>
/// 可公开的离线许可协议常量。
/// </summary>
public static class OfflineLicenseContracts
{
    public const int CurrentLicenseVersion = 1;
    public const int CurrentRequestVersion = 1;
}

/// <summary>
/// 只允许编入运行时公钥；私钥仅存在于外部加密工作区。
/// </summary>
public static class OfflineLicenseKeyMaterial
{
    /// <summary>
    /// Written in the XML RSAKeyValue form with a Base64 modulus and exponent; replacing it means
    /// signatures made with the old key pair no longer verify against it.
    /// </summary>
    public const string PublicKeyXml =
        "<RSAKeyValue>" +
        "<Modulus>4ItB8Pbg3k1Zby0EP4M1/c0/hWEMqzl2VqleURK0rCLx568NKYxRFmPYbG06eFbkDHVxZai+RNLSvqfAKzm1Cjj8VFVi/rBCkyY8vf4ZaFzrNtAMMbV6eOU9fBUFVMa0MKx10iQC2c1c+q4WxW7Eudl0kqL77azZGy6gxJEXiCyzvWusmgNyGnolLaOavMB9d7FaBVA39IYtGsomNwQ0VUqcez2wh1AZoYUcGzQeWXg3imuBV3ZpRfFwOcVndQEwHERaFMO/xkpRAPBPIgbTfWfRIz+n4pcjPqoNDxhdk2cp6Wg+RsEN9PV5QDLU3eBfsyne8UjZZO/uLSZOfWVzJw==</Modulus>" +
        "<Exponent>AQAB</Exponent>" +
        "</RSAKeyValue>";
}
