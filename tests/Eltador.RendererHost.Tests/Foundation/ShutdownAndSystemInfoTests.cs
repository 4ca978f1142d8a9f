/*
 * Tests the shutdown manager's wait for keep-alive scopes, and the macOS machine and CPU report
 * checked against Environment values. The shutdown test runs on the Avalonia headless dispatcher
 * that AvaloniaFact provides.
 */
using Avalonia.Headless.XUnit;
using Eltador.RendererHost.SystemInfo;
using Eltador.RendererHost.SystemInfo.OSX;

namespace Eltador.RendererHost.Tests.Foundation;

public class ShutdownAndSystemInfoTests
{
    [AvaloniaFact]
    public async Task Shutdown_WaitsForKeepAliveScopes_AndThenRefusesNewOnes()
    {
        var manager = new ShutdownManager(new ListLogger());
        var requested = 0;
        manager.ShutdownRequested += (_, _) => requested++;
        var scope = manager.BeginKeepAliveScope("export");

        // The request raises ShutdownRequested at once, but its task stays pending while the
        // export scope is open. New scopes are still allowed until the task completes; after that,
        // both a new scope and a second request throw.
        var shutdown = manager.RequestShutdownAsync();

        Assert.Equal(1, requested);
        Assert.True(manager.IsShutdownRequested);
        Assert.False(shutdown.IsCompleted);
        Assert.True(manager.CanBeginKeepAliveScope);
        scope.Dispose();
        await shutdown;
        Assert.False(manager.CanBeginKeepAliveScope);
        Assert.Throws<InvalidOperationException>(() => manager.BeginKeepAliveScope("late"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => manager.RequestShutdownAsync());
    }

    [Fact]
    public void ComputerStats_DescribeThisMachine()
    {
        var inquirer = new ComputerStatsInquirer(new MacOsSystemInformationProvider());

        var machine = inquirer.GetMachineInfo();
        // Exactly one CPU entry is expected, and its core count must equal the logical processor
        // count.
        var cpu = Assert.Single(inquirer.GetCpuInfo());

        Assert.Equal(Environment.MachineName, machine.MachineName);
        Assert.True(machine.TotalVisibleMemorySizeMb > 0);
        Assert.Equal((uint)Environment.ProcessorCount, cpu.NumberOfCores);
    }
}
