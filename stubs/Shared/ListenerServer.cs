// Shared part of the server stand-ins: an HTTP listener on 127.0.0.1 that hands each request to
// the stand-in, basic credentials, and the command line of the stand-in programs.
using System.Net;
using System.Text;

namespace Privobex.StandIns;

public abstract class ListenerServer : IDisposable
{
    private readonly HttpListener listener = new();

    protected ListenerServer(int port)
    {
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

    protected abstract Task HandleAsync(HttpListenerContext context);

    /// <summary>
    /// Gets the user name and password of a basic Authorization header, or null.
    /// </summary>
    protected static (string UserName, string Password)? GetBasicCredentials(HttpListenerRequest request)
    {
        var authorization = request.Headers["Authorization"];
        if (authorization == null || !authorization.StartsWith("basic ", StringComparison.OrdinalIgnoreCase))
            return null;

        var pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization[6..].Trim())).Split(':', 2);
        return pair.Length == 2 ? (pair[0], pair[1]) : null;
    }

    /// <summary>
    /// Reads --name value pairs from a command line.
    /// </summary>
    public static Dictionary<string, string> ParseOptions(string[] args)
    {
        var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < args.Length; i += 2)
            options[args[i].TrimStart('-')] = args[i + 1];
        return options;
    }

    /// <summary>
    /// Serves until Ctrl+C.
    /// </summary>
    public async Task RunUntilCanceledAsync()
    {
        this.Start();
        Console.WriteLine($"Listening on {this.Url}; press Ctrl+C to stop.");
        var stop = new TaskCompletionSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
        await stop.Task;
    }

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
                await this.HandleAsync(context);
            }
            finally
            {
                context.Response.Close();
            }
        }
    }
}
