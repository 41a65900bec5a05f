using BRAVANIA.Core.Events;

namespace BRAVANIA.Recipe.Events;

/// <summary>配方维护工作台状态变更事件。</summary>
public sealed class RecipeWorkbenchChangedEvent : BRAVANIAEventBase;
