// Stand-in for the versioning service's client: answers from the versions file in the versioning
// service's folder (its endpoint): a JSON array of releases, each with Version, Kind, IsImportant,
// Platform, DownloadUrl and Notifications. The newest release for the platform that is newer than
// the program's version is the update; none when the file is missing.
using System.Text.Json;
using Eltador.License;
using Eltador.Versioning.Dto;

namespace Eltador.Versioning.Client;

public class VersioningClient(IWebServiceEndpoint endpoint) : IVersioningClient
{
    public const string VersionsFileName = "versions.json";

    public async Task<UpdateDataResponse?> GetUpdateDataAsync(UpdateDataRequest request)
    {
        var file = Path.Combine(endpoint.BaseUri.LocalPath, VersionsFileName);
        if (!File.Exists(file))
        {
            return null;
        }

        await using var stream = File.OpenRead(file);
        var releases = await JsonSerializer.DeserializeAsync<UpdateDataResponse[]>(stream) ?? [];
        var current = Parse(request.CurrentVersion);
        return releases.Where(r => r.Platform == request.Platform && Parse(r.Version) > current)
            .MaxBy(r => Parse(r.Version));
    }

    private static Version Parse(string? version) =>
        Version.TryParse(version?.Split('+')[0], out var parsed) ? parsed : new Version();
}
