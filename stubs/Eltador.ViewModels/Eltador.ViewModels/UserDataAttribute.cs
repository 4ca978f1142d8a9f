// Stand-in for the maker's view-model library: marks a setting that holds personal data.
namespace Eltador.ViewModels;

[AttributeUsage(AttributeTargets.Property)]
public sealed class UserDataAttribute : Attribute;
