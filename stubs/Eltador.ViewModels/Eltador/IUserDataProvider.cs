// Stand-in for the maker's account library: the ids the upload services know the user by.
namespace Eltador;

public interface IUserDataProvider
{
    /// <summary>The licence customer the user uploads for.</summary>
    string CustomerId { get; }
    IEnumerable<string> AllCustomerIds { get; }
    string UserIdForPanorama { get; }
    string UserIdForWebExport { get; }
}
