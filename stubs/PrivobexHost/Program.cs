// Stand-in for the product server: runs a script file with the Privobex execution engine and
// prints its log and final status. Exit code 0 for Normal or Warning, 1 for Error or Fault, 2 when
// the script does not compile.
using Privobex.ExecutionEngine.Executer;
using Privobex.Host;

if (args.Length != 1)
{
    Console.Error.WriteLine("Usage: PrivobexHost <script file>");
    return 2;
}

var host = new ScriptHost(Console.Out);
var script = host.Compile(File.ReadAllText(args[0]));
if (script == null)
    return 2;

var status = await host.ExecuteAsync(script);
Console.WriteLine($"Status: {status}");
return status >= ExecutionStatus.Error ? 1 : 0;
