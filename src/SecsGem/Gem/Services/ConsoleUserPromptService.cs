using BRAVANIA.SecsGem.Gem.Abstractions;

namespace BRAVANIA.SecsGem.Gem.Services;

/// <summary>
/// The program's operator prompt: writes the message to the console under its title.
/// </summary>
public sealed class ConsoleUserPromptService : IUserPromptService
{
    public void ShowInfo(string message, string title) => Console.WriteLine($"[{title}] {message}");
}
