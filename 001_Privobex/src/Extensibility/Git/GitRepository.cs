/*
 * Lists a remote Git repository's branches over Git's smart HTTP protocol. GetRemoteBranchesAsync
 * resolves repository info and credentials, sends a GET to the upload-pack refs endpoint with
 * optional Basic authentication, then checks the status and content type. It streams the body
 * through ReadPktLinesAsync, which uses ReadBlockAsync and ReadLength to split it into
 * length-prefixed packets from one pooled buffer. Packets before the first flush are skipped, and
 * later ones are parsed into branches. Log messages are relayed to the MessageLogged event.
 */
using System.Buffers;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using Privobex.Diagnostics;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensions.Credentials;
using Privobex.Serialization;

namespace Privobex.Extensibility.Git;

public abstract class GitRepository : SecureResource, ILogSink
{
    public abstract Task<IGitRepositoryInfo> GetRepositoryInfoAsync(ICredentialResolutionContext context, CancellationToken cancellationToken = default);

    private protected GitRepository()
    {
    }

    public async virtual IAsyncEnumerable<GitRemoteBranch> GetRemoteBranchesAsync(ICredentialResolutionContext context, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var repository = await this.GetRepositoryInfoAsync(context, cancellationToken).ConfigureAwait(false);
        var credentials = this.GetCredentials(context);
        // A non-null credential that is not IUsernamePassword makes this cast throw; a null
        // credential stays null and is handled by the null-conditional checks below.
        var cred = (IUsernamePassword)credentials;
        var gitCred = credentials as GitServiceCredentials;
        // Certificate errors are ignored only when the credentials are GitServiceCredentials with
        // IgnoreCertificateCheck set.
        var ignoreCertificateCheck = (gitCred is not null && gitCred.IgnoreCertificateCheck);
        var http = SDK.CreateHttpClient(new HttpClientCreationOptions { IgnoreServerCertificateErrors = ignoreCertificateCheck });
        using var request = new HttpRequestMessage(HttpMethod.Get, $"{repository.RepositoryUrl}/info/refs?service=git-upload-pack");
        // Without a non-empty user name and a non-null password, the request is sent with no
        // Authorization header.
        if (!string.IsNullOrEmpty(cred?.UserName) && cred?.Password is not null)
        {
            this.LogDebug($"Setting Basic Authorization for user \"{cred.UserName}\".");
            request.Headers.Authorization = new AuthenticationHeaderValue(
                "basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(cred.UserName + ":" + AH.Unprotect(cred.Password)))
            );
        }

        this.LogDebug($"Requesting {request.RequestUri}...");
        // rare complex IEnumerator case where I think the using makes it more clear; ignore the CA2000 lint
#pragma warning disable CA2000
        using var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
#pragma warning restore CA2000
        // A non-success status throws here, before any of the body is read.
        response.EnsureSuccessStatusCode();
        if (response.Content.Headers.ContentType?.MediaType != "application/x-git-upload-pack-advertisement")
        {
            this.LogDebug($"Content-Type received: {response.Content.Headers.ContentType}");
            throw new InvalidDataException("Unexpected Content-Type in response.");
        }

        // Everything up to and including the first flush packet is dropped, so only the packets
        // after it reach the branch parser.
        var skipHeaders = false;
        using var source = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        await foreach (var line in ReadPktLinesAsync(source, cancellationToken).ConfigureAwait(false))
        {
            if (!skipHeaders)
            {
                if (line.Flush)
                    skipHeaders = true;
                continue;
            }

            // Lines that do not parse as a branch are skipped silently.
            if (GitRemoteBranch.TryParseAscii(line.TrimmedLine, out var branch))
                yield return branch;
        }
    }

    private static async IAsyncEnumerable<PktLine> ReadPktLinesAsync(Stream source, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        const int minBufferSize = 512;

        var buffer = ArrayPool<byte>.Shared.Rent(minBufferSize);
        try
        {
            // Counts flush packets over the whole stream; the second one ends the enumeration.
            var flushPktCount = 0;
            while (true)
            {
                await ReadBlockAsync(source, buffer.AsMemory(0, 4), cancellationToken).ConfigureAwait(false);
                // The length includes the four header bytes, so a header of "003f" means 63 bytes
                // in total and a 59-byte payload.
                var length = ReadLength(buffer.AsSpan(0, 4));

                if (length == 0) // flush
                {
                    // two subsequent flush pkts means that the remote end doesn't
                    // support stateful connections
                    if (++flushPktCount > 1)
                        break;

                    yield return new PktLine(true);
                    continue;
                }

                // Rent may return a larger array than requested. The old buffer goes back to the
                // pool before the bigger one is taken, and data already yielded from it is not
                // used again.
                if (length > buffer.Length)
                {
                    ArrayPool<byte>.Shared.Return(buffer);
                    buffer = ArrayPool<byte>.Shared.Rent(length);
                }

                // The payload overwrites the shared buffer, so each yielded line is valid only
                // until the caller asks for the next packet.
                var line = buffer.AsMemory(0, length - 4);
                await ReadBlockAsync(source, line, cancellationToken).ConfigureAwait(false);
                yield return new PktLine(line);
            }
        }
        finally
        {
            // Runs on normal completion, on the break, and when the caller disposes the enumerator
            // early.
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }
    /// <summary>
    /// Loops because ReadAsync can return fewer bytes than requested. A zero-byte read before the
    /// block is full means the stream ended mid-packet.
    /// </summary>
    private static async ValueTask ReadBlockAsync(Stream stream, Memory<byte> buffer, CancellationToken cancellationToken)
    {
        var remainder = buffer;
        while (!remainder.IsEmpty)
        {
            var bytesRead = await stream.ReadAsync(remainder, cancellationToken).ConfigureAwait(false);
            if (bytesRead == 0)
            {
                throw new EndOfStreamException();
            }
            remainder = remainder[bytesRead..];
        }
    }
    /// <summary>
    /// Parses four ASCII hex digits, most significant first: "0032" gives 3 &lt;&lt; 4 | 2 = 50.
    /// Any non-hex byte counts as zero.
    /// </summary>
    private static int ReadLength(ReadOnlySpan<byte> h)
    {
        static int nibble(byte b) =>
            b switch
            {
                >= (byte)'0' and <= (byte)'9' => b - '0',
                >= (byte)'A' and <= (byte)'F' => b - 'A' + 10,
                >= (byte)'a' and <= (byte)'f' => b - 'a' + 10,
                _ => 0
            };

        return nibble(h[3]) | (nibble(h[2]) << 4) | (nibble(h[1]) << 8) | (nibble(h[0]) << 12);
    }

    [Persistent]
    [Undisclosed]
    public bool SyncLocal { get; set; }

    /// <summary>
    /// Holds either a packet payload or a flush marker, which has an empty line.
    /// </summary>
    private readonly struct PktLine(ReadOnlyMemory<byte> line)
    {
        public PktLine(bool flush) : this(default(ReadOnlyMemory<byte>))
        {
            this.Flush = flush;
        }

        public ReadOnlyMemory<byte> Line => line;
        public bool Flush { get; }
        /// <summary>
        /// Removes every trailing newline byte before the line is parsed.
        /// </summary>
        public ReadOnlySpan<byte> TrimmedLine => this.Line.Span.TrimEnd((byte)'\n');
    }

    /// <summary>
    /// Forwards each message's level, text, category, details and context data to the event, and
    /// does nothing when there are no subscribers.
    /// </summary>
    void ILogSink.Log(IMessage message) => this.MessageLogged?.Invoke(this, new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData));
    public event EventHandler<LogMessageEventArgs>? MessageLogged;
}
