// Stand-in for the maker's uploads library: whether the user's uploads are being moved to the account.
namespace Eltador.ViewModels.UploadsMigration;

public class UploadsMigrationState : ObservableObject
{
    private bool _isMigrating;

    public bool IsMigrating
    {
        get => _isMigrating;
        set => SetProperty(ref _isMigrating, value);
    }
}
