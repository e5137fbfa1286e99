/*
 * Suggests ProGet package source IDs whose package type is "nuget".
 */
namespace Privobex.Extensions.PackageSources;

public class NuGetPackageSourceSuggestionProvider() : PackageSourceSuggestionProvider("nuget");
