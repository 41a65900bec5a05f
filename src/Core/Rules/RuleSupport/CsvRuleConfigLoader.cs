using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Rules.Csv;

namespace BRAVANIA.Core.Rules.RuleSupport;

/// <summary>
/// 按「无 default.csv 则写默认、再逐行 Create」加载规则列表。
/// 单行 <paramref name="rowFactory"/> 返回 null 或抛异常时跳过该行（与历史规则加载器行为一致）。
/// </summary>
public static class CsvRuleConfigLoader
{
    /// <summary>
    /// Fixed default lines are wrapped in a factory so both overloads share one loading path; the
    /// lines are only used when the file is missing.
    /// </summary>
    public static List<TRule> Load<TRule>(
        IStoragePathService storagePathService,
        IFileStorageService fileStorageService,
        ILogService? logger,
        string? configuredPath,
        string[] defaultRelativeSegments,
        string[] defaultContentLines,
        Func<List<string>, TRule?> rowFactory,
        string logTag,
        string headerColumnName = "RuleId")
        where TRule : class
        => Load(
            storagePathService,
            fileStorageService,
            logger,
            configuredPath,
            defaultRelativeSegments,
            () => defaultContentLines,
            rowFactory,
            logTag,
            headerColumnName);

    /// <summary>与 <see cref="Load"/> 相同，但默认文件内容按需生成。</summary>
    public static List<TRule> Load<TRule>(
        IStoragePathService storagePathService,
        IFileStorageService fileStorageService,
        ILogService? logger,
        string? configuredPath,
        string[] defaultRelativeSegments,
        Func<string[]> defaultContentFactory,
        Func<List<string>, TRule?> rowFactory,
        string logTag,
        string headerColumnName = "RuleId")
        where TRule : class
    {
        string resolved = RuleConfigPaths.Resolve(storagePathService, configuredPath, defaultRelativeSegments);
        RuleConfigPaths.EnsureDirectory(fileStorageService, resolved);

        // The default file is written only when absent, so an existing file, even an empty one, is
        // never overwritten.
        if (!fileStorageService.Exists(resolved))
        {
            string[] lines = defaultContentFactory();
            fileStorageService.WriteAllText(resolved, string.Join(Environment.NewLine, lines));
            logger?.Info($"[{logTag}] Created default config: {resolved}");
        }

        // The file is read back even right after writing the default, so the returned rules always
        // come from what is on disk.
        string content = fileStorageService.ReadAllText(resolved) ?? string.Empty;
        var list = new List<TRule>();
        var badLineCount = 0;
        foreach (string line in CsvLineParser.SplitLines(content))
        {
            // Trimming before the header test means indented comments and headers are still
            // skipped.
            string trimmedLine = line?.Trim() ?? string.Empty;
            if (CsvLineParser.IsCommentOrHeader(trimmedLine, headerColumnName))
            {
                continue;
            }

            // Split runs outside the try, so only rowFactory failures are counted and logged per
            // row.
            List<string> parts = CsvLineParser.Split(trimmedLine);
            try
            {
                TRule? item = rowFactory(parts);
                if (item is not null)
                {
                    list.Add(item);
                }
                else
                {
                    // A null result counts as a bad row but is not logged individually; only the
                    // total below reports it.
                    badLineCount++;
                }
            }
            catch (Exception ex)
            {
                badLineCount++;
                logger?.Warn($"[{logTag}] CSV 行解析异常已跳过: {trimmedLine}, {ex.Message}");
            }
        }

        // One summary warning covers both null and throwing rows, so a file with no valid rows
        // returns an empty list rather than failing.
        if (badLineCount > 0)
        {
            logger?.Warn($"[{logTag}] 跳过 {badLineCount} 行无效配置");
        }

        return list;
    }
}
