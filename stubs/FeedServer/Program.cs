// Stand-in for the package-feed server; see FeedServer.cs.
// Usage: FeedServer --port <port> --feeds <feeds json file> [--api-key <key>] [--user <name> --password <password>] [--version <version>]
// The feeds file is a JSON array such as [ { "name": "NuGetFeed", "feedType": "nuget", "active": true } ].
using System.Text.Json;
using Privobex.StandIns;

var options = ListenerServer.ParseOptions(args);

if (!options.TryGetValue("port", out var port) || !options.TryGetValue("feeds", out var feedsPath))
{
    Console.Error.WriteLine("Usage: FeedServer --port <port> --feeds <feeds json file> [--api-key <key>] [--user <name> --password <password>] [--version <version>]");
    return 2;
}

var feeds = JsonSerializer.Deserialize<List<FeedDefinition>>(File.ReadAllText(feedsPath), new JsonSerializerOptions(JsonSerializerDefaults.Web)) ?? [];
using var server = new FeedServer(int.Parse(port), options.GetValueOrDefault("version", "1.0.0"), options.GetValueOrDefault("api-key"), options.GetValueOrDefault("user"), options.GetValueOrDefault("password"), feeds);
await server.RunUntilCanceledAsync();
return 0;
