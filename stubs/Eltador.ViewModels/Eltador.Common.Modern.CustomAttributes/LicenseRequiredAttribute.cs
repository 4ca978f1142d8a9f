// Stand-in for the maker's common library: marks a window whose content needs a licence.
namespace Eltador.Common.Modern.CustomAttributes;

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class LicenseRequiredAttribute : Attribute
{
    /// <summary>True when the window registers its licence session itself instead of on opening.</summary>
    public bool ManualRegistration { get; set; }
}
