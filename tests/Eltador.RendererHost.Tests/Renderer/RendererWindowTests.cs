using Autofac;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Eltador.Common;
using Eltador.License;
using Eltador.License.Services;
using Eltador.Views;

namespace Eltador.RendererHost.Tests.Renderer;

/// <summary>
/// The renderer window as the app opens it on CAD's start request, behind the licence check: the
/// test's licensing service hands out an active session.
/// </summary>
[Collection(RendererCollection.Name)]
public class RendererWindowTests
{
    private readonly TestCad _cad = new();

    [AvaloniaFact]
    public async Task BehindTheLicence_TheWindowStartsTheRendererAndTheCadSession()
    {
        var session = new RendererSession();
        await using var _ = session;
        var container = RendererContainer.Build(session, _cad, new TestDirectories(TestEnvironment.NewTempDirectory()), builder =>
        {
            builder.RegisterInstance(new AllowingLicenseLogic()).As<ILicenseLogic>();
            builder.RegisterType<ActiveSessions>().As<IChaosSessionManager>().SingleInstance();
        });
        AvaloniaContext.Current = AvaloniaContext.FromScope(container);
        var window = container.Resolve<RendererWindow>();
        window.Show();

        await window.ConnectToCadAndRendererAsync(CancellationToken.None);

        Assert.True(session.Logs.Contains("Renderer API", "Starting renderer"));
        Assert.Same(_cad, window.RenderingSession);
        Assert.NotNull(window.FindControl<ToolbarPanel>("Toolbar"));
        window.Close();
    }

    /// <summary>The test's licensing service: every product session is active.</summary>
    private sealed class ActiveSessions : IChaosSessionManager
    {
        public Task<IProductSession> BeginSessionAsync(ProductId productId, CancellationToken cancellationToken) =>
            Task.FromResult<IProductSession>(new ActiveSession(productId));

        public bool TryGetLicenseSession(ProductId productId, out ILicenseSession? licenseSession) => (licenseSession = null) is not null;

        private sealed record ActiveSession(ProductId ProductId) : IProductSession
        {
            public ProductSessionState State => ProductSessionState.Active;
            public LicenseError Error => LicenseError.NoError;
            public ValueTask DisposeAsync() => ValueTask.CompletedTask;
        }
    }
}
