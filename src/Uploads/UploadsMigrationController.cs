/*
 * Migrates a user's uploaded panoramas, galleries and standalone packages from legacy services to
 * the account and then to the chaos cloud, and collects each item that failed. MigrateUploadsAsync
 * loads the pending data and runs six categories one after another through a local helper that
 * reports progress and sorts failures into three lists. The online and conflicting categories
 * first handle each item on its own, then send the successful ones to a batch chaos call. The
 * account-held categories go straight to batch calls. Cancellation propagates out, while any other
 * exception becomes a failure result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Localization;
using Eltador.Panorama.Client;
using Eltador.Panorama.Dto;
using Eltador.Progress;
using Eltador.ViewModels.Panorama;
using Eltador.ViewModels.UploadsMigration;
using Eltador.WebStandalone.Client;
using Eltador.WebStandalone.Dto;

namespace Eltador.RendererHost.Uploads;

public sealed class UploadsMigrationController : IUploadsMigrationController
{
    private readonly ILocalPanoramaProvider _localPanoramaProvider;
    /// <summary>
    /// Used for the per-item legacy panorama migration, the conflict update, and both the panorama
    /// and gallery batch chaos calls.
    /// </summary>
    private readonly IPanoramaClient _legacyPanoramaClient;
    private readonly IAccountWebStandaloneClient _legacyAccountWebStandaloneClient;
    private readonly IWebStandaloneMigrationClient _webStandaloneMigrationClient;
    private readonly IUploadsMigrationDataProvider _migrationDataProvider;
    private readonly IShutdownManager _shutdownManager;
    private readonly ILogger _logger;

    public UploadsMigrationController(
        ILocalPanoramaProvider localPanoramaProvider,
        IPanoramaClient legacyPanoramaClient,
        IAccountWebStandaloneClient legacyAccountWebStandaloneClient,
        IWebStandaloneMigrationClient webStandaloneMigrationClient,
        IUploadsMigrationDataProvider migrationDataStateProvider,
        IShutdownManager shutdownManager,
        ILogger logger)
    {
        _localPanoramaProvider = localPanoramaProvider;
        _legacyPanoramaClient = legacyPanoramaClient;
        _legacyAccountWebStandaloneClient = legacyAccountWebStandaloneClient;
        _webStandaloneMigrationClient = webStandaloneMigrationClient;
        _migrationDataProvider = migrationDataStateProvider;
        _shutdownManager = shutdownManager;
        _logger = logger;
    }


    /// <summary>
    /// Returns only failures, split by kind. Any category that throws OperationCanceledException
    /// aborts the whole run before Reset is reached.
    /// </summary>
    public async Task<UploadsMigrationResult> MigrateUploadsAsync(IProgressInfo progressInfo, CancellationToken ct)
    {
        using IDisposable keepAlive = _shutdownManager.BeginKeepAliveScope(nameof(MigrateUploadsAsync));
        List<PanoramaData> failedPanoramaMigrations = new List<PanoramaData>();
        List<PanoramaTour> failedGalleries = new List<PanoramaTour>();
        List<UserIdentifiedPackageDetails> failedStandaloneMigrations = new List<UserIdentifiedPackageDetails>();

        MigrationReadyUploadData migrationData = await _migrationDataProvider.GetAllMigrationDataAsync();
        // A null result and a result whose HasData is not true are both treated as nothing to
        // migrate, so an empty result is returned without touching progress or resetting the
        // provider.
        if (migrationData?.HasData != true)
        {
            return new UploadsMigrationResult(
                Array.Empty<PanoramaData>(),
                Array.Empty<PanoramaTour>(),
                Array.Empty<UserIdentifiedPackageDetails>());
        }

        // Running total of items finished so far. It is shared with the local helper and captured
        // by its continuations, which is why it is updated through Interlocked.Add.
        int baseItemCount = 0;
        // The categories are awaited in sequence, so the next category starts only after the
        // previous one finishes. The online categories also push their successes into the chaos
        // calls, so their results mix both steps.
        await MigrateProcIntoAsync(migrationData.Panoramas, items => MigrateOnlinePanoramasAsync(items, ct));
        await MigrateProcIntoAsync(migrationData.ConflictingPanoramas, items => ResolvePanoramaMigrationConflictsAsync(items, ct));
        await MigrateProcIntoAsync(migrationData.Standalones, items => MigrateOnlineStandalonesAsync(items, ct));
        await MigrateProcIntoAsync(migrationData.EltadorAccountPanoramas, items => MigratePanoramasToChaosAsync(items, ct));
        await MigrateProcIntoAsync(migrationData.EltadorAccountGalleries, items => MigrateGalleriesToChaosAsync(items, ct));
        await MigrateProcIntoAsync(migrationData.EltadorAccountStandalones, items => MigrateStandalonesToChaosAsync(items, ct));

        // Reached only after all six categories complete. Reset is not called when an exception
        // escapes.
        _migrationDataProvider.Reset();
        return new UploadsMigrationResult(failedPanoramaMigrations, failedGalleries, failedStandaloneMigrations);

        async Task MigrateProcIntoAsync<TItem>(
            IEnumerable<TItem> items,
            Func<IEnumerable<TItem>, Task<IEnumerable<MigrationResult>>> migrationFunction)
        {
            // Calling the function starts the category's work. The continuation below is attached
            // to this same task.
            var migrationTask = migrationFunction(items);

            // Progress advances once per category: each call adds that category's item count on
            // successful completion and is reported against AllMigrationItemsCount. The
            // continuation is skipped when the category task faults
            // or is cancelled.
            migrationTask.ContinueWith(
                _ => progressInfo.SetProgress(
                    Interlocked.Add(ref baseItemCount, items.Count()),
                    migrationData.AllMigrationItemsCount,
                    UploadManagement.Migration_Progress_Title, null),
                ct,
                TaskContinuationOptions.OnlyOnRanToCompletion,
                TaskScheduler.FromCurrentSynchronizationContext());

            // An exception from the category task is rethrown here and leaves MigrateUploadsAsync.
            // In practice this is cancellation, because the wrappers turn other exceptions into
            // results.
            await migrationTask;
            IEnumerable<MigrationResult> results = migrationTask.Result;
            var failedResults = results.Where(r => !r.Success).Select(r => r);

            // Each failure is routed by the first non-null field, checked in the order panorama,
            // gallery, standalone. A failed result with none of them set is dropped.
            foreach (var res in failedResults)
            {
                if (res.FailedPanorama != null)
                {
                    failedPanoramaMigrations.Add(res.FailedPanorama);
                }
                else if (res.FailedGallery != null)
                {
                    failedGalleries.Add(res.FailedGallery);
                }
                else if (res.FailedStandalone != null)
                {
                    failedStandaloneMigrations.Add(res.FailedStandalone);
                }
            }
        }
    }

    /// <summary>
    /// Returns the failures from the legacy step plus every chaos result for the items that passed
    /// it. For example, with five panoramas where one legacy call throws, you get one failure plus
    /// four chaos results.
    /// </summary>
    private async Task<IEnumerable<MigrationResult>> MigrateOnlinePanoramasAsync(
        IEnumerable<MigrationPanoramaData> onlinePanoramas,
        CancellationToken cancellationToken)
    {
        List<MigrationResult> results = new List<MigrationResult>();
        List<MigrationPanoramaData> migrateToChaos = new List<MigrationPanoramaData>();

        foreach (MigrationPanoramaData? panorama in onlinePanoramas)
        {
            var result = await TryMigrateSingleItemAsync(
                panorama,
                async (onlinePanorama, ct) =>
                {
                    // Panoramas that are not legacy online ones skip this block. They count as
                    // successes and go straight to the chaos batch with their existing data.
                    if (onlinePanorama.IsLegacyOnlinePanorama)
                    {
                        // Migrate the spap to the account
                        String guidStr = await _legacyPanoramaClient.MigrateAsync(
                            MigrationRequestBuilder.BuildPanoramaMigrationRequest(onlinePanorama.Data), ct);

                        // The call returns a URI string, and the account guid is parsed from it. A
                        // malformed string throws inside the wrapper, so the item is recorded as
                        // failed and is not sent to chaos.
                        var accountId = MigrationRequestBuilder.ParseAccountGuid(new Uri(guidStr));
                        HandleSuccessfulMigration(accountId, onlinePanorama);
                    }
                },
                p => new MigrationResult(failedPanorama: p.Data),
                cancellationToken);

            if (!result.Success)
            {
                results.Add(result);
            }
            else
            {
                // Only items that passed the first step are sent to chaos. Failed ones are
                // reported once and never retried here.
                migrateToChaos.Add(panorama);
            }
        }

        if (migrateToChaos.Count > 0)
        {
            // Migrate the panoramas to chaos cloud
            IEnumerable<MigrationResult> chaosResults = await MigratePanoramasToChaosAsync(
                migrateToChaos.Select(p => p.Data),
                cancellationToken);

            results.AddRange(chaosResults);
        }

        return results;
    }

    /// <summary>
    /// Updates the panorama's data in place and saves it under its original filename. The same data
    /// object is then read by the chaos batch, which builds its request from AccountPanoramaGuid,
    /// so this must run before that batch.
    /// </summary>
    private void HandleSuccessfulMigration(Guid accountId, MigrationPanoramaData migrationPanorama)
    {
        var data = migrationPanorama.Data;
        // Reset the id and link references so a new spap will be saved
        // We're only interested in the Account guid returned by the migration .
        data.ViewId = null;
        data.ViewLink = null;
        data.DeleteLink = null;
        data.AccountPanoramaGuid = accountId;
        _localPanoramaProvider.Save(migrationPanorama.Filename, data);
    }

    private async Task<IEnumerable<MigrationResult>>
        ResolvePanoramaMigrationConflictsAsync(
            IEnumerable<MigrationPanoramaConflictData> panoramaConflicts,
            CancellationToken cancellationToken)
    {
        var results = new List<MigrationResult>();
        var migrateToChaos = new List<MigrationPanoramaConflictData>();
        foreach (var panoramaConflict in panoramaConflicts)
        {
            var result = await TryMigrateSingleItemAsync(
                panoramaConflict,
                async (conflict, ct) =>
                {
                    // Guid's string constructor throws FormatException for a ViewId that is not in
                    // guid form, and ArgumentNullException for null. Either way the wrapper
                    // records this conflict as a failed panorama.
                    var onlineGuid = new Guid(conflict.OldOnlinePanoramaData.ViewId);
                    var migrationRequest = new MigrationUpdateRequest
                    {
                        OldPanoramaGuid = onlineGuid,
                        ExistingPanoramaGuid = conflict.AccountPanoramaId
                    };

                    await _legacyPanoramaClient.SetExistingMigrationAsync(migrationRequest, ct);
                    // Set only after the server update succeeds. The chaos step below reads this
                    // guid from the same object to build its request.
                    conflict.OldOnlinePanoramaData.AccountPanoramaGuid = conflict.AccountPanoramaId;
                },
                p => new MigrationResult(failedPanorama: p.OldOnlinePanoramaData),
                cancellationToken);

            if (!result.Success)
            {
                results.Add(result);
            }
            else
            {
                migrateToChaos.Add(panoramaConflict);
            }
        }

        if (migrateToChaos.Count > 0)
        {
            // Migrate the panoramas to chaos cloud
            var chaosResults = await MigratePanoramasToChaosAsync(
                (from p in migrateToChaos
                    select p.OldOnlinePanoramaData),
                cancellationToken);

            results.AddRange(chaosResults);
        }
        
        return results;
    }

    /// <summary>
    /// The standalone flow mirrors the panorama one: each package is migrated one by one through
    /// the legacy account client, then the successful packages are batched to the web standalone
    /// migration client.
    /// </summary>
    private async Task<IEnumerable<MigrationResult>> MigrateOnlineStandalonesAsync(
        IEnumerable<UserIdentifiedPackageDetails> standalonePackages,
        CancellationToken cancellationToken)
    {
        var results = new List<MigrationResult>();
        var migrateToChaos = new List<UserIdentifiedPackageDetails>();

        foreach (var package in standalonePackages)
        {
            var result = await TryMigrateSingleItemAsync(
                package,
                (p, ct) =>
                    _legacyAccountWebStandaloneClient.MigrateAsync(MigrationRequestBuilder.BuildStandaloneMigrationRequest(p),
                        ct),
                p => new MigrationResult(failedStandalone: p),
                cancellationToken);

            if (!result.Success)
            {
                results.Add(result);
            }
            else
            {
                migrateToChaos.Add(package);
            }
        }

        if (migrateToChaos.Count > 0)
        {
            // Migrate the standalones to chaos cloud
            var chaosResults = await MigrateStandalonesToChaosAsync(migrateToChaos, cancellationToken);
            results.AddRange(chaosResults);
        }
        
        return results;
    }

    /// <summary>
    /// The batch sends one request per panorama, keyed by AccountPanoramaGuid. If the call throws,
    /// every panorama in the batch is reported as failed.
    /// </summary>
    private Task<IEnumerable<MigrationResult>> MigratePanoramasToChaosAsync(IEnumerable<PanoramaData> eltadorAccountPanoramas,
        CancellationToken cancellationToken)
    {
        return TryMigrateItemsAsync(
            eltadorAccountPanoramas,
            (items, ct) => _legacyPanoramaClient.MigratePanoramaToChaosAsync(
                items.Select(p => new PanoramaMigrationRequest { PanoramaGuid = p.AccountPanoramaGuid }), ct),
            p => new MigrationResult(failedPanorama: p),
            cancellationToken);
    }

    private Task<IEnumerable<MigrationResult>> MigrateGalleriesToChaosAsync(IEnumerable<PanoramaTour> galleries,
        CancellationToken cancellationToken)
    {
        return TryMigrateItemsAsync(
            galleries,
            (items, ct) =>
                _legacyPanoramaClient.MigrateGalleryToChaosAsync(
                    items.Select(g => new GalleryMigrationRequest { GalleryGuid = g.PanoramaTourGuid }), ct),
            g => new MigrationResult(failedGallery: g),
            cancellationToken);
    }

    private Task<IEnumerable<MigrationResult>> MigrateStandalonesToChaosAsync(IEnumerable<PackageDetails> standalonePackages,
        CancellationToken cancellationToken)
    {
        return TryMigrateItemsAsync(
            standalonePackages,
            (items, ct) => _webStandaloneMigrationClient.MigrateAsync(items.Select(p => p.Id), ct),
            p => new MigrationResult(failedStandalone: new UserIdentifiedPackageDetails(p, null)),
            cancellationToken);
    }

    /// <summary>
    /// Turns one migration attempt into a single result, with the error logged. Because the error
    /// is rethrown, cancellation stops the caller's loop instead of being counted as a failed item.
    /// </summary>
    private async Task<MigrationResult> TryMigrateSingleItemAsync<T>(
        T item,
        Func<T, CancellationToken, Task> migrate,
        Func<T, MigrationResult> reportError,
        CancellationToken cancellationToken)
    {
        try
        {
            await migrate(item, cancellationToken);
            return MigrationResult.Succeeded;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            _logger.LogException(e);
            return reportError(item);
        }
    }

    /// <summary>
    /// The batch is all or nothing: one exception marks every item as failed. For example, if a
    /// call for four galleries throws, the result holds four gallery failures.
    /// </summary>
    private async Task<IEnumerable<MigrationResult>> TryMigrateItemsAsync<T>(
        IEnumerable<T> items,
        Func<IEnumerable<T>, CancellationToken, Task> migrationFunction,
        Func<T, MigrationResult> reportError,
        CancellationToken cancellationToken)
    {
        try
        {
            await migrationFunction(items, cancellationToken);
            // Select is lazy, so the result sequence is built when the caller enumerates it. The
            // items sequence is enumerated again at that point, as well as by the migration call.
            return items.Select(_ => MigrationResult.Succeeded);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            _logger.LogException(e);
            // The error is logged once for the whole batch, not once per item. reportError runs
            // for each item only when the returned sequence is enumerated.
            return items.Select(reportError);
        }
    }
}
