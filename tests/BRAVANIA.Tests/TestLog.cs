using BRAVANIA.Core.Abstractions;

namespace BRAVANIA.Tests;

/// <summary>Collects log lines so tests can read what the code reported.</summary>
public sealed class TestLog : ILogService
{
    public List<string> Lines { get; } = [];

    public void Debug(string message) => Add("DEBUG " + message);

    public void Info(string message) => Add("INFO " + message);

    public void Warn(string message) => Add("WARN " + message);

    public void Error(string message, Exception? exception = null) => Add("ERROR " + message);

    private void Add(string line)
    {
        lock (Lines)
        {
            Lines.Add(line);
        }
    }
}

/// <summary>A temporary folder removed after the test.</summary>
public sealed class TempDir : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("bravania-").FullName;

    public void Dispose()
    {
        try { Directory.Delete(Path, recursive: true); } catch (IOException) { }
    }
}
