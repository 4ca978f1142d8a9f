/*
 * Uploads, lists and deletes web-standalone packages on a per-user service, tagging each request
 * with a user identity made from a customer id and the web-export user id. Each public method
 * first awaits the license's EnsureInitializedAsync and only then calls the client. An upload
 * requests a target, pushes the bytes, finishes and then locates the package. PackageUploaded is
 * raised only after the locate step succeeds.
 */
using Eltador.License;
using Eltador.ViewModels.WebStandalone;
using Eltador.WebStandalone.Client;
using Eltador.WebStandalone.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.RendererHost.Uploads;

public class OnlineWebStandaloneProvider : IOnlineWebStandaloneProvider
{
    private readonly IOnlineWebStandaloneClient _webStandaloneClient;
    private readonly IUserDataProvider _userDataProvider;
    private readonly IEltadorLicense _legacyLicense;
    public event EventHandler<PackageUploadedEventArgs>? PackageUploaded;

    public OnlineWebStandaloneProvider(IOnlineWebStandaloneClient webStandaloneClient, IUserDataProvider userDataProvider, IEltadorLicense license)
    {
        _webStandaloneClient = webStandaloneClient;
        _userDataProvider = userDataProvider;
        _legacyLicense = license;
    }

    public async Task<UploadResult> UploadAsync(UploadPackageData data, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken)
    {
        await _legacyLicense.EnsureInitializedAsync();
        var uploadTarget = await _webStandaloneClient.RequestUploadAsync();
        // Uploads are tied to the current CustomerId, while GetAllAsync covers every customer id.
        var userIdentity = new UserIdentity(_userDataProvider.CustomerId, _userDataProvider.UserIdForWebExport);

        try
        {
            await _webStandaloneClient.UploadAsync(uploadTarget.UploadUrl, data.Content, progress, cancellationToken);
            await _webStandaloneClient.FinishUploadAsync(uploadTarget.Id, data.EltadorVersion, data.ProjectName, userIdentity, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // On cancellation the target is deleted under the same identity without awaiting, and
            // the cancellation is rethrown. Other failures propagate with no cleanup.
            _ = _webStandaloneClient.DeleteAsync(uploadTarget.Id, userIdentity);

            throw;
        }

        // The view URL is looked up from the service after finishing rather than taken from the
        // finish call.
        var url = await _webStandaloneClient.LocatePackageAsync(uploadTarget.Id);

        var result = new UploadResult(uploadTarget.Id, url);
        PackageUploaded?.Invoke(this, new PackageUploadedEventArgs(result, userIdentity));
        return result;
    }

    public async Task<ICollection<UserIdentifiedPackageDetails>> GetAllAsync()
    {
        await _legacyLicense.EnsureInitializedAsync();
        var results = new List<UserIdentifiedPackageDetails>();

        // Identities are queried one after another, so one failing call aborts the whole listing
        // and nothing is returned.
        foreach (var userIdentity in GetUserIdentities())
        {
            var uploadIds = await _webStandaloneClient.GetUploadIdsAsync(userIdentity);

            var packages = await _webStandaloneClient.GetDetailsManyAsync(uploadIds);

            results.AddRange(packages.Select(package => new UserIdentifiedPackageDetails(package, userIdentity)));
        }

        return results;
    }

    public async Task DeleteAsync(Guid packageId, UserIdentity userIdentity)
    {
        await _legacyLicense.EnsureInitializedAsync();

        await _webStandaloneClient.DeleteAsync(packageId, userIdentity);
    }

    /// <summary>
    /// Yields one identity per customer id, all sharing the same UserIdForWebExport. The sequence
    /// is evaluated lazily as GetAllAsync iterates it.
    /// </summary>
    private IEnumerable<UserIdentity> GetUserIdentities()
    {
        return _userDataProvider.AllCustomerIds
            .Select(licenseId => new UserIdentity(licenseId, _userDataProvider.UserIdForWebExport));
    }
}
