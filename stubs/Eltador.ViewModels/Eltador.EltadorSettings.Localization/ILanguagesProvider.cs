// Stand-in for the maker's settings library: the interface languages and the active one.
using System.Globalization;

namespace Eltador.EltadorSettings.Localization;

public interface ILanguagesProvider
{
    IReadOnlyCollection<CultureInfo> SupportedLanguages { get; }
    CultureInfo AssemblyDefaultLanguage { get; }
    CultureInfo ActiveLanguage { get; }

    void SetActiveLanguage(string languageCode);
}
