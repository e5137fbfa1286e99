/*
 * Shows a minimal installer: an options class, an application whose Main passes the three types to
 * Run, and a task. Install runs three subtasks in order. It copies the Files folder to the target
 * path, writes a config file there, then adds a Start menu item for the copied executable. So the
 * later steps work inside the folder the copy step fills.
 */
using System.IO;
using System.Windows;
using Privobex.Installer;
using Privobex.Installer.Subtasks;
using Privobex.Installer.UI;
using Privobex.UPack;

namespace ExampleInstaller;

public sealed class ExampleOptions : InstallationOptionsBase
{
    [InstallerArgument]
    public string TargetPath { get; set; } = @"C:\Program Files\Example";

    // A real product reads its installed version, for instance from the registry.
    public override UniversalPackageVersion InstalledVersion => null;
}

public sealed class ExampleApplication : InstallerApplication
{
    /// <summary>
    /// WPF requires its UI thread to run in a single-threaded apartment.
    /// </summary>
    [STAThread]
    public static int Main(string[] args) => Run<ExampleOptions, ExampleApplication, ExampleInstallTask>(args);

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        new InstallerWindow { Title = "Example Setup", Heading = "Example Setup" }.Show();
    }
}

public sealed class ExampleInstallTask : InstallationTask<ExampleOptions>
{
    protected override void Install()
    {
        this.RunSubtask(new CopyFilesSubtask { SourceDirectory = "Files", TargetDirectory = this.Options.TargetPath });
        this.RunSubtask(new WriteConfigFileSubtask { FileName = Path.Combine(this.Options.TargetPath, "Example.exe.config"), Values = { { "InstalledBy", "Example Setup" } } });
        this.RunSubtask(new CreateStartMenuItemsSubtask { RootPath = "Example", Items = { { "Example", Path.Combine(this.Options.TargetPath, "Example.exe") } } });
    }
}
