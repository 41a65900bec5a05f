/*
 * Contract for modal input prompts: free text, a single choice from a list, combo box or
 * filterable list, a multiple choice and a date. Single-choice methods return an int index into
 * the supplied items and preselect index 0 unless told otherwise; multiple choice returns the
 * chosen indices.
 */
namespace BRAVANIA.Core.Abstractions;

public interface IInputDialogService
{
    string ShowInput(string message, string title = DialogDefaults.InputTitle, string defaultValue = "");
    int ShowListSelection(string message, string title, IEnumerable<string> items, int selectedIndex = 0);
    int[] ShowMultiSelection(string message, string title, IEnumerable<string> items, IEnumerable<int>? checkedIndices = null);
    int ShowComboBoxSelection(string message, string title, IEnumerable<string> items, int selectedIndex = 0);
    DateTime? ShowDatePicker(string message, string title, DateTime? defaultDate = null);
    int ShowFilterableList(string message, string title, IEnumerable<string> items, int selectedIndex = 0);
}
