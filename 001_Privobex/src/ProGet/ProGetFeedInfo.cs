/*
 * Carries one feed's fields, mapped to camel-case JSON by the source-generated serializer context.
 */
namespace Privobex.ProGet;

internal sealed class ProGetFeedInfo
{
    public bool? Active { get; init; }
    public required string Name { get; init; }
    public required string FeedType { get; init; }
    public bool CanPublish { get; init; }
    /// <summary>
    /// Unlike the init-only properties, this can be assigned after the object is created.
    /// </summary>
    public string? EndpointUrl { get; set; }
}
