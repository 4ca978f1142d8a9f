// Stand-in for the maker's view-model library: INotifyPropertyChanged base.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Eltador;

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
        RaisePropertyChanged(propertyName);
        return true;
    }

    protected void RaisePropertyChanged([CallerMemberName] string propertyName = "") =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
