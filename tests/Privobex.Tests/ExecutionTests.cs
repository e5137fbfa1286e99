using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Variables;
using Privobex.Host;

namespace Privobex.Tests;

internal static class ExecutionTestsHost
{
    /// <summary>
    /// Runs a script in the host stand-in, with a Record action that logs its evaluated positional
    /// argument, and a Fail-Action that fails.
    /// </summary>
    public static async Task<(ExecutionStatus Status, string Log)> RunAsync(string script, Action<ScriptHost>? setUp = null)
    {
        var output = new StringWriter();
        var host = new ScriptHost(output);
        // Record evaluates its first positional argument in the current context, so variables,
        // list items and map entries in it are expanded. It logs at Information, which prints as
        // "[Information] recorded value".
        host.Actions["Record"] = async (action, context, log) =>
        {
            var value = await ProcessedString.Parse(action.PositionalArguments[0]).EvaluateValueAsync(host.GetVariableEvaluationContext(context));
            log.Log(LogLevel.Information, "recorded " + value);
            return ExecutionStatus.Normal;
        };
        // Fail-Action logs nothing and only returns Error. The theory below expects the engine to
        // turn that into Fault.
        host.Actions["Fail-Action"] = (_, _, _) => Task.FromResult(ExecutionStatus.Error);
        // setUp runs before the script, so a test can add actions such as Wait that the script
        // calls.
        setUp?.Invoke(host);

        var compiled = host.Compile(script);
        // A failed compile prints its errors and gives null, so this stops the test before
        // anything runs.
        Assert.NotNull(compiled);
        var status = await host.ExecuteAsync(compiled);
        return (status, output.ToString());
    }
}

public class ExecutionTests
{
    private static Task<(ExecutionStatus Status, string Log)> RunAsync(string script) => ExecutionTestsHost.RunAsync(script);

    [Fact]
    public async Task ExecutesScript()
    {
        // Each Record adds one expected line. The lines are compared exactly, after the
        // Information prefix is stripped.
        var (status, log) = await RunAsync("""
            set $name = world;
            set @list = @(a, b);
            set %map = %(k: v);
            if $name == world && !false || $name != world { Record yes; } else { Record no; }
            foreach $item in @list { Record $item; }
            try { throw boom; } catch { Record caught; }
            template T<$x, out $y> { set global $g = $x; set $y = got $x; }
            call T(x: 1, y => $result);
            Record "$result $g %map.k %map.K";
            with retry = 1 { Record retried; }
            with async = t1 { with lock = L { Record async; } }
            await t1;
            with timeout = 5 { warn; }
            """);

        // Warning comes from the final warn, which adds no line to the expected list. The thrown
        // boom is caught and logged as [Error], yet the expected status is not Error. Both %map.k
        // and %map.K give v, so map keys are expected to match without regard to case.
        Assert.Equal(ExecutionStatus.Warning, status);
        Assert.Equal(
            ["recorded yes", "recorded a", "recorded b", "[Error] boom", "recorded caught", "recorded got 1 1 v v", "recorded retried", "recorded async"],
            log.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Replace("[Information] ", "")));
    }

    /// <summary>
    /// continued tells whether the statement after the failing one ran. error sets Error and goes
    /// on, and fail, throw and a failing action stop with Fault; catch does not run after fail. A
    /// failing action inside try, or an awaited async block inside try, is caught and leaves
    /// Normal. An async block that fails and is not awaited still makes the script Fault, while the
    /// following statement runs.
    /// </summary>
    [Theory]
    [InlineData("error; Record after;", ExecutionStatus.Error, true)]
    [InlineData("fail; Record after;", ExecutionStatus.Fault, false)]
    [InlineData("throw; Record after;", ExecutionStatus.Fault, false)]
    [InlineData("error; force normal; Record after;", ExecutionStatus.Normal, true)]
    [InlineData("try { fail; } catch { Record after; }", ExecutionStatus.Fault, false)]
    [InlineData("Fail-Action; Record after;", ExecutionStatus.Fault, false)]
    [InlineData("try { Fail-Action; } catch { Record after; }", ExecutionStatus.Normal, true)]
    [InlineData("with async { Fail-Action; } Record after;", ExecutionStatus.Fault, true)]
    [InlineData("with async = t { Fail-Action; } try { await t; } catch { Record after; }", ExecutionStatus.Normal, true)]
    public async Task StatusFollowsTheStatements(string script, ExecutionStatus expected, bool continued)
    {
        var (status, log) = await RunAsync(script);

        Assert.Equal(expected, status);
        Assert.Equal(continued, log.Contains("recorded after"));
    }

    [Fact]
    public async Task RetryRunsTheBlockAgainAndThenFails()
    {
        var (status, log) = await RunAsync("with retry = 2 { Record try; Fail-Action; }");

        // Retry 2 means one run and two retries, so recorded try appears 3 times. Splitting on it
        // gives 4 pieces, hence the minus one.
        Assert.Equal(ExecutionStatus.Fault, status);
        Assert.Equal(3, log.Split("recorded try").Length - 1);
    }

    [Fact]
    public async Task UndeclaredVariableAndUnknownActionAreReported()
    {
        var (status, log) = await RunAsync("Record $missing;");
        // An unresolved variable faults the script.
        Assert.Equal(ExecutionStatus.Fault, status);
        Assert.Contains("Could not resolve variable $missing", log);

        (status, log) = await RunAsync("No-Such-Action;");
        // An unknown action reaches ScriptHost.ExecuteActionAsync, which logs this message and
        // returns Error, and the script ends in Fault as with Fail-Action.
        Assert.Equal(ExecutionStatus.Fault, status);
        Assert.Contains("Unknown action: No-Such-Action", log);
    }

    [Fact]
    public async Task AsyncBlocksRunApartAndLocksExcludeEachOther()
    {
        // Both async blocks take the same lock, and which one runs first is not fixed. The test
        // therefore checks that each block's two lines are adjacent rather than which pair comes
        // first.
        var (status, log) = await RunAsync("""
            with async { with lock = L { Record one; Record one; } }
            with async { with lock = L { Record two; Record two; } }
            await;
            Record done;
            """);

        Assert.Equal(ExecutionStatus.Normal, status);
        var records = log.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        // await without a name waits for both blocks, so done is the last line.
        Assert.Equal("[Information] recorded done", records[^1]);
        Assert.True(records[0] == records[1] && records[2] == records[3], log);

        // A lock that timed out before it was taken is not released for its holder.
        (status, log) = await ExecutionTestsHost.RunAsync("""
            with async { with lock = L { Record one; Wait 3000; Record two; } }
            Wait 1000;
            try { with lock = L, timeout = 1 { Record never; } } catch { Record timed; }
            with lock = L { Record three; }
            await;
            """, host => host.Actions["Wait"] = async (action, _, _) => { await Task.Delay(int.Parse(action.PositionalArguments[0])); return ExecutionStatus.Normal; });
        // The async block holds L for about 3000 ms from the start. After 1000 ms the main flow
        // tries L with timeout 1, fails and records timed. The next lock on L must then wait until
        // the holder records two and leaves.
        Assert.Equal(ExecutionStatus.Normal, status);
        Assert.True(log.IndexOf("recorded two") < log.IndexOf("recorded three"), log);
    }
}
