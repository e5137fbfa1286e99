/*
 * Suggests ProGet package source IDs whose package type is "npm".
 */
namespace Privobex.Extensions.PackageSources;

public class NpmPackageSourceSuggestionProvider() : PackageSourceSuggestionProvider("npm");
