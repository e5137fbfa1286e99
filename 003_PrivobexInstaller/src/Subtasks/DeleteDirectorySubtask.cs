/*
 * Deletes a directory in two phases so the deletion can be undone. Run renames the directory to a
 * random GUID name beside it, hides it, and keeps that name in deletedPath. Rollback unhides it
 * and moves it back, and Commit removes it permanently. A directory that does not exist leaves
 * deletedPath null, which turns both later phases into logged no-ops. Permanent removal first
 * tries a recursive Directory.Delete. If that fails, it deletes files one by one, clearing
 * attributes that block deletion, then removes subdirectories, and finally tries the root again.
 */
using System;
using System.IO;

namespace Privobex.Installer.Subtasks
{
    public sealed class DeleteDirectorySubtask : InstallationSubtask
    {
        /// <summary>
        /// Name the directory was moved to by Run. Null means nothing was staged.
        /// </summary>
        private string deletedPath;

        public string Path { get; set; }

        protected override void Run()
        {
            this.LogDebug("Staging " + this.Path + " for delete...");
            // Example: C:\App\Data becomes C:\App\ followed by 32 hex digits.
            this.deletedPath = this.StageDelete(this.Path);
            if (this.deletedPath == null)
            {
                this.LogDebug("Directory does not exist; nothing to do.");
                return;
            }

            this.LogDebug("Directory staged for delete.");
        }
        protected override void Rollback()
        {
            if (this.deletedPath == null)
            {
                this.LogDebug(this.Path + " was never deleted; nothing to roll back.");
                return;
            }

            var di = new DirectoryInfo(this.deletedPath);
            // The staged directory may have disappeared between Run and Rollback. That case is
            // logged as an error and does not throw.
            if (di.Exists)
            {
                di.Attributes &= ~FileAttributes.Hidden;
                // DirectoryInfo.MoveTo throws if something now occupies the original Path, and
                // that error is not caught here.
                di.MoveTo(this.Path);
                this.LogDebug(this.Path + " restored.");
            }
            else
            {
                this.LogError("Staged " + this.deletedPath + " directory was not found; cannot roll back.");
            }
        }
        protected override void Commit()
        {
            if (this.deletedPath == null)
            {
                this.LogDebug(this.Path + " was never deleted; nothing to commit.");
                return;
            }

            if (this.deletedPath != null)
                this.RecursiveDelete(this.deletedPath);
        }

        /// <summary>
        /// Returns the new name after a successful rename, or null when the directory does not
        /// exist.
        /// </summary>
        private string StageDelete(string path)
        {
            var di = new DirectoryInfo(path);
            if (di.Exists)
            {
                // The new name sits in the same parent directory, so the rename stays on the same
                // volume.
                var deletedPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), Guid.NewGuid().ToString("n"));
                this.LogDebug("Attempting to rename " + di.FullName + " to " + deletedPath + "...");
                // The rename is retried up to five times, five seconds apart, because a file held
                // open inside the directory can make the move fail.
                this.Retry(() =>
                {
                    this.LogDebug("Attempting to rename " + di.FullName + " to " + deletedPath + "...");
                    di.MoveTo(deletedPath);
                    this.LogDebug(di.FullName + " renamed.");
                });
                // Hiding is only a warning on failure, since the rename that Rollback and Commit
                // depend on has already succeeded.
                try
                {
                    this.LogDebug("Attempting to hide " + deletedPath + "...");
                    di.Attributes |= FileAttributes.Hidden;
                }
                catch (Exception ex)
                {
                    this.LogWarning($"Could not set hidden attribute for {deletedPath}: {ex}");
                }

                return deletedPath;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Tries the one-call recursive delete first and falls back to a file-by-file pass only
        /// when that throws.
        /// </summary>
        private void RecursiveDelete(string path)
        {
            try
            {
                this.LogDebug("Attempting Directory.Delete...");
                Directory.Delete(path, true);
                this.LogDebug("Directory.Delete succeeded.");
            }

            catch (Exception ex)
            {
                this.LogDebug($"Directory.Delete failed: {ex}");

                this.LogDebug("Attempting recursive delete...");
                // Every file in the whole tree is listed before any subdirectory is touched.
                var fileNamesToDelete = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
                for (int i = 0; i < fileNamesToDelete.Length; i++)
                {
                    var fileName = fileNamesToDelete[i];
                    this.LogDebug("Deleting " + fileName + "...");
                    try
                    {
                        // Each file gets its own Retry, so one stubborn file costs at most five
                        // attempts before the loop moves on.
                        this.Retry(() =>
                        {
                            try
                            {
                                File.Delete(fileName);
                                this.LogDebug(fileName + " deleted.");
                            }
                            catch (UnauthorizedAccessException ex2)
                            {
                                this.LogDebug($"Could not delete {fileName}: {ex2}");

                                this.LogDebug("Trying to clear read-only flag on " + fileName + "...");
                                // File.Delete throws UnauthorizedAccessException for a read-only
                                // file. Setting the attributes to Normal clears that flag before
                                // the second delete within the same attempt.
                                File.SetAttributes(fileName, FileAttributes.Normal);

                                this.LogDebug("Read-only flag cleared; deleting...");
                                File.Delete(fileName);

                                this.LogDebug(fileName + " deleted.");
                            }
                        });
                    }
                    catch
                    {
                        // A file that still fails after all its attempts is logged and skipped, so
                        // the remaining files are still tried.
                        this.LogWarning($"Could not clear directory " + path);
                    }
                }

                // delete directories whether or not we could delete all files
                var dirNamesToDelete = Directory.GetDirectories(path, "*", SearchOption.AllDirectories);
                for (int i = 0; i < dirNamesToDelete.Length; i++)
                {
                    var dirName = dirNamesToDelete[i];
                    try
                    {
                        // These deletes are recursive, so an entry may already be gone by the time
                        // it is reached. That failure, like any other here, is ignored.
                        Directory.Delete(dirName, true);
                    }
                    catch { }
                }

                // Final attempt on the root. A failure is only logged, which leaves the hidden
                // staged directory on disk.
                try
                {
                    this.LogDebug("Attempting Directory.Delete...");
                    Directory.Delete(path, true);
                    this.LogDebug("Directory.Delete succeeded.");
                }
                catch (Exception ex3)
                {
                    this.LogDebug($"Directory.Delete failed: {ex3}");
                }
            }
        }
    }
}
