namespace BRAVANIA.Core.Rules.Conditions;

/// <summary>
/// 通用比较操作符，Tdm / Btm / Inv 等规则引擎共用。
/// 调用方一般不直接 new 这个枚举，而是用 <see cref="ComparisonOperatorExtensions.Parse"/> 把外部字符串转成它。
/// </summary>
public enum ComparisonOperator
{
    /// <summary>
    /// 不识别的操作符或解析失败，作为兜底哨兵值。
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// 大于。CSV 中写作 ">"。
    /// </summary>
    Greater = 1,

    /// <summary>
    /// 大于等于。CSV 中写作 ">="。
    /// </summary>
    GreaterOrEqual = 2,

    /// <summary>
    /// 小于。CSV 中写作 "&lt;"。
    /// </summary>
    Less = 3,

    /// <summary>
    /// 小于等于。CSV 中写作 "&lt;="。
    /// </summary>
    LessOrEqual = 4,

    /// <summary>
    /// 等于。CSV 中写作 "=" 或 "=="。
    /// </summary>
    Equal = 5,

    /// <summary>
    /// 不等于。CSV 中写作 "&lt;&gt;" 或 "!="。
    /// </summary>
    NotEqual = 6
}
