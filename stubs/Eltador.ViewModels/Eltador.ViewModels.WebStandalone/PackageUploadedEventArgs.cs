// Stand-in for the maker's web standalone library: a package was uploaded.
using Eltador.WebStandalone.Dto;

namespace Eltador.ViewModels.WebStandalone;

public class PackageUploadedEventArgs(UploadResult result, UserIdentity? userIdentity) : EventArgs
{
    public UploadResult Result { get; } = result;
    public UserIdentity? UserIdentity { get; } = userIdentity;
}
