// Stand-in for the maker's web standalone service client: the licence customer and user an upload belongs to.
namespace Eltador.WebStandalone.Dto;

public record UserIdentity(string CustomerId, string UserId);
