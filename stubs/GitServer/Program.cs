// Stand-in for a git server over HTTP; see GitServer.cs.
// Usage: GitServer --port <port> --repositories <directory> --user <name> --password <password> [--dumb true]
using Privobex.StandIns;

var options = ListenerServer.ParseOptions(args);

if (!options.TryGetValue("port", out var port) || !options.TryGetValue("repositories", out var repositories) || !options.TryGetValue("user", out var user) || !options.TryGetValue("password", out var password))
{
    Console.Error.WriteLine("Usage: GitServer --port <port> --repositories <directory> --user <name> --password <password> [--dumb true]");
    return 2;
}

using var server = new GitServer(int.Parse(port), repositories, user, password, options.GetValueOrDefault("dumb") == "true");
await server.RunUntilCanceledAsync();
return 0;
