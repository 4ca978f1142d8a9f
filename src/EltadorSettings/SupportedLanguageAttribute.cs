/*
 * Declares one supported interface language per use on the assembly, and the code is resolved to a
 * CultureInfo when the attribute is read.
 */
using System.Globalization;

namespace Eltador.RendererHost.EltadorSettings;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public class SupportedLanguageAttribute : Attribute
{
    public CultureInfo Culture { get; }

    public SupportedLanguageAttribute(string languageCode)
    {
        Culture = CultureInfo.GetCultureInfo(languageCode);
    }
}
