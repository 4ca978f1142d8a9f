/*
 * Uploads web-standalone packages to an account-backed service and lists the packages it holds,
 * with every call going through one injected client. The public UploadAsync first requests an
 * upload target, then builds the account metadata and hands both to the private overload. That
 * overload pushes the bytes and then finishes the upload, and PackageUploaded is raised only after
 * it returns details. Deleting and replacing are not offered by this provider.
 */
using Eltador.ViewModels.WebStandalone;
using Eltador.WebStandalone.Client;
using Eltador.WebStandalone.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.RendererHost.Uploads;

public class CloudAccountWebStandaloneProvider : IAccountWebStandaloneProvider, IOnlineWebStandaloneProvider
{
    private readonly IAccountWebStandaloneClient _legacyStandaloneClient;
    private readonly Eltador.Time.IDateTimeProvider _dateTimeProvider;

    public CloudAccountWebStandaloneProvider(
        IAccountWebStandaloneClient legacyStandaloneClient,
        Eltador.Time.IDateTimeProvider dateTimeProvider)
    {
        _legacyStandaloneClient = legacyStandaloneClient;
        _dateTimeProvider = dateTimeProvider;
    }

    public event EventHandler<PackageUploadedEventArgs>? PackageUploaded;

    /// <summary>
    /// Always throws NotSupportedException, so deletes must not be routed to this provider.
    /// </summary>
    public Task DeleteAsync(Guid packageId, UserIdentity userIdentity)
    {
        throw new NotSupportedException();
    }

    public Task<PackageDetails> ReplaceAsync(Guid sourceId, Guid targetId)
    {
        throw new NotSupportedException();
    }

    public async Task<ICollection<UserIdentifiedPackageDetails>> GetAllAsync()
    {
        var packages = await _legacyStandaloneClient.GetAllAsync();
        // Each package is wrapped with a null second argument, so no user identity is attached to
        // listings from this provider.
        return packages.Select(package => new UserIdentifiedPackageDetails(package, null)).ToList();
    }

    public async Task<UploadResult> UploadAsync(UploadPackageData data, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken)
    {
        var uploadTarget = await _legacyStandaloneClient.RequestUploadAsync();

        var accountData = new AccountUploadPackageData
        {
            ProjectName = data.ProjectName,
            EltadorVersion = data.EltadorVersion,
            Title = $"{data.ProjectName} {_dateTimeProvider.UtcNow.ToLocalTime():g}",
        };

        var details =
            await UploadAsync(uploadTarget, data.Content, accountData, progress, cancellationToken);
        var result = new UploadResult(details.Id, new Uri(details.ViewLink));
        // The event carries a null identity, unlike the per-user provider, which passes the
        // identity it uploaded under.
        PackageUploaded?.Invoke(this, new PackageUploadedEventArgs(result, null));
        return result;
    }

    private async Task<PackageDetails> UploadAsync(
        UploadPackageTarget uploadTarget,
        byte[] content,
        AccountUploadPackageData accountData,
        IProgress<ByteCountProgress> progress,
        CancellationToken cancellationToken)
    {
        try
        {
            // The bytes must reach the upload URL before FinishUploadAsync registers the target id
            // with its metadata.
            await _legacyStandaloneClient.UploadAsync(uploadTarget.UploadUrl, content, progress, cancellationToken);
            return await _legacyStandaloneClient.FinishUploadAsync(uploadTarget.Id, accountData, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // On cancellation the half-created target is deleted without awaiting, so the caller
            // sees the cancellation at once and any error from the delete goes unobserved. Other
            // exceptions propagate without this cleanup.
            _ = _legacyStandaloneClient.DeleteAsync(uploadTarget.Id);

            throw;
        }
    }
}
