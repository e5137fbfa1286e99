using System.Collections.Frozen;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Reflection;
using System.Text.RegularExpressions;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Parser;
using Privobex.Extensibility.FileSystems;
using Privobex.Extensibility.UserDirectories;
using static Privobex.PrivobexLib;

namespace Privobex.Extensibility.RaftRepositories
{
    /// <summary>
    /// Stores generic text-based data (such as modules, artifact templates, scripts and so on).
    /// </summary>
    [AppliesTo(PrivobexProduct.BuildMaster | PrivobexProduct.Otter)]
    public abstract class RaftRepository2 : IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Gets a copy of the global environment variables (those with <see cref="RuntimeVariableName.ScopeName"/> == null).
        /// </summary>
        public abstract IReadOnlyDictionary<RuntimeVariableName, string?> GetVariables();
        /// <summary>
        /// Sets a global environment variable.
        /// </summary>
        /// <param name="name">Variable name.</param>
        /// <param name="value">Variable value.</param>
        public abstract void SetVariable(RuntimeVariableName name, string? value);
        /// <summary>
        /// Deletes a global environment variable.
        /// </summary>
        /// <param name="name">Variable name.</param>
        /// <returns><see langword="true"/> if a variable was found and removed; otherwise <see langword="false"/>.</returns>
        public abstract bool DeleteVariable(RuntimeVariableName name);
        /// <summary>
        /// Gets all raft items at the root of the repository.
        /// </summary>
        /// <returns>Items in the repository.</returns>
        public abstract IEnumerable<RaftItem2> GetRaftItems();
        /// <summary>
        /// Gets the project-scoped raft repository for the specified project.
        /// </summary>
        /// <param name="project">Project name.</param>
        /// <returns>The project-scoped raft repository.</returns>
        public abstract RaftRepository2 GetProjectScopedRaftRepository(string project);
        /// <summary>
        /// Gets all projects that that have project-scoped raft items.
        /// </summary>
        /// <remarks>
        /// If repository A has projects X and Y, and project X has child project Z, then
        /// if <paramref name="recursive"/> is <see langword="false"/> then the result will
        /// be X and Y, whereas if <paramref name="recursive"/> is <see langword="true"/> then the
        /// result will be X, Y and X/Z.
        /// </remarks>
        /// <param name="recursive">
        /// True to also include all child projects of each child project; otherwise false.
        /// </param>
        /// <returns>Project names.</returns>
        public abstract IEnumerable<string> GetProjects(bool recursive);
        /// <summary>
        /// Deletes a raft item from the repository.
        /// </summary>
        /// <param name="type">Item type.</param>
        /// <param name="name">Item name.</param>
        public abstract void DeleteRaftItem(RaftItemType type, string name);
        /// <summary>
        /// Writes a raft item to the repository.
        /// </summary>
        /// <param name="type">Item type.</param>
        /// <param name="name">Item name.</param>
        /// <param name="content">Item content.</param>
        /// <param name="timestamp">Item timestamp.</param>
        /// <param name="userName">Item user name; null to default to current UI/service user.</param>
        public abstract void WriteRaftItem(
            RaftItemType type,
            string name,
            byte[]? content,
            DateTimeOffset? timestamp = null,
            string? userName = null
        );

        /// <summary>
        /// Upper bound, in bytes, on a single item's content (1 MiB = 1,048,576). Nothing in this
        /// class enforces it; derived repositories and callers read it.
        /// </summary>
        public int MaxItemSize { get; set; } = 1024 * 1024;
        /// <summary>
        /// Size in bytes (100 KiB = 102,400) past which an item is worth a warning. It is expected
        /// to stay below MaxItemSize.
        /// </summary>
        public int WarnItemSize { get; set; } = 100 * 1024;

        /// <summary>
        /// Constructor.
        /// </summary>
        protected RaftRepository2() { }

        /// <summary>
        /// Gets whether this raft repository is read-only. This is used to determine if the administration UI
        /// has a read-only view and will not allow modifications. Consumers should not assume that the RaftRepository
        /// is actually read-only.
        /// </summary>
        public virtual bool IsReadOnly => false;
        /// <summary>
        /// Gets whether this raft repository supports versions (such as having multiple packages with identical names but different versions).
        /// </summary>
        public virtual bool SupportsVersioning => false;

        /// <summary>
        /// A differentiator for non-overly-obvious raft repositories. For example, Audit log entries always refer to the default repository,
        /// and since multiple repositories can exist with the same name - this identifier is stored instead of the name in Audit log entries.
        /// </summary>
        public int RaftId { get; set; }
        /// <summary>
        /// Name of the repository as it is known on the server.
        /// </summary>
        public string RaftName { get; set; } = null!;

        /// <summary>
        /// Resolved on every read from the current SDK instance, so it follows whatever that
        /// instance reports rather than a value fixed at startup.
        /// </summary>
        public static string DefaultName => SDK.Current.DefaultRaftName;


        /// <summary>
        /// Persists changes to the repository.
        /// </summary>
        /// <param name="user">User that caused the change.</param>
        public virtual void Commit(IUserDirectoryUser? user) { }
        /// <summary>
        /// The default runs the synchronous Commit and returns a completed task, so the token is
        /// ignored. Override this when the store has real asynchronous I/O.
        /// </summary>
        public virtual Task CommitAsync(IUserDirectoryUser? user, CancellationToken cancellationToken = default)
        {
            this.Commit(user);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns a description of this raft repository, used by the administration UI.
        /// </summary>
        /// <returns>A <see cref="RichDescription"/>.</returns>
        public virtual RichDescription GetDescription()
        {
            // Falls back to a null description when the concrete type has no DescriptionAttribute.
            // UnprocessedText is still built from that null.
            var description = this.GetType().GetCustomAttribute<DescriptionAttribute>()?.Description;
            return new RichDescription(new UnprocessedText(description));
        }
        /// <summary>
        /// Writes the root variables, root items and then every project scope recursively into one
        /// new archive.
        /// </summary>
        public async Task SaveToZipAsync(Stream stream, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(stream);

            // leaveOpen keeps the caller's stream usable after the archive is disposed. Disposing
            // the archive is what writes the central directory, so the zip is only complete once
            // this method returns.
            using var archive = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true);
            await SaveToZipInternalAsync(archive, cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The async members below default to wrapping the synchronous abstract members and
        /// complete synchronously. Cancellation is not observed unless a derived class overrides
        /// them.
        /// </summary>
        public virtual Task<IReadOnlyDictionary<RuntimeVariableName, string?>> GetVariablesAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(GetVariables());
        }
        public virtual Task SetVariableAsync(RuntimeVariableName name, string? value, CancellationToken cancellationToken = default)
        {
            SetVariable(name, value);
            return Task.CompletedTask;
        }
        public virtual ValueTask<bool> DeleteVariableAsync(RuntimeVariableName name, CancellationToken cancellationToken = default)
        {
            return ValueTask.FromResult(DeleteVariable(name));
        }
        public virtual IAsyncEnumerable<RaftItem2> GetRaftItemsAsync(CancellationToken cancellationToken = default)
        {
            // Wraps the synchronous sequence lazily, so enumeration still blocks on GetRaftItems.
            return this.GetRaftItems().ToAsyncEnumerable();
        }
        /// <summary>
        /// Gets all raft items of the specified type at the root of the repository.
        /// </summary>
        /// <param name="type">Raft item type.</param>
        /// <returns>Items in the repository.</returns>
        public virtual IEnumerable<RaftItem2> GetRaftItems(RaftItemType type) => this.GetRaftItems().Where(i => i.ItemType == type);
        /// <summary>
        /// Gets all raft items of the specified type at the root of the repository.
        /// </summary>
        /// <param name="type">Raft item type.</param>
        /// <returns>Items in the repository.</returns>
        public virtual IAsyncEnumerable<RaftItem2> GetRaftItemsAsync(RaftItemType type, CancellationToken cancellationToken = default)
        {
            // Goes through the synchronous typed overload, so an override of GetRaftItems(type) is
            // honoured here as well.
            return this.GetRaftItems(type).ToAsyncEnumerable();
        }
        /// <summary>
        /// Gets the raft item with the specified name.
        /// </summary>
        /// <param name="type">Raft item type.</param>
        /// <param name="name">Item name (case-insensitive).</param>
        /// <returns>Item with the specified name or null if it does not exist.</returns>
        public RaftItem2? GetRaftItem(RaftItemType type, string name) => this.GetRaftItem(type, name, (string?)null);
        /// <summary>
        /// Gets the raft item with the specified name.
        /// </summary>
        /// <param name="type">Raft item type.</param>
        /// <param name="name">Item name.</param>
        /// <returns>Task.</returns>
        public Task<RaftItem2?> GetRaftItemAsync(RaftItemType type, string name, CancellationToken cancellationToken = default) => this.GetRaftItemAsync(type, name, (string?)null, cancellationToken);
        /// <summary>
        /// Gets the raft item with the specified name and version.
        /// </summary>
        /// <param name="type">Raft item type.</param>
        /// <param name="name">Item name (case-insensitive).</param>
        /// <param name="version">The item version to retrieve; or null to retrieve the default version.</param>
        /// <returns>Item with the specified name or null if it does not exist.</returns>
        public virtual RaftItem2? GetRaftItem(RaftItemType type, string name, string? version) => this.GetRaftItems(type).FirstOrDefault(i => i.ItemName.Equals(name, StringComparison.OrdinalIgnoreCase));
        /// <summary>
        /// Gets the raft item with the specified name and version.
        /// </summary>
        /// <param name="type">Raft item type.</param>
        /// <param name="name">Item name.</param>
        /// <param name="version">The item version to retrieve; or null to retrieve the default version.</param>
        /// <returns>Task.</returns>
        public virtual Task<RaftItem2?> GetRaftItemAsync(RaftItemType type, string name, string? version, CancellationToken cancellationToken = default)
        {
            // The default lookup ignores version and matches the first item by name
            // case-insensitively. Versioned repositories must override the synchronous overload
            // for version to have any effect.
            return Task.FromResult(this.GetRaftItem(type, name, version));
        }
        /// <summary>
        /// Gets all versions of the specified raft item, if versioning is supported.
        /// </summary>
        /// <param name="type">Raft item type.</param>
        /// <param name="name">Item name.</param>
        /// <returns>Item versions.</returns>
        public virtual IEnumerable<RaftItem2> GetRaftItemVersions(RaftItemType type, string name)
        {
            // Repositories that report SupportsVersioning are expected to override this. Otherwise
            // enumerating versions throws.
            throw new NotSupportedException();
        }
        /// <summary>
        /// Gets all versions of the specified raft item, if versioning is supported.
        /// </summary>
        /// <param name="type">Raft item type.</param>
        /// <param name="name">Item name.</param>
        /// <returns>Item versions.</returns>
        public virtual IAsyncEnumerable<RaftItem2> GetRaftItemVersionsAsync(RaftItemType type, string name, CancellationToken cancellationToken = default)
        {
            // A repository without versioning throws here at the call, before any enumeration,
            // because GetRaftItemVersions is invoked eagerly.
            return this.GetRaftItemVersions(type, name).ToAsyncEnumerable();
        }
        /// <summary>
        /// Gets the project-scoped raft repository for the specified project.
        /// </summary>
        /// <param name="project">Project name.</param>
        /// <returns>Task.</returns>
        public virtual Task<RaftRepository2> GetProjectScopedRaftRepositoryAsync(string project, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(this.GetProjectScopedRaftRepository(project));
        }
        /// <summary>
        /// Gets all projects that that have project-scoped raft items.
        /// </summary>
        /// <remarks>
        /// If repository A has projects X and Y, and project X has child project Z, then
        /// if <paramref name="recursive"/> is <see langword="false"/> then the result will
        /// be X and Y, whereas if <paramref name="recursive"/> is <see langword="true"/> then the
        /// result will be X, Y and X/Z.
        /// </remarks>
        /// <param name="recursive">
        /// True to also include all child projects of each child project; otherwise false.
        /// </param>
        /// <returns>Project names.</returns>
        public virtual IAsyncEnumerable<string> GetProjectsAsync(bool recursive, CancellationToken cancellationToken = default)
        {
            return this.GetProjects(recursive).ToAsyncEnumerable();
        }
        /// <summary>
        /// Deletes a raft item from the repository.
        /// </summary>
        /// <param name="type">Item type.</param>
        /// <param name="name">Item name.</param>
        /// <returns>Task.</returns>
        public virtual Task DeleteRaftItemAsync(RaftItemType type, string name, CancellationToken cancellationToken = default)
        {
            this.DeleteRaftItem(type, name);
            return Task.CompletedTask;
        }
        /// <summary>
        /// Writes a raft item to the repository.
        /// </summary>
        /// <param name="type">Item type.</param>
        /// <param name="name">Item name.</param>
        /// <param name="content">Item content.</param>
        /// <param name="timestamp">Item timestamp.</param>
        /// <param name="userName">Item user name; null to default to current UI/service user.</param>
        /// <returns>Task.</returns>
        public virtual Task WriteRaftItemAsync(
            RaftItemType type,
            string name,
            byte[]? content,
            DateTimeOffset? timestamp = null,
            string? userName = null,
            CancellationToken cancellationToken = default
        )
        {
            this.WriteRaftItem(type, name, content, timestamp, userName);
            return Task.CompletedTask;
        }
        public virtual void WriteRaftItem(
            RaftItemType type,
            string name,
            Stream content,
            DateTimeOffset? timestamp = null,
            string? userName = null
        )
        {
            // An empty name is rejected with ArgumentNullException, not ArgumentException, to
            // match the null case.
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            ArgumentNullException.ThrowIfNull(content);

            using MemoryStream bufferStream = new();
            // Buffers the whole stream in memory from its current position, because the byte[]
            // overload needs the full content. Memory use grows with the stream's length.
            content.CopyTo(bufferStream);
            this.WriteRaftItem(type, name, bufferStream.ToArray(), timestamp, userName);
        }
        public virtual Task WriteRaftItemAsync(
            RaftItemType type,
            string name,
            Stream content,
            DateTimeOffset? timestamp = null,
            string? userName = null,
            CancellationToken cancellationToken = default
        )
        {
            // Calls the synchronous stream overload, so the copy blocks and the token is not
            // passed on.
            this.WriteRaftItem(type, name, content, timestamp, userName);
            return Task.CompletedTask;
        }
        public virtual void WriteRaftItem(
            RaftItemType type,
            string name,
            string? content,
            DateTimeOffset? timestamp = null,
            string? userName = null
        )
        {
            // A null string stays null, not an empty array, so the byte[] overload still sees "no
            // content". Text is stored as UTF-8 bytes.
            this.WriteRaftItem(type, name, content != null ? UTF8Encoding.GetBytes(content) : null, timestamp, userName);
        }
        public virtual Task WriteRaftItemAsync(
            RaftItemType type,
            string name,
            string? content,
            DateTimeOffset? timestamp = null,
            string? userName = null,
            CancellationToken cancellationToken = default
        )
        {
            this.WriteRaftItem(type, name, content, timestamp, userName);
            return Task.CompletedTask;
        }

        /// <summary>
        /// If supported, tests the configuration of the raft repository and produces an error message if configuration is incorrect; null otherwise.
        /// </summary>
        public virtual ConfigurationTestResult TestConfiguration() => Extensibility.ConfigurationTestResult.Success;
        /// <summary>
        /// The default reports the synchronous result. Non-trivial checks should override this.
        /// </summary>
        public virtual Task<ConfigurationTestResult> TestConfigurationAsync(CancellationToken cancellationToken = default) => Task.FromResult(this.TestConfiguration());

        /// <summary>Disposes this object.</summary>
        public void Dispose()
        {
            // Calling Dispose(true) and then suppressing finalization is the standard dispose
            // pattern. There is no finalizer here, but a derived class could add one.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        public virtual ValueTask DisposeAsync()
        {
            // The async path shares the synchronous cleanup. Override it when disposal needs
            // asynchronous I/O.
            this.Dispose(true);
            GC.SuppressFinalize(this);
            return ValueTask.CompletedTask;
        }
        /// <summary>
        /// Derived types release their resources here. The base class owns nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }

        // These are the standard "raft directory" names
        private static readonly FrozenDictionary<RaftItemType, string> itemNameMap = new Dictionary<RaftItemType, string>
        {
            [RaftItemType.Server] = "servers",
            [RaftItemType.RoleConfigurationScript] = "roles",
            [RaftItemType.Script] = "scripts",
            [RaftItemType.BinaryFile] = "files",
            [RaftItemType.DeploymentScript] = "plans",
            [RaftItemType.TextFile] = "templates",
            [RaftItemType.Pipeline] = "pipelines",
            [RaftItemType.JobTemplate] = "jobtemplates",
            [RaftItemType.BuildFile] = "buildfiles",
            [RaftItemType.OrchestrationPlan] = "orchestrations",
            [RaftItemType.Module] = "modules",
            [RaftItemType.ReleaseTemplate] = "releasetemplates"
        }.ToFrozenDictionary();

        /// <summary>
        /// Maps an item type to its directory name. Example: Script gives "scripts". Any type not
        /// in the map throws, which also aborts a zip export on the first such item.
        /// </summary>
        protected internal static string GetStandardTypeName(RaftItemType type)
        {
            if (itemNameMap.TryGetValue(type, out var name))
                return name;

            throw new ArgumentOutOfRangeException(
                nameof(type),
                $"Unknown {nameof(RaftItemType)} {type}"
            );
        }

        /// <summary>
        /// Reverse of GetStandardTypeName, case-insensitive: "Scripts" gives Script. Null or an
        /// unknown name gives null rather than throwing.
        /// </summary>
        protected internal static RaftItemType? TryParseStandardTypeName(string? name)
        {
            if (name == null) return null;

            // A linear scan is enough because the map holds only twelve entries, and a
            // case-insensitive match cannot use the map's key lookup.
            foreach (var kvp in itemNameMap)
            {
                if (kvp.Value.Equals(name, StringComparison.OrdinalIgnoreCase))
                    return kvp.Key;
            }

            return null;
        }


        /// <summary>
        /// Parses the variables file as a script and keeps only top-level variable assignments.
        /// Other statements are dropped, and if the same name is assigned twice the last value
        /// wins.
        /// </summary>
        protected internal static IReadOnlyDictionary<RuntimeVariableName, string?> ReadStandardVariableData(TextReader textReader)
        {
            ArgumentNullException.ThrowIfNull(textReader);

            var vars = new Dictionary<RuntimeVariableName, string?>();
            var processorOutput = Compiler.Compile(textReader);
            // When compilation gives no script, the result is an empty dictionary rather than an
            // error.
            if (processorOutput.Script != null)
            {
                foreach (var stmt in processorOutput.Script.Statements.OfType<Privobex.ExecutionEngine.AssignVariableStatement>())
                {
                    if (stmt.VariableName != null)
                        vars[stmt.VariableName] = stmt.VariableValue;
                }
            }

            return vars;
        }
        /// <summary>
        /// A null dictionary writes nothing at all, so the output stays empty rather than holding
        /// an empty block.
        /// </summary>
        protected static void WriteStandardVariableData(IReadOnlyDictionary<RuntimeVariableName, string?>? variables, TextWriter textWriter)
        {
            ArgumentNullException.ThrowIfNull(textWriter);

            if (variables == null)
                return;

            // Entries are sorted by name, so the same variables always produce the same text
            // regardless of dictionary order.
            var scriptBlock = new Privobex.ExecutionEngine.ScopedStatementBlock(
                variables.OrderBy(v => v.Key)
                .Select(v => new Privobex.ExecutionEngine.AssignVariableStatement(v.Key, v.Value))
            );
            var writer = new Privobex.ExecutionEngine.ScriptWriter(textWriter);
            scriptBlock.Write(writer);
        }
        /// <summary>
        /// Rejects null, empty and rooted paths, so the path stays relative to the repository root.
        /// </summary>
        protected static void EnsureRelativePath(string path)
        {
            ArgumentException.ThrowIfNullOrEmpty(path);

            if (Path.IsPathRooted(path))
                throw new ArgumentException("Invalid path specification: " + path);

            FileSystem.EnsurePathIsProperlyRooted(path);
        }

        /// <summary>
        /// Recursive worker. Prefix is null at the root and holds the project path, such as
        /// "projects/X", for project scopes.
        /// </summary>
        private async Task SaveToZipInternalAsync(ZipArchive archive, string? prefix = null, CancellationToken cancellationToken = default)
        {
            string ApplyPrefix(string relativePath)
            {
                // With prefix "projects/X", the entry "scripts/a" becomes "projects/X/scripts/a".
                if (!string.IsNullOrEmpty(prefix))
                    return prefix + "/" + relativePath;
                
                return relativePath;
            }

            var variables = await this.GetVariablesAsync(cancellationToken).ConfigureAwait(false);

            // Built from the platform's invalid file-name characters minus both slashes, so a '/'
            // or '\' in an item name is kept in the entry name.
            var illegalCharactersRegex = new Regex("[" + Regex.Escape(new string(Path.GetInvalidFileNameChars().Where(c => c != '\\' && c != '/').ToArray())) + "]");
            // Static local, so it uses the prefix passed in rather than capturing the outer one.
            // Project names go into entry paths without sanitizing.
            static string GetScopedProjectPath(string project, string? prefix)
            {
                if (string.IsNullOrEmpty(prefix))
                    return "projects/" + project; // preserve original names, don't sanitize

                return prefix + "/projects/" + project;
            }
            string GetSafeRaftName(string raftName)
            {
                // Replaces every illegal character with '-'. Two names that differ only in illegal
                // characters produce the same entry name, and the archive will then hold both
                // entries.
                if (illegalCharactersRegex.Match(raftName).Success)
                    return illegalCharactersRegex.Replace(raftName, "-");
                else
                    return raftName;
            }

            // A scope with no variables gets no "variables" entry at all.
            if (variables.Count > 0)
            {
                // The stream and writer are disposed here, before the next entry is created. In
                // Create mode only one entry can be open at a time.
                using (var stream = archive.CreateEntry(ApplyPrefix("variables")).Open())
                using (var writer = new StreamWriter(stream, UTF8Encoding))
                    WriteStandardVariableData(variables, writer);
            }

            await foreach (var item in this.GetRaftItemsAsync(cancellationToken).ConfigureAwait(false))
            {
                var itemEntryName = ApplyPrefix(GetStandardTypeName(item.ItemType) + "/" + GetSafeRaftName(item.ItemName));
                var itemEntry = archive.CreateEntry(itemEntryName);
                using (var itemEntryStream = itemEntry.Open())
                using (var sourceStream = item.OpenRead())
                {
                    // The item's content streams straight into the entry, so it is never buffered
                    // whole in memory here.
                    await sourceStream.CopyToAsync(itemEntryStream, cancellationToken).ConfigureAwait(false);
                }
            }

            // Only direct children are listed here. Deeper projects are reached when each child
            // scope recurses with its own prefix.
            await foreach (var proj in this.GetProjectsAsync(recursive: false, cancellationToken).ConfigureAwait(false))
            {
                // Each child scope is disposed once it has been written.
                using var projectRaft = await this.GetProjectScopedRaftRepositoryAsync(proj, cancellationToken).ConfigureAwait(false);
                await projectRaft.SaveToZipInternalAsync(
                    archive,
                    prefix: GetScopedProjectPath(proj, prefix),
                    cancellationToken
                ).ConfigureAwait(false);
            }
        }

    }
}
