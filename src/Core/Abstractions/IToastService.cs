/*
 * Shows a short-lived message at one of four severity levels.
 */
namespace BRAVANIA.Core.Abstractions;

public interface IToastService
{
    void Show(string message, ToastLevel level = ToastLevel.Info, int durationMs = 3000);
}

public enum ToastLevel
{
    Info,
    Success,
    Warning,
    Error
}
