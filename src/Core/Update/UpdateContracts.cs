/*
 * Fixes format versions for each update contract, all currently 1, plus the product identifier for
 * updates.
 */
namespace BRAVANIA.Core.Update;

/// <summary>
/// 更新 / 部署契约版本。
/// </summary>
public static class UpdateContractVersions
{
    public const int Manifest = 1;
    public const int Envelope = 1;
    public const int InstallDescriptor = 1;
    public const int Layout = 1;
}

/// <summary>更新对象的产品标识。</summary>
public static class UpdateProduct
{
    public const string ProductId = "BRAVANIA.Platform";
}
