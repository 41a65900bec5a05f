/*
 * Defines the button sets, result values and icons that dialog calls use, plus shared default
 * title and filter strings that the file and input dialog contracts take as parameter defaults.
 */
using BRAVANIA.Core.Security;

namespace BRAVANIA.Core.Abstractions;

public enum DialogButtons
{
    OK,
    OKCancel,
    YesNo,
    YesNoCancel
}

/// <summary>
/// None is the first member and therefore the zero value, so a default-initialized DialogResult is
/// None.
/// </summary>
public enum DialogResult
{
    None,
    OK,
    Cancel,
    Yes,
    No
}

public enum DialogIcon
{
    None,
    Information,
    Warning,
    Error,
    Question
}

/// <summary>
/// 对话框默认标题。
/// 各平台对话框不应分别持有不同字面量，由此统一取值。
/// </summary>
public static class DialogDefaults
{
    public const string InfoTitle = "信息";
    public const string WarningTitle = "警告";
    public const string ErrorTitle = "错误";
    public const string ConfirmTitle = "确认";
    public const string InputTitle = "输入";
    public const string SelectFolderTitle = "选择文件夹";
    public const string OpenFileTitle = "打开文件";
    public const string SaveFileTitle = "保存文件";
    /// <summary>
    /// Uses the display-text|pattern filter form, here matching every file name; it is the default
    /// filter for both the open and save pickers.
    /// </summary>
    public const string AllFilesFilter = "所有文件|*.*";
}
