/*
 * Suggests ProGet package source IDs whose package type is "universal".
 */
namespace Privobex.Extensions.PackageSources;

public class UniversalPackageSourceSuggestionProvider() : PackageSourceSuggestionProvider("universal");
