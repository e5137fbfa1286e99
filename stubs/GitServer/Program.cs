// Stand-in for a git server over HTTP; see GitServer.cs.
// Usage: GitServer --port <port> --repositories <directory> --user <name> --password <password> [--dumb true]
using Privobex.StandIns;

var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
for (int i = 0; i + 1 < args.Length; i += 2)
    options[args[i].TrimStart('-')] = args[i + 1];

if (!options.TryGetValue("port", out var port) || !options.TryGetValue("repositories", out var repositories) || !options.TryGetValue("user", out var user) || !options.TryGetValue("password", out var password))
{
    Console.Error.WriteLine("Usage: GitServer --port <port> --repositories <directory> --user <name> --password <password> [--dumb true]");
    return 2;
}

using var server = new GitServer(int.Parse(port), repositories, user, password, options.GetValueOrDefault("dumb") == "true");
server.Start();
Console.WriteLine($"Listening on {server.Url}; press Ctrl+C to stop.");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
return 0;
