/*
 * Declares a lookup of reusable condition groups, listed or fetched by id, plus an event for
 * changes to the available groups.
 */
using System;
using System.Collections.Generic;
using BRAVANIA.Core.Models;

namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 条件组目录视图：供规则读取当前可用的可复用安全条件组。
/// </summary>
public interface IConditionGroupCatalog
{
    IReadOnlyList<ConditionGroupItem> ListGroups();
    bool TryGet(string groupId, out ConditionGroupItem? group);
    event EventHandler? GroupsChanged;
}
