// Stand-in for a git server over HTTP. It listens on 127.0.0.1 on the port it is given and answers
// GET /<repository>/info/refs?service=git-upload-pack for the repositories under the directory it
// is given, after checking basic credentials. As a smart server (the default) it answers with the
// ref advertisement that git itself produces (git upload-pack --stateless-rpc --advertise-refs)
// and the smart-HTTP content type; as a dumb server it answers with git's plain ref list, as text.
using System.Diagnostics;
using System.Net;
using System.Text;

namespace Privobex.StandIns;

public sealed class GitServer : ListenerServer
{
    private readonly string repositoriesPath;
    private readonly string userName;
    private readonly string password;
    private readonly bool dumb;

    public GitServer(int port, string repositoriesPath, string userName, string password, bool dumb = false) : base(port)
    {
        this.repositoriesPath = Path.GetFullPath(repositoriesPath);
        this.userName = userName;
        this.password = password;
        this.dumb = dumb;
    }

    protected override async Task HandleAsync(HttpListenerContext context)
    {
        var path = context.Request.Url!.AbsolutePath;
        if (!path.EndsWith("/info/refs", StringComparison.Ordinal) || context.Request.QueryString["service"] != "git-upload-pack")
        {
            context.Response.StatusCode = 404;
            return;
        }

        if (!this.IsAuthorized(context.Request))
        {
            context.Response.StatusCode = 401;
            context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"git\"");
            return;
        }

        var repository = Path.GetFullPath(Path.Combine(this.repositoriesPath, Uri.UnescapeDataString(path[1..^"/info/refs".Length])));
        if (!repository.StartsWith(this.repositoriesPath, StringComparison.Ordinal) || !Directory.Exists(repository))
        {
            context.Response.StatusCode = 404;
            return;
        }

        if (this.dumb)
        {
            context.Response.ContentType = "text/plain";
            await context.Response.OutputStream.WriteAsync(await RunGitAsync(repository, "for-each-ref", "--format=%(objectname)\t%(refname)"));
            return;
        }

        context.Response.ContentType = "application/x-git-upload-pack-advertisement";
        var header = "# service=git-upload-pack\n";
        await context.Response.OutputStream.WriteAsync(Encoding.ASCII.GetBytes((header.Length + 4).ToString("x4") + header + "0000"));
        await context.Response.OutputStream.WriteAsync(await RunGitAsync(repository, "upload-pack", "--stateless-rpc", "--advertise-refs", repository));
    }

    private bool IsAuthorized(HttpListenerRequest request) => GetBasicCredentials(request) == (this.userName, this.password);

    private static async Task<byte[]> RunGitAsync(string repository, params string[] arguments)
    {
        var startInfo = new ProcessStartInfo("git") { WorkingDirectory = repository, RedirectStandardOutput = true, UseShellExecute = false };
        foreach (var argument in arguments)
            startInfo.ArgumentList.Add(argument);

        using var process = Process.Start(startInfo)!;
        using var output = new MemoryStream();
        await process.StandardOutput.BaseStream.CopyToAsync(output);
        await process.WaitForExitAsync();
        return output.ToArray();
    }
}
