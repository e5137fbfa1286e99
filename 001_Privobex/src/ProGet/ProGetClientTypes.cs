using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using Privobex.Agents;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.Serialization;
using Privobex.Web;

#nullable enable

namespace Privobex.ProGet;

/// <summary>
/// Provides information about an asset directory (a ProGet UP-like Package within an Asset Feed)
/// </summary>
/// <param name="Name">Name of the asset directory</param>
/// <param name="EndpointUrl">Primary content URL (i.e. for Azure Blob Storage, this would be the URL with the signature for the default blob)</param>
/// <param name="BrowseUrl">UI URL for browsing the asset directory's contents (i.e. for the ProGet UI, this would be the path to the List.aspx file)</param>
/// <param name="CanWrite">Indicates when the caller has write permissions</param>
public sealed record ProGetAssetDirectoryInfo(string Name, string EndpointUrl, string BrowseUrl, bool CanWrite);

/// <summary>
/// Provides information about an existing Release
/// </summary>
/// <param name="ProjectName">Name of the project</param>
/// <param name="ReleaseNumber">Number of the release</param>
/// <param name="ReleaseUrl">UI URL for the release</param>
/// <param name="Active">True if the release is active, otherwise false</param>
/// <param name="ViewReleaseUrl">UI URL for viewing the release</param>
/// <param name="ViewIssuesUrl">UI URL for viewing the release's issues</param>
public sealed record ProGetReleaseInfo(string ProjectName, string ReleaseNumber, string ReleaseUrl, bool Active, string ViewReleaseUrl, string ViewIssuesUrl);

/// <summary>
/// Provides information about an existing Release Package
/// </summary>
/// <param name="PackageId">ID of the package, which consists of Package Name (i.e. PackageName/PackageVersion::PackageType{FeedName})</param>
/// <param name="BrowseUrl">UI URL for the package inspector (i.e. PackageDetails.aspx for ProGet)</param>
/// <param name="Licenses">Array of any licenses associated with the package</param>
/// <param name="Vulnerabilites">Number of security vulnerabilities associated with the package</param>
public sealed record ProGetReleasePackageInfo(PUrl PackageId, string BrowseUrl, string[] Licenses, int Vulnerabilites);

/// <summary>
/// Provides information about an existing Issue
/// </summary>
/// <param name="PackageId">ID of the package the issue is attached to, which consists of Package Name (i.e. PackageName/PackageVersion::PackageType).</param>
/// <param name="Number">Gets the unique identifying number of an issue</param>
/// <param name="Resolved">Indicates whether or not the issue is resolved</param>
/// <param name="Type">String representing the type of issue (i.e. Bug)</param>
/// <param name="Description">Details about what the issue is</param>
public sealed record ProGetReleaseIssueInfo(PUrl PackageId, int Number, bool Resolved, string Type, string Description);

/// <summary>
/// Lists the supported feed kinds. Members carry no explicit values, so each takes its position
/// from zero: NuGet is 0, Asset is 11, Conda is 18. Inserting, removing or reordering members
/// shifts every later number, so any value kept or exchanged as an integer would then name a
/// different kind. New kinds belong at the end.
/// </summary>
public enum ProGetFeedType
{
    /// <summary>
    /// Being 0, NuGet is also default(ProGetFeedType), so an unset field reads as NuGet rather than
    /// as no kind.
    /// </summary>
    NuGet,
    Chocolatey,
    Deployment,
    Npm,
    Bower,
    Maven,
    Universal,
    PowerShell,
    Docker,
    RubyGems,
    Vsix,
    Asset,
    Romp,
    Debian,
    Pypi,
    Helm,
    RPM,
    Cran,
    /// <summary>
    /// Casting an integer outside 0 to 18 still yields a value without error; only Enum.IsDefined
    /// rejects it.
    /// </summary>
    Conda,
}
