/*
 * Tests the rule-configuration helpers: CSV loading that creates a default file, parsing of
 * comparison operators and their tolerance, and loose CSV and value parsing.
 */
using BRAVANIA.Core.Config;
using BRAVANIA.Core.Enums;
using BRAVANIA.Core.Rules.Conditions;
using BRAVANIA.Core.Rules.Csv;
using BRAVANIA.Core.Rules.Parsing;
using BRAVANIA.Core.Rules.RuleSupport;
using BRAVANIA.Core.Services;

namespace BRAVANIA.Tests.Core;

public class RuleConfigTests
{
    private sealed record Rule(string Id, double Value);

    [Fact]
    public void MissingCsvIsWrittenWithDefaultsAndBadRowsAreCounted()
    {
        using var dir = new TempDir();
        var paths = new StoragePathService(dir.Path);
        var log = new TestLog();

        // The file does not yet exist in the new temp directory, so the loader writes the default
        // lines and then parses them. The header and the # line are skipped and R1 parses. For R2,
        // abc fails to parse, so the row factory returns null and that row is counted as skipped.
        var rules = CsvRuleConfigLoader.Load(paths, new FileStorageService(), log, null, ["Rules", "tdm.csv"],
            ["RuleId,Value", "# c", "R1,1.5", "R2,abc"],
            parts => ValueParser.TryToDouble(parts[1], out var v) ? new Rule(parts[0], v) : null, "TDM");

        string file = Path.Combine(paths.GetConfigRootPath(), "Rules", "tdm.csv");
        Assert.True(File.Exists(file));
        Assert.Equal([new Rule("R1", 1.5)], rules);
        // Log lines take the form: level, tag in brackets, message.
        Assert.Contains($"INFO [TDM] Created default config: {file}", log.Lines);
        Assert.Contains("WARN [TDM] 跳过 1 行无效配置", log.Lines);

        // Once the file exists, its contents win over the default lines passed in, and bare LF
        // line endings are accepted.
        File.WriteAllText(file, "RuleId,Value\nR3,2");
        Assert.Equal([new Rule("R3", 2)], CsvRuleConfigLoader.Load(paths, new FileStorageService(), log, null,
            ["Rules", "tdm.csv"], ["RuleId,Value"], parts => new Rule(parts[0], double.Parse(parts[1])), "TDM"));
    }

    [Fact]
    public void OperatorsParseAndCompareWithPrecision()
    {
        Assert.Equal(ComparisonOperator.GreaterOrEqual, ComparisonOperatorExtensions.Parse(" >= "));
        Assert.Equal(ComparisonOperator.Unknown, ComparisonOperatorExtensions.Parse("=>"));
        // 9.9995 and 10 differ by 0.0005 and count as equal, so >= holds but > does not.
        Assert.True(ComparisonOperator.GreaterOrEqual.Evaluate(9.9995, 10));
        Assert.False(ComparisonOperator.Greater.Evaluate(9.9995, 10));
        Assert.True(ComparisonOperator.Equal.Evaluate(10.0005, 10));
    }

    [Fact]
    public void CsvAndLooseValuesParse()
    {
        // Quoted fields keep their commas, a doubled quote becomes one quote, and a trailing comma
        // gives an empty last field.
        Assert.Equal(["a", "b,c", "d\"e", ""], CsvLineParser.Split("a,\"b,c\",\"d\"\"e\","));
        // Both CRLF and LF split lines, and the final line break adds no empty entry.
        Assert.Equal(["x", "y", "z"], CsvLineParser.SplitLines("x\r\ny\nz\n"));
        // Decimal text is not an integer, so the fallback -1 comes back.
        Assert.Equal(-1, ValueParser.ParseInt("3.0", -1));
        Assert.True(ValueParser.ParseBool("on"));
        Assert.Equal(AlarmLevel.Warning, ValueParser.ParseEnum("warning", AlarmLevel.Info));
        // Names match regardless of case, while the text 7 gives the fallback.
        Assert.Equal(AlarmLevel.Info, ValueParser.ParseEnum("7", AlarmLevel.Info));
    }
}
