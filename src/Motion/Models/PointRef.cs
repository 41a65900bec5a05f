/*
 * Names a point by module Id and point name without holding live objects; ToDisplayName asks the
 * catalog for the module key and returns "key.point", or uses the Guid in hyphenated D form when
 * the key is not found.
 */
using System;
using BRAVANIA.Equipment.Abstractions;

namespace BRAVANIA.Motion.Models
{
    /// <summary>
    /// 指向某个模块上某个点位的引用。
    ///
    /// 纯数据，不持有任何运行时对象，本类型只负责"指哪个模块的哪个点"。
    /// </summary>
    public readonly record struct PointRef(Guid ModuleId, string PointName)
    {
        /// <summary>返回该引用的显示名：模块标识名（模块键）加点位名；查不到模块键时以模块 Id 代替。</summary>
        public string ToDisplayName(IEquipmentCatalog catalog)
        {
            ArgumentNullException.ThrowIfNull(catalog);
            return catalog.TryGetModuleKey(ModuleId, out var name)
                ? name + "." + PointName
                : $"{ModuleId:D}.{PointName}";
        }
    }
}
