/*
 * Gathers the content that the logged-in account can migrate: local panorama files that have view
 * links, account panoramas, galleries, and web standalones. It caches the result as one snapshot.
 * Logging in starts a refresh, and any other account state cancels in-flight work and clears the
 * snapshot. GetAllMigrationDataAsync waits for license and account initialization, starts a
 * refresh if none is stored, and awaits it before returning the snapshot. The query methods read
 * that snapshot and treat null as nothing to migrate, and replacing it raises
 * MigrationDataChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Accounts.Services;
using Eltador.License;
using Eltador.Panorama.Client;
using Eltador.Panorama.Dto;
using Eltador.ViewModels.Panorama;
using Eltador.ViewModels.UploadsMigration;
using Eltador.ViewModels.WebStandalone;
using Eltador.WebStandalone.Client;
using Eltador.WebStandalone.Dto;

namespace Eltador.RendererHost.Uploads;

public sealed class UploadsMigrationDataProvider : IUploadsMigrationDataProvider
{
	private readonly ILocalPanoramaProvider _localPanoramaProvider;
	private readonly IOnlineWebStandaloneProvider _onlineWebStandaloneProvider;
	private readonly IPanoramaClient _legacyPanoramaClient;
	private readonly IAccountWebStandaloneClient _legacyStandaloneClient;
	private readonly IChaosAccountManager _accountManager;
	private readonly IEltadorLicense _legacyLicense;
	private readonly ILogger _logger;
	/// <summary>
	/// Holds the pending or finished refresh so repeated callers share one fetch. Reset clears it
	/// so the next call starts a fresh one.
	/// </summary>
	private Task _getMigrationDataTask;
	/// <summary>
	/// Belongs to the most recent refresh; a newer refresh or Reset cancels it.
	/// </summary>
	private CancellationTokenSource _cancelOnRefresh;
	private MigrationReadyUploadData _migrationReadyUploadData;
	public event EventHandler MigrationDataChanged;

	public UploadsMigrationDataProvider(ILocalPanoramaProvider localPanoramaProvider, IOnlineWebStandaloneProvider onlineWebStandaloneProvider, IPanoramaClient legacyPanoramaClient, IAccountWebStandaloneClient legacyStandaloneClient, IChaosAccountManager accountManager, IEltadorLicense legacyLicense, ILogger logger)
	{
		_localPanoramaProvider = localPanoramaProvider;
		_onlineWebStandaloneProvider = onlineWebStandaloneProvider;
		_legacyPanoramaClient = legacyPanoramaClient;
		_legacyStandaloneClient = legacyStandaloneClient;
		_accountManager = accountManager;
		_legacyLicense = legacyLicense;
		_logger = logger;
		_accountManager.StateChanged += OnAccountStateChanged;
	}

	private void OnAccountStateChanged(object sender, AccountStateChangedEventArgs e)
	{
		if (e.State == AccountState.LoggedIn)
		{
			// Replaces any stored task; the new refresh cancels the previous token, so the older
			// run stops at its next cancellation check instead of storing stale data.
			_getMigrationDataTask = RefreshMigrationReadyUploadDataAsync();
		}
		else
		{
			Reset();
		}
	}

	public async Task<MigrationReadyUploadData> GetAllMigrationDataAsync()
	{
		await _legacyLicense.EnsureInitializedAsync();
		await _accountManager.EnsureInitializedAsync();
		if (_accountManager.State == AccountState.LoggedIn)
		{
			_getMigrationDataTask ??= RefreshMigrationReadyUploadDataAsync();
			// WhenAny over a single task completes when that task ends but does not rethrow its
			// exception. A failed or cancelled refresh therefore returns the earlier snapshot, and
			// the finished task stays stored for later calls until Reset or a new login.
			await Task.WhenAny(_getMigrationDataTask);
		}
		else
		{
			// When not logged in, the snapshot is cleared so callers get null.
			Reset();
		}
		return _migrationReadyUploadData;
	}

	public void Reset()
	{
		// Cancelling before dropping the reference makes the running refresh throw at its next
		// token check rather than store its result; its finally block disposes the source.
		_cancelOnRefresh?.Cancel();
		_cancelOnRefresh = null;
		_getMigrationDataTask = null;
		SetMigrationReadyData(null);
	}

	private void SetMigrationReadyData(MigrationReadyUploadData data)
	{
		// The event fires only when the new value differs from the stored one, so resetting an
		// already-null snapshot raises nothing.
		bool changed = data != _migrationReadyUploadData;
		_migrationReadyUploadData = data;
		if (changed)
		{
			this.MigrationDataChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	public int GetCurrentMigrationReadyItemsCount()
	{
		// The `?? true` treats a null snapshot like one without data, and both return 0.
		if (!_migrationReadyUploadData?.HasData ?? true)
		{
			return 0;
		}
		return _migrationReadyUploadData.AllMigrationItemsCount;
	}

	private async Task RefreshMigrationReadyUploadDataAsync()
	{
		_cancelOnRefresh?.Cancel();
		// The field lets Reset or a newer refresh cancel this run; the local copy lets the finally
		// block dispose exactly this source.
		CancellationTokenSource cts = (_cancelOnRefresh = new CancellationTokenSource());
		try
		{
			MigrationReadyUploadData migrationReadyUploadData = await GetMigrationReadyUploadDataAsync(cts.Token);
			SetMigrationReadyData(migrationReadyUploadData);
		}
		finally
		{
			// Clear the field only if no newer refresh has replaced it, otherwise the newer run's
			// source would be lost and could no longer be cancelled.
			if (_cancelOnRefresh == cts)
			{
				_cancelOnRefresh = null;
			}
			cts.Dispose();
		}
	}

	private async Task<MigrationReadyUploadData> GetMigrationReadyUploadDataAsync(CancellationToken cancellationToken)
	{
		// Local files and the server panorama list load concurrently. If either fails, WhenAll
		// rethrows and the whole refresh ends, because only the last three sources are guarded by
		// TryExecuteAsync.
		Task<List<MigrationPanoramaData>> loadLegacyOnlinePanoramas = GetOnlinePanoramasToMigrateAsync(cancellationToken);
		Task<ICollection<AccountPanoramaServerStateData>> loadAccountPanoramasTask = _legacyPanoramaClient.GetAllAccountPanoramasAsync(cancellationToken);
		await Task.WhenAll(loadLegacyOnlinePanoramas, loadAccountPanoramasTask);
		List<MigrationPanoramaData> onlinePanoramas = loadLegacyOnlinePanoramas.Result;
		ICollection<AccountPanoramaServerStateData> allAccountPanoramas = loadAccountPanoramasTask.Result;
		List<MigrationPanoramaConflictData> conflictingPanoramas = new List<MigrationPanoramaConflictData>();
		// Iterates a copy because matched items are removed from onlinePanoramas inside the loop,
		// and removing from the list being enumerated would throw.
		foreach (MigrationPanoramaData onlinePanoramaData in onlinePanoramas.ToList())
		{
			cancellationToken.ThrowIfCancellationRequested();
			// A local panorama whose AccountPanoramaGuid equals some server AccountViewGuid G
			// becomes a conflict holding its data and G, and is removed from the plain list.
			if (TryGetCorrespondingAccountPanorama(allAccountPanoramas, onlinePanoramaData.Data, out var accountPanoramaId))
			{
				conflictingPanoramas.Add(new MigrationPanoramaConflictData
				{
					OldOnlinePanoramaData = onlinePanoramaData.Data,
					AccountPanoramaId = accountPanoramaId
				});
				onlinePanoramas.Remove(onlinePanoramaData);
			}
		}
		List<PanoramaData> eltadorAccountPanoramas = new List<PanoramaData>();
		// Account panoramas are excluded when a conflict's AccountPanoramaId equals their
		// AccountViewGuid.
		foreach (AccountPanoramaServerStateData accountPanorama in allAccountPanoramas.Where((AccountPanoramaServerStateData p) => !conflictingPanoramas.Any((MigrationPanoramaConflictData c) => c.AccountPanoramaId == p.AccountViewGuid)))
		{
			cancellationToken.ThrowIfCancellationRequested();
			// Makes one sequential server call per remaining account panorama. A null response or
			// any state other than NotMigrated leaves the panorama out.
			MigrationStateResponse isPanoramaMigratedResponse = await _legacyPanoramaClient.IsPanoramaMigratedAsync(accountPanorama.AccountViewGuid, cancellationToken);
			if (isPanoramaMigratedResponse != null && isPanoramaMigratedResponse.MigrationState == ChaosMigrationState.NotMigrated)
			{
				PanoramaData data = new PanoramaData
				{
					ProjectName = accountPanorama.ProjectName,
					AccountPanoramaGuid = accountPanorama.AccountViewGuid,
					AccountViewLink = accountPanorama.ViewLink,
					IsStereo = accountPanorama.IsStereo,
					TimeOfCreation = accountPanorama.CreatedAt,
					ImageIsRotated = true,
					AccountPanoramaUploadedWithTrial = accountPanorama.IsTrial,
					Height = accountPanorama.Height,
					Width = accountPanorama.Width
				};
				eltadorAccountPanoramas.Add(data);
			}
		}
		// A failure in any of these three sources is logged and yields an empty list, so the other
		// results are still returned.
		List<PanoramaTour> galleriesToMigrate = await TryExecuteAsync(() => GetGalleriesToMigrateAsync(cancellationToken), "Could not get Eltador cloud galleries to migrate.");
		List<UserIdentifiedPackageDetails> onlineStandalonesToMigrate = await TryExecuteAsync(_onlineWebStandaloneProvider.GetAllAsync, "Could not get Online web standalones to migrate.");
		List<PackageDetails> eltadorWebStandalonesToMigrate = await TryExecuteAsync(GetEltadorStandalonesToMigrateAsync, "Could not get Eltador web standalones to migrate.");
		// A final check so a refresh superseded during the last awaits does not return and
		// overwrite newer data.
		cancellationToken.ThrowIfCancellationRequested();
		return new MigrationReadyUploadData
		{
			Panoramas = onlinePanoramas,
			ConflictingPanoramas = conflictingPanoramas,
			EltadorAccountPanoramas = eltadorAccountPanoramas,
			EltadorAccountGalleries = galleriesToMigrate,
			Standalones = onlineStandalonesToMigrate,
			EltadorAccountStandalones = eltadorWebStandalonesToMigrate
		};
	}

	private async Task<List<MigrationPanoramaData>> GetOnlinePanoramasToMigrateAsync(CancellationToken cancellationToken)
	{
		var panoramaFiles = _localPanoramaProvider.GetPanoramaFiles();
		var panoramas = new List<MigrationPanoramaData>();
		foreach (var panoramaFile in panoramaFiles)
		{
			// This check sits outside the try, so cancellation propagates instead of being logged
			// as a file error.
			cancellationToken.ThrowIfCancellationRequested();
			try
			{
				// A failure reading the metadata or thumbnail of one file is logged, and only that
				// file is skipped.
				var panoramaData = await _localPanoramaProvider.ReadPanoramaMetaDataAsync(panoramaFile);
				panoramaData.ThumbnailContent = await _localPanoramaProvider.ReadPanoramaThumbnailAsync(panoramaFile);
				// Only files that carry a view link are migration candidates.
				if (panoramaData.ViewLink != null)
				{
					panoramas.Add(new MigrationPanoramaData
					{
						Filename = panoramaFile,
						Data = panoramaData
					});
				}
			}
			catch (Exception e)
			{
				_logger.LogException(e, "Could not open panorama file.");
			}
		}
		return panoramas;
	}

	private static bool TryGetCorrespondingAccountPanorama(ICollection<AccountPanoramaServerStateData> allAccountPanoramas, PanoramaData localPanorama, out Guid accountPanoramaId)
	{
		// SingleOrDefault throws if two server panoramas share the guid, and that exception ends
		// the refresh.
		AccountPanoramaServerStateData accountPanorama = allAccountPanoramas.SingleOrDefault((AccountPanoramaServerStateData p) => p.AccountViewGuid == localPanorama.AccountPanoramaGuid);
		// The conflict records the AccountViewGuid used for matching.
		accountPanoramaId = accountPanorama?.AccountViewGuid ?? Guid.Empty;
		return accountPanorama != null;
	}

	private async Task<ICollection<PanoramaTour>> GetGalleriesToMigrateAsync(CancellationToken cancellationToken)
	{
		List<PanoramaTour> results = new List<PanoramaTour>();
		foreach (PanoramaTour gallery in await _legacyPanoramaClient.GetAllGalleriesAsync())
		{
			// Checks galleries sequentially, one server call each, and keeps only those reported
			// NotMigrated.
			if ((await _legacyPanoramaClient.IsGalleryMigratedAsync(gallery.PanoramaTourGuid, cancellationToken)).MigrationState == ChaosMigrationState.NotMigrated)
			{
				results.Add(gallery);
			}
		}
		return results;
	}

	private async Task<ICollection<PackageDetails>> GetEltadorStandalonesToMigrateAsync()
	{
		// Standalones hosted in collaboration are excluded.
		return (await _legacyStandaloneClient.GetAllAsync()).Where((PackageDetails s) => !s.IsHostedInCollaboration).ToList();
	}

	public bool GetProjectContainsMigrationReadyContent(string projectName)
	{
		if (_migrationReadyUploadData == null)
		{
			return false;
		}
		// The boolean names do not follow the lists they check. Conflicts set containsPanoramas,
		// while plain and account panoramas set containsGalleries. Any match means the project has
		// content.
		bool containsPanoramas = _migrationReadyUploadData.ConflictingPanoramas.Any((MigrationPanoramaConflictData x) => x.OldOnlinePanoramaData.ProjectName == projectName);
		bool containsGalleries = _migrationReadyUploadData.Panoramas.Any((MigrationPanoramaData x) => x.Data.ProjectName == projectName) || _migrationReadyUploadData.EltadorAccountPanoramas.Any((PanoramaData x) => x.ProjectName == projectName);
		bool containsStandalones = _migrationReadyUploadData.Standalones.Any((UserIdentifiedPackageDetails x) => x.ProjectName == projectName) || _migrationReadyUploadData.EltadorAccountStandalones.Any((PackageDetails x) => x.ProjectName == projectName);
		bool containsEltadorAccountGalleries = _migrationReadyUploadData.EltadorAccountGalleries.Any((PanoramaTour x) => x.TourPanoramas.Any((TourPanorama p) => p.PanoramaMetaData.ProjectName == projectName));
		return containsGalleries || containsStandalones || containsPanoramas || containsEltadorAccountGalleries;
	}

	public (bool ShouldMigrate, bool UploadedDirectly) CheckMigrationRequired(PanoramaData panorama)
	{
		// A non-empty account guid marks a direct upload to the account.
		bool uploadedDirectly = panorama.AccountPanoramaGuid != default(Guid);
		bool uploadedAsQrs = CheckIfPanoramaIsUploadedInOldSystem(panorama);
		bool isUploadedAccountPanorama = _migrationReadyUploadData?.EltadorAccountPanoramas.Any((PanoramaData p) => p.AccountPanoramaGuid == panorama.AccountPanoramaGuid) ?? false;
		// Example: ViewId empty, a view link present, empty guid gives uploadedAsQrs true and
		// uploadedDirectly false, so ShouldMigrate is true. With a guid set as well, ShouldMigrate
		// depends only on the account-panorama list, and the second value becomes true.
		bool shouldMigrate = (uploadedAsQrs && !uploadedDirectly) || isUploadedAccountPanorama;
		bool shouldBrowseToAccountView = uploadedAsQrs && uploadedDirectly;
		// The second element is true only for panoramas that were both uploaded the old way and
		// uploaded directly, not for every direct upload.
		return (ShouldMigrate: shouldMigrate, UploadedDirectly: shouldBrowseToAccountView);
	}

	public bool CheckMigrationRequired(UserIdentifiedPackageDetails standalonePackage)
	{
		if (_migrationReadyUploadData == null)
		{
			return false;
		}
		// Matches by Id against both the online and account standalone lists.
		return _migrationReadyUploadData.Standalones.Any((UserIdentifiedPackageDetails s) => s.Id == standalonePackage.Id) || _migrationReadyUploadData.EltadorAccountStandalones.Any((PackageDetails s) => s.Id == standalonePackage.Id);
	}

	private static bool CheckIfPanoramaIsUploadedInOldSystem(PanoramaData panorama)
	{
		// A ViewId alone marks an old-system upload; without one, a ViewLink decides.
		if (string.IsNullOrEmpty(panorama.ViewId))
		{
			return !string.IsNullOrEmpty(panorama.ViewLink);
		}
		return true;
	}

	private async Task<List<T>> TryExecuteAsync<T>(Func<Task<ICollection<T>>> func, string errorMessage)
	{
		try
		{
			// Every exception, cancellation included, is caught and logged here. The check after
			// these calls is what stops a cancelled refresh.
			return (await func()).ToList();
		}
		catch (Exception e)
		{
			_logger.LogException(e, errorMessage);
		}
		return new List<T>();
	}
}
