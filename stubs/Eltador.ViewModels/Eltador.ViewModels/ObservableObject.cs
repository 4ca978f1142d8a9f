// Stand-in for the maker's view-model library: INotifyPropertyChanged base.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Eltador.ViewModels;

public abstract class ObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected bool SetProperty<T>(ref T propertyVariable, T value, [CallerMemberName] string propertyName = "")
    {
        if (EqualityComparer<T>.Default.Equals(propertyVariable, value))
        {
            return false;
        }

        propertyVariable = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
