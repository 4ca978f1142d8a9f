// Stand-in for the maker's core library: switches read from the process environment.
namespace Eltador;

public static class EnvironmentVariables
{
    /// <summary>Set ELTADOR_QA_MODE (any value) for automated runs: no camera animations, tracking on.</summary>
    public static bool QaMode => Environment.GetEnvironmentVariable("ELTADOR_QA_MODE") != null;
    public static bool ChaosDisableGenAi => Environment.GetEnvironmentVariable("CHAOS_DISABLE_GENAI") is "1" or "true";
}
