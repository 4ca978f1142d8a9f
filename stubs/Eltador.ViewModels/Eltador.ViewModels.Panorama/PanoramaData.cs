// Stand-in for the maker's panorama library: one panorama as it is kept in its XML file, with its
// upload links. The thumbnail is written before the image.
using System.Xml.Serialization;

namespace Eltador.ViewModels.Panorama;

public class PanoramaData
{
    public bool IsStereo { get; set; }
    public string? ProjectName { get; set; }
    public DateTime TimeOfCreation { get; set; }
    /// <summary>Where the older online service shows the panorama.</summary>
    public string? ViewLink { get; set; }
    public string? DeleteLink { get; set; }
    public string? ViewId { get; set; }
    /// <summary>The panorama's id in the account; empty when it is not linked to one.</summary>
    public Guid AccountPanoramaGuid { get; set; }
    public string? AccountViewLink { get; set; }
    public bool AccountPanoramaUploadedWithTrial { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public bool UploadedWithTrial { get; set; }
    public bool ImageIsRotated { get; set; }
    public PanoramaCameraParams Camera { get; set; } = new();
    public byte[]? ThumbnailContent { get; set; }
    public byte[]? ImageContent { get; set; }

    /// <summary>Listed from the older account service, not from the current one.</summary>
    [XmlIgnore]
    public bool IsLegacyPanorama { get; set; }

    /// <summary>The service is still working on the panorama.</summary>
    [XmlIgnore]
    public bool IsProcessing { get; set; }
}
