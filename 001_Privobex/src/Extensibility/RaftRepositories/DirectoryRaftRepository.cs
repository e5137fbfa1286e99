using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.IO;
using Privobex.Serialization;

namespace Privobex.Extensibility.RaftRepositories
{
    /// <summary>
    /// Rafts stored as a file system.
    /// </summary>
    [DisplayName("File system")]
    [Description("The raft is persisted as a simple file structure on disk; this may be appropriate for using shared rafts or for quick testing purposes.")]
    [PersistFrom("Privobex.Otter.Extensions.RaftRepositories.DirectoryRaftRepository,OtterCore")]
    [Obsolete("This class has been deprecated in favor of DirectoryRaftRespository2.", true)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class DirectoryRaftRepository : RaftRepository
    {
        /// <summary>
        /// Gets the root path containing the raft files.
        /// This always will refer to the local server.
        /// </summary>
        [Required]
        [Persistent]
        [DisplayName("Path on disk")]
        [Description("This always will refer to the local server.")]
        public string RepositoryPath { get; set; }

        /// <summary>
        /// When set, the contents of the raft will not be editable from the UI.
        /// </summary>
        [Persistent]
        [DisplayName("Read only")]
        [Description("When set, the contents of the raft will not be editable from the UI.")]
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Returns true if the raft is marked as read-only.
        /// </summary>
        public override bool IsReadOnly => this.ReadOnly;

        /// <summary>
        /// Returns a rich description of the raft configuration.
        /// </summary>
        public override RichDescription GetDescription()
        {
            return new RichDescription(
                "A ", this.IsReadOnly ? new Hilite("read-only") : new Hilite(""), "disk-based raft stored at ", new DirectoryHilite(this.RepositoryPath)
            );
        }

        /// <summary>
        /// Gets a dictionary of all variables, where the key is the variable name.
        /// </summary>
        /// <returns>Dictionary containing variables.</returns>
        public override Task<IReadOnlyDictionary<RuntimeVariableName, string>> GetVariablesAsync()
        {
            var filePath = PathEx.Combine(this.RepositoryPath, "variables");
            if (FileEx.Exists(filePath))
            {
                try
                {
                    using (var stream = FileEx.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding))
                        return Task.FromResult(ReadStandardVariableData(reader));
                }
                catch (FileNotFoundException)
                {
                }
                catch (DirectoryNotFoundException)
                {
                }
            }

            // With no variables file, an empty dictionary is returned instead of null, so callers
            // can always look names up.
            return Task.FromResult<IReadOnlyDictionary<RuntimeVariableName, string>>(new Dictionary<RuntimeVariableName, string>());
        }

        /// <summary>
        /// Sets a value for the specified variable. When supported, this change will be persisted to the underlying raft storage.
        /// </summary>
        /// <param name="name">Variable name.</param>
        /// <param name="value">New value.</param>
        public override async Task SetVariableAsync(RuntimeVariableName name, string value)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            if (this.IsReadOnly)
                throw new NotSupportedException();

            // Null values are stored as empty strings, so reading back a variable set to null
            // yields "" rather than a missing entry.
            value = value ?? string.Empty;

            var vars = await this.GetVariablesAsync().ConfigureAwait(false);
            // The file is rewritten only when the name is new or its value differs, so setting a
            // variable to its current value leaves the file untouched.
            if (!vars.TryGetValue(name, out var currentValue) || currentValue != value)
            {
                // The cast requires the dictionary from GetVariablesAsync to be a mutable
                // Dictionary; it is changed in place and then written back whole.
                var newVars = (Dictionary<RuntimeVariableName, string>)vars;
                newVars[name] = value;
                this.SaveVariables(newVars);
            }
        }

        /// <summary>
        /// Deletes a variable. When supported, this change will be persisted to the underlying raft storage.
        /// </summary>
        /// <param name="name">Variable name.</param>
        public override async Task<bool> DeleteVariableAsync(RuntimeVariableName name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            if (this.IsReadOnly)
                throw new NotSupportedException();

            var vars = await this.GetVariablesAsync().ConfigureAwait(false);

            // Remove returns false when the name is absent, so the file is rewritten only when a
            // variable was actually removed, and the method then reports false.
            if (((Dictionary<RuntimeVariableName, string>)vars).Remove(name))
            {
                this.SaveVariables((Dictionary<RuntimeVariableName, string>)vars);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets enumerable collection of <see cref="RaftItem"/> objects stored in this repository.
        /// </summary>
        public override Task<IEnumerable<RaftItem>> GetRaftItemsAsync()
        {
            return Task.FromResult(getItems(this.RepositoryPath));
        }

        /// <summary>
        /// Opens a <see cref="Stream"/> containing the contents of the specified <see cref="RaftItem"/>.
        /// </summary>
        /// <param name="type">Type of item to open.</param>
        /// <param name="name">Name of item to open.</param>
        /// <param name="fileMode">The file mode.</param>
        /// <param name="fileAccess">The file access.</param>
        /// <param name="version">Raft version to open. If omitted, the latest version is used.</param>
        /// <returns>Raft item opened as a stream, or a null reference if it could not be opened.</returns>
        public override Task<Stream> OpenRaftItemAsync(RaftItemType type, string name, FileMode fileMode, FileAccess fileAccess, string version)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            // Read-only mode still allows opening for reading; any write access is refused.
            if (this.IsReadOnly && fileAccess != FileAccess.Read)
                throw new NotSupportedException();


            // Checked before the name is combined with the root, so the path built from it stays
            // under the repository folder.
            EnsureRelativePath(name);

            var path = PathEx.Combine(this.RepositoryPath, GetStandardTypeName(type), name);

            // Writing creates the type folder on demand, so the first item of a type needs no
            // setup. Reads never create folders.
            if (fileAccess != FileAccess.Read)
                DirectoryEx.Create(PathEx.GetDirectoryName(path));

            try
            {
                return Task.FromResult<Stream>(
                    FileEx.Open(
                        path,
                        fileMode,
                        fileAccess,
                        fileAccess == FileAccess.Read ? FileShare.Read : FileShare.None
                    )
                );
            }
            catch (FileNotFoundException)
            {
                return Task.FromResult<Stream>(null);
            }
            catch (DirectoryNotFoundException)
            {
                return Task.FromResult<Stream>(null);
            }
        }

        /// <summary>
        /// Deletes the item from the repository.
        /// </summary>
        /// <param name="type">The type of item to delete.</param>
        /// <param name="name">The name of the item to delete.</param>
        public override Task DeleteRaftItemAsync(RaftItemType type, string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            if (this.IsReadOnly)
                throw new NotSupportedException();


            EnsureRelativePath(name);

            // The item path is built the same way as in OpenRaftItemAsync, so the same type and
            // name address the same file.
            FileEx.Delete(PathEx.Combine(this.RepositoryPath, GetStandardTypeName(type), name));
            return PrivobexLib.NullTask;
        }

        /// <summary>
        /// Returns a list of project names underneath this scope.
        /// </summary>
        public override Task<IEnumerable<string>> GetProjectsAsync(bool recursive)
        {
            return Task.FromResult(getProjectNames(this.RepositoryPath, recursive));
        }

        /// <summary>
        /// Gets a <see cref="RaftRepository"/> instance scoped to the specified project.
        /// </summary>
        public override Task<RaftRepository> GetProjectScopedRaftRepositoryAsync(string project)
        {
            RaftRepository repo;

            // An empty project yields a new repository for the same root rather than this
            // instance.
            if (string.IsNullOrEmpty(project))
            {
                repo = new DirectoryRaftRepository
                {
                    RepositoryPath = this.RepositoryPath,
                    ReadOnly = this.ReadOnly
                };
            }
            else
            {
                repo = new DirectoryRaftRepository
                {
                    // A project lives under the projects folder, and a nested one under its
                    // parent's projects folder: "a/b" is at projects/a/projects/b.
                    RepositoryPath = PathEx.Combine(this.RepositoryPath, "projects", project.Replace("/", "/projects/")).Replace('\\', '/'),
                    ReadOnly = this.ReadOnly
                };
            }

            return Task.FromResult(repo);
        }

        private void SaveVariables(Dictionary<RuntimeVariableName, string> vars)
        {
            var filePath = PathEx.Combine(this.RepositoryPath, "variables");

            // The root folder may not exist yet when the first variable is saved.
            DirectoryEx.Create(this.RepositoryPath);

            // FileMode.Create truncates the file, so the whole set of variables is rewritten on
            // every save.
            using (var stream = FileEx.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                WriteStandardVariableData(vars, writer);
        }

        internal static IEnumerable<RaftItem> getItems(string rootPath, string project = null)
        {
            // A missing root folder yields an empty list rather than an error.
            if (!DirectoryEx.Exists(rootPath))
                yield break;

            foreach (var rootItem in DirectoryEx.EnumerateDirectories(rootPath))
            {
                // Folders whose names are not a recognized item type are skipped, so unrelated
                // folders under the root never show up as items.
                var itemType = TryParseStandardTypeName(rootItem.Name);
                if (itemType == null)
                    continue;

                // Every file under the type folder is included, however deep, and folders
                // themselves are skipped.
                foreach (var fsInfo in DirectoryEx.GetFileSystemInfos(rootItem.FullName, MaskingContext.IncludeAll))
                {
                    if (fsInfo is SlimFileInfo file)
                    {
                        // Item names are paths relative to the type folder, with forward slashes.
                        // For example, a file at root/scripts/a/b.otter is listed as "a/b.otter".
                        var name = file.FullName.Substring(rootItem.FullName.Length + 1).Replace('\\', '/');
                        yield return new RaftItem(itemType.Value, name, file.LastWriteTimeUtc, null, file.Size);
                    }
                }
            }
        }
        internal static IEnumerable<string> getProjectNames(string rootPath, bool recursive, string project = null)
        {
            // Projects live as folders under a "projects" folder; with none present, the list is
            // empty.
            var projectRoot = PathEx.Combine(rootPath, "projects");
            if (!DirectoryEx.Exists(projectRoot))
                yield break;

            foreach (var dir in DirectoryEx.EnumerateDirectories(projectRoot))
            {
                // Nested names are joined with "/". For example, child "b" under project "a" is
                // listed as "a/b".
                string myProjectName = string.IsNullOrEmpty(project) ? dir.Name : project + "/" + dir.Name;
                // Each project is yielded before its children, so a parent always comes ahead of
                // its nested projects.
                yield return myProjectName;

                if (recursive)
                {
                    foreach (var child in getProjectNames(dir.FullName, recursive, myProjectName))
                        yield return child;
                }
            }
        }
    }
}
