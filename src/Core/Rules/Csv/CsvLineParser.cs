/*
 * Breaks rule-table text into lines and each line into fields. SplitLines cuts on LF and drops a
 * CR just before it, Split walks one line character by character tracking whether it is inside
 * double quotes, and IsCommentOrHeader lets callers skip blank, '#' and header lines. The methods
 * share no state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BRAVANIA.Core.Rules.Csv;

/// <summary>
/// 简易 CSV 行解析（与历史 WF / Rules 规则表契约兼容）。
/// </summary>
public static class CsvLineParser
{
    /// <summary>按 LF 分行，兼容 CRLF。</summary>
    public static IEnumerable<string> SplitLines(string? content)
    {
        // SplitLines is an iterator, so this check runs only when enumeration starts; empty input
        // yields no lines at all.
        if (string.IsNullOrEmpty(content))
        {
            yield break;
        }

        int start = 0;
        for (int i = 0; i < content.Length; i++)
        {
            if (content[i] != '\n')
            {
                continue;
            }

            // Example: "a\r\nb" at i=2 gives end 2, and the CR at index 1 cuts it to 1, yielding
            // "a"; the end > 0 test keeps an empty line from looking back into the previous line.
            int end = i - start;
            if (end > 0 && content[i - 1] == '\r')
            {
                end--;
            }

            yield return content.Substring(start, end);
            start = i + 1;
        }

        // Text after the last LF is still returned, but a trailing LF adds no empty final line.
        if (start < content.Length)
        {
            yield return content.Substring(start);
        }
    }

    /// <summary>解析一行 CSV 字段列表（处理引号与转义）。</summary>
    public static List<string> Split(string? line)
    {
        var result = new List<string>();
        // Null gives a single empty field, the same result an empty line produces.
        if (line is null)
        {
            result.Add(string.Empty);
            return result;
        }

        var current = new StringBuilder(line.Length);
        bool inQuote = false;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (c == '"')
            {
                // Inside quotes a doubled quote becomes one literal quote, so "a""b" yields a"b.
                if (inQuote && i + 1 < line.Length && line[i + 1] == '"')
                {
                    current.Append('"');
                    i++;
                    continue;
                }

                // Quote characters toggle the state and are never copied, even in the middle of a
                // field.
                inQuote = !inQuote;
                continue;
            }

            if (c == ',' && !inQuote)
            {
                result.Add(current.ToString());
                current.Length = 0;
                continue;
            }

            current.Append(c);
        }

        // The last field is always added and no field is trimmed, so "a," gives two fields, "a"
        // and "".
        result.Add(current.ToString());
        return result;
    }

    public static bool IsCommentOrHeader(string? trimmedLine, string headerColumnName = "RuleId")
    {
        if (string.IsNullOrEmpty(trimmedLine))
        {
            return true;
        }

        if (trimmedLine.StartsWith("#", StringComparison.Ordinal))
        {
            return true;
        }

        // This is a prefix match that ignores case, so "ruleid,Op" counts as a header line.
        return trimmedLine.StartsWith(headerColumnName, StringComparison.OrdinalIgnoreCase);
    }
}
