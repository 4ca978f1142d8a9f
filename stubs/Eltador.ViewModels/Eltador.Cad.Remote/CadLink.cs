// Stand-in for the CAD link library: one end of the link between the program and CAD, a line
// protocol over TCP.
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace Eltador.Cad.Remote;

/// <summary>
/// One JSON object per line. A request is <c>{"id":n,"call":"Part.Member","args":{...}}</c>, its
/// reply <c>{"id":n,"result":...}</c> or <c>{"id":n,"error":"..."}</c>. Both ends send requests and
/// number their own. Requests from the other end are started one at a time in arrival order, off
/// the reading thread, so a handler that waits for a reply of its own does not stall the replies.
/// </summary>
public sealed class CadLink : IDisposable
{
    private readonly TcpClient _client;
    private readonly StreamReader _reader;
    private readonly StreamWriter _writer;
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private readonly ConcurrentDictionary<long, TaskCompletionSource<JsonNode?>> _pending = new();
    private readonly Channel<JsonObject> _requests = Channel.CreateUnbounded<JsonObject>(new UnboundedChannelOptions { SingleReader = true });
    private long _lastId;

    public CadLink(TcpClient client)
    {
        _client = client;
        var stream = client.GetStream();
        _reader = new StreamReader(stream, new UTF8Encoding(false));
        _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
    }

    /// <summary>
    /// Sends a request and returns the other end's result; its error is thrown. The answer is read
    /// off the caller's thread, so a caller may wait for it.
    /// </summary>
    public async Task<JsonNode?> CallAsync(string call, JsonObject? args = null)
    {
        long id = Interlocked.Increment(ref _lastId);
        var reply = new TaskCompletionSource<JsonNode?>(TaskCreationOptions.RunContinuationsAsynchronously);
        _pending[id] = reply;
        try
        {
            await SendAsync(new JsonObject { ["id"] = id, ["call"] = call, ["args"] = args ?? new JsonObject() }).ConfigureAwait(false);
        }
        catch
        {
            _pending.TryRemove(id, out _);
            throw;
        }

        return await reply.Task.ConfigureAwait(false);
    }

    /// <summary>
    /// Reads until the other end closes the link, handing each request to
    /// <paramref name="handleRequest"/> (call name, arguments) and replying with its result. Calls
    /// still waiting when the link closes fail with an IOException.
    /// </summary>
    public async Task RunAsync(Func<string, JsonObject, Task<JsonNode?>> handleRequest)
    {
        Task handling = HandleRequestsAsync(handleRequest);
        try
        {
            while (await _reader.ReadLineAsync().ConfigureAwait(false) is { } line)
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                var message = JsonNode.Parse(line)!.AsObject();
                if (message.ContainsKey("call"))
                    _requests.Writer.TryWrite(message);
                else if (_pending.TryRemove((long)message["id"]!, out var reply))
                {
                    if (message["error"] is { } error)
                        reply.TrySetException(new InvalidOperationException((string?)error));
                    else
                        reply.TrySetResult(message["result"]?.DeepClone());
                }
            }
        }
        finally
        {
            _requests.Writer.TryComplete();
            foreach (long id in _pending.Keys)
            {
                if (_pending.TryRemove(id, out var reply))
                    reply.TrySetException(new IOException("The CAD link is closed."));
            }
        }

        await handling;
    }

    /// <summary>Closes the link; the other end's reading ends.</summary>
    public void Dispose() => _client.Dispose();

    private async Task HandleRequestsAsync(Func<string, JsonObject, Task<JsonNode?>> handleRequest)
    {
        await foreach (var request in _requests.Reader.ReadAllAsync())
        {
            Task<JsonNode?> handled;
            try
            {
                handled = handleRequest((string)request["call"]!, request["args"] as JsonObject ?? new JsonObject());
            }
            catch (Exception ex)
            {
                handled = Task.FromException<JsonNode?>(ex);
            }

            _ = ReplyAsync((long)request["id"]!, handled);
        }
    }

    private async Task ReplyAsync(long id, Task<JsonNode?> handled)
    {
        var reply = new JsonObject { ["id"] = id };
        try
        {
            reply["result"] = await handled;
        }
        catch (Exception ex)
        {
            reply["error"] = ex.GetBaseException() is { } cause && cause != ex ? $"{ex.Message} {cause.Message}" : ex.Message;
        }

        try
        {
            await SendAsync(reply);
        }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException or InvalidOperationException)
        {
            // The link closed while the request was handled: nobody waits for the reply.
        }
    }

    private async Task SendAsync(JsonObject message)
    {
        string line = message.ToJsonString();
        await _writeLock.WaitAsync().ConfigureAwait(false);
        try
        {
            await _writer.WriteLineAsync(line).ConfigureAwait(false);
        }
        finally
        {
            _writeLock.Release();
        }
    }
}
