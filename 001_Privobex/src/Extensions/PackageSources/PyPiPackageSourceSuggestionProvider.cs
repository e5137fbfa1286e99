/*
 * Suggests ProGet package source IDs whose package type is "pypi".
 */
namespace Privobex.Extensions.PackageSources;

public class PyPiPackageSourceSuggestionProvider() : PackageSourceSuggestionProvider("pypi");
