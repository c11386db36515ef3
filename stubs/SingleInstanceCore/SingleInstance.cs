// Stand-in for the SingleInstanceCore package (not served here), written from what App calls.
// The first instance claims a per-user name and listens on a named pipe of that name; a later launch
// finds the name taken, hands its whole command line (program path first) to the first through the pipe
// and gets false back.
// The first instance passes them to ISingleInstance.OnInstanceInvoked on its UI thread.
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Windows;

namespace SingleInstanceCore;

public interface ISingleInstance
{
    void OnInstanceInvoked(string[] args);
}

public static class SingleInstance
{
    private static Mutex? _mutex;
    private static CancellationTokenSource? _listening;

    public static bool InitializeAsFirstInstance<T>(T instance, string uniqueName) where T : ISingleInstance
    {
        var name = $"{uniqueName}-{Environment.UserName}";
        _mutex = new Mutex(true, name, out var createdNew);
        var args = Environment.GetCommandLineArgs();
        if (!createdNew)
        {
            SendArguments(name, args);
            return false;
        }

        _listening = new CancellationTokenSource();
        _ = ListenAsync(name, instance, _listening.Token);
        return true;
    }

    public static void Cleanup()
    {
        _listening?.Cancel();
        _listening = null;
        try
        {
            _mutex?.ReleaseMutex();
        }
        catch (ApplicationException)
        {
            // Not owned by this instance (a later launch) or released already.
        }

        _mutex?.Dispose();
        _mutex = null;
    }

    private static void SendArguments(string name, string[] args)
    {
        try
        {
            using var client = new NamedPipeClientStream(".", name, PipeDirection.Out);
            client.Connect(3000);
            JsonSerializer.Serialize(client, args);
        }
        catch (Exception e) when (e is IOException or TimeoutException)
        {
            // The first instance is closing; the arguments are dropped as a relaunch without a listener would be.
        }
    }

    private static async Task ListenAsync(string name, ISingleInstance instance, CancellationToken token)
    {
        var dispatcher = Application.Current?.Dispatcher;
        while (!token.IsCancellationRequested)
        {
            try
            {
                await using var server = new NamedPipeServerStream(name, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await server.WaitForConnectionAsync(token);
                var args = await JsonSerializer.DeserializeAsync<string[]>(server, cancellationToken: token) ?? [];
                if (dispatcher != null)
                {
                    _ = dispatcher.BeginInvoke(() => instance.OnInstanceInvoked(args));
                }
                else
                {
                    instance.OnInstanceInvoked(args);
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception e) when (e is IOException or JsonException)
            {
                // A broken message from a later launch: wait for the next one.
            }
        }
    }
}
