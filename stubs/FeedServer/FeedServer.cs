// Stand-in for the package-feed server that the SDK's feed client (LilProGetClient) calls. It
// listens on 127.0.0.1 on the port it is given and answers the two requests the client sends:
// HEAD /health, with the server's version in the X-ProGet-Version header, and
// GET /api/management/feeds/list, with the feeds it was started with, after checking the API key
// (X-ApiKey, or basic "api:key") or the user name and password (basic) it was started with.
using System.Net;
using System.Text.Json;

namespace Privobex.StandIns;

public sealed record FeedDefinition(string Name, string FeedType, bool? Active = true, bool CanPublish = true, string? EndpointUrl = null);

public sealed class FeedServer(int port, string version, string? apiKey, string? userName, string? password, IReadOnlyList<FeedDefinition> feeds) : ListenerServer(port)
{
    protected override Task HandleAsync(HttpListenerContext context)
    {
        var path = context.Request.Url!.AbsolutePath.TrimEnd('/');
        if (path.Equals("/health", StringComparison.OrdinalIgnoreCase))
        {
            context.Response.AddHeader("X-ProGet-Version", version);
            context.Response.StatusCode = 200;
        }
        else if (path.Equals("/api/management/feeds/list", StringComparison.OrdinalIgnoreCase) && context.Request.HttpMethod == "GET")
        {
            if (!IsAuthorized(context.Request))
            {
                context.Response.StatusCode = 401;
                return Task.CompletedTask;
            }

            var body = JsonSerializer.SerializeToUtf8Bytes(feeds, new JsonSerializerOptions(JsonSerializerDefaults.Web));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body);
        }
        else
        {
            context.Response.StatusCode = 404;
        }

        return Task.CompletedTask;
    }

    private bool IsAuthorized(HttpListenerRequest request)
    {
        if (apiKey == null && userName == null)
            return true;

        if (apiKey != null && request.Headers["X-ApiKey"] == apiKey)
            return true;

        return GetBasicCredentials(request) is var (user, pass)
            && ((apiKey != null && user == "api" && pass == apiKey) || (userName != null && user == userName && pass == password));
    }
}
