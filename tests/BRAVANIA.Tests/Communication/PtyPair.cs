using System.Diagnostics;
using System.IO.Ports;

namespace BRAVANIA.Tests.Communication;

/// <summary>Two linked pseudo terminals made by socat; the test plays the device on <see cref="DevicePath"/>.</summary>
public sealed class PtyPair : IDisposable
{
    private readonly System.Diagnostics.Process _socat;

    public PtyPair()
    {
        _socat = System.Diagnostics.Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0 pty,raw,echo=0")
        {
            RedirectStandardError = true
        })!;
        var paths = new List<string>();
        while (paths.Count < 2 && _socat.StandardError.ReadLine() is { } line)
        {
            int at = line.IndexOf("PTY is ", StringComparison.Ordinal);
            if (at >= 0) paths.Add(line[(at + 7)..].Trim());
        }
        if (paths.Count < 2)
        {
            Dispose();
            throw new InvalidOperationException("socat made no pty pair");
        }
        ProgramPath = paths[0];
        DevicePath = paths[1];
        _ = _socat.StandardError.ReadToEndAsync();
    }

    /// <summary>The end the code under test opens.</summary>
    public string ProgramPath { get; }

    public string DevicePath { get; }

    /// <summary>Opens the device end (raw, no RTS: a pty refuses the modem-line call).</summary>
    public SerialPort OpenDevice()
    {
        var port = new SerialPort(DevicePath, 9600) { ReadTimeout = 2000, WriteTimeout = 2000 };
        port.Open();
        return port;
    }

    public void Dispose()
    {
        if (!_socat.HasExited) _socat.Kill();
        _socat.WaitForExit(2000);
        _socat.Dispose();
    }
}
