/*
 * Shared helpers for the Modbus clients. They provide guard checks that throw when a client is
 * disposed or not connected, raise state-change and error events, and wrap a blocking read or
 * write so it runs on the thread pool. Each wrapper runs both guards first, then reports the
 * outcome to the caller's success or error callback. On failure it also rethrows, so the caller
 * still sees the exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BRAVANIA.Communication.Abstractions;

namespace BRAVANIA.Communication.Modbus;

internal static class ModbusClientSupport
{
    public static void ThrowIfDisposed(bool disposed, string objectName)
    {
        if (disposed)
        {
            throw new ObjectDisposedException(objectName);
        }
    }

    public static void EnsureConnected(bool isConnected, string displayName)
    {
        if (!isConnected)
        {
            throw new InvalidOperationException($"{displayName}未连接");
        }
    }

    public static ConnectionState ChangeState(
        ConnectionState currentState,
        ConnectionState newState,
        EventHandler<ConnectionStateChangedEventArgs>? handler,
        object sender)
    {
        // Subscribers run before the new state is returned, so while they run the caller's own
        // state field still holds the old value; it changes only when the caller assigns the
        // return value.
        handler?.Invoke(sender, new ConnectionStateChangedEventArgs
        {
            OldState = currentState,
            NewState = newState
        });
        return newState;
    }

    public static void RaiseError(
        EventHandler<CommunicationErrorEventArgs>? handler,
        object sender,
        Exception exception,
        string message)
    {
        // The timestamp is local time taken when the event is raised, not when the exception was
        // thrown.
        handler?.Invoke(sender, new CommunicationErrorEventArgs
        {
            Exception = exception,
            Message = message,
            Timestamp = DateTime.Now
        });
    }

    public static async Task<TResult> ExecuteReadAsync<TResult>(
        bool disposed,
        string objectName,
        bool isConnected,
        string displayName,
        Func<TResult> read,
        Action<TResult> onSuccess,
        Action<Exception> onError,
        CancellationToken cancellationToken = default)
    {
        // These checks sit outside the try block, so a disposed or disconnected client never
        // reaches onError; because the method is async, their exceptions surface through the
        // returned task rather than synchronously.
        ThrowIfDisposed(disposed, objectName);
        EnsureConnected(isConnected, displayName);

        try
        {
            // The token is passed to Task.Run, which only stops the delegate from starting if
            // cancellation comes first; a read already running is not interrupted.
            var result = await Task.Run(read, cancellationToken);
            onSuccess(result);
            return result;
        }
        catch (Exception ex)
        {
            onError(ex);
            throw;
        }
    }

    public static async Task ExecuteWriteAsync(
        bool disposed,
        string objectName,
        bool isConnected,
        string displayName,
        Action write,
        Action onSuccess,
        Action<Exception> onError,
        CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed(disposed, objectName);
        EnsureConnected(isConnected, displayName);

        try
        {
            await Task.Run(write, cancellationToken);
            onSuccess();
        }
        catch (Exception ex)
        {
            // The error callback runs first, then the bare throw rethrows the same exception with
            // its original stack trace.
            onError(ex);
            throw;
        }
    }
}
