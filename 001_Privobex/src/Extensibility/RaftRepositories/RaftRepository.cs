/*
 * Defines an abstract store of named items grouped by type, plus a set of string variables, which
 * can export its whole contents into a zip archive. Subclasses supply listing, opening, deleting
 * and project scoping, and the base class builds type filtering and name lookup on top of the full
 * item list. SaveToZipAsync wraps the caller's stream in a create-mode archive, and a private
 * recursive routine writes a variables entry, one entry per item under a folder named for its
 * type, then repeats for each direct project under a projects/ prefix. Static helpers map item
 * types to folder names and extensions and read or write variables as a script of assignment
 * statements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Parser;
using Privobex.ExecutionEngine.Parser.Processor;
using Privobex.Extensibility.FileSystems;
using Privobex.Extensibility.UserDirectories;

namespace Privobex.Extensibility.RaftRepositories
{
    [Obsolete("This class has been deprecated in favor of RaftRespository2.", true)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class RaftRepository : IDisposable
    {
        public virtual bool IsReadOnly => false;
        public virtual bool SupportsVersioning => false;

        public int RaftId { get; set; }
        public string RaftName { get; set; }
        public OpenRaftOptions OpenOptions { get; set; }

        /// <summary>
        /// Read from SDK.Current on every access, so it follows whatever SDK instance is current at
        /// the time.
        /// </summary>
        public static string DefaultName => SDK.Current.DefaultRaftName;

        public virtual Task CommitAsync(IUserDirectoryUser user) => PrivobexLib.NullTask;
        public abstract Task<IReadOnlyDictionary<RuntimeVariableName, string>> GetVariablesAsync();
        public abstract Task SetVariableAsync(RuntimeVariableName name, string value);
        public abstract Task<bool> DeleteVariableAsync(RuntimeVariableName name);
        /// <summary>
        /// Uses the DescriptionAttribute of the runtime subclass type; with no attribute the text
        /// passed in is null.
        /// </summary>
        public virtual RichDescription GetDescription() => new RichDescription(new UnprocessedText(this.GetType().GetCustomAttribute<DescriptionAttribute>()?.Description));

        public async Task SaveToZipAsync(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            // leaveOpen is true, so the caller's stream survives disposal of the archive; the
            // archive's directory is written on disposal, so the stream holds a complete zip only
            // after this block ends.
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                await this.SaveToZipInternalAsync(archive).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Fetches the full item list on each call and filters it in memory; subclasses can
        /// override with a cheaper query.
        /// </summary>
        public virtual async Task<IEnumerable<RaftItem>> GetRaftItemsAsync(RaftItemType type) => (await this.GetRaftItemsAsync().ConfigureAwait(false)).Where(i => i.ItemType == type);
        public abstract Task<IEnumerable<RaftItem>> GetRaftItemsAsync();
        public Task<RaftItem> GetRaftItemAsync(RaftItemType type, string name) => this.GetRaftItemAsync(type, name, null);
        /// <summary>
        /// The base ignores version and matches the name with an ordinal, case-sensitive
        /// comparison; returns null when nothing matches.
        /// </summary>
        public virtual async Task<RaftItem> GetRaftItemAsync(RaftItemType type, string name, string version) => (await this.GetRaftItemsAsync(type).ConfigureAwait(false)).FirstOrDefault(i => i.ItemName.Equals(name, StringComparison.Ordinal));
        public Task<Stream> OpenRaftItemAsync(RaftItemType type, string name, FileMode fileMode, FileAccess fileAccess) => this.OpenRaftItemAsync(type, name, fileMode, fileAccess, null);
        /// <summary>
        /// The base has no versions; only a subclass that overrides this can report them.
        /// </summary>
        public virtual Task<IEnumerable<RaftItemVersion>> GetRaftItemVersionsAsync(RaftItemType type, string name) => throw new NotSupportedException();
        public abstract Task<Stream> OpenRaftItemAsync(RaftItemType type, string name, FileMode fileMode, FileAccess fileAccess, string version);
        public abstract Task<RaftRepository> GetProjectScopedRaftRepositoryAsync(string project);
        public virtual Task<ConfigurationTestResult> TestConfigurationAsync() => Task.FromResult(ConfigurationTestResult.Success);
        public abstract Task<IEnumerable<string>> GetProjectsAsync(bool recursive);
        public abstract Task DeleteRaftItemAsync(RaftItemType type, string name);

        /// <summary>
        /// Standard dispose pattern; the base holds no resources, so Dispose(bool) is empty for
        /// subclasses to extend.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Maps a type to its folder name in the archive; any type not listed throws, so
        /// SaveToZipAsync fails on such an item.
        /// </summary>
        protected static internal string GetStandardTypeName(RaftItemType type)
        {
            switch (type)
            {
                case RaftItemType.ServerConfigurationPlan: return "servers";
                case RaftItemType.RoleConfigurationPlan: return "roles";
                case RaftItemType.OrchestrationPlan: return "orchestrations";
                case RaftItemType.Module: return "modules";
                case RaftItemType.Script: return "scripts";
                case RaftItemType.File: return "files";
                case RaftItemType.DeploymentPlan: return "plans";
                case RaftItemType.TextTemplate: return "texttemplate";
                case RaftItemType.Pipeline: return "pipelines";
                default: throw new ArgumentException();
            }
        }
        /// <summary>
        /// Case-insensitive inverse of GetStandardTypeName; a null name throws
        /// NullReferenceException from ToLowerInvariant. "templates" also maps to Module, but
        /// Module maps back only to "modules".
        /// </summary>
        protected static internal RaftItemType? TryParseStandardTypeName(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "servers": return RaftItemType.ServerConfigurationPlan;
                case "roles": return RaftItemType.RoleConfigurationPlan;
                case "orchestrations": return RaftItemType.OrchestrationPlan;
                case "plans": return RaftItemType.DeploymentPlan;
                case "modules":
                case "templates": return RaftItemType.Module;
                case "scripts": return RaftItemType.Script;
                case "files": return RaftItemType.File;
                case "texttemplate": return RaftItemType.TextTemplate;
                case "pipelines": return RaftItemType.Pipeline;
                default: return null;
            }
        }

        /// <summary>
        /// Plan types and modules get ".otter"; Script, File, TextTemplate and Pipeline items keep
        /// their bare name.
        /// </summary>
        internal static string GetStandardExtension(RaftItemType itemType)
        {
            switch (itemType)
            {
                case RaftItemType.ServerConfigurationPlan:
                case RaftItemType.RoleConfigurationPlan:
                case RaftItemType.OrchestrationPlan:
                case RaftItemType.Module:
                case RaftItemType.DeploymentPlan:
                    return ".otter";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only top-level assignment statements are collected; a later assignment to the same name
        /// overwrites an earlier one, and if compilation yields no script the result is empty.
        /// </summary>
        protected static internal IReadOnlyDictionary<RuntimeVariableName, string> ReadStandardVariableData(TextReader textReader)
        {
            if (textReader == null)
                throw new ArgumentNullException(nameof(textReader));

            var variableValues = new Dictionary<RuntimeVariableName, string>();

            var compilationResult = Compiler.Compile(textReader);
            if (compilationResult.Script != null)
            {
                foreach (var variable in compilationResult.Script.Statements.OfType<AssignVariableStatement>())
                {
                    variableValues[variable.VariableName] = variable.VariableValue;
                }
            }

            return variableValues;
        }
        /// <summary>
        /// Entries are sorted by key so the output is stable; a null dictionary writes nothing.
        /// </summary>
        protected static void WriteStandardVariableData(IReadOnlyDictionary<RuntimeVariableName, string> variables, TextWriter textWriter)
        {
            if (textWriter == null)
                throw new ArgumentNullException(nameof(textWriter));

            if (variables != null)
            {
                var script = new ScopedStatementBlock(
                    variables.OrderBy(v => v.Key).Select(v => new AssignVariableStatement(v.Key, v.Value))
                );

                var writer = new ScriptWriter(textWriter);
                script.Write(writer);
            }
        }

        /// <summary>
        /// Rejects null, empty and rooted paths here, then leaves any further rooting checks to
        /// FileSystem.
        /// </summary>
        protected static void EnsureRelativePath(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));
            if (Path.IsPathRooted(path))
                throw new ArgumentException("Invalid path specification: " + path);

            FileSystem.EnsurePathIsProperlyRooted(path);
        }

        [Obsolete("If possible, use IOperationExecutionContext.OpenRaftAsync instead.")]
        public static RaftRepository OpenRaft(string raftName) => OpenRaft(raftName, OpenRaftOptions.None);
        [Obsolete("If possible, use IOperationExecutionContext.OpenRaftAsync instead.")]
        public static RaftRepository OpenRaft(string raftName, OpenRaftOptions options) => SDK.Current.CreateRaftRepository(raftName, options);

        /// <summary>
        /// prefix is null at the top level and grows by one projects/ segment per nesting level.
        /// </summary>
        private async Task SaveToZipInternalAsync(ZipArchive archive, string prefix = null)
        {
            // With prefix "projects/a", a child project "b" gets prefix "projects/a/projects/b".
            Func<string, string> getEntryName = s =>
            {
                if (!string.IsNullOrEmpty(prefix))
                    return prefix + "/" + s;
                else
                    return s;
            };
            Func<string, string> sanitizeProject = p => getEntryName("projects/" + p);

            var variables = await this.GetVariablesAsync().ConfigureAwait(false);
            // Builds a character class of invalid file-name characters but keeps both slashes, so
            // slashes in an item name still produce nested folders in the archive.
            var illegalCharactersRegex = new Regex(
                "[" + Regex.Escape(new string(Path.GetInvalidFileNameChars().Where(c => c != '\\' && c != '/').ToArray())) + "]"
            );
            // Each invalid character becomes "-"; names with none come back unchanged.
            Func<string, string> sanitizeRaftName = n => illegalCharactersRegex.Match(n).Success ? illegalCharactersRegex.Replace(n, "-") : n;
            // The variables entry is created only when there is at least one variable, so no empty
            // file is written.
            if (variables.Count > 0)
            {
                using (var variableStream = archive.CreateEntry(getEntryName("variables")).Open())
                using (var textWriter = new StreamWriter(variableStream, PrivobexLib.UTF8Encoding))
                {
                    WriteStandardVariableData(variables, textWriter);
                }
            }

            var raftItems = await this.GetRaftItemsAsync().ConfigureAwait(false);
            foreach (var item in raftItems)
            {
                // For example, Script "deploy" at the root becomes "scripts/deploy", and Module
                // "build" in project "web" becomes "projects/web/modules/build.otter".
                string entryName = getEntryName(GetStandardTypeName(item.ItemType) + "/" + sanitizeRaftName(item.ItemName) + GetStandardExtension(item.ItemType));

                var itemEntry = archive.CreateEntry(entryName);
                using (var itemEntryStream = itemEntry.Open())
                using (var sourceStream = await this.OpenRaftItemAsync(item.ItemType, item.ItemName, FileMode.Open, FileAccess.Read).ConfigureAwait(false))
                {
                    // Items are opened read-only with FileMode.Open and copied byte for byte into
                    // the entry.
                    await sourceStream.CopyToAsync(itemEntryStream).ConfigureAwait(false);
                }
            }

            // Only direct projects are listed here; deeper levels come from each scoped repository
            // listing its own projects in the recursive call. Project names only get a prefix and
            // are not stripped of invalid characters.
            var projects = await this.GetProjectsAsync(false).ConfigureAwait(false);
            foreach (var project in projects)
            {
                // Each scoped repository is disposed as soon as its contents are written.
                using (var projectRaft = await this.GetProjectScopedRaftRepositoryAsync(project).ConfigureAwait(false))
                {
                    await projectRaft.SaveToZipInternalAsync(archive, sanitizeProject(project)).ConfigureAwait(false);
                }
            }
        }
    }
}
