/*
 * Read-only deployment options: an optional installer language, four suppression flags and a
 * telemetry mode.
 */
using Eltador.BasicTypes;

namespace Eltador.RendererHost.Configuration;

public interface IDeploymentSettingsProvider
{
	string? InstallerLanguage { get; }
	bool SuppressFirstStepsWindow { get; }
	bool SuppressGraphicsDriverWarning { get; }
	bool SuppressTaskbarIconGrouping { get; }
	bool SuppressUpdateNotifications { get; }
	TelemetryMode Telemetry { get; }
}
