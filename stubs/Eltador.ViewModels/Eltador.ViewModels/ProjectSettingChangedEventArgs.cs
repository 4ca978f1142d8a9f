// Stand-in for the maker's view-model library: one changed project setting.
namespace Eltador.ViewModels;

public class ProjectSettingChangedEventArgs(string propertyName, object? value) : EventArgs
{
    public string PropertyName { get; } = propertyName;

    public object? Value { get; } = value;
}
