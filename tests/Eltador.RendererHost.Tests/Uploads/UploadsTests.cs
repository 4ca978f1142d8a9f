/*
 * Exercises the panorama and web standalone providers and the uploads migration against a
 * container from UploadsRegistrations, whose cloud is a folder under each test's temporary root.
 * Panoramas come from NewPanorama with a 64×32 JPEG. OlderOnlineUpload gives a panorama the view
 * and delete links of an older online upload. Round trips are checked by comparing the
 * XmlSerializer output of PanoramaData, so every serialized field must survive.
 */
using System.Xml.Serialization;
using Autofac;
using Avalonia.Headless.XUnit;
using Chaos.CloudCollaboration.Adapter.Client;
using Eltador.Endpoints;
using Eltador.Panorama.Client;
using Eltador.Panorama.Dto;
using Eltador.Progress;
using Eltador.ViewModels.Panorama;
using Eltador.ViewModels.UploadsMigration;
using Eltador.ViewModels.WebStandalone;
using Eltador.WebStandalone.Client;
using Eltador.WebStandalone.Dto;
using SkiaSharp;

namespace Eltador.RendererHost.Tests.Uploads;

public class UploadsTests
{
    /// <summary>
    /// A fresh folder per test instance means the Panoramas folder starts empty, so the first file
    /// is numbered 1.
    /// </summary>
    private readonly TestDirectories _directories = new(TestEnvironment.NewTempDirectory());

    [Fact]
    public async Task LocalPanorama_IsSavedAsXml_AndReadBackWithEveryField()
    {
        using var container = await UploadsRegistrations.BuildAsync(_directories);
        var panoramas = container.Resolve<ILocalPanoramaProvider>();
        var panorama = NewPanorama("House");
        panorama.ViewLink = "https://view/1";
        panorama.DeleteLink = "https://delete?deletionGuid=" + Guid.NewGuid();
        panorama.ViewId = Guid.NewGuid().ToString();
        panorama.AccountPanoramaGuid = Guid.NewGuid();
        panorama.AccountViewLink = "https://account/1";
        panorama.AccountPanoramaUploadedWithTrial = true;
        panorama.UploadedWithTrial = true;

        // Add returns the path of the file it wrote. The first panorama in an empty folder becomes
        // panorama_1.xml under UserDocuments/Panoramas.
        var file = panoramas.Add(panorama);

        Assert.Equal(Path.Combine(_directories.UserDocuments, "Panoramas", "panorama_1.xml"), file);
        // Width and Height are never set by NewPanorama; Add fills them from the 64×32 JPEG.
        Assert.Equal((64, 32), (panorama.Width, panorama.Height));
        Assert.Equal(Xml(panorama), Xml(await panoramas.ReadPanoramaAsync(file!)));
        var metadata = await panoramas.ReadPanoramaMetaDataAsync(file!);
        (panorama.ThumbnailContent, panorama.ImageContent) = (null, null);
        Assert.Equal(Xml(panorama), Xml(metadata));
        Assert.Equal([file!], panoramas.GetPanoramaFiles());
    }

    [Fact]
    public async Task CloudPanorama_Uploaded_IsListedLinkedToItsLocalOne_WithItsThumbnailAndImage()
    {
        using var container = await UploadsRegistrations.BuildAsync(_directories);
        var provider = container.Resolve<IAccountPanoramaProvider>();
        var panorama = NewPanorama("House");
        // Keyed by local file name, the form AdjustForUploadedPanoramasAsync and
        // DownloadThumbnailsAsync work on.
        var panoramas = new Dictionary<string, PanoramaData> { ["panorama_1.xml"] = panorama };

        await provider.UploadAsync(panorama, new Progress<ByteCountProgress>());
        // Adjusting links the uploaded cloud panorama to this local entry instead of adding a new
        // one, so the dictionary still holds only this object.
        await provider.AdjustForUploadedPanoramasAsync(panoramas);
        // Cleared so that the thumbnail checked below must come from the download.
        panorama.ThumbnailContent = null;
        var thumbnails = new List<string>();
        // The callback reports the dictionary key of each entry whose thumbnail was downloaded.
        await provider.DownloadThumbnailsAsync(panoramas, e => thumbnails.Add(e.FileName));

        Assert.Same(panorama, Assert.Single(panoramas).Value);
        Assert.NotNull(panorama.AccountViewLink);
        Assert.Equal(["panorama_1.xml"], thumbnails);
        Assert.NotNull(SKBitmap.Decode(panorama.ThumbnailContent));
        // The full image fetched by the account guid decodes at the uploaded 64×32 size.
        var image = SKBitmap.Decode(await provider.GetPanoramaImageAsync(panorama.AccountPanoramaGuid));
        Assert.Equal((64, 32), (image.Width, image.Height));

        // A legacy upload for Shed, with an 8×4 thumbnail, that exists only on the legacy side.
        // The next adjust adds it to the dictionary.
        await container.Resolve<IPanoramaClient>().MigrateAsync(new Eltador.Panorama.Dto.MigrationRequest { ProjectName = "Shed", Title = "Shed", Thubmnail = Jpeg(8, 4) }, default);
        await provider.AdjustForUploadedPanoramasAsync(panoramas);
        await provider.DownloadThumbnailsAsync(panoramas, e => thumbnails.Add(e.FileName));

        // Entries added for legacy uploads are keyed by project name rather than by a local file
        // name.
        var older = panoramas["Shed"];
        Assert.True(older.IsLegacyPanorama);
        Assert.NotEqual(Guid.Empty, older.AccountPanoramaGuid);
        Assert.Contains("Shed", thumbnails);
    }

    [Fact]
    public async Task OnlineWebStandalone_IsListedWithItsOwner_AndDeleted()
    {
        using var container = await UploadsRegistrations.BuildAsync(_directories);
        var provider = container.Resolve<IOnlineWebStandaloneProvider>();

        // Three bytes are enough to check that the package content is stored unchanged.
        var upload = await provider.UploadAsync(new UploadPackageData([1, 2, 3], "House", "7.0"), new Progress<ByteCountProgress>(), default);

        var package = Assert.Single(await provider.GetAllAsync());
        Assert.Equal((upload.Id, "House"), (package.Id, package.ProjectName));
        // The upload's location is a file URI in the cloud folder whose file holds the uploaded
        // bytes.
        Assert.Equal([1, 2, 3], await File.ReadAllBytesAsync(upload.Location.LocalPath));
        // Deleting needs both the id and the owner from the listing. Afterwards both the listing
        // and the stored file are gone.
        await provider.DeleteAsync(package.Id, package.Owner!);
        Assert.Empty(await provider.GetAllAsync());
        Assert.False(File.Exists(upload.Location.LocalPath));
    }

    [AvaloniaFact]
    public async Task Migration_MovesTheOlderOnlineUploadsToTheCloudAccount()
    {
        using var container = await UploadsRegistrations.BuildAsync(_directories);
        var local = container.Resolve<ILocalPanoramaProvider>();
        var legacy = container.Resolve<IPanoramaClient>();
        // House is an older online upload known only locally, so the migration must move it to the
        // account.
        var onlineOnly = local.Add(OlderOnlineUpload(NewPanorama("House")))!;
        var alreadyInAccount = OlderOnlineUpload(NewPanorama("Shed"));
        // Shed is also migrated on the legacy side beforehand. Its account guid is taken from the
        // file name of the returned location and stored locally, so the migration finds it already
        // in the account.
        var accountLocation = await legacy.MigrateAsync(new Eltador.Panorama.Dto.MigrationRequest { ProjectName = "Shed", Width = 64, Height = 32 }, default);
        alreadyInAccount.AccountPanoramaGuid = Guid.Parse(Path.GetFileNameWithoutExtension(new Uri(accountLocation).LocalPath));
        local.Add(alreadyInAccount);
        // An older online web standalone that the migration must move too.
        var standalone = await container.Resolve<IOnlineWebStandaloneProvider>()
            .UploadAsync(new UploadPackageData([1, 2, 3], "House", "7.0"), new Progress<ByteCountProgress>(), default);

        // One run migrates the panoramas, the galleries and the standalones, and reports failures
        // for each kind.
        var result = await container.Resolve<IUploadsMigrationController>().MigrateUploadsAsync(new ProgressInfo(), default);

        Assert.Equal((0, 0, 0), (result.FailedPanoramas.Count, result.FailedGalleries.Count, result.FailedStandalones.Count));
        var cloud = await container.Resolve<IAccountPanoramaApiClient>().GetAllAccountPanoramasAsync();
        // Both panoramas end up in the cloud account, whichever way they got there.
        Assert.Equal(["House", "Shed"], cloud.Select(p => p.ProjectName!).Order());
        Assert.All(await legacy.GetAllAccountPanoramasIncludingMigratedAsync(), p => Assert.Equal(ChaosMigrationState.Migrated, p.MigrationState));
        var migrated = await local.ReadPanoramaMetaDataAsync(onlineOnly);
        // The migrated local file drops the older view and delete links and gains an account guid.
        Assert.Equal((null, null), (migrated.ViewLink, migrated.DeleteLink));
        Assert.NotEqual(Guid.Empty, migrated.AccountPanoramaGuid);
        var package = Assert.Single(await container.Resolve<IAccountWebStandaloneClient>().GetAllAsync());
        Assert.Equal(standalone.Id, package.Id);
        // The standalone keeps its id after moving. It is now hosted in collaboration, and the
        // older online listing is empty.
        Assert.True(package.IsHostedInCollaboration);
        Assert.Empty(await container.Resolve<IOnlineWebStandaloneProvider>().GetAllAsync());
        // Nothing is left for a later migration to pick up.
        Assert.Equal(0, container.Resolve<IUploadsMigrationDataProvider>().GetCurrentMigrationReadyItemsCount());
    }

    /// <summary>
    /// Non-default values are set on every field so that the XML comparisons actually check them.
    /// Width and Height are left for Add to fill.
    /// </summary>
    internal static PanoramaData NewPanorama(string project) => new()
    {
        ProjectName = project,
        TimeOfCreation = new DateTime(2026, 3, 1, 9, 30, 0, DateTimeKind.Utc),
        IsStereo = true,
        ImageIsRotated = true,
        Camera = new PanoramaCameraParams { x = 1, y = 2, z = 3, yaw = 0.5, roll = 0.25, pitch = 0.125 },
        ImageContent = Jpeg(64, 32),
    };

    /// <summary>
    /// Mutates and returns the same instance. Each call makes a new view id and a new deletion guid
    /// in the links.
    /// </summary>
    private static PanoramaData OlderOnlineUpload(PanoramaData panorama)
    {
        panorama.ViewId = Guid.NewGuid().ToString();
        panorama.ViewLink = "https://older.example/view/" + panorama.ViewId;
        panorama.DeleteLink = "https://older.example/delete?deletionGuid=" + Guid.NewGuid();
        return panorama;
    }

    /// <summary>
    /// A solid color fill at JPEG quality 90. The tests only rely on it decoding at the given size.
    /// </summary>
    private static byte[] Jpeg(int width, int height)
    {
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(SKColors.SkyBlue);
        using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90);
        return data.ToArray();
    }

    /// <summary>
    /// Serialized XML serves as field-by-field equality for PanoramaData, which the assertions
    /// compare as strings.
    /// </summary>
    private static string Xml(PanoramaData panorama)
    {
        using var writer = new StringWriter();
        new XmlSerializer(typeof(PanoramaData)).Serialize(writer, panorama);
        return writer.ToString();
    }
}
