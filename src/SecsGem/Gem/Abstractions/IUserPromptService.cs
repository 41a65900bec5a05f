/*
 * Declares a service that shows an informational message with a title.
 */
namespace BRAVANIA.SecsGem.Gem.Abstractions;

public interface IUserPromptService
{
    void ShowInfo(string message, string title);
}
