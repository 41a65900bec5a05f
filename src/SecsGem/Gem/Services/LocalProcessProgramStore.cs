/*
 * Persists process programs as one indented JSON file per program id, in a folder read from
 * settings, and supplies a built-in DEMO_RECIPE entry whenever no file stands in for it. Find,
 * save and delete all resolve their path through GetProcessProgramPath, so they meet at the same
 * file for the same id. That path is rebuilt on every call from the current settings and a
 * file-name-safe form of the id.
 */
using BRAVANIA.SecsGem.Gem.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace BRAVANIA.SecsGem.Gem.Services;

public sealed class LocalProcessProgramStore : IProcessProgramStore
{
    /// <summary>
    /// Web defaults write camelCase property names and read them case-insensitively; reads and
    /// writes share these options, so saved files load back unchanged.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
    };

    private readonly ISecsGemSettings _settingsService;

    public LocalProcessProgramStore(ISecsGemSettings settingsService)
    {
        _settingsService = settingsService;
    }

    public async Task<ProcessProgramRecord?> FindAsync(string ppid, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(ppid);
        var path = GetProcessProgramPath(ppid);
        if (!File.Exists(path))
        {
            // With no file, only DEMO_RECIPE (matched ignoring case) yields a record, always
            // spelled in upper case and stamped DateTime.MinValue; any other missing id yields
            // null.
            return string.Equals(ppid, "DEMO_RECIPE", StringComparison.OrdinalIgnoreCase)
                ? new ProcessProgramRecord("DEMO_RECIPE", "NAME=DEMO_RECIPE;VERSION=1;MODE=SIMULATION", DateTime.MinValue)
                : null;
        }

        await using var stream = File.OpenRead(path);
        // A malformed file makes the deserializer throw JsonException, while a file holding JSON
        // null returns null.
        return await JsonSerializer.DeserializeAsync<ProcessProgramRecord>(stream, JsonOptions, cancellationToken).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<ProcessProgramRecord>> ListAsync(CancellationToken cancellationToken = default)
    {
        var directory = GetProcessProgramDirectory();
        // The built-in entry is added first, so a stored file whose id equals DEMO_RECIPE ignoring
        // case fails the duplicate check below and the list keeps the built-in body.
        var records = new List<ProcessProgramRecord>
        {
            new("DEMO_RECIPE", "NAME=DEMO_RECIPE;VERSION=1;MODE=SIMULATION", DateTime.MinValue),
        };
        if (!Directory.Exists(directory))
        {
            return records;
        }

        // Only .json files are read, and among files with the same id ignoring case the first one
        // enumerated wins.
        foreach (var file in Directory.EnumerateFiles(directory, "*.json"))
        {
            cancellationToken.ThrowIfCancellationRequested();
            await using var stream = File.OpenRead(file);
            var record = await JsonSerializer.DeserializeAsync<ProcessProgramRecord>(stream, JsonOptions, cancellationToken).ConfigureAwait(false);
            if (record is not null && records.All(item => !string.Equals(item.PpId, record.PpId, StringComparison.OrdinalIgnoreCase)))
            {
                records.Add(record);
            }
        }

        return records;
    }

    public async Task SaveAsync(string ppid, string body, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(ppid);
        ArgumentNullException.ThrowIfNull(body);
        Directory.CreateDirectory(GetProcessProgramDirectory());

        var record = new ProcessProgramRecord(ppid, body, DateTime.Now);
        // File.Create truncates an existing file, so saving an existing id replaces both body and
        // timestamp, which is local time from DateTime.Now.
        await using var stream = File.Create(GetProcessProgramPath(ppid));
        await JsonSerializer.SerializeAsync(stream, record, JsonOptions, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs synchronously and returns true only when a file was removed, so deleting DEMO_RECIPE
    /// without a file returns false and the built-in entry stays.
    /// </summary>
    public Task<bool> DeleteAsync(string ppid, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(ppid);
        var path = GetProcessProgramPath(ppid);
        if (!File.Exists(path))
        {
            return Task.FromResult(false);
        }

        File.Delete(path);
        return Task.FromResult(true);
    }

    private string GetProcessProgramPath(string ppid)
    {
        // Example: id "A/B" becomes "A_B.json" inside the configured folder.
        return Path.Combine(GetProcessProgramDirectory(), SanitizeFileName(ppid) + ".json");
    }

    private string GetProcessProgramDirectory()
    {
        // A relative folder setting resolves against the process's current directory.
        return Path.GetFullPath(_settingsService.LoadOptions().ProcessProgramFolderPath);
    }

    private static string SanitizeFileName(string value)
    {
        var invalidChars = Path.GetInvalidFileNameChars().ToHashSet();
        return string.Concat(value.Select(ch => invalidChars.Contains(ch) ? '_' : ch));
    }
}
