using System.Text.Json.Serialization;

namespace Privobex.ProGet;

[JsonSerializable(typeof(ProGetFeedInfo))]
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
internal sealed partial class ProGetClientJsonContext : JsonSerializerContext
{
}
