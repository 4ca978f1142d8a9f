// Stand-in for the maker's macOS interop library: an NSNotification, its name and user info.
namespace Eltador.MacInterop.Foundation;

public class Notification(string name, Dictionary userInfo)
{
    public string Name { get; } = name;

    public Dictionary UserInfo { get; } = userInfo;
}
