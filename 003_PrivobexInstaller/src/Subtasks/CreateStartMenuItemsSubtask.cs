using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Privobex.Installer.Subtasks
{
    public sealed class CreateStartMenuItemsSubtask : InstallationSubtask
    {
        public StartMenuItemCollection Items { get; } = new StartMenuItemCollection();

        public string RootPath { get; set; }

        protected override void Run()
        {
            Regex isUrl = new Regex(@"^https?://", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            // A null RootPath is treated as empty, which places items directly in the Start Menu
            // folder.
            var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), this.RootPath ?? string.Empty);
            this.LogDebug("Creating start menu items in " + root + "...");

            IWshRuntimeLibrary.WshShell shell = null;
            try
            {
                foreach (var item in this.Items.GetItems())
                {
                    var path = Path.Combine(root, item.Item1);
                    this.LogDebug("Creating start menu item " + item.Item1 + "...");
                    // A title may contain subfolders. For example, Tools\Admin creates Tools first
                    // and puts the Admin shortcut inside it.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));

                    if (isUrl.IsMatch(item.Item2))
                    {
                        using (var writer = new StreamWriter(path + ".url"))
                        {
                            writer.WriteLine("[InternetShortcut]");
                            writer.WriteLine("URL={0}", item.Item2);
                            // IconIndex and IconFile are written only when an icon was supplied.
                            // The .lnk branch never uses the icon.
                            if (!string.IsNullOrEmpty(item.Item3))
                            {
                                writer.WriteLine("IconIndex=0");
                                writer.WriteLine("IconFile={0}", item.Item3);
                            }
                        }
                    }
                    else
                    {
                        if (shell == null)
                            shell = new IWshRuntimeLibrary.WshShellClass();

                        var shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(path + ".lnk");
                        shortcut.TargetPath = item.Item2;
                        shortcut.Save();
                        // Each shortcut COM object is released right after Save. The shared shell
                        // is released once, in finally.
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(shortcut);
                    }
                }
            }
            finally
            {
                if (shell != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(shell);
            }
        }

        /// <summary>
        /// Stores (title, target, icon) triples. The constructor is internal, so outside code can
        /// only fill the instance exposed through Items.
        /// </summary>
        public sealed class StartMenuItemCollection : IEnumerable
        {
            private List<Tuple<string, string, string>> items = new List<Tuple<string, string, string>>();

            internal StartMenuItemCollection()
            {
            }

            /// <summary>
            /// Rejects a null or empty title or target with ArgumentNullException, including the
            /// empty-string case. The icon is stored as null.
            /// </summary>
            public void Add(string title, string target)
            {
                if (string.IsNullOrEmpty(title))
                    throw new ArgumentNullException(nameof(title));
                if (string.IsNullOrEmpty(target))
                    throw new ArgumentNullException(nameof(target));

                this.items.Add(Tuple.Create(title, target, (string)null));
            }
            /// <summary>
            /// Same checks as the two-argument overload. The icon itself is not checked, and an
            /// empty icon produces no icon lines.
            /// </summary>
            public void Add(string title, string target, string icon)
            {
                if (string.IsNullOrEmpty(title))
                    throw new ArgumentNullException(nameof(title));
                if (string.IsNullOrEmpty(target))
                    throw new ArgumentNullException(nameof(target));

                this.items.Add(Tuple.Create(title, target, icon));
            }

            /// <summary>
            /// Required for collection-initializer syntax. It yields the stored tuples untyped.
            /// </summary>
            IEnumerator IEnumerable.GetEnumerator()
            {
                return this.items.GetEnumerator();
            }

            /// <summary>
            /// Typed view used by Run. It returns the live list itself, not a copy.
            /// </summary>
            internal IEnumerable<Tuple<string, string, string>> GetItems()
            {
                return this.items;
            }
        }
    }
}
