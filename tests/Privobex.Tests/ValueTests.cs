/*
 * Tests the execution engine's value handling. Processed strings are parsed, evaluated against a
 * dictionary-backed variable context, rejected when malformed and round-tripped through ToString.
 * Other tests cover concurrent map equality, mapping script arguments onto a .NET object and
 * reading outputs back, input hashing, and text built from Append-Template actions.
 * DictionaryVariableContext supplies the variables and the single function for the expression and
 * template tests. MappingTests registers an action on an ExecutionTestsHost run and maps through a
 * minimal CoreScriptPropertyMapper subclass.
 */
using System.ComponentModel;
using System.Reflection;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Mapping;
using Privobex.ExecutionEngine.Templating;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.Tests;

/// <summary>
/// Variables from a dictionary; the function Join joins its arguments with "+".
/// </summary>
internal sealed class DictionaryVariableContext(Dictionary<string, RuntimeValue> variables) : IVariableEvaluationContext
{
    public RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName) => variables.TryGetValue(variableName.ToString(), out var v) ? v : null;
    public ValueTask<RuntimeValue?> TryGetVariableValueAsync(RuntimeVariableName variableName) => ValueTask.FromResult(this.TryGetVariableValue(variableName));
    public RuntimeValue? TryEvaluateFunction(RuntimeVariableName functionName, IList<RuntimeValue> arguments) => functionName.Name == "Join" ? new RuntimeValue(string.Join("+", arguments)) : (RuntimeValue?)null;
    public Task<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments) => Task.FromResult(this.TryEvaluateFunction(functionName, arguments));
}

public class ExpressionTests
{
    /// <summary>
    /// One scalar, one two-item list and one single-key map, each keyed with its sigil.
    /// </summary>
    private static readonly DictionaryVariableContext Context = new(new()
    {
        ["$x"] = "ex",
        ["@list"] = new RuntimeValue([(RuntimeValue)"a", "b"]),
        ["%map"] = new RuntimeValue(new Dictionary<string, RuntimeValue> { ["key"] = "val" })
    });

    /// <summary>
    /// "$(x)s" keeps the s outside the name. List and map literals evaluate to their text form with
    /// variables substituted. Indexing, dotted and bracketed map access and a function call each
    /// resolve. The backtick escapes the dollar, and a percent sign followed by a space stays
    /// literal text.
    /// </summary>
    [Theory]
    [InlineData("x is $x", "x is ex")]
    [InlineData("$(x)s and ${x}", "exs and ex")]
    [InlineData("@(a, $x)", "@(a, ex)")]
    [InlineData("%(k: $x)", "%(k: ex)")]
    [InlineData("@list[1]", "b")]
    [InlineData("%map.key and %map[key]", "val and val")]
    [InlineData("$Join($x, @list[0], c)", "ex+a+c")]
    [InlineData("cost: 5% `$x", "cost: 5% $x")]
    public async Task Evaluates(string expression, string expected)
    {
        var value = await ProcessedString.Parse(expression).EvaluateValueAsync(Context);
        Assert.Equal(expected, value.ToString());
    }

    /// <summary>
    /// An unclosed list or brace, a list variable embedded in surrounding text and a map entry with
    /// no colon all fail during Parse, before any context is consulted.
    /// </summary>
    [Theory]
    [InlineData("@(a, b")]
    [InlineData("${x")]
    [InlineData("text @list")]
    [InlineData("%(novalue)")]
    public void MalformedExpressionIsRejected(string expression) => Assert.Throws<FormatException>(() => ProcessedString.Parse(expression));

    [Fact]
    public async Task EvaluationFailuresAreReported()
    {
        // Index 5 is past the two-item list, nokey is missing from the map, and Unknown is a
        // function the context doesn't define; these parse but fail during evaluation.
        await Assert.ThrowsAsync<VariableEvaluationException>(async () => await ProcessedString.Parse("@list[5]").EvaluateValueAsync(Context));
        await Assert.ThrowsAsync<VariableEvaluationException>(async () => await ProcessedString.Parse("%map.nokey").EvaluateValueAsync(Context));
        await Assert.ThrowsAsync<VariableEvaluationException>(async () => await ProcessedString.Parse("$Unknown()").EvaluateValueAsync(Context));
    }

    [Fact]
    public void MapsCompareFromTwoThreadsAtOnce()
    {
        // Two distinct but equal maps are compared in opposite directions from two threads for two
        // seconds. WaitAll returns false if either loop is still running after ten seconds, and an
        // assertion failure inside a task makes WaitAll throw.
        var a = new RuntimeValue(new Dictionary<string, RuntimeValue> { ["k"] = "v" });
        var b = new RuntimeValue(new Dictionary<string, RuntimeValue> { ["k"] = "v" });
        var end = DateTime.UtcNow.AddSeconds(2);
        var compare = (RuntimeValue x, RuntimeValue y) => Task.Run(() => { while (DateTime.UtcNow < end) Assert.True(x.Equals(y)); });

        Assert.True(Task.WaitAll([compare(a, b), compare(b, a)], TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public void WritesBackTheSameExpression()
    {
        // Parse followed by ToString must return the input unchanged: the escaped comma, the
        // nested function call, and the parentheses of "$(x)2", without which the 2 would join the
        // variable name.
        foreach (var text in new[] { "a $x b", "@(a, `,b)", "%(k: $Join(1, 2))", "@list[0]", "$(x)2" })
            Assert.Equal(text, ProcessedString.Parse(text).ToString());
    }
}

public class MappingTests
{
    /// <summary>
    /// DefaultProperty sends the positional argument to Name, and DefaultValue("3") gives Count its
    /// value when the script omits it, as the first mapping test expects.
    /// </summary>
    [DefaultProperty(nameof(Name))]
    public sealed class Target
    {
        public string? Name { get; set; }
        [DefaultValue("3")]
        public int Count { get; set; }
        public bool Flag { get; set; }
        public IEnumerable<string>? Items { get; set; }
        public string? Output { get; set; }
    }

    /// <summary>
    /// Empty generic interface, used only as the template container type the mapper reports.
    /// </summary>
    private interface ITemplateContainer<T>;

    /// <summary>
    /// Each property is known to scripts by its own name only, Output is the only output property,
    /// and variables are expanded in every property.
    /// </summary>
    private sealed class Mapper : CoreScriptPropertyMapper
    {
        protected override Type TemplateContainerType => typeof(ITemplateContainer<>);
        protected override PropertyInfo GetTemplateContainerTemplateProperty(Type templateType) => throw new NotSupportedException();
        protected override IEnumerable<string> GetScriptAliases(PropertyInfo property) => [property.Name];
        protected override bool IsOutputProperty(PropertyInfo property) => property.Name == nameof(Target.Output);
        protected override bool ShouldExpandVariables(PropertyInfo property) => true;
    }

    [Fact]
    public async Task MapsArgumentsOntoTheTargetAndReadsOutputsBack()
    {
        Target? mapped = null;
        // $n is positional, so it lands in Name; "Output => $out" copies the property back into
        // $out, which Record then puts into the log.
        var (status, log) = await RunMappedAsync("set $n = named; Map-It $n (Flag: true, Items: @(1, 2), Output => $out); Record $out;", t => mapped = t);

        Assert.Equal(ExecutionStatus.Normal, status);
        Assert.Equal("named", mapped!.Name);
        Assert.Equal(3, mapped.Count);
        Assert.True(mapped.Flag);
        Assert.Equal(["1", "2"], mapped.Items!);
        Assert.Contains("recorded out:named", log);
    }

    [Fact]
    public async Task BadValueFailsWithCoercionMessage()
    {
        // "many" cannot be converted to Int32, so the run ends with status Fault and the coercion
        // message is logged.
        var (status, log) = await RunMappedAsync("Map-It (Count: many);", _ => { });

        Assert.Equal(ExecutionStatus.Fault, status);
        Assert.Contains("Cannot convert property \"Count\" value \"many\" to Int32 type.", log);
    }

    /// <summary>
    /// Runs the script with Map-It registered as an action that builds a Target from the action's
    /// arguments, sets Output from Name, copies outputs into the out arguments and hands the target
    /// to the callback. Output is set after SetPropertiesAsync and before ReadOutputs, so the value
    /// read back is "out:" plus the mapped Name, for example "out:named".
    /// </summary>
    private static Task<(ExecutionStatus, string)> RunMappedAsync(string script, Action<Target> mapped)
    {
        return ExecutionTestsHost.RunAsync(script, host => host.Actions["Map-It"] = async (action, context, _) =>
        {
            var target = new Target();
            await new Mapper().SetPropertiesAsync(target, action, host.GetVariableEvaluationContext(context), null);
            target.Output = "out:" + target.Name;
            new Mapper().ReadOutputs(target, action.OutArguments, context);
            mapped(target);
            return ExecutionStatus.Normal;
        });
    }

    [Fact]
    public void InputHashDependsOnInputsOnly()
    {
        // Hashes one positional value "p" followed by the given properties in the given order.
        static byte[] Hash(params (string, RuntimeValue)[] props)
        {
            var state = new OperationInputState();
            state.AddPositional("p");
            foreach (var (name, value) in props)
                state.AddProperty(name, value);
            return state.ComputeHash();
        }

        var list = new RuntimeValue([(RuntimeValue)"1", "2"]);
        // Property order doesn't change the hash, a different value does, and a scalar "1" differs
        // from a one-item list holding "1".
        Assert.Equal(Hash(("A", "1"), ("B", list)), Hash(("B", list), ("A", "1")));
        Assert.NotEqual(Hash(("A", "1"), ("B", list)), Hash(("A", "2"), ("B", list)));
        Assert.NotEqual(Hash(("A", "1")), Hash(("A", new RuntimeValue([(RuntimeValue)"1"]))));

        static byte[] Positional(params RuntimeValue[] values)
        {
            var state = new OperationInputState();
            foreach (var value in values)
                state.AddPositional(value);
            return state.ComputeHash();
        }
        // Positional values keep their list boundaries: the list ["1"] followed by "2" hashes
        // differently from the single list ["1", "2"].
        Assert.NotEqual(Positional(new RuntimeValue([(RuntimeValue)"1"]), "2"), Positional(new RuntimeValue([(RuntimeValue)"1", "2"])));
    }
}

public class TemplateTests
{
    [Fact]
    public async Task RendersAppendTemplateActions()
    {
        // Each Append-Template adds its expanded text with no separator, and the set between them
        // makes $x available to the second, giving "Hello world" plus ", and y".
        var script = ExecutionEngine.Parser.Compiler.CompileText("Append-Template Hello $name; set $x = y; Append-Template \", and $x\";").Script!;
        var environment = new TextTemplateEnvironment { GetVariableContext = () => new DictionaryVariableContext(new() { ["$name"] = "world" }) };

        Assert.Equal("Hello world, and y", await new TextTemplateExecuter(environment, script).ExecuteAsync());

        var other = ExecutionEngine.Parser.Compiler.CompileText("Append-Template a; Other-Action;").Script!;
        // An action the template executer doesn't handle makes ExecuteAsync throw
        // ExecutionFailureException.
        await Assert.ThrowsAsync<ExecutionFailureException>(() => new TextTemplateExecuter(environment, other).ExecuteAsync());
    }
}
