// Stand-in for the maker's web standalone service client: an uploaded web standalone with its owner.
using System.Diagnostics.CodeAnalysis;

namespace Eltador.WebStandalone.Dto;

public class UserIdentifiedPackageDetails : PackageDetails
{
    [SetsRequiredMembers]
    public UserIdentifiedPackageDetails(PackageDetails package, UserIdentity? owner)
    {
        Id = package.Id;
        ProjectName = package.ProjectName;
        Title = package.Title;
        EltadorVersion = package.EltadorVersion;
        ViewLink = package.ViewLink;
        IsHostedInCollaboration = package.IsHostedInCollaboration;
        Owner = owner;
    }

    /// <summary>Null for uploads to the account, which carry no identity.</summary>
    public UserIdentity? Owner { get; }
}
