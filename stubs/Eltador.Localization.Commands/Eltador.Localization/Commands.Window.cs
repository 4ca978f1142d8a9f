// Stand-in for the maker's localization: commands texts (English).
namespace Eltador.Localization;

public static partial class Commands
{
    public static string Shared_Error_DisabledWhileCaptureInProgress_Body => "Disabled while a capture is in progress.";
    public static string Start_Progress_Renderer_Name => "Starting renderer...";
}
