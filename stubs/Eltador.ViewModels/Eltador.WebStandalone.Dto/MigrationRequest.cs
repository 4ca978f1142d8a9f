// Stand-in for the maker's web standalone service client: moves an online package to the account.
namespace Eltador.WebStandalone.Dto;

public class MigrationRequest
{
    public Guid ProjectGuid { get; set; }
    public string? UserId { get; set; }
}
