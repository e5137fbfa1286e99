/*
 * Run parses command-line switches into an options object, checks the installed version against
 * this installer's own version, and then either starts the WPF application or runs the
 * installation task on a dedicated thread and turns its outcome into an exit code. Arguments of
 * the form /Name or /Name=value are matched to marked option properties and converted to their
 * types. With /S, errors go to standard error instead of a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Privobex.Installer.Configuration;
using Privobex.UPack;

namespace Privobex.Installer
{
    public class InstallerApplication : Application
    {
        /// <summary>
        /// Created during type initialization, so the probe starts when the class is first used;
        /// Value reads false until TestConnectivityAsync completes, and that method catches its own
        /// failures.
        /// </summary>
        public static readonly AsyncInit<bool> HasConnectivity = new AsyncInit<bool>(TestConnectivityAsync);

        /// <summary>
        /// Group 1 is the name, up to the first '='; group 2 is the rest, which may itself contain
        /// '='. For example, /LogFile=a=b.txt gives LogFile and a=b.txt, while /Flag= fails to
        /// match because the value needs at least one character.
        /// </summary>
        private static readonly Regex ArgumentRegex = new Regex("^/(?<1>[^=]+)(=(?<2>.+))?$", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.ExplicitCapture);

        /// <summary>
        /// Gets the version of the installer.
        /// </summary>
        public static readonly UniversalPackageVersion InstallerVersion = UniversalPackageVersion.Parse(Assembly.GetEntryAssembly().GetInformationalVersion());
        public static readonly string InstallerProduct;

        /// <summary>
        /// Static field initializers, including the probe and the version parse, run before this
        /// body; the name falls back to "Product" without an AssemblyProductAttribute.
        /// </summary>
        static InstallerApplication()
        {
            var productAttributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (productAttributes.Length > 0)
                InstallerProduct = ((AssemblyProductAttribute)productAttributes[0]).Product;
            else
                InstallerProduct = "Product";
        }

        /// <summary>
        /// Gets or sets the options used to perform the installation.
        /// </summary>
        internal InstallationOptionsBase InstallerOptions { get; set; }
        /// <summary>
        /// Gets or sets the method that returns installation logic.
        /// </summary>
        internal Func<IInstallationTask> CreateInstallTask { get; set; }

        /// <summary>
        /// Returns -1 when the arguments or the pre-install checks fail, -2 when a silent
        /// installation faults or is canceled, 0 when it succeeds, and otherwise the WPF
        /// application's exit code.
        /// </summary>
        protected static int Run<TOptions, TApplication, TInstallTask>(string[] args)
            where TOptions : InstallationOptionsBase, new()
            where TApplication : InstallerApplication, new()
            where TInstallTask : InstallationTask<TOptions>, new()
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            // OR adds TLS 1.1 and 1.2 and keeps the protocols that are already enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11;
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

            // Starts false because the catch blocks read it; ParseArguments sets it through the
            // out parameter before it reads any switch, so a bad switch in a silent run still goes
            // to standard error.
            bool silent = false;
            TOptions options;
            UniversalPackageVersion existingVersion;

            try
            {
                options = ParseArguments<TOptions>(args, out silent);
                existingVersion = options.InstalledVersion;
                if (existingVersion == InstallerApplication.InstallerVersion)
                    throw new ArgumentException("This version of the product is already installed.");
                if (existingVersion > InstallerApplication.InstallerVersion)
                    throw new ArgumentException("A newer version of the product is already installed.");
                if (PrivobexProduct.IsHubInstallationAsync(InstallerApplication.InstallerProduct).GetAwaiter().GetResult())
                    throw new ArgumentException("This product installation is managed by the Privobex Hub.");

                // Interactive runs turn an existing installation into an upgrade; silent runs must
                // pass /Upgrade themselves, or the check two lines down fails. /Upgrade with
                // nothing installed fails in either mode.
                if (!silent)
                    options.Upgrade |= existingVersion != null;

                if (existingVersion == null && options.Upgrade)
                    throw new ArgumentException("/Upgrade flag invalid when product is not installed.");
                if (existingVersion != null && silent && !options.Upgrade)
                    throw new ArgumentException("Product is already installed on this system. Use the /Upgrade flag if you wish to upgrade.");

                if (options.Upgrade)
                    options.ReadCurrentInstallation(existingVersion);
            }
            catch (System.Data.Common.DbException ex)
            {
                // Database errors from these checks are reported like argument errors and also
                // return -1.
                if (!silent)
                    System.Windows.MessageBox.Show(ex.Message, InstallerProduct);
                else
                    Console.Error.WriteLine(ex.Message);
                return -1;
            }
            catch (ArgumentException ex)
            {
                if (!silent)
                    System.Windows.MessageBox.Show(ex.Message, InstallerProduct);
                else
                    Console.Error.WriteLine(ex.Message);

                return -1;
            }

            // The application receives the options, which it disposes in OnExit, and a factory for
            // the task rather than a task instance.
            if (!silent)
            {
                var app = new TApplication();
                app.InstallerOptions = options;
                app.CreateInstallTask = () => new TInstallTask();
                return app.Run();
            }
            else
            {
                // The handler is attached before the task runs, so every message it logs reaches
                // the console, including the environment dump at the start of RunInternal.
                var task = new TInstallTask() as IInstallationTask;
                task.LogMessageReceived += InstallTask_LogMessageReceived;
                task.Options = options;

                using (var tokenSource = new CancellationTokenSource())
                {
                    task.CancellationToken = tokenSource.Token;

                    // LongRunning gives the installation its own thread; the same token is handed
                    // to the task, so a cancellation thrown from that token ends the task as
                    // Canceled rather than Faulted.
                    var t = Task.Factory.StartNew(task.RunInternal, tokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

                    try
                    {
                        // Wait throws AggregateException for both faulted and canceled tasks, so
                        // either outcome returns -2; RunInternal has already logged any error
                        // other than a cancellation.
                        t.Wait();
                    }
                    catch (AggregateException)
                    {
                        return -2;
                    }

                    if (t.IsCanceled)
                        return -2;
                }

                return 0;
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            this.InstallerOptions?.Dispose();

            base.OnExit(e);
        }

        /// <summary>
        /// Called when the installation task logs a message.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private static void InstallTask_LogMessageReceived(object sender, LogMessageEventArgs e)
        {
            // Errors go to standard error and every other level to standard output.
            if (e.Level == LogLevel.Error)
                Console.Error.WriteLine(e.Message);
            else
                Console.WriteLine(e.Message);
        }
        /// <summary>
        /// Parses arguments to the application.
        /// </summary>
        /// <typeparam name="T">Type of installation options to parse.</typeparam>
        /// <param name="args">Arguments.</param>
        /// <returns>Installation options.</returns>
        /// <exception cref="ArgumentException">An argument is malformed, invalid, or missing the attribute value.</exception>
        private static T ParseArguments<T>(string[] args, out bool silent)
            where T : InstallationOptionsBase, new()
        {
            // A first argument that is not a switch and ends in .exe is dropped, so "setup.exe /S"
            // and "/S" both leave just /S.
            if (args.Length > 0 && !args[0].StartsWith("/") && args[0].EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                var newArgs = new string[args.Length - 1];
                Array.Copy(args, 1, newArgs, 0, newArgs.Length);
                args = newArgs;
            }

            // The match is exact and case-sensitive, so /s does not select silent mode and is
            // parsed like any other switch.
            silent = args.Contains("/S");

            var options = new T();
            // Only properties with InstallerArgumentAttribute can be set; the join below pairs
            // each argument with the property of the same name, ignoring case, and an argument
            // with no match is rejected.
            var optionProperties = from p in typeof(T).GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance)
                                   where p.GetCustomAttributes(typeof(InstallerArgumentAttribute), false).Length > 0
                                   select p;

            // set options based on passed in arguments
            foreach (var arg in EnumerateArguments(args.Where(a => a != "/S")).GroupJoin(optionProperties, a => a.Key, p => p.Name, (a, p) => new { Argument = a, Property = p.FirstOrDefault() }, StringComparer.OrdinalIgnoreCase))
            {
                if (arg.Property == null)
                    throw new ArgumentException("Invalid argument: " + arg.Argument.Key);

                var type = Nullable.GetUnderlyingType(arg.Property.PropertyType) ?? arg.Property.PropertyType;

                object value;
                // A bare switch is allowed only for bool properties and sets them true;
                // /Upgrade=false goes through the general conversion below and sets false.
                if (arg.Argument.Value == null)
                {
                    if (type != typeof(bool))
                        throw new ArgumentException(string.Format("Expected argument value after argument {0}", arg.Argument.Key));

                    value = true;
                }
                else if (type == typeof(string))
                {
                    value = arg.Argument.Value;
                }
                else if (type.IsEnum)
                {
                    try
                    {
                        value = Enum.Parse(type, arg.Argument.Value, true);
                    }
                    catch
                    {
                        throw new ArgumentException(string.Format("Invalid argument value {0}={1}", arg.Argument.Key, arg.Argument.Value));
                    }
                }
                else
                {
                    // Other types use Convert.ChangeType with the current culture. A bad value is
                    // reported like a bad enum value.
                    try
                    {
                        value = Convert.ChangeType(arg.Argument.Value, type);
                    }
                    catch
                    {
                        throw new ArgumentException(string.Format("Invalid argument value {0}={1}", arg.Argument.Key, arg.Argument.Value));
                    }
                }

                try
                {
                    // A setter exception that arrives wrapped in TargetInvocationException is
                    // rethrown as ArgumentException, so Run shows its message and returns -1.
                    options.OverridePropertyValue(arg.Property, value);
                }
                catch (TargetInvocationException tie)
                {
                    throw new ArgumentException(tie.InnerException.Message);
                }
            }

            return options;
        }
        /// <summary>
        /// Runs lazily inside the loop in ParseArguments, so a malformed or repeated switch throws
        /// partway through applying options; /LogFile=a together with /logfile=b fails as a
        /// duplicate.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> EnumerateArguments(IEnumerable<string> args)
        {
            var allArgs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var arg in args)
            {
                var match = ArgumentRegex.Match(arg);
                if (!match.Success)
                    throw new ArgumentException("Invalid argument: " + arg);

                var kvp = new KeyValuePair<string, string>(match.Groups[1].Value, match.Groups[2].Success ? match.Groups[2].Value : null);
                if (!allArgs.Add(kvp.Key))
                    throw new ArgumentException("Duplicate argument: " + kvp.Key);

                yield return kvp;
            }
        }

        /// <summary>
        /// Makes up to five requests and returns true on the first response; any exception,
        /// including an error status code, counts as a failure and is followed by a one-second
        /// delay, even after the fifth.
        /// </summary>
        private static async Task<bool> TestConnectivityAsync()
        {
            int count = 0;

            do
            {
                try
                {
                    var request = System.Net.WebRequest.CreateHttp("https://connectivity-check.example");
                    request.AllowReadStreamBuffering = false;
                    request.Timeout = 30000;
                    using (var response = await request.GetResponseAsync().ConfigureAwait(false))
                    {
                    }

                    return true;
                }
                catch
                {
                    count++;
                }

                await Task.Delay(1000).ConfigureAwait(false);
            } while (count < 5);

            return false;
        }
    }
}
