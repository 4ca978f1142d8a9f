// Stand-in for the maker's localization: the assembly that carries the localized resources.
namespace Eltador.Localization;

public static partial class LanguageManager;
