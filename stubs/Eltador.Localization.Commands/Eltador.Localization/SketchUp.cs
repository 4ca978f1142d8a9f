// Stand-in for the maker's localization: sketchup texts (English).
namespace Eltador.Localization;

public static partial class SketchUp
{
    public static string Commands_ExternalDocument_Title => "Commands external document";
    public static string ExportedModels_Name => "Exported models";
}
