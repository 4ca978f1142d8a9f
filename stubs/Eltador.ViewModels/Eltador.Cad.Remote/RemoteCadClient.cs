// Stand-in for the CAD link library: connects to the CAD plug-in and runs the link's message loop.
using System.Net;
using System.Net.Sockets;

namespace Eltador.Cad.Remote;

/// <summary>
/// The program's end of the CAD link (see <see cref="CadLink"/> for the line protocol).
/// </summary>
/// <param name="onConnected">Called once with the host, before CAD's requests are raised.</param>
/// <param name="onConnectionLost">Called once when the link ends, closed by CAD or by an error.</param>
public sealed class RemoteCadClient(ILoggerFactory loggerFactory, Func<ICad, Task> onConnected, Func<ConnectionLostReason, Task> onConnectionLost)
{
    private readonly ILogger _logger = loggerFactory.CreateLogger(nameof(RemoteCadClient));

    /// <summary>
    /// Connects to CAD at 127.0.0.1:<paramref name="port"/> and returns when CAD closes the link;
    /// faults when the connection fails or breaks.
    /// </summary>
    public async Task ConnectAndRunMessageLoopAsync(int port)
    {
        using var client = new TcpClient();
        Task messageLoop = Task.CompletedTask;
        try
        {
            await client.ConnectAsync(IPAddress.Loopback, port);
            _logger.LogInformation($"Connected to CAD at port {port}");
            using var link = new CadLink(client);
            var cad = new RemoteCad(link);
            messageLoop = link.RunAsync(cad.HandleRequestAsync);
            await cad.LoadAsync();
            await onConnected(cad);
            cad.SetConnected();
            await messageLoop;
        }
        catch (Exception ex)
        {
            _ = messageLoop.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
            _logger.LogException(ex, "CAD link failed");
            await onConnectionLost(ConnectionLostReason.Error);
            throw;
        }

        _logger.LogInformation("CAD closed the link");
        await onConnectionLost(ConnectionLostReason.ClosedByCad);
    }
}
