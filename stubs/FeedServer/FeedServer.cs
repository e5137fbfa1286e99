// Stand-in for the package-feed server that the SDK's feed client (LilProGetClient) calls. It
// listens on 127.0.0.1 on the port it is given and answers the two requests the client sends:
// HEAD /health, with the server's version in the X-ProGet-Version header, and
// GET /api/management/feeds/list, with the feeds it was started with, after checking the API key
// (X-ApiKey, or basic "api:key") or the user name and password (basic) it was started with.
using System.Net;
using System.Text;
using System.Text.Json;

namespace Privobex.StandIns;

public sealed record FeedDefinition(string Name, string FeedType, bool? Active = true, bool CanPublish = true, string? EndpointUrl = null);

public sealed class FeedServer : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly string version;
    private readonly string? apiKey;
    private readonly string? userName;
    private readonly string? password;
    private readonly IReadOnlyList<FeedDefinition> feeds;

    public FeedServer(int port, string version, string? apiKey, string? userName, string? password, IReadOnlyList<FeedDefinition> feeds)
    {
        this.version = version;
        this.apiKey = apiKey;
        this.userName = userName;
        this.password = password;
        this.feeds = feeds;
        this.Url = $"http://127.0.0.1:{port}/";
        this.listener.Prefixes.Add(this.Url);
    }

    public string Url { get; }

    public void Start()
    {
        this.listener.Start();
        _ = Task.Run(this.ListenAsync);
    }

    public void Dispose() => this.listener.Close();

    private async Task ListenAsync()
    {
        while (this.listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await this.listener.GetContextAsync();
            }
            catch (Exception) when (!this.listener.IsListening)
            {
                return;
            }

            try
            {
                this.Handle(context);
            }
            finally
            {
                context.Response.Close();
            }
        }
    }

    private void Handle(HttpListenerContext context)
    {
        var path = context.Request.Url!.AbsolutePath.TrimEnd('/');
        if (path.Equals("/health", StringComparison.OrdinalIgnoreCase))
        {
            context.Response.AddHeader("X-ProGet-Version", this.version);
            context.Response.StatusCode = 200;
        }
        else if (path.Equals("/api/management/feeds/list", StringComparison.OrdinalIgnoreCase) && context.Request.HttpMethod == "GET")
        {
            if (!this.IsAuthorized(context.Request))
            {
                context.Response.StatusCode = 401;
                return;
            }

            var body = JsonSerializer.SerializeToUtf8Bytes(this.feeds, new JsonSerializerOptions(JsonSerializerDefaults.Web));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body);
        }
        else
        {
            context.Response.StatusCode = 404;
        }
    }

    private bool IsAuthorized(HttpListenerRequest request)
    {
        if (this.apiKey == null && this.userName == null)
            return true;

        if (this.apiKey != null && request.Headers["X-ApiKey"] == this.apiKey)
            return true;

        var authorization = request.Headers["Authorization"];
        if (authorization == null || !authorization.StartsWith("basic ", StringComparison.OrdinalIgnoreCase))
            return false;

        var pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization[6..].Trim())).Split(':', 2);
        if (pair.Length != 2)
            return false;

        return (this.apiKey != null && pair[0] == "api" && pair[1] == this.apiKey)
            || (this.userName != null && pair[0] == this.userName && pair[1] == this.password);
    }
}
