/*
 * Copies every file under a source directory, resolved against the application base directory,
 * into a target directory, and records each change so it can be undone. Each file is staged before
 * it is copied. An existing target is hidden and renamed to a random backup name. Otherwise, any
 * missing parent directories are created. Every staging record goes onto one stack. Rollback pops
 * the records newest first, deleting the copies and the created directories and moving backups
 * back. Commit pops them and deletes only the backups. Rollback and Commit both consume the stack
 * that Run fills, so Run has to come first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privobex.Installer.Subtasks;

namespace Privobex.Installer.Subtasks
{
    public sealed class CopyFilesSubtask : InstallationSubtask
    {
        /// <summary>
        /// Journal of staged changes in creation order. Popping reverses that order, so a file is
        /// handled before the directory created to hold it.
        /// </summary>
        private Stack<CopiedFileInfo> copiedFiles = new Stack<CopiedFileInfo>();

        public string SourceDirectory { get; set; }
        public string TargetDirectory { get; set; }
        /// <summary>
        /// When true, only files that already exist in the target are replaced, and new files are
        /// skipped.
        /// </summary>
        public bool UpgradeOnly { get; set; }

        protected override void Run()
        {
            this.LogInformation("Installing files to " + this.TargetDirectory + "...");

            // Example: base C:\App\ and SourceDirectory Web give C:\App\Web. A rooted
            // SourceDirectory replaces the base, as Path.Combine does.
            var basePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? string.Empty, this.SourceDirectory);
            this.LogDebug("Getting list of files to copy from " + basePath + "...");
            foreach (var sourceFile in Directory.EnumerateFiles(basePath, "*", SearchOption.AllDirectories))
            {
                // Strips the base path and any leading separator, so C:\App\Web\bin\a.dll becomes
                // bin\a.dll.
                var relativePath = sourceFile.Substring(basePath.Length).TrimStart('\\', '/');
                var targetFile = Path.Combine(this.TargetDirectory, relativePath);
                if (this.UpgradeOnly && !File.Exists(targetFile))
                    continue;

                this.LogDebug("Copying " + sourceFile + "...");

                // Staging runs before the copy, so its record is on the stack even if the copy
                // then fails, and Rollback can still restore the backup.
                this.StageCopy(targetFile);

                try
                {
                    // Copies without overwrite, which works because staging has already moved any
                    // existing target away. Retry makes up to five attempts before the error is
                    // logged and rethrown.
                    this.Retry(() => File.Copy(sourceFile, targetFile));
                }
                catch
                {
                    this.LogError("Unable to install " + targetFile);
                    throw;
                }
            }

            this.LogDebug("Finished copying files");
        }
        protected override void Rollback()
        {
            // A directory record is pushed before the files inside it, so it is popped after they
            // have been deleted.
            while (this.copiedFiles.Count > 0)
            {
                var file = this.copiedFiles.Pop();
                if (file.IsDirectory)
                {
                    // A non-recursive Directory.Delete fails on a directory that still has
                    // content. That failure is swallowed so the rest of the rollback continues.
                    try
                    {
                        this.Retry(() => Directory.Delete(file.Path));
                    }
                    catch
                    {
                    }
                }
                else
                {
                    this.Retry(() => File.Delete(file.Path));

                    // Only files that existed before the copy have a backup. The backup's hidden
                    // flag is cleared and the file is moved back to its original name.
                    if (file.BackupPath != null)
                    {
                        var fileInfo = new FileInfo(file.BackupPath);
                        fileInfo.Attributes &= ~FileAttributes.Hidden;
                        this.Retry(() => fileInfo.MoveTo(file.Path));
                    }
                }
            }
        }
        /// <summary>
        /// Keeps the new files and the created directories and removes only the backups. A failed
        /// delete is logged as a warning and does not stop the loop.
        /// </summary>
        protected override void Commit()
        {
            while (this.copiedFiles.Count > 0)
            {
                var file = this.copiedFiles.Pop();
                if (!file.IsDirectory && file.BackupPath != null)
                {
                    try
                    {
                        this.Retry(() => File.Delete(file.BackupPath));
                    }
                    catch (Exception ex)
                    {
                        this.LogWarning($"Could not delete {file.Path} (backup of {file.BackupPath}): {ex}");
                    }
                }
            }
        }

        /// <summary>
        /// Pushes one stack record for each change it makes, so Rollback can reverse exactly those
        /// changes.
        /// </summary>
        private void StageCopy(string targetFile)
        {
            var targetFileInfo = new FileInfo(targetFile);
            if (targetFileInfo.Exists)
            {
                targetFileInfo.Attributes |= FileAttributes.Hidden;
                var targetDir = Path.GetDirectoryName(targetFile);
                // The backup gets a 32-hex-digit GUID name in the same directory. The file is
                // hidden before the rename, so the backup carries the hidden flag that Rollback
                // later clears.
                var backupName = Path.Combine(targetDir, Guid.NewGuid().ToString("n"));
                this.LogDebug("Renaming " + targetFile + " to " + backupName + "...");
                this.Retry(() =>
                {
                    targetFileInfo.MoveTo(backupName);
                    this.LogDebug("File renamed.");
                });
                this.copiedFiles.Push(new CopiedFileInfo(targetFile, backupName, false));
            }
            else
            {
                var dir = Path.GetDirectoryName(targetFile);
                var missingDirectoryPaths = new List<string>();
                while (dir != null && !Directory.Exists(dir))
                {
                    missingDirectoryPaths.Add(dir);
                    dir = Path.GetDirectoryName(dir);
                }

                // Reversed so that parents are created and pushed before their children, and are
                // therefore popped after them.
                missingDirectoryPaths.Reverse();
                foreach (var path in missingDirectoryPaths)
                {
                    Directory.CreateDirectory(path);
                    this.copiedFiles.Push(new CopiedFileInfo(path, null, true));
                }

                // Pushed with no backup path, so Rollback simply deletes the new copy.
                this.copiedFiles.Push(new CopiedFileInfo(targetFile, null, false));
            }
        }

        /// <summary>
        /// Immutable record of one staged change: a created directory, a new file, or a replaced
        /// file together with its backup path.
        /// </summary>
        private sealed class CopiedFileInfo
        {
            public CopiedFileInfo(string path, string backupPath, bool isDirectory)
            {
                this.Path = path;
                this.BackupPath = backupPath;
                this.IsDirectory = isDirectory;
            }

            public string Path { get; }
            public string BackupPath { get; }
            public bool IsDirectory { get; }
        }
    }
}
