/*
 * Checks Compiler.CompileText on script text: the statement types and properties it builds, the
 * header lines it returns, templates, token offsets, and the errors with line numbers it reports,
 * in which case Script is null. It also checks that Compiler.Validate runs extra handlers over
 * each statement. Finally it checks that writing a compiled script with ScriptWriter, with or
 * without indentation, and compiling the text again yields the same statement types.
 */
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Parser;

namespace Privobex.Tests;

public class ParserTests
{
    /// <summary>
    /// The ##AH: line comes back in AdditionalHeaders rather than as a statement, and the "# says
    /// hello" comment becomes the Description of the set statement after it. The if/else counts as
    /// a single top-level statement.
    /// </summary>
    private const string Script = """
        ##AH:UseTextMode
        # says hello
        set $name = world;
        set @list = @(a, b);
        set %map = %(k: v);
        if $name == world && !$flag
        {
            Log-Information Hello $name;
        }
        else
        {
            warn;
        }
        foreach $item in @list
        {
            Ns::Do-Thing $item (Count: 2, Result => $out);
        }
        try
        {
            Other-Thing;
        }
        catch
        {
            error;
        }
        with retry = 2, async = tok
        {
            call Greet(Who: $name, Greeting => $g);
        }
        await tok;
        template Greet<$Who, out $Greeting>
        {
            set $Greeting = hi $Who;
        }
        """;

    [Fact]
    public void CompilesStatementsAndHeaders()
    {
        var result = Compiler.CompileText(Script);

        Assert.Empty(result.Errors);
        Assert.Equal("UseTextMode", Assert.Single(result.AdditionalHeaders));
        var statements = result.Script.Statements;
        // One assertion per top-level statement, in order. The && condition is parsed into an
        // AndPredicate.
        Assert.Collection(statements,
            s => Assert.Equal("says hello", Assert.IsType<AssignVariableStatement>(s).Description),
            s => Assert.Equal("@(a, b)", Assert.IsType<AssignVariableStatement>(s).VariableValue),
            s => Assert.Equal("%map", Assert.IsType<AssignVariableStatement>(s).TargetExpression),
            s => Assert.IsType<AndPredicate>(Assert.IsType<PredicateStatement>(s).Predicate),
            s =>
            {
                var action = Assert.IsType<ActionStatement>(Assert.IsType<IterationBlockStatement>(s).Body.Statements.Single());
                Assert.Equal("Ns::Do-Thing", action.ActionName.FullName);
                Assert.Equal("$item", Assert.Single(action.PositionalArguments));
                // The script writes Count, but the lookup uses "count", so named arguments are
                // matched without regard to case.
                Assert.Equal("2", action.Arguments["count"]);
                Assert.Equal("$out", action.OutArguments["Result"].ToString());
            },
            s => Assert.IsType<TryStatement>(s),
            s =>
            {
                var with = Assert.IsType<ExecutionDirectiveStatement>(s);
                // "with retry = 2, async = tok" becomes RetryCount 2 and AsyncToken "tok" on the
                // directive that wraps the call.
                Assert.Equal(2, with.RetryCount);
                Assert.Equal("tok", with.AsyncToken);
                var call = Assert.IsType<CallTemplateStatement>(with.Body.Statements.Single());
                Assert.Equal("$g", call.OutArguments["Greeting"].ToString());
            },
            s => Assert.Equal("tok", Assert.IsType<AwaitStatement>(s).Token));
        // The template declared as Greet is found under "greet", and the out marker on $Greeting
        // sets IsOut.
        Assert.True(result.Script.Templates["greet"].Parameters["Greeting"].IsOut);

        // The first Read returns the foreach keyword and the second returns the variable. Its
        // offset of 8 is the zero-based character position just past "foreach ".
        var reader = new ExecutionEngine.Parser.Tokenizer.TokenReader("foreach $item in @list { }");
        reader.Read();
        var variable = reader.Read()!;
        Assert.Equal(("$item", 8), (variable.Text, variable.Location.Offset));
    }
}

public class ParserErrorAndRoundTripTests
{
    [Fact]
    public void MistakeGivesErrorWithLineAndNoScript()
    {
        var result = Compiler.CompileText("set $a = 1;\nset $b 2;\n");

        Assert.Null(result.Script);
        var error = Assert.Single(result.Errors);
        Assert.Equal(ScriptErrorLevel.Error, error.Level);
        Assert.Equal(2, error.LineNumber);

        // A brace left open reports End of file at the last line holding text: 3 here and 2 in the
        // following case.
        var unclosed = Compiler.CompileText("if $a\n{\n    warn;\n");
        Assert.Null(unclosed.Script);
        Assert.Contains(unclosed.Errors, e => e.Message.Contains("End of file") && e.LineNumber == 3);
        Assert.Equal(2, Assert.Single(Compiler.CompileText("set $a = 1;\nif $a == 1 {").Errors).LineNumber);
    }

    [Theory]
    [InlineData("set $a = 1;\nif $a == {\n}")]
    [InlineData("set $a = 1;\nforeach $x @(1, 2) { }")]
    [InlineData("set $a = 1;\nGreet x (Greeting => notavar);")]
    [InlineData("set $a = 1;\nGreet (Times: 1, Times: 2);")]
    [InlineData("set $a = 1;\ncall T (x: 1, x: 2);")]
    [InlineData("set $a = 1;\n}\nset $b = 2;")]
    public void MalformedStatementIsReportedAtItsLine(string text)
    {
        var result = Compiler.CompileText(text);

        Assert.Null(result.Script);
        Assert.Equal(2, Assert.Single(result.Errors).LineNumber);
    }

    [Fact]
    public void ValidateRunsBuiltInRulesAndHandlers()
    {
        var result = Compiler.CompileText("global $g = 1;\nLog-Information x;\nglobal $h;");
        Assert.Null(result.Script);
        Assert.Contains(result.Errors, e => e.Message.Contains("global") && e.LineNumber == 3);

        var script = Compiler.CompileText("Forbidden-Action;\nAllowed;").Script!;
        var errors = Compiler.Validate(script, (_, e) =>
        {
            if (e.Statement is ActionStatement { ActionName.Name: "Forbidden-Action" })
                e.AddError("not allowed");
        }).ToList();
        var error = Assert.Single(errors);
        Assert.Equal(1, error.LineNumber);

        // Iterating over a $ scalar variable produces an error that mentions "vector".
        Assert.Contains(Compiler.CompileText("foreach $x in $notAList { }").Errors, e => e.Message.Contains("vector"));
    }

    [Fact]
    public void WrittenScriptCompilesToTheSameStatements()
    {
        // Covers quoted text with a separator, a >> multi-line string, negated and or-ed
        // predicates, else if, execution directives, for server, loops, templates with defaults
        // and out parameters, and both action casings.
        var script = Compiler.CompileText("""
            # described
            set local $a = "two words; with separator";
            set %m.key = >>multi
            line>>;
            if !($a == x || $b != y) { force warn; } else if $c { throw oops; }
            with lock = !mutex, timeout = 5 { Run-It 'a, b' (Arg: @(1, 2), Out => @o); }
            for server web01 { foreach role in @roles { break; } }
            template T<$x = default, out $y> { return; }
            call T(x: 1);
            Greet;
            log-warning careful;
            """).Script!;

        // Writing the recompiled script must give the same text as the first write, and the
        // statement types must match in EnumerateStatements order.
        var first = Write(script);
        var recompiled = Compiler.CompileText(first);
        Assert.Empty(recompiled.Errors);
        Assert.Equal(first, Write(recompiled.Script!));
        Assert.Equal(script.EnumerateStatements().Select(s => s.GetType()), recompiled.Script!.EnumerateStatements().Select(s => s.GetType()));

        // A ScriptWriter without Indent still produces text that compiles to the same statement
        // types.
        using var unindented = new StringWriter();
        script.Write(new ScriptWriter(unindented));
        Assert.Equal(script.EnumerateStatements().Select(s => s.GetType()), Compiler.CompileText(unindented.ToString()).Script!.EnumerateStatements().Select(s => s.GetType()));
    }

    private static string Write(ScopedStatementBlock script)
    {
        using var text = new StringWriter();
        script.Write(new ScriptWriter(text) { Indent = true, TabSize = 4 });
        return text.ToString();
    }
}
