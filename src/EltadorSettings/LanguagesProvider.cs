/*
 * Holds the interface languages declared on this assembly and the one active language. The active
 * language starts as the neutral resources language and can be changed once.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using Eltador.EltadorSettings.Localization;

namespace Eltador.RendererHost.EltadorSettings;

public class LanguagesProvider : ILanguagesProvider
{
    private bool _languageEverSet;

    public IReadOnlyCollection<CultureInfo> SupportedLanguages { get; }

    public CultureInfo AssemblyDefaultLanguage { get; }

    public CultureInfo ActiveLanguage { get; private set; }

    public LanguagesProvider()
    {
        AssemblyDefaultLanguage =
            CultureInfo.GetCultureInfo(Assembly.GetExecutingAssembly()
                .GetCustomAttribute<NeutralResourcesLanguageAttribute>()!.CultureName);

        ActiveLanguage = AssemblyDefaultLanguage;

        // The default language is prepended and duplicates are removed, so it comes first and
        // appears once even if it is also declared as supported.
        SupportedLanguages = Assembly.GetExecutingAssembly().GetCustomAttributes<SupportedLanguageAttribute>()
            .Select(a => a.Culture).Prepend(AssemblyDefaultLanguage).Distinct().ToArray();
    }

    public void SetActiveLanguage(string languageCode)
    {
        if (_languageEverSet)
        {
            throw new InvalidOperationException("Language has alreay been set.");
        }

        var languageCulture = CultureInfo.GetCultureInfo(languageCode);
        // Cultures compare by name, so de does not match a supported de-DE.
        if (!SupportedLanguages.Contains(languageCulture))
        {
            throw new ArgumentException("Unsupported language", nameof(languageCode));
        }

        ActiveLanguage = languageCulture;
        // Set only after validation succeeds, so a call that throws leaves room for another
        // attempt.
        _languageEverSet = true;
    }
}
