// Stand-in for the product server's operation runner: it finds the operation class of an action in
// the loaded extension assemblies, sets its properties from the arguments, runs it against the
// local agent stand-in the way the server runs each kind of operation, and prints its log. It also
// evaluates the extensions' variable functions, found by alias, through the SDK's property mapper.
using System.Reflection;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility;
using Privobex.Extensibility.Agents;
using Privobex.Extensibility.Configurations;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.Host;

public class OperationHost(TextWriter output, string workingDirectory) : ScriptHost(output)
{
    private readonly List<Type> operationTypes = [];
    private readonly List<Type> functionTypes = [];
    private readonly HostPropertyMapper mapper = new();

    public LocalAgent Agent { get; } = new(workingDirectory);
    public HostConfigurationStore Store { get; } = new();

    /// <summary>
    /// Makes the operations and variable functions of an extension assembly available to scripts.
    /// </summary>
    public void LoadExtension(Assembly assembly)
    {
        var types = assembly.GetTypes().Where(t => !t.IsAbstract && t.IsDefined(typeof(ScriptAliasAttribute))).ToList();
        this.operationTypes.AddRange(types.Where(typeof(Operation).IsAssignableFrom));
        this.functionTypes.AddRange(types.Where(typeof(VariableFunction).IsAssignableFrom));
    }

    public override IVariableEvaluationContext GetVariableEvaluationContext(IExecuterContext? context) => new FunctionContext(this.functionTypes, context);

    public override async Task<ActionExecutionResult> ExecuteActionAsync(ActionStatement actionStatement, IExecuterContext context)
    {
        var type = this.FindOperationType(actionStatement.ActionName);
        if (type == null)
            return await base.ExecuteActionAsync(actionStatement, context).ConfigureAwait(false);

        var operation = (Operation)Activator.CreateInstance(type)!;
        var status = ExecutionStatus.Normal;
        operation.MessageLogged += (_, e) =>
        {
            context.LogScope.Log((LogLevel)e.Level, e.Message);
            if (e.Level == MessageLevel.Error)
                status = ExecutionStatus.Error;
            else if (e.Level == MessageLevel.Warning && status < ExecutionStatus.Warning)
                status = ExecutionStatus.Warning;
        };

        await this.mapper.SetPropertiesAsync(operation, actionStatement, this.GetVariableEvaluationContext(context), null).ConfigureAwait(false);

        var operationContext = new OperationContext(this.Agent, this.Agent.WorkingDirectory, context.CancellationToken);
        var result = await this.RunAsync(operation, operationContext).ConfigureAwait(false);

        this.mapper.ReadOutputs(operation, actionStatement.OutArguments, context);
        return result > status ? result : status;
    }

    private async Task<ExecutionStatus> RunAsync(Operation operation, OperationContext context)
    {
        switch (operation)
        {
            case EnsureOperation ensure:
                // Ensure: collect, compare with the template, configure when drifted, store the status.
                var actual = await ensure.CollectAsync(context).ConfigureAwait(false);
                var comparison = await ensure.CompareAsync(actual, context).ConfigureAwait(false);
                var reported = actual ?? ensure.GetConfigurationTemplate()!;
                this.RecordDifferences(reported, comparison);
                if (!comparison.AreEqual)
                {
                    foreach (var difference in comparison.Differences)
                        ensure.LogInformation($"Drift: {difference}");
                    await ensure.ConfigureAsync(context).ConfigureAwait(false);
                }
                await ensure.StoreConfigurationStatusAsync(reported, comparison, this.Store).ConfigureAwait(false);
                return ExecutionStatus.Normal;

            case IComparingOperation verify:
                // Verify: collect, compare with the template, store the status; drift is a warning.
                var collected = await verify.CollectAsync(context).ConfigureAwait(false);
                var results = await verify.CompareAsync(collected!, context).ConfigureAwait(false);
                var verified = collected ?? verify.GetConfigurationTemplate();
                this.RecordDifferences(verified, results);
                await verify.StoreConfigurationStatusAsync(verified, results, this.Store).ConfigureAwait(false);
                foreach (var difference in results.Differences)
                    operation.LogWarning($"Drift: {difference}");
                return results.AreEqual ? ExecutionStatus.Normal : ExecutionStatus.Warning;

            case CollectPackagesOperation packages:
                // Packages are read from the operation rather than stored through it.
                await ((ICollectingOperation)packages).CollectAsync(context).ConfigureAwait(false);
                foreach (var package in packages.EnumerateCollectedPackages())
                    await this.Store.StoreConfigurationAsync(package).ConfigureAwait(false);
                return ExecutionStatus.Normal;

            case ICollectingOperation collect:
                var configuration = await collect.CollectAsync(context).ConfigureAwait(false);
                if (configuration != null)
                    await collect.StoreAsync(configuration, this.Store).ConfigureAwait(false);
                return ExecutionStatus.Normal;

            case IExecutingOperation execute:
                await execute.ExecuteAsync(context).ConfigureAwait(false);
                return ExecutionStatus.Normal;

            default:
                throw new ExecutionFailureException($"{operation.GetType().Name} is not an operation the host can run.");
        }
    }

    private void RecordDifferences(PersistedConfiguration configuration, ComparisonResult comparison)
    {
        this.Store.Differences[(configuration.ConfigurationTypeName ?? string.Empty, configuration.ConfigurationKey ?? string.Empty)] = comparison.Differences;
    }

    private Type? FindOperationType(QualifiedName name)
    {
        return this.operationTypes.FirstOrDefault(t =>
            HasAlias(t, name.Name)
            && (name.Namespace == null || string.Equals(ScriptNamespaceAttribute.GetScriptNamespace(t), name.Namespace, StringComparison.OrdinalIgnoreCase)));
    }

    private static bool HasAlias(Type type, string name) => type.GetCustomAttributes<ScriptAliasAttribute>().Any(a => string.Equals(a.Alias, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A function call creates the extension's function, and the SDK's mapper sets its arguments and
    /// evaluates it; a missing or bad argument is a script error that names the function.
    /// </summary>
    private sealed class FunctionContext(List<Type> functionTypes, IExecuterContext? context) : HostVariableContext(context), IVariableFunctionContext
    {
        public CancellationToken CancellationToken => context?.CancellationToken ?? default;
        public int? ProjectId => null;
        public int? EnvironmentId => null;
        public int? ExecutionId => null;
        public int? ServerId => null;
        public int? ServerRoleId => null;

        public override Task<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments)
        {
            var type = functionTypes.FirstOrDefault(t => HasAlias(t, functionName.Name));
            if (type == null)
                return base.TryEvaluateFunctionAsync(functionName, arguments);

            try
            {
                return Task.FromResult<RuntimeValue?>(VariableFunctionPropertyMapper.SetProperties((VariableFunction)Activator.CreateInstance(type)!, arguments, this));
            }
            catch (Exception ex)
            {
                throw new VariableEvaluationException($"{functionName}: {ex.Message}");
            }
        }
    }

    private sealed class OperationContext(Agent agent, string workingDirectory, CancellationToken cancellationToken) : IOperationExecutionContext, IOperationCollectionContext
    {
        public Agent Agent { get; } = agent;
        public string WorkingDirectory { get; } = workingDirectory;
        public bool Simulation => false;
        public CancellationToken CancellationToken { get; } = cancellationToken;
    }
}
