// Stand-in for the maker's panorama service client: a panorama in the user's account.
namespace Eltador.Panorama.Dto;

public class AccountPanoramaServerStateData
{
    /// <summary>The panorama's id in the account; requests about the panorama name it.</summary>
    public Guid AccountViewGuid { get; set; }
    /// <summary>The id of the panorama's image.</summary>
    public Guid PanoramaGuid { get; set; }
    public string? ProjectName { get; set; }
    public string? ViewLink { get; set; }
    public bool IsStereo { get; set; }
    public DateTime CreatedAt { get; set; }
    public bool IsTrial { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
}
