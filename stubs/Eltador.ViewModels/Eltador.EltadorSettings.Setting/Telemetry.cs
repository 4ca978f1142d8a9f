// Stand-in for the maker's settings library: how much usage data is sent.
using Eltador.BasicTypes;
namespace Eltador.EltadorSettings.Setting;

public class Telemetry() : SettingBase<TelemetryMode>(TelemetryMode.AnonymousUsage);
