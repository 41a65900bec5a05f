using BRAVANIA.Recipe.Models;

namespace BRAVANIA.Recipe.Abstractions;

/// <summary>配方变量桥接服务接口。</summary>
public interface IRecipeVariableBindingService
{
    /// <summary>配方变量路径前缀。</summary>
    string RecipePathPrefix { get; }

    /// <summary>注册所有配方字段变量。</summary>
    Task RegisterAllRecipeVariablesAsync(CancellationToken cancellationToken = default);

    /// <summary>将已保存版本实际生效。</summary>
    Task ApplyRecipeValuesAsync(RecipeVersion recipeVersion, CancellationToken cancellationToken = default);
}
