/*
 * Console entry point that resolves the settings path, starts the host, and signals that the
 * application is ready. It then waits until Ctrl+C or SIGTERM completes a shared
 * TaskCompletionSource, stops the host and returns 0.
 */
using System.Runtime.InteropServices;
using BRAVANIA.Core.Hosting;

// The argument is the settings path; without it, bravania.json beside the program.
string settingsPath = args.Length > 0 ? args[0] : "bravania.json";
// A relative path that is not found under the current directory is looked up beside the program
// instead.
if (!Path.IsPathRooted(settingsPath) && !File.Exists(settingsPath))
{
    settingsPath = Path.Combine(AppContext.BaseDirectory, settingsPath);
}

var stopRequested = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) =>
{
    // Cancelling keeps the process alive so StopAsync can run; TrySetResult ignores a second
    // signal.
    e.Cancel = true;
    stopRequested.TrySetResult();
};
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
{
    context.Cancel = true;
    stopRequested.TrySetResult();
});

using var host = new BRAVANIAHost(settingsPath);
await host.StartAsync();
await host.NotifyApplicationReadyAsync();
Console.WriteLine("BRAVANIA running; Ctrl+C stops.");
await stopRequested.Task;
await host.StopAsync();
return 0;
