namespace Privobex.Extensibility.Operations;

/// <summary>
/// A package attached to a build.
/// </summary>
[AppliesTo(PrivobexProduct.BuildMaster)]
public sealed record AttachedPackage(AttachedPackageType PackageType, string Name, string Version, string? Source = null, bool Active = true);
