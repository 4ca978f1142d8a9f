/*
 * Turns locally stored panorama data and standalone package details into migration requests for
 * the account services. The panorama request needs the deletion GUID taken from the stored delete
 * link, a title, the size, the camera and a thumbnail. The standalone request carries only the
 * package id and the owner's user id.
 */
using Eltador.Panorama.Dto;
using Eltador.ViewModels.Panorama;
using Eltador.WebStandalone.Dto;
using System;
using System.Linq;
using System.Web;

namespace Eltador.RendererHost.Uploads;

public static class MigrationRequestBuilder
{
    public static Eltador.Panorama.Dto.MigrationRequest BuildPanoramaMigrationRequest(PanoramaData panoramaData)
    {
        // The GUID comes from the deletionGuid query parameter of DeleteLink. A missing parameter
        // throws KeyNotFoundException, and an unparsable link or malformed GUID text throws from
        // Uri or Guid.
        var deletionGuid = new Guid(
            HttpUtility.ParseQueryString(new Uri(panoramaData.DeleteLink).Query)
                .Get("deletionGuid")
            ?? throw new System.Collections.Generic.KeyNotFoundException("Deletion GUID not found."));

        // The "G" pattern gives the local date with a long time including seconds.
        var title = $"{panoramaData.ProjectName} {panoramaData.TimeOfCreation.ToLocalTime():G}";
        PanoramaCamera ConvertCameraParams(PanoramaCameraParams camera) =>
            new()
            {
                X = camera.x,
                Y = camera.y,
                Z = camera.z,
                Roll = camera.roll,
                Pitch = camera.pitch,
                Yaw = camera.yaw
            };

        // Prefers shrinking the existing thumbnail to 600, falls back to the full image, and
        // otherwise returns an empty array rather than null.
        byte[] GenerateThumbnail()
        {
            if (panoramaData.ThumbnailContent != null)
            {
                return PanoramaUtils.CreateThumbnail(panoramaData.ThumbnailContent, 600);
            }

            if (panoramaData.ImageContent != null)
            {
                return PanoramaUtils.CreateThumbnail(panoramaData.ImageContent, 600);
            }

            return Array.Empty<byte>();
        }

        return new Eltador.Panorama.Dto.MigrationRequest
        {
            DeletionGuid = deletionGuid,
            ProjectName = panoramaData.ProjectName,
            Title = title,
            Width = panoramaData.Width,
            Height = panoramaData.Height,
            Camera = ConvertCameraParams(panoramaData.Camera),
            Thubmnail = GenerateThumbnail(),
        };
    }

    public static Guid ParseAccountGuid(Uri accountPanoramaLocation)
    {
        // The GUID must be the final path segment with no trailing slash. For a path ending in
        // /<guid> the last segment is the GUID alone, but a trailing slash stays inside that
        // segment and parsing throws.
        return new Guid(accountPanoramaLocation.Segments.Last());
    }

    public static Eltador.WebStandalone.Dto.MigrationRequest BuildStandaloneMigrationRequest(UserIdentifiedPackageDetails standalonePackage)
    {
        return new Eltador.WebStandalone.Dto.MigrationRequest
        {
            ProjectGuid = standalonePackage.Id,
            UserId = standalonePackage.Owner.UserId,
        };
    }
}
