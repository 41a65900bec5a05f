/*
 * Event raised with the name of the recipe that was switched to.
 */
using BRAVANIA.Core.Events;

namespace BRAVANIA.Recipe.Events;

/// <summary>配方切换事件。</summary>
public sealed class RecipeChangedEvent : BRAVANIAEventBase
{
    public RecipeChangedEvent(string recipeName) => RecipeName = recipeName;
    public string RecipeName { get; }
}
