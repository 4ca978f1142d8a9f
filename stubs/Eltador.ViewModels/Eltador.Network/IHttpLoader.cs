// Stand-in for the maker's network library: loads images and files by URL.
namespace Eltador.Network;

public interface IHttpLoader
{
    Task<byte[]> LoadAsync(Uri uri, CancellationToken cancellationToken = default);
}
