namespace Privobex;

/// <summary>
/// Options for an HTTP client created through <see cref="SDK.CreateHttpClient(HttpClientCreationOptions?)"/>.
/// </summary>
public sealed class HttpClientCreationOptions
{
    public bool IgnoreServerCertificateErrors { get; init; }
}
