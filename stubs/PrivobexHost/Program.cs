// Stand-in for the product server: runs a script file with the Privobex execution engine, with the
// operations of the extension assemblies it is given, and prints its log and final status.
// Usage: PrivobexHost <script file> [--extension <assembly path>]... [--vault <vault json file>]
// Exit code 0 for Normal or Warning, 1 for Error or Fault, 2 when the script does not compile.
using System.Reflection;
using Privobex.Configuration;
using Privobex.ExecutionEngine.Executer;
using Privobex.Host;

if (args.Length < 1 || args.Length % 2 == 0)
{
    Console.Error.WriteLine("Usage: PrivobexHost <script file> [--extension <assembly path>]... [--vault <vault json file>]");
    return 2;
}

string? vault = null;
var extensions = new List<string>();
for (int i = 1; i < args.Length; i += 2)
{
    if (args[i] == "--extension")
        extensions.Add(Path.GetFullPath(args[i + 1]));
    else if (args[i] == "--vault")
        vault = args[i + 1];
}

PrivobexSdkConfig.Initialize(HostSdkConfig.Load(vault));

var workingDirectory = Directory.CreateTempSubdirectory("privobex-host-").FullName;
try
{
    var host = new OperationHost(Console.Out, workingDirectory);
    foreach (var extension in extensions)
        host.LoadExtension(Assembly.LoadFrom(extension));

    var script = host.Compile(File.ReadAllText(args[0]));
    if (script == null)
        return 2;

    var status = await host.ExecuteAsync(script);
    Console.WriteLine($"Status: {status}");
    return status >= ExecutionStatus.Error ? 1 : 0;
}
finally
{
    Directory.Delete(workingDirectory, true);
}
