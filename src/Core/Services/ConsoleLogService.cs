/*
 * Writes log lines to the console as time, level and message, skipping levels below a minimum
 * chosen at construction. A static lock shared by all instances keeps each line and its exception
 * text together.
 */
using BRAVANIA.Core.Abstractions;

namespace BRAVANIA.Core.Services;

/// <summary>
/// 控制台日志：时间、级别、文本；低于最低级别的不输出。
/// </summary>
public sealed class ConsoleLogService(string minimumLevel = "Info") : ILogService
{
    private static readonly string[] Levels = ["DEBUG", "INFO", "WARN", "ERROR"];
    private static readonly object Sync = new();
    /// <summary>
    /// The level text is trimmed and uppercased, so " warn " gives WARN, index 2. Unknown text
    /// gives -1, which Math.Max raises to 0, so everything is logged.
    /// </summary>
    private readonly int _minimum = Math.Max(0, Array.IndexOf(Levels, minimumLevel.Trim().ToUpperInvariant()));

    public void Debug(string message) => Write(0, message, null);

    public void Info(string message) => Write(1, message, null);

    public void Warn(string message) => Write(2, message, null);

    public void Error(string message, Exception? exception = null) => Write(3, message, exception);

    private void Write(int level, string message, Exception? exception)
    {
        // The passed level doubles as the index into Levels: 0 Debug through 3 Error.
        if (level < _minimum)
        {
            return;
        }

        lock (Sync)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{Levels[level]}] {message}");
            if (exception is not null)
            {
                Console.WriteLine(exception);
            }
        }
    }
}
