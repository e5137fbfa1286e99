using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;

namespace Privobex.Installer.Configuration
{
    internal sealed class IIS6 : IIS
    {
        public IIS6()
        {
            this.ValidateIis6Management();
        }

        /// <summary>
        /// Reuses a pool of the same name or adds a new IIsApplicationPool child. Nothing is stored
        /// until CommitChanges, so the identity and credentials land together.
        /// </summary>
        public override void CreateAppPool(string name, string user, string password)
        {
            using (var appPoolsEntry = new DirectoryEntry("IIS://localhost/w3svc/AppPools"))
            {
                var appPool = FindEntry(appPoolsEntry.Children,
                    d => d.Name == name
                );
                if (appPool == null)
                    appPool = appPoolsEntry.Children.Add(name, "IIsApplicationPool");

                int identityType = GetIdentityType(user);
                appPool.InvokeSet("AppPoolIdentityType", identityType);

                // Only names other than the three built-in accounts reach this branch; they get
                // the WAM user and password and go through AddUserToGroup.
                if (identityType == 3)
                {
                    appPool.InvokeSet("WAMUserName", user);
                    appPool.InvokeSet("WAMUserPass", password);

                    this.AddUserToGroup(user);
                }

                appPool.CommitChanges();
            }
        }
        /// <summary>
        /// Finds the site by ServerComment, or creates it with a binding of the form
        /// ":port:hostName", e.g. port 8080 and hostName "intranet" give ":8080:intranet".
        /// CreateNewSite returns the new site id, which is then used to open the site entry.
        /// </summary>
        public override void CreateWebSite(string name, string path, string appPool, int port, string hostName)
        {
            bool createdDir = false;
            string siteId;

            using (var sitesEntry = new DirectoryEntry("IIS://localhost/w3svc"))
            {
                var site = FindEntry(sitesEntry.Children,
                    d => Equals(GetProperty(d, "ServerComment"), name)
                );
                if (site == null)
                {
                    string binding = string.Format(":{0}:{1}", port, hostName);
                    siteId = sitesEntry.Invoke("CreateNewSite", new object[] { name, new object[] { binding }, path }).ToString();
                    // Marks a newly created site; only an existing site is stopped first and has
                    // its Root entry rewritten.
                    createdDir = true;
                }
                else
                {
                    siteId = site.Name;
                }
            }

            using (var siteEntry = new DirectoryEntry("IIS://localhost/w3svc/" + siteId))
            {
                // Builds a wildcard map from the .aspx map: Substring(5) drops the five characters
                // ".aspx", so ".aspx,handler.dll,1" becomes "*,handler.dll,1". With no .aspx map,
                // no wildcard map is written.
                var scriptMapping = FindPropertyValue(siteEntry.Properties["ScriptMaps"], ".aspx");
                if (scriptMapping != null)
                    scriptMapping = "*" + scriptMapping.Substring(5);

                if (!createdDir)
                    siteEntry.Invoke("Stop");

                siteEntry.InvokeSet("AppPoolId", appPool);
                siteEntry.InvokeSet("AuthFlags", "5");
                siteEntry.InvokeSet("DefaultDoc", "Default.aspx");
                siteEntry.InvokeSet("AccessFlags", "513");
                if (scriptMapping != null)
                    AddOrSetProperty(siteEntry.Properties["ScriptMaps"], "*,", scriptMapping);
               
                siteEntry.CommitChanges();

                // A new site got its path from CreateNewSite; an existing site needs Path and the
                // same settings set on its Root.
                if (!createdDir)
                {
                    using (var rootEntry = new DirectoryEntry("IIS://localhost/w3svc/" + siteId + "/Root"))
                    {
                        rootEntry.InvokeSet("AppPoolId", appPool);
                        rootEntry.InvokeSet("Path", path);
                        rootEntry.InvokeSet("AuthFlags", "5");
                        rootEntry.InvokeSet("DefaultDoc", "Default.aspx");
                        rootEntry.InvokeSet("AccessFlags", "513");
                        if (scriptMapping != null)
                            AddOrSetProperty(rootEntry.Properties["ScriptMaps"], "*,", scriptMapping);
                        rootEntry.CommitChanges();
                    }
                }

                // Runs for new and existing sites, undoing the Stop above.
                siteEntry.Invoke("Start");
            }

            // Runs after the site entry is disposed, using the id from either branch.
            RegisterASPNET(siteId);
        }
        /// <summary>
        /// No effect when no pool has that name; DeleteTree removes the entry together with its
        /// children.
        /// </summary>
        public override void DeleteAppPool(string name)
        {
            using (var appPoolsEntry = new DirectoryEntry("IIS://localhost/w3svc/AppPools"))
            {
                var appPool = FindEntry(appPoolsEntry.Children,
                    d => d.Name == name
                );
                if (appPool != null)
                    appPool.DeleteTree();
            }
        }
        public override void DeleteWebSite(string name)
        {
            using (var sitesEntry = new DirectoryEntry("IIS://localhost/w3svc"))
            {
                var site = FindEntry(sitesEntry.Children,
                    d => Equals(GetProperty(d, "ServerComment"), name)
                );
                if (site != null)
                    site.DeleteTree();
            }
        }
        public override void UpdateWebSiteConfiguration(string name)
        {
        }
        /// <summary>
        /// Returns the ServerComment of the first child whose bindings contain the port, or null.
        /// Children without bindings give a null property, which becomes "" and is passed over.
        /// </summary>
        public override string GetConflictingSite(int port)
        {
            using (var sitesEntry = new DirectoryEntry("IIS://localhost/w3svc"))
            {
                foreach (var site in sitesEntry.Children.Cast<DirectoryEntry>())
                {
                    // Sites without ServerBindings are skipped rather than treated as a conflict.
                    // A site with several bindings gives them as an array, and each is checked.
                    var bindings = GetProperty(site, "ServerBindings");
                    foreach (string binding in (bindings as object[] ?? new[] { bindings }).Select(b => (b ?? "").ToString()))
                    {
                        if (!string.IsNullOrEmpty(binding))
                        {
                            int? boundPort = ExtractPort(binding);
                            if (boundPort == port && boundPort != null)
                            {
                                // A matching site without a ServerComment yields "" rather than
                                // null, so the caller still sees a conflict.
                                return (GetProperty(site, "ServerComment") ?? "").ToString();
                            }
                        }
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Returns true or throws; a missing pool surfaces as the exception from DoAppPoolAction.
        /// </summary>
        public override bool StartAppPool(string name)
        {
            this.DoAppPoolAction(name, AppPoolCommands.StartAppPool);
            return true;
        }
        public override bool StopAppPool(string name)
        {
            this.DoAppPoolAction(name, AppPoolCommands.StopAppPool);
            return true;
        }

        /// <summary>
        /// Scans w3svc children of schema class IIsApplicationPools and writes the command to every
        /// pool with a matching name, since the loop does not stop at the first. The exception is
        /// raised only after the full scan finds none.
        /// </summary>
        private void DoAppPoolAction(string appPoolName, AppPoolCommands action)
        {
            bool found = false;

            using (var webServer = new DirectoryEntry("IIS://localhost/w3svc"))
            {
                foreach (DirectoryEntry website in webServer.Children)
                {
                    if (website.SchemaClassName == "IIsApplicationPools")
                    {
                        foreach (DirectoryEntry appPool in website.Children)
                        {
                            if (appPool.Name == appPoolName)
                            {
                                appPool.Properties["AppPoolCommand"].Value = (int)action;
                                appPool.CommitChanges();
                                found = true;
                            }
                        }
                    }
                }
            }

            if (!found)
                throw new InvalidOperationException("App Pool Not Found.");
        }
        /// <summary>
        /// The match is exact and case-sensitive, so "networkservice" falls to 3 and is treated as
        /// a named account with credentials.
        /// </summary>
        private static int GetIdentityType(string user)
        {
            switch (user)
            {
                case "LocalSystem": return 0;
                case "NetworkService": return 2;
                case "LocalService": return 1;
                default: return 3;
            }
        }
        /// <summary>
        /// Returns the first non-null value that starts with the pattern, ignoring case, or null
        /// when none does.
        /// </summary>
        private static string FindPropertyValue(PropertyValueCollection values, string pattern)
        {
            foreach (var value in values)
            {
                if (value != null)
                {
                    if (value.ToString().StartsWith(pattern, StringComparison.OrdinalIgnoreCase))
                    {
                        return value.ToString();
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Checks PropertyNames with a case-sensitive match so an absent property yields null.
        /// Value is an object[] for a multi-valued property, which GetConflictingSite handles.
        /// </summary>
        private static object GetProperty(DirectoryEntry entry, string propertyName)
        {
            foreach (string name in entry.Properties.PropertyNames)
            {
                if (name == propertyName)
                {
                    var value = entry.Properties[name];
                    if (value != null)
                        return value.Value;
                    else
                        return null;
                }
            }

            return null;
        }
        /// <summary>
        /// Linear search returning the first entry the predicate accepts, or null.
        /// </summary>
        private static DirectoryEntry FindEntry(IEnumerable entries, Predicate<DirectoryEntry> testDir)
        {
            foreach (DirectoryEntry entry in entries)
            {
                if (testDir(entry))
                    return entry;
            }

            return null;
        }
        /// <summary>
        /// Matches the prefix case-sensitively, unlike FindPropertyValue. If the first match
        /// already equals value, nothing changes; otherwise that match is removed and value
        /// appended at the end, and later matches stay.
        /// </summary>
        private static void AddOrSetProperty(PropertyValueCollection values, string pattern, string value)
        {
            object preExistingPairing = null;

            foreach (var item in values)
            {
                if (item != null)
                {
                    if (item.ToString().StartsWith(pattern))
                    {
                        if (item.ToString() == value) { return; }
                        preExistingPairing = item;
                        break;
                    }
                }
            }
            if (preExistingPairing != null)
                values.Remove(preExistingPairing);
            values.Add(value);
        }

        /// <summary>
        /// These numbers are written directly into AppPoolCommand.
        /// </summary>
        private enum AppPoolCommands
        {
            StartAppPool = 1,
            StopAppPool = 2
        }

        /// <summary>
        /// Runs aspnet_regiis from the current runtime directory against W3SVC/{siteId}/ROOT with
        /// no window. The exit code is not read, and after 60000 ms (60 seconds) the method returns
        /// even if the process is still running.
        /// </summary>
        private void RegisterASPNET(string siteId)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "aspnet_regiis.exe"),
                WorkingDirectory = RuntimeEnvironment.GetRuntimeDirectory(),
                CreateNoWindow = true,
                UseShellExecute = false,
                Arguments = string.Format("-s W3SVC/{0}/ROOT", siteId)
            };

            using (var process = new Process
            {
                StartInfo = startInfo
            })
            {
                process.Start();
                process.WaitForExit(60000);
            }
        }
        /// <summary>
        /// Requesting the enumerator makes the entry contact the metabase, so an unavailable
        /// interface throws here and is wrapped in InvalidOperationException.
        /// </summary>
        private void ValidateIis6Management()
        {
            try
            {
                using (var sites = new DirectoryEntry("IIS://localhost/w3svc"))
                {
                    sites.Children.GetEnumerator();
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("IIS 6 Management Interface is not available.", ex);
            }
        }
    }
}
