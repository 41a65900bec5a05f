/*
 * Contract for folder, open-file and save-file pickers; their titles and filter fall back to the
 * shared DialogDefaults strings when the caller omits them.
 */
using BRAVANIA.Core.Config;

namespace BRAVANIA.Core.Abstractions;

public interface IFileDialogService
{
    string ShowFolderBrowser(string title = DialogDefaults.SelectFolderTitle, string? initialPath = null);
    string[] ShowOpenFileDialog(string title = DialogDefaults.OpenFileTitle, string filter = DialogDefaults.AllFilesFilter, string? initialPath = null, bool multiSelect = false);
    string? ShowSaveFileDialog(string title = DialogDefaults.SaveFileTitle, string filter = DialogDefaults.AllFilesFilter, string? defaultFileName = null, string? initialPath = null);
}
