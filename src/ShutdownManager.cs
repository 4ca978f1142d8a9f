/*
 * Coordinates shutdown with keep-alive scopes that let running work finish before shutdown goes
 * on. RequestShutdownAsync may be called only once, on the UI thread. It cancels the shutdown
 * token, raises ShutdownRequested, and returns a task that completes when the last open scope is
 * disposed, or at once if none is open. The _scopes set is locked on itself and shared by
 * registration, disposal and the request; once shutdown may proceed, new scopes are rejected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;

namespace Eltador.RendererHost;

public class ShutdownManager(ILogger logger) : IShutdownManager
{
    private readonly HashSet<Scope> _scopes = [];
    private readonly CancellationTokenSource _shutdownCts = new();

    /// <summary>
    /// Set only while a shutdown is waiting. Each scope disposal calls it, under the lock, to check
    /// whether the set has become empty.
    /// </summary>
    private Action? _scopeDisposed;

    public bool CanBeginKeepAliveScope { get; private set; } = true;

    public event EventHandler<EventArgs>? ShutdownRequested;

    public bool IsShutdownRequested { get; private set; }

    /// <summary>
    /// After a request a new, already cancelled token is returned, so callers still get a cancelled
    /// token after the source has been disposed.
    /// </summary>
    public CancellationToken ShutdownCancellationToken =>
        IsShutdownRequested ? new CancellationToken(true) : _shutdownCts.Token;

    public IDisposable BeginKeepAliveScope(object? scopeInfo)
    {
        lock (_scopes)
        {
            if (!CanBeginKeepAliveScope)
            {
                throw new InvalidOperationException("Shutdown has proceeded beyond the point " +
                                                    "at which a new keep-alive scope can be registered.");
            }

            return new Scope(scopeInfo, this);
        }
    }

    public Task RequestShutdownAsync()
    {
        Dispatcher.UIThread.VerifyAccess();

        if (IsShutdownRequested)
        {
            throw new InvalidOperationException("Shutdown already requested.");
        }

        logger.LogInformation("Requesting shutdown...");

        IsShutdownRequested = true;

        _shutdownCts.Cancel();
        ShutdownRequested?.Invoke(this, EventArgs.Empty);

        lock (_scopes)
        {
            if (_scopes.Count == 0)
            {
                logger.LogInformation("No shutdown scopes registered, allowing shutdown to proceed.");
                CanBeginKeepAliveScope = false;
                return Task.CompletedTask;
            }

            logger.LogInformation(
                "Shutdown waiting for:\n\t" +
                string.Join("\n\t", _scopes.Select(s => s.ScopeInfo)));

            var tcs = new TaskCompletionSource();

            _scopeDisposed = () =>
            {
                // Runs under the scopes lock from Scope.Dispose, so the empty check and task
                // completion cannot overlap a new registration.
                if (_scopes.Count != 0)
                    return;

                // No new scopes may be registered starting here.
                CanBeginKeepAliveScope = false;

                logger.LogInformation("Last shutdown scope disposed, allowing shutdown to proceed.");
                tcs.SetResult();
                _shutdownCts.Dispose();
                _scopeDisposed = null;
            };

            return tcs.Task;
        }
    }

    [DebuggerDisplay("Scope = {ScopeInfo}")]
    private class Scope : IDisposable
    {
        private readonly ShutdownManager _manager;

        public object? ScopeInfo { get; }

        public Scope(object? scopeInfo, ShutdownManager manager)
        {
            ScopeInfo = scopeInfo;
            _manager = manager;

            // No lock is taken here because scopes are created only inside BeginKeepAliveScope,
            // which already holds the lock.
            _manager._scopes.Add(this);
        }

        public void Dispose()
        {
            lock (_manager._scopes)
            {
                _manager._scopes.Remove(this);
                _manager._scopeDisposed?.Invoke();
            }
        }
    }
}
