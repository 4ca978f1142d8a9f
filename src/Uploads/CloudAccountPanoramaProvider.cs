/*
 * Keeps local panorama records in step with a cloud account service, and also consults an older
 * service for entries that have not yet moved across. An upload converts the image to JPEG and
 * sends it to the URL that the service hands out. It then finishes with metadata and writes the
 * returned link back onto the local record. AdjustForUploadedPanoramasAsync merges both services'
 * lists into the caller's dictionary in place, adding online-only entries and marking or unlinking
 * local ones. DownloadThumbnailsAsync then fetches thumbnails, matching entries on the same
 * AccountPanoramaGuid links. Deletion and replacement are not offered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Chaos.CloudCollaboration.Adapter.Client;
using Chaos.CloudCollaboration.Adapter.Dto;
using Eltador.Helper;
using Eltador.Panorama.Client;
using Eltador.Panorama.Dto;
using Eltador.ViewModels.Panorama;
using PanoramaCamera = Chaos.CloudCollaboration.Adapter.Dto.PanoramaCamera;

namespace Eltador.RendererHost.Uploads
{
    public sealed class CloudAccountPanoramaProvider : IAccountPanoramaProvider
    {
        private readonly IAccountPanoramaApiClient _panoramaClient;
        private readonly IUserDataProvider _userDataProvider;
        private readonly IPanoramaClient _legacyClient;

        /// <summary>
        /// Kept false to match DeleteAsync and ReplaceAsync, which both throw
        /// NotSupportedException.
        /// </summary>
        public bool SupportsModification => false;

        public CloudAccountPanoramaProvider(IAccountPanoramaApiClient accountPanoramaApiClient, IUserDataProvider userDataProvider, IPanoramaClient legacyClient)
        {
            _panoramaClient = accountPanoramaApiClient;
            _userDataProvider = userDataProvider;
            _legacyClient = legacyClient;
        }

        /// <summary>
        /// Takes two round trips: a metadata lookup by view id yields the download URL, and that
        /// URL's bytes are then fetched.
        /// </summary>
        public async Task<byte[]> GetPanoramaImageAsync(Guid accountViewId)
        {
            var response = await _panoramaClient.GetAccountPanoramaAsync(accountViewId);
            return await _panoramaClient.DownloadImageAsync(response.ImageDownloadUrl);
        }

        /// <summary>
        /// The steps run in order: request an upload slot, which supplies the Guid and the image
        /// URL; push the image; then finish with a create request that carries that same Guid.
        /// </summary>
        public async Task UploadAsync(PanoramaData panorama, IProgress<ByteCountProgress> progress)
        {
            var uploadData = await _panoramaClient.RequestAccountPanoramaUploadAsync();
            await UploadImagesAsync(panorama, uploadData, progress);

            var createRequest = new CreatePanoramaRequest
            {
                PanoramaGuid = uploadData.Guid,
                LicenseId = _userDataProvider.CustomerId,
                UserId = _userDataProvider.UserIdForPanorama,
                IsStereo = panorama.IsStereo,
                Title = $"{panorama.ProjectName} {panorama.TimeOfCreation.ToLocalTime():G}",
                ProjectName = panorama.ProjectName,
                Width = panorama.Width,
                Height = panorama.Height,
                Camera = ConvertCameraParams(panorama.Camera),
                CreatedAt = panorama.TimeOfCreation
            };

            var response = await _panoramaClient.FinishAccountPanoramaUploadAsync(createRequest);

            // Writes the service's view id and link back onto the caller's object, so that a later
            // merge or thumbnail lookup can match it.
            panorama.AccountPanoramaGuid = response.AccountViewGuid;
            panorama.AccountViewLink = response.ViewLink;
            // A null IsTrial is stored as false.
            panorama.AccountPanoramaUploadedWithTrial = response.IsTrial.GetValueOrDefault();
        }

        /// <summary>
        /// Runs in three passes: account entries are merged, then older-service entries, then every
        /// entry is checked. For example, a local entry linked to a view id that the account
        /// returns is kept. One linked to an unmigrated older id is flagged IsLegacyPanorama. One
        /// whose id appears in neither list is unlinked.
        /// </summary>
        public async Task AdjustForUploadedPanoramasAsync(IDictionary<string, PanoramaData> panoramas)
        {
            // This snapshot is taken before any online entries are added, so the older-service
            // check later compares only against links that existed locally.
            var localPanoramaIds = panoramas.Select(p => p.Value.AccountPanoramaGuid).ToHashSet();
            var accountPanoramaIds = new HashSet<Guid>();
            var accountPanoramas = await _panoramaClient.GetAllAccountPanoramasAsync();

            foreach (var panorama in accountPanoramas)
            {
                AddAccountPanorama(panoramas, panorama);

                accountPanoramaIds.Add(panorama.AccountViewGuid);
                // Both ids count as present, so a local entry still holding the older id is not
                // unlinked in the final pass.
                accountPanoramaIds.Add(panorama.LegacyPanoramaGuid);
            }

            // Unlinked entries hold Guid.Empty; dropping it here keeps them from counting as
            // present.
            accountPanoramaIds.Remove(Guid.Empty);

            var legacyAccountPanoramas = await _legacyClient.GetAllAccountPanoramasIncludingMigratedAsync();
            var legacyPanoramaIds = new HashSet<Guid>();

            foreach (var accountPanorama in legacyAccountPanoramas)
            {
                AddLegacyAccountPanorama(panoramas, accountPanorama, localPanoramaIds, accountPanoramaIds);

                // Only entries that are not yet migrated can mark a local entry as an
                // older-service panorama.
                if (accountPanorama.MigrationState != ChaosMigrationState.Migrated)
                {
                    legacyPanoramaIds.Add(accountPanorama.PanoramaGuid);
                }
            }

            legacyPanoramaIds.Remove(Guid.Empty);

            // This pass also covers entries just added. Account ones carry their AccountViewGuid,
            // and older ones carry their PanoramaGuid, so both kinds survive.
            foreach (var panorama in panoramas.Values)
            {
                if (accountPanoramaIds.Contains(panorama.AccountPanoramaGuid))
                {
                    continue;
                }

                if (legacyPanoramaIds.Contains(panorama.AccountPanoramaGuid))
                {
                    panorama.IsLegacyPanorama = true;
                    continue;
                }

                BreakLink(panorama);
            }
        }

        /// <summary>
        /// Returns before any service call when the dictionary is empty. ToDictionary throws if
        /// either list repeats an id.
        /// </summary>
        public async Task DownloadThumbnailsAsync(IDictionary<string, PanoramaData> panoramas, Action<PanoramaReadEventArgs> onFinished)
        {
            if (!panoramas.Any())
            {
                return;
            }

            var accountPanoramasArray = await _panoramaClient.GetAllAccountPanoramasAsync();
            var accountPanoramas = accountPanoramasArray.ToDictionary(x => x.AccountViewGuid);
            var legacyAccountPanoramas = (await _legacyClient.GetAllAccountPanoramasIncludingMigratedAsync())
                .Where(p => p.MigrationState != default(ChaosMigrationState))
                .ToDictionary(x => x.PanoramaGuid);

            var downloadTasks = new List<Task>();

            // Entries still processing are skipped. Each loop iteration gets its own panorama
            // variable, so each local task writes the thumbnail to its own entry.
            foreach (var panorama in panoramas.Where(p => !p.Value.IsProcessing))
            {
                async Task DownloadThumbnailAsync(string url, string fileName)
                {
                    var thumbnailContent = await _panoramaClient.DownloadImageAsync(url);
                    panorama.Value.ThumbnailContent = thumbnailContent;
                    // The callback runs as each download finishes, so the callbacks arrive in no
                    // fixed order.
                    onFinished(new PanoramaReadEventArgs(fileName, panorama.Value));
                }

                // The account list takes precedence; the older list is used only when there is no
                // account match or its thumbnail URL is empty.
                if (accountPanoramas.TryGetValue(panorama.Value.AccountPanoramaGuid, out var accountPanorama)
                    && !string.IsNullOrEmpty(accountPanorama.ThumbnailDownloadUrl))
                {
                    downloadTasks.Add(DownloadThumbnailAsync(accountPanorama.ThumbnailDownloadUrl, panorama.Key));
                }
                else if (legacyAccountPanoramas.TryGetValue(panorama.Value.AccountPanoramaGuid, out var legacyAccountPanorama)
                         && !string.IsNullOrEmpty(legacyAccountPanorama.ThumbnailDownloadUrl))
                {
                    downloadTasks.Add(DownloadThumbnailAsync(legacyAccountPanorama.ThumbnailDownloadUrl, panorama.Key));
                }
            }

            // The downloads run concurrently; a failed download surfaces here only after all of
            // them have finished.
            await Task.WhenAll(downloadTasks);
        }

        public Task DeleteAsync(PanoramaData panorama)
        {
            throw new NotSupportedException();
        }

        public Task<PanoramaData> ReplaceAsync(PanoramaData sourcePanoramaData, IProgress<ByteCountProgress> progress, Guid targetId)
        {
            throw new NotSupportedException();
        }

        private async Task UploadImagesAsync(PanoramaData panorama, PanoramaUploadResponse uploadData, IProgress<ByteCountProgress> progress)
        {
            // Quality 100 is passed to the JPEG conversion.
            var convertedImage = PanoramaUtils.ConvertToJpeg(panorama.ImageContent, 100);
            // Runs without a cancellation token, so an upload cannot be cancelled once it has
            // started.
            await _panoramaClient.UploadImageAsync(uploadData.ImageUploadUrl, convertedImage, progress, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Adds an older entry only when neither of its ids matches a local link and it is not
        /// migrated. For example, an unmigrated entry with PanoramaGuid P, where no local entry
        /// holds P, becomes a new online entry.
        /// </summary>
        private static void AddLegacyAccountPanorama(
            IDictionary<string, PanoramaData> panoramas,
            AccountPanoramaServerStateWithMigrationData legacyAccountPanorama,
            HashSet<Guid> localPanoramaIds,
            HashSet<Guid> accountPanoramaIds)
        {
            // Either id may be the one that a local record stored when it was linked.
            var legacyAccountPanoramaExistsOnAccountAndLocally =
                localPanoramaIds.Contains(legacyAccountPanorama.PanoramaGuid)
                || localPanoramaIds.Contains(legacyAccountPanorama.AccountViewGuid);

            var legacyAccountPanoramaExistsOnAccountAndIsMigrated =
                legacyAccountPanorama.MigrationState == ChaosMigrationState.Migrated;

            if (!legacyAccountPanoramaExistsOnAccountAndLocally && !legacyAccountPanoramaExistsOnAccountAndIsMigrated)
            {
                AddOnlinePanorama(panoramas, FromLegacy(legacyAccountPanorama), isLegacyPanorama: true);
            }
        }

        /// <summary>
        /// Matches on AccountViewGuid or, when it is non-zero, LegacyPanoramaGuid, and takes the
        /// first local hit. If there is no match, the server copy is added. If the match belongs to
        /// another user, the local entry is unlinked and the server copy is added separately.
        /// Otherwise the local entry is relinked.
        /// </summary>
        private void AddAccountPanorama(IDictionary<string, PanoramaData> panoramas, PanoramaResponse response)
        {
            var samePanorama = panoramas.Values
                .FirstOrDefault(x => x.AccountPanoramaGuid == response.AccountViewGuid || response.LegacyPanoramaGuid != default && x.AccountPanoramaGuid == response.LegacyPanoramaGuid);

            if (samePanorama is null)
            {
                AddOnlinePanorama(panoramas, response);
                return;
            }

            // Compares against the same user id that UploadAsync sends when creating a panorama.
            if (_userDataProvider.UserIdForPanorama != response.UserId)
            {
                BreakLink(samePanorama);
                AddOnlinePanorama(panoramas, response);
                return;
            }

            LinkWithOnline(samePanorama, response);
        }

        private static void AddOnlinePanorama(IDictionary<string, PanoramaData> panoramas, PanoramaResponse accountPanorama, bool isLegacyPanorama = false)
        {
            var onlinePanorama = ToPanoramaData(accountPanorama);
            onlinePanorama.IsLegacyPanorama = isLegacyPanorama;
            // The key is built from the title with a predicate that rejects existing keys, so the
            // Add below does not collide with an existing name.
            var panoramaKey = NameHelper.GenerateUniqueName(accountPanorama.Title, k => !panoramas.ContainsKey(k), " ");
            panoramas.Add(panoramaKey, onlinePanorama);
        }

        /// <summary>
        /// Guid.Empty is excluded from both id sets in the merge, so an unlinked entry never
        /// matches either of them.
        /// </summary>
        private static void BreakLink(PanoramaData localPanorama)
        {
            localPanorama.AccountPanoramaGuid = default;
        }

        private static void LinkWithOnline(PanoramaData localPanorama, PanoramaResponse accountPanorama)
        {
            // The local link is set to AccountViewGuid, as for online-only entries; thumbnail
            // lookup keys on it too.
            localPanorama.AccountPanoramaGuid = accountPanorama.AccountViewGuid;
            localPanorama.AccountViewLink = accountPanorama.ViewLink;
            localPanorama.AccountPanoramaUploadedWithTrial = accountPanorama.IsTrial.GetValueOrDefault();
        }

        /// <summary>
        /// Used on upload; it maps the local lowercase fields onto the service's camera DTO.
        /// </summary>
        private static PanoramaCamera ConvertCameraParams(PanoramaCameraParams camera)
        {
            return new PanoramaCamera
            {
                X = camera.x,
                Y = camera.y,
                Z = camera.z,
                Roll = camera.roll,
                Pitch = camera.pitch,
                Yaw = camera.yaw
            };
        }

        /// <summary>
        /// The reverse mapping, used when turning server data into local records.
        /// </summary>
        private static PanoramaCameraParams ConvertCameraParams(PanoramaCamera camera)
        {
            return new PanoramaCameraParams
            {
                pitch = camera.Pitch,
                roll = camera.Roll,
                yaw = camera.Yaw,
                x = camera.X,
                y = camera.Y,
                z = camera.Z
            };
        }

        /// <summary>
        /// Server entries are marked ImageIsRotated, and missing width or height becomes 0.
        /// </summary>
        private static PanoramaData ToPanoramaData(PanoramaResponse serverData)
        {
            return new PanoramaData
            {
                ProjectName = serverData.ProjectName,
                AccountPanoramaGuid = serverData.AccountViewGuid,
                AccountViewLink = serverData.ViewLink,
                Camera = ConvertCameraParams(serverData.Camera),
                IsStereo = serverData.IsStereo,
                TimeOfCreation = serverData.CreatedAt,
                ImageIsRotated = true,
                AccountPanoramaUploadedWithTrial = serverData.IsTrial.GetValueOrDefault(),
                Height = serverData.Height.GetValueOrDefault(),
                Width = serverData.Width.GetValueOrDefault(),
                IsProcessing = serverData.IsProcessing
            };
        }

        private static PanoramaResponse FromLegacy(AccountPanoramaServerStateWithMigrationData legacy)
        {
            return new PanoramaResponse
            {
                // The older service's panorama id is what local links, the link check and the
                // thumbnail lookup key older-service entries on.
                AccountViewGuid = legacy.PanoramaGuid,
                Camera = new Chaos.CloudCollaboration.Adapter.Dto.PanoramaCamera
                {
                    Pitch = legacy.Camera.Pitch,
                    Roll = legacy.Camera.Roll,
                    X = legacy.Camera.X,
                    Y = legacy.Camera.Y,
                    Z = legacy.Camera.Z,
                    Yaw = legacy.Camera.Yaw
                },
                CreatedAt = legacy.CreatedAt,
                Height = legacy.Height,
                ImageDownloadUrl = legacy.ImageDownloadUrl,
                LicenseId = legacy.LicenseId,
                PanoramaGuid = legacy.PanoramaGuid,
                ProjectName = legacy.ProjectName,
                ThumbnailDownloadUrl = legacy.ThumbnailDownloadUrl,
                Title = legacy.Title,
                UserId = legacy.UserId,
                ViewLink = legacy.ViewLink,
                Width = legacy.Width,
                IsProcessing = legacy.MigrationState == ChaosMigrationState.InProgress
            };
        }
    }
}
