using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Parser;

namespace Privobex.Tests;

public class ParserTests
{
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
                Assert.Equal("2", action.Arguments["count"]);
                Assert.Equal("$out", action.OutArguments["Result"].ToString());
            },
            s => Assert.IsType<TryStatement>(s),
            s =>
            {
                var with = Assert.IsType<ExecutionDirectiveStatement>(s);
                Assert.Equal(2, with.RetryCount);
                Assert.Equal("tok", with.AsyncToken);
                var call = Assert.IsType<CallTemplateStatement>(with.Body.Statements.Single());
                Assert.Equal("$g", call.OutArguments["Greeting"].ToString());
            },
            s => Assert.Equal("tok", Assert.IsType<AwaitStatement>(s).Token));
        Assert.True(result.Script.Templates["greet"].Parameters["Greeting"].IsOut);
    }
}
