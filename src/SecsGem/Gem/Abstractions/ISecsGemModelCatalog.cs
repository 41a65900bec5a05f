namespace BRAVANIA.SecsGem.Gem.Abstractions;

/// <summary>
/// The model repository under the name the handler core holds it by.
/// </summary>
public interface ISecsGemModelCatalog : ISecsGemModelRepository
{
}
