/*
 * Suggests ProGet package source IDs whose package type is "maven2".
 */
namespace Privobex.Extensions.PackageSources;

public class MavenPackageSourceSuggestionProvider() : PackageSourceSuggestionProvider("maven2");
