// Stand-in for the maker's network library: loads by URL; file URLs are read from disk and other
// URLs through the HTTP provider's client.
namespace Eltador.Network;

public class HttpLoader(IHttpProvider httpProvider) : IHttpLoader
{
    public async Task<byte[]> LoadAsync(Uri uri, CancellationToken cancellationToken = default) =>
        uri.IsFile
            ? await File.ReadAllBytesAsync(uri.LocalPath, cancellationToken)
            : await httpProvider.CreateClient().GetByteArrayAsync(uri, cancellationToken);
}
