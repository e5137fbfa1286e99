/*
 * Parses a stream of script tokens into a tree of statement blocks and named templates by
 * recursive descent, and collects parse diagnostics along the way. ProcessDocument builds one
 * processor per reader and parses the top level with ProcessBlock, which hands each statement
 * start to ProcessStatementOrMethod; that method dispatches on the first token to a
 * construct-specific method, and those call ProcessBlock again for every braced body. Lookahead
 * uses Read plus Unread to push one token back. Recoverable problems go into the shared errors
 * list and parsing continues; fatal ones throw ScriptProcessorException, which ends the whole
 * parse and is caught only in ProcessDocument.
 */
using System.Text;
using System.Text.RegularExpressions;
using Privobex.ExecutionEngine.Parser.Tokenizer;

namespace Privobex.ExecutionEngine.Parser.Processor;

public sealed class TokenProcessor
{
    /// <summary>
    /// Shared by every parse method; each Read advances it, so the order of calls across methods
    /// decides which token each method sees.
    /// </summary>
    private readonly TokenReader reader;
    /// <summary>
    /// Collects tokenizer errors, logged parse errors and the one fatal exception, in the order
    /// they occur; any entry at Error level makes ProcessDocument return no root block.
    /// </summary>
    private readonly List<ScriptErrorInfo> errors = [];
    /// <summary>
    /// Private so that a processor only comes from ProcessDocument, which builds a new one for each
    /// reader.
    /// </summary>
    private TokenProcessor(TokenReader reader)
    {
        this.reader = reader;
        // Routes tokenizer diagnostics into the same list as parse errors, so the caller sees both
        // together.
        this.reader.TokenError += this.Reader_TokenError;
    }

    /// <summary>
    /// Parses a whole document and always returns an output object instead of throwing for script
    /// errors. A fatal parse error is turned into one Error entry. The root block is dropped
    /// whenever any Error-level entry exists, even if parsing finished, so a caller gets either a
    /// tree with no errors or the error list alone; warnings do not suppress the tree.
    /// </summary>
    public static ScriptProcessorOutput ProcessDocument(TokenReader tokenReader)
    {
        ArgumentNullException.ThrowIfNull(tokenReader);

        var processor = new TokenProcessor(tokenReader);
        ScopedStatementBlock? rootBlock = null;

        try
        {
            // False lets the top level end at end of input instead of requiring a closing brace.
            rootBlock = processor.ProcessBlock(false);
        }
        catch (ScriptProcessorException ex)
        {
            processor.errors.Add(new ScriptErrorInfo(ScriptErrorLevel.Error, ex.Message, ex.Location));
        }

        var hasErrors = processor.errors.Any(e => e.Level == ScriptErrorLevel.Error);
        // Lazy query: it is not run here but each time the output enumerates it. Only header
        // comments whose start matches the regex count; the text after the match is trimmed, and
        // empty results are skipped, so a matching comment with nothing after it adds no
        // requirement.
        var requirements = from t in tokenReader.HeaderComments
                           let m = TokenReader.AHCommentRegex().Match(t.Text)
                           where m.Success
                           let r = t.Text[m.Length..].Trim()
                           where !string.IsNullOrEmpty(r)
                           select r;


        return new ScriptProcessorOutput(hasErrors ? null : rootBlock, processor.errors, requirements);
    }

    /// <summary>
    /// Reads statements until a '}' or end of input; the caller must already have consumed the
    /// opening '{'. Templates and statements are collected into separate lists. The closing '}' is
    /// consumed here, so callers continue right after the block.
    /// </summary>
    private ScopedStatementBlock ProcessBlock(bool requiresEndBlock = true)
    {
        var statements = new List<Statement>();
        var templates = new List<NamedTemplate>();

        // True when the next token may start a statement. After a statement that needs a separator
        // it becomes false, and only ';' may follow.
        var isFirstToken = true;

        var next = this.reader.Read();
        while (next != null && next.Type != TokenType.EndBlock)
        {
            if (next.Type == TokenType.StatementSeparator)
            {
                // A ';' re-enables a statement start; repeated separators are accepted as empty.
                isFirstToken = true;
            }
            else if (isFirstToken)
            {
                // The token is pushed back so ProcessStatementOrMethod can read it as its own
                // first token.
                this.reader.Unread(next);
                var statement = this.ProcessStatementOrMethod();
                if (statement is NamedTemplate method)
                {
                    // A template leaves isFirstToken true, so a statement may follow it with no
                    // ';' between.
                    templates.Add(method);
                }
                else if (statement is Statement stmt)
                {
                    statements.Add(stmt);
                    // When ProcessStatementOrMethod returns null (an unknown token, or a try
                    // without catch), neither list changes and isFirstToken stays true.
                    isFirstToken = !stmt.RequiresStatementSeparator;
                }
            }
            else
            {
                // Recovery: the error is logged, the token is pushed back and treated as a new
                // statement start, so one missing ';' yields one error instead of stopping the
                // parse.
                this.LogError("Expected ;", next);
                this.reader.Unread(next);
                isFirstToken = true;
            }

            next = this.reader.Read();
        }

        // A null token means end of input. That is an error only for nested blocks, reported at the
        // last token read. The top-level call passes false so the document may end without a '}'.
        if (next == null && requiresEndBlock)
            throw new ScriptProcessorException("End of file reached inside block.", this.reader.LastToken);
        // At the top level an EndBlock has no matching '{'.
        if (next != null && !requiresEndBlock)
            throw new ScriptProcessorException("Unexpected token: " + next.Text, next);

        return new ScopedStatementBlock(statements, templates);
    }

    /// <summary>
    /// Parses one statement or template starting at the next token and returns a NamedTemplate, a
    /// Statement, or null. Keyword matching ignores case. Unknown keywords throw; an Unknown token
    /// is logged and skipped; any other token type yields null.
    /// </summary>
    private object? ProcessStatementOrMethod()
    {
        var first = this.reader.Read();
        if (first == null)
            return null;

        Statement? statement = null;
        NamedTemplate? template = null;

        // Comments seen before the first token become the statement's description; clearing them
        // here keeps them from attaching to statements nested inside this one.
        var description = ExtractDescription(this.reader.PreviousComments);
        this.reader.ClearComments();

        if (first.Type == TokenType.Keyword)
        {
            // "module" and "template" are parsed the same way.
            if (string.Equals(first.Text, "module", StringComparison.OrdinalIgnoreCase))
                template = this.ProcessTemplate();
            else if (string.Equals(first.Text, "template", StringComparison.OrdinalIgnoreCase))
                template = this.ProcessTemplate();
            else if (string.Equals(first.Text, "if", StringComparison.OrdinalIgnoreCase))
                statement = this.ProcessPredicate();
            else if (string.Equals(first.Text, "set", StringComparison.OrdinalIgnoreCase))
                statement = this.ProcessAssignVariable();
            else if (string.Equals(first.Text, "global", StringComparison.OrdinalIgnoreCase))
                statement = this.ProcessDeclareGlobalVariable();
            else if (string.Equals(first.Text, "for", StringComparison.OrdinalIgnoreCase))
                statement = this.ProcessSetContextBlock();
            else if (string.Equals(first.Text, "foreach", StringComparison.OrdinalIgnoreCase))
                statement = this.ProcessIterationBlock();
            else if (string.Equals(first.Text, "call", StringComparison.OrdinalIgnoreCase))
                statement = this.ProcessCall();
            else if (string.Equals(first.Text, "throw", StringComparison.OrdinalIgnoreCase))
                statement = this.ProcessThrow();
            else if (string.Equals(first.Text, "warn", StringComparison.OrdinalIgnoreCase))
                statement = new WarnStatement(false);
            else if (string.Equals(first.Text, "force", StringComparison.OrdinalIgnoreCase))
            {
                // Only "force warn" and "force normal" are accepted. For example "force warn"
                // gives WarnStatement(true), "force normal" gives NormalStatement, and "force foo"
                // logs an error, pushes "foo" back and still produces a NormalStatement so parsing
                // continues.
                var badToken = this.reader.Read();
                if (badToken is null || badToken.Type != TokenType.Keyword || (!string.Equals(badToken.Text, "warn", StringComparison.OrdinalIgnoreCase) && !string.Equals(badToken.Text, "normal", StringComparison.OrdinalIgnoreCase)))
                {
                    this.LogError("Expected \"warn\" or \"normal\" after \"force\" keyword.", first);
                    if (badToken is not null)
                        this.reader.Unread(badToken);
                }

                statement = string.Equals(badToken?.Text, "warn", StringComparison.OrdinalIgnoreCase)
                    ?
                    new WarnStatement(true)
                    : new NormalStatement();
            }
            else if (string.Equals(first.Text, "error", StringComparison.OrdinalIgnoreCase))
                statement = new ErrorStatement();
            else if (string.Equals(first.Text, "fail", StringComparison.OrdinalIgnoreCase))
                statement = new FailStatement();
            else if (string.Equals(first.Text, "normal", StringComparison.OrdinalIgnoreCase))
            {
                // Logged with no token, so this error carries no location; a statement is still
                // produced so the block keeps parsing.
                this.LogError("Expected \"force\" keyword before \"normal\" keyword.");
                statement = new NormalStatement();
            }
            else if (string.Equals(first.Text, "break", StringComparison.OrdinalIgnoreCase))
                statement = new BreakStatement();
            else if (string.Equals(first.Text, "continue", StringComparison.OrdinalIgnoreCase))
                statement = new ContinueStatement();
            else if (string.Equals(first.Text, "return", StringComparison.OrdinalIgnoreCase))
                statement = new ReturnStatement();
            else if (string.Equals(first.Text, "with", StringComparison.OrdinalIgnoreCase))
                statement = this.ProcessExecutionDirectiveBlock();
            else if (string.Equals(first.Text, "try", StringComparison.OrdinalIgnoreCase))
                statement = this.ProcessTryCatchBlock();
            else if (string.Equals(first.Text, "await", StringComparison.OrdinalIgnoreCase))
                statement = this.ProcessAwait();
            else if (string.Equals(first.Text, "log-debug", StringComparison.OrdinalIgnoreCase))
                statement = this.ProcessLog(LogLevel.Debug);
            else if (string.Equals(first.Text, "log-information", StringComparison.OrdinalIgnoreCase))
                statement = this.ProcessLog(LogLevel.Information);
            else if (string.Equals(first.Text, "log-warning", StringComparison.OrdinalIgnoreCase))
                statement = this.ProcessLog(LogLevel.Warning);
            else if (string.Equals(first.Text, "log-error", StringComparison.OrdinalIgnoreCase))
                statement = this.ProcessLog(LogLevel.Error);
            else
                throw new ScriptProcessorException("Unexpected keyword.", first);
        }
        else if (first.Type == TokenType.ActionName || first.Type == TokenType.Namespace)
        {
            // An action may start with its bare name or with a namespace that ProcessAction
            // expects to be followed by '::'.
            statement = this.ProcessAction(first);
        }
        else if (first.Type == TokenType.BeginBlock)
        {
            // The '{' is already consumed here, which is what ProcessBlock requires.
            statement = this.ProcessAnonymousBlock();
        }
        else if (first.Type == TokenType.Unknown)
        {
            this.LogError("Unexpected token: " + first.Text, first);
            return null;
        }

        // Templates are returned before location and description are set, so they carry neither.
        if (template != null)
            return template;

        if (statement != null)
        {
            // Location and description are attached here, not in the construct methods, so
            // statements built directly elsewhere (such as an else-if predicate) do not get them.
            statement.Location = first.Location;
            statement.Description = description;
            return statement;
        }

        return null;
    }
    /// <summary>
    /// A log statement needs exactly one String token as its message; anything else is fatal.
    /// </summary>
    private LogStatement ProcessLog(LogLevel level)
    {
        var t = this.reader.Read();
        Ensure(t, "Expected log message.", TokenType.String);
        return new LogStatement(level, t.Text);
    }
    /// <summary>
    /// Parses "name &lt;args&gt; { body }" after the keyword; the argument list is optional. Each
    /// argument is a variable name, optionally preceded by the keyword "out" and optionally
    /// followed by "=" and a String default. For example "&lt;a, out b, c = "x"&gt;" gives a, b as
    /// out, and c with default "x".
    /// </summary>
    private NamedTemplate ProcessTemplate()
    {
        var token = this.reader.Read();
        if (token == null || token.Type != TokenType.TemplateName)
            throw new ScriptProcessorException("Expected template name.", token);

        var next = this.reader.Read() ?? throw new ScriptProcessorException("Unexpected end of file.");
        var args = new List<TemplateArgumentInfo>();

        if (next is { Type: TokenType.BeginTemplateArgumentList })
        {
            var p = this.reader.Read() ?? throw new ScriptProcessorException("Unexpected end of file.");
            while (p != null && p.Type != TokenType.EndTemplateArgumentList)
            {
                Ensure(p, "Expected template argument name.", TokenType.VariableName, TokenType.Keyword);
                // "out" is the only keyword accepted in argument position.
                if (p.Type == TokenType.Keyword && !string.Equals(p.Text, "out", StringComparison.OrdinalIgnoreCase))
                    throw new ScriptProcessorException("Expected template argument name.", p);

                var outParam = p.Type == TokenType.Keyword;
                var name = p;
                if (outParam)
                {
                    name = this.reader.Read();
                    Ensure(name, "Expected template argument name.", TokenType.VariableName);
                }

                Token? defaultValue = null;
                // Lookahead for '='; any other token is pushed back and checked below as ',' or
                // '>'.
                var separator = this.reader.Read();
                if (separator == null) throw new ScriptProcessorException("Expected , or >", name);
                if (separator.Type == TokenType.TemplateDefaultArgumentValueSeparator)
                {
                    defaultValue = this.reader.Read();
                    Ensure(defaultValue, "Expected default value for template argument after =", TokenType.String);
                }
                else
                {
                    this.reader.Unread(separator);
                }

                if (outParam)
                {
                    // An out argument with a default logs an error and the default is dropped,
                    // since only the name and out flag are stored.
                    if (defaultValue != null)
                        this.LogError("Keyword \"out\" cannot be used with a template argument that has a default value.", defaultValue);
                    args.Add(new TemplateArgumentInfo(RuntimeVariableName.Parse(name.Text), isOut: true));
                }
                else
                {
                    args.Add(new TemplateArgumentInfo(RuntimeVariableName.Parse(name.Text), defaultValue: defaultValue?.Text));
                }
                p = this.reader.Read();
                // ',' moves to the next argument; '>' ends the loop through the while condition.
                Ensure(p, "Expected , or >", TokenType.ArgumentSeparator, TokenType.EndTemplateArgumentList);
                if (p.Type == TokenType.ArgumentSeparator)
                    p = this.reader.Read();
            }

            // The token after the list, or right after the name when there was no list, must be
            // '{'.
            next = this.reader.Read();
        }

        if (next?.Type != TokenType.BeginBlock)
            throw new ScriptProcessorException("Expected {", next);

        var body = this.ProcessBlock();

        return new NamedTemplate(token.Text, args, body);
    }
    /// <summary>
    /// Parses an action call after its first token. Accepted forms are "name;", "name "text";", and
    /// either of those with a parenthesised argument list instead of ';', each optionally prefixed
    /// by "ns::". A single String right after the name becomes a one-element default-value array.
    /// </summary>
    private ActionStatement ProcessAction(Token firstToken)
    {
        QualifiedName actionName;

        if (firstToken.Type == TokenType.Namespace)
        {
            Ensure(this.reader.Read(), "Expected ::", TokenType.ScopeResolutionOperator);

            var t2 = this.reader.Read();
            Ensure(t2, "Expected name", TokenType.ActionName);

            // Names go through GetStringReference so already-interned text shares one string
            // instance.
            actionName = new QualifiedName(GetStringReference(t2.Text), GetStringReference(firstToken.Text));
        }
        else
        {
            actionName = new QualifiedName(GetStringReference(firstToken.Text));
        }

        var p = this.reader.Read();
        Ensure(p, "Expected ( or ;", TokenType.BeginActionArgumentList, TokenType.StatementSeparator, TokenType.String);

        string? defaultValue = null;
        if (p.Type == TokenType.String)
        {
            defaultValue = p.Text;
            p = this.reader.Read();
            Ensure(p, "Expected ( or ;", TokenType.BeginActionArgumentList, TokenType.StatementSeparator);
        }

        if (p.Type == TokenType.StatementSeparator)
        {
            // The ';' is pushed back so ProcessBlock sees it and allows the next statement; both
            // argument dictionaries are null in this form.
            this.reader.Unread(p);
            return new ActionStatement(actionName, null, defaultValue == null ? null : new[] { defaultValue });
        }

        // Argument names compare case-insensitively, so "Path" and "path" count as the same
        // argument. Duplicates are detected within each dictionary separately.
        Dictionary<string, string>? arguments = new(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, RuntimeVariableName>? argumentValues = new(StringComparer.OrdinalIgnoreCase);

        while (true)
        {
            var name = this.reader.Read();
            Ensure(name, "Expected argument name.", TokenType.ArgumentName, TokenType.EndActionArgumentList);
            if (name.Type == TokenType.EndActionArgumentList)
                break;

            var def = this.reader.Read();
            Ensure(def, "Expected : or =>", TokenType.ArgumentNameSeparator);

            var value = this.reader.Read();
            Ensure(value, "Expected argument value.", TokenType.String);

            // A ':' separator takes the value as a literal. The other separator form ("=>") takes
            // a variable name. A bad variable name or a repeated argument name is a parse error.
            if (!(def.Text == ":" ? arguments.TryAdd(GetStringReference(name.Text), value.Text) : argumentValues.TryAdd(GetStringReference(name.Text), ParseVariableName(value))))
                throw new ScriptProcessorException($"Argument \"{name.Text}\" was already specified.", name);

            var sep = this.reader.Read();
            Ensure(sep, "Expected , or )", TokenType.ArgumentSeparator, TokenType.EndActionArgumentList);
            // ')' is pushed back so the next pass reads it as the name token and leaves the loop;
            // this also makes an empty list "()" valid.
            if (sep.Type == TokenType.EndActionArgumentList)
                this.reader.Unread(sep);
        }

        return new ActionStatement(actionName, arguments, defaultValue == null ? null : new[] { defaultValue }, argumentValues);
    }

    /// <summary>
    /// Parses "call [ns::]Template;" or "call [ns::]Template(arg: "v", arg =&gt; "var")". It
    /// follows the same argument rules as ProcessAction, except there is no default-value form and
    /// names are not interned.
    /// </summary>
    private CallTemplateStatement ProcessCall()
    {
        QualifiedName templateName;

        var t = this.reader.Read();
        if (t != null && t.Type == TokenType.Namespace)
        {
            Ensure(this.reader.Read(), "Expected ::", TokenType.ScopeResolutionOperator);
            var t1 = this.reader.Read();
            Ensure(t1, "Expected template name.", TokenType.TemplateName);
            templateName = new QualifiedName(t1.Text, t.Text);
        }
        else
        {
            Ensure(t, "Expected template name.", TokenType.TemplateName);
            templateName = new QualifiedName(t.Text);
        }

        var p = this.reader.Read();
        Ensure(p, "Expected ( or ;", TokenType.BeginCallTemplateArgumentList, TokenType.StatementSeparator);
        if (p.Type == TokenType.StatementSeparator)
        {
            // Pushed back for ProcessBlock; no argument dictionaries are created in this form.
            this.reader.Unread(p);
            return new CallTemplateStatement(templateName, null, null);
        }
        Dictionary<string, string>? arguments = new(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, RuntimeVariableName>? argumentNames = new(StringComparer.OrdinalIgnoreCase);

        while (true)
        {
            var name = this.reader.Read();
            Ensure(name, "Expected argument name.", TokenType.ArgumentName, TokenType.EndCallTemplateArgumentList);
            if (name.Type == TokenType.EndCallTemplateArgumentList)
                break;

            var def = this.reader.Read();
            Ensure(def, "Expected : or =>", TokenType.ArgumentNameSeparator);

            var value = this.reader.Read();
            Ensure(value, "Expected argument value.", TokenType.String);

            if (!(def.Text == ":" ? arguments.TryAdd(name.Text, value.Text) : argumentNames.TryAdd(name.Text, ParseVariableName(value))))
                throw new ScriptProcessorException($"Argument \"{name.Text}\" was already specified.", name);

            var sep = this.reader.Read();
            Ensure(sep, "Expected , or )", TokenType.ArgumentSeparator, TokenType.EndCallTemplateArgumentList);
            if (sep.Type == TokenType.EndCallTemplateArgumentList)
                this.reader.Unread(sep);
        }

        return new CallTemplateStatement(templateName, arguments, argumentNames);
    }
    private AnonymousBlockStatement ProcessAnonymousBlock()
    {
        var body = this.ProcessBlock();
        return new AnonymousBlockStatement(body);
    }
    /// <summary>
    /// Parses "set [local|global] name = value". With no scope keyword the mode stays Default and
    /// the first String is the variable name.
    /// </summary>
    private AssignVariableStatement ProcessAssignVariable()
    {
        VariableAssignmentMode assignmentMode = VariableAssignmentMode.Default;

        var name1 = this.reader.Read();
        Ensure(name1, "Expected local, global, or variable name.", TokenType.String, TokenType.Keyword);
        Token? varName;

        if (name1.Type == TokenType.Keyword)
        {
            if (string.Equals(name1.Text, "local", StringComparison.OrdinalIgnoreCase))
                assignmentMode = VariableAssignmentMode.Local;
            else if (string.Equals(name1.Text, "global", StringComparison.OrdinalIgnoreCase))
                assignmentMode = VariableAssignmentMode.Global;
            else
                throw new ScriptProcessorException("Expected local, global, or variable name.", name1);

            varName = this.reader.Read();
            Ensure(varName, "Expected variable name.", TokenType.String);
        }
        else
        {
            varName = name1;
        }

        var p = this.reader.Read();
        Ensure(p, "Expected =", TokenType.VariableValueSeparator);

        var value = this.reader.Read();
        Ensure(value, "Expected variable value.", TokenType.String);

        try
        {
            // A FormatException from the statement's constructor is turned into a fatal parse
            // error located at the variable name.
            return new AssignVariableStatement(varName.Text, value.Text, assignmentMode);
        }
        catch (FormatException ex)
        {
            throw new ScriptProcessorException(ex.Message, varName);
        }
    }

    /// <summary>
    /// Parses "global name;" or "global name = value"; without a value the declaration carries
    /// null.
    /// </summary>
    private DeclareGlobalStatement ProcessDeclareGlobalVariable()
    {
        var name1 = this.reader.Read();
        Ensure(name1, "Expected variable name.", TokenType.String);

        var p = this.reader.Read();
        Ensure(p, "Expected = or ;", TokenType.VariableValueSeparator, TokenType.StatementSeparator);
        if (p.Type == TokenType.VariableValueSeparator)
        {
            var value = this.reader.Read();
            Ensure(value, "Expected variable value.", TokenType.String);

            try
            {
                return new DeclareGlobalStatement(name1.Text, value.Text);
            }
            catch (FormatException ex)
            {
                throw new ScriptProcessorException(ex.Message, name1);
            }
        }

        // The ';' belongs to ProcessBlock, so it is pushed back.
        this.reader.Unread(p);
        return new DeclareGlobalStatement(name1.Text, null);
    }

    /// <summary>
    /// Parses "foreach X in expr { ... }". The type of the first token chooses the result: a
    /// VariableName makes an IterationBlockStatement, a String makes a ContextIterationStatement
    /// whose expression text is interned.
    /// </summary>
    private Statement ProcessIterationBlock()
    {
        var name1 = this.reader.Read();
        Ensure(name1, "Expected variable name or context type.", TokenType.VariableName, TokenType.String);

        var t = this.reader.Read();
        // The "in" text is compared exactly, unlike the keyword checks elsewhere, which ignore
        // case.
        if (t == null || t.Type != TokenType.Keyword || t.Text != "in")
            throw new ScriptProcessorException("Expected \"in\".", t ?? name1);

        var valuesToken = this.reader.Read();
        Ensure(valuesToken, "Expected iteration expression.", TokenType.String, TokenType.VariableName);

        var p = this.reader.Read();
        Ensure(p, "Expected {", TokenType.BeginBlock);

        var body = this.ProcessBlock();

        if (name1.Type == TokenType.VariableName)
            return new IterationBlockStatement(name1.Text, valuesToken.Text, body);
        else
            return new ContextIterationStatement(name1.Text, GetStringReference(valuesToken.Text), body);
    }

    /// <summary>
    /// Parses "for type value { ... }"; the type string reuses an interned instance when one
    /// exists.
    /// </summary>
    private SetContextStatement ProcessSetContextBlock()
    {
        var type = this.reader.Read();
        Ensure(type, "Expected context type.", TokenType.String);

        var value = this.reader.Read();
        Ensure(value, "Expected context value.", TokenType.String);

        var p = this.reader.Read();
        Ensure(p, "Expected {", TokenType.BeginBlock);

        var body = this.ProcessBlock();

        return new SetContextStatement(string.IsInterned(type.Text) ?? type.Text, value.Text, body);
    }

    /// <summary>
    /// Parses "with key[=value], key ... { body }". A small state machine tracks the current key,
    /// whether '=' was seen, and its value. Misplaced tokens are logged and skipped instead of
    /// thrown, and a pair is stored when ',' or the end of the list is reached. A key with no
    /// value, or with '=' and nothing after it, is stored with a null value.
    /// </summary>
    private ExecutionDirectiveStatement ProcessExecutionDirectiveBlock()
    {
        var token = this.reader.Read();
        Ensure(token, "Expected execution directive flag.", TokenType.String);

        var flags = new Dictionary<string, Token?>(StringComparer.OrdinalIgnoreCase);
        Token? currentKey = null;
        Token? currentValue = null;
        var equalSeen = false;

        do
        {
            if (token.Type == TokenType.String)
            {
                if (currentKey == null)
                {
                    currentKey = token;
                }
                else if (equalSeen && currentValue == null)
                {
                    currentValue = token;
                }
                else
                {
                    this.LogError("Expected execution directive flag.", token);
                }
            }
            else if (token.Type == TokenType.WithKeyValueSeparator)
            {
                if (currentKey != null && currentValue == null && !equalSeen)
                {
                    equalSeen = true;
                }
                else
                {
                    this.LogError("Unexpected character: " + '=', token);
                }
            }
            else if (token.Type == TokenType.WithItemSeparator)
            {
                if (currentKey != null)
                {
                    // Keys compare case-insensitively, so "Retry" and "retry" in one list count as
                    // a repeat; the first value is kept.
                    if (!flags.TryAdd(currentKey.Text, currentValue))
                        this.LogError($"Execution directive \"{currentKey.Text}\" was already specified.", currentKey);
                }
                else
                {
                    this.LogError("Unexpected character: " + ',', token);
                }

                // Reset after every ',', including a misplaced one, so the next String starts a
                // new key.
                currentKey = null;
                equalSeen = false;
                currentValue = null;
            }
            else
            {
                throw new InvalidOperationException();
            }

            token = this.reader.Read();
        } while (token is { Type: TokenType.String or TokenType.WithItemSeparator or TokenType.WithKeyValueSeparator });

        // The last pair has no trailing ',', so it is stored here.
        if (currentKey != null)
        {
            if (!flags.TryAdd(currentKey.Text, currentValue))
                this.LogError($"Execution directive \"{currentKey.Text}\" was already specified.", currentKey);
        }

        var directives = new ExecutionDirective();
        // When parsing fails, including a bare "retry" with null text, TryParse leaves the count
        // at 0, so RetryCount becomes 0 after the error. A negative count is logged but still
        // assigned; for example "retry=-1" logs an error and stores -1.
        if (flags.TryGetValue("retry", out var retryToken))
        {
            if (int.TryParse(retryToken?.Text, out int retryCount))
            {
                if (retryCount < 0)
                    this.LogError("Retry count cannot be negative.", retryToken);
            }
            else
            {
                this.LogError("Invalid retry count.", retryToken);
            }
            directives.RetryCount = retryCount;
        }
        flags.Remove("retry");

        // Presence alone turns on async; a non-empty value is kept as the async token.
        if (flags.TryGetValue("async", out var asyncToken))
        {
            directives.Asynchronous = true;
            if (!string.IsNullOrEmpty(asyncToken?.Text))
                directives.AsyncToken = asyncToken.Text;
        }
        flags.Remove("async");

        if (flags.TryGetValue("lock", out var exclusiveToken))
        {
            directives.Exclusive = true;
            // A bare "lock" gives an empty token string rather than null.
            directives.ExclusiveToken = exclusiveToken?.Text ?? "";
        }
        flags.Remove("lock");

        // The value is in whole seconds: "timeout=30" gives 30 seconds. Negative or non-numeric
        // values log an error and leave Timeout null.
        if (flags.TryGetValue("timeout", out var timeoutToken))
        {
            TimeSpan? timeout = null;
            if (int.TryParse(timeoutToken?.Text, out int timeoutVal))
            {
                if (timeoutVal < 0)
                    this.LogError("Timeout cannot be negative.", timeoutToken);
                else
                    timeout = TimeSpan.FromSeconds(timeoutVal);
            }
            else
            {
                this.LogError("Invalid timeout.", timeoutToken);
            }

            directives.Timeout = timeout;
        }

        flags.Remove("timeout");

        // The known keys are removed above, so only unrecognised flags reach Flags, with value
        // text or null.
        directives.Flags = flags.ToDictionary(i => string.IsInterned(i.Key) ?? i.Key, i => i.Value?.Text, StringComparer.OrdinalIgnoreCase);

        // Also throws when input ends right after the directive list, because Ensure rejects a
        // null token.
        Ensure(token, "Expected {", TokenType.BeginBlock);

        var body = this.ProcessBlock();

        return new ExecutionDirectiveStatement(body, directives);
    }

    /// <summary>
    /// Both bodies are required. A missing "catch" logs an error, pushes the token back and returns
    /// null, so the try body is dropped and the caller's block continues with that token.
    /// </summary>
    private TryStatement? ProcessTryCatchBlock()
    {
        /*
            * try {
            * 
            * }
            * catch {
            * 
            * }
            */

        var t = this.reader.Read();
        // Ensure runs before ProcessBlock, so the '{' is consumed as ProcessBlock requires.
        Ensure(t, "Expected {", TokenType.BeginBlock);
        var body = this.ProcessBlock();

        t = this.reader.Read();
        if (t == null || t.Type != TokenType.Keyword || !string.Equals(t.Text, "catch", StringComparison.OrdinalIgnoreCase))
        {
            this.LogError("Expected \"catch\" keyword.", t);
            if (t != null)
                this.reader.Unread(t);
            return null;
        }

        t = this.reader.Read();
        Ensure(t, "Expected {", TokenType.BeginBlock);
        var catchBody = this.ProcessBlock();

        return new TryStatement(body, catchBody);
    }

    /// <summary>
    /// The condition is read from the same reader by PredicateProcessor, and then a braced body
    /// follows. "else if" recurses, and the nested predicate becomes the only statement of the else
    /// block, so a chain of else-ifs turns into nested blocks one level per "if".
    /// </summary>
    private PredicateStatement ProcessPredicate()
    {
        /*
        * if (foo)
        * {
        *
        * }
        * [else
        * {
        *
        * }]
        */
        var condition = PredicateProcessor.ReadPredicate(this.reader);

        var p = this.reader.Read();
        Ensure(p, "Expected {", TokenType.BeginBlock);

        var body1 = this.ProcessBlock();

        ScopedStatementBlock? body2 = null;
        var next = this.reader.Read();
        if (next != null)
        {
            if (next.Type == TokenType.Keyword && string.Equals("else", next.Text, StringComparison.OrdinalIgnoreCase))
            {
                var p1 = this.reader.Read();
                // Input ending right after "else" is fatal, reported at the "else" token.
                if (p1 == null)
                    throw new ScriptProcessorException("Unexpected end of file.", next);

                if (p1.Type == TokenType.BeginBlock)
                {
                    body2 = this.ProcessBlock();
                }
                else if (p1.Type == TokenType.Keyword && string.Equals(p1.Text, "if", StringComparison.OrdinalIgnoreCase))
                {
                    var elseIfStatement = this.ProcessPredicate();
                    body2 = new ScopedStatementBlock(new Statement[] { elseIfStatement });
                }
                else
                {
                    throw new ScriptProcessorException("Expected { or if after else.", next);
                }
            }
            else
            {
                // Not an else: the token is pushed back so the enclosing block handles it.
                this.reader.Unread(next);
            }
        }

        return new PredicateStatement(condition, body1, body2);
    }

    /// <summary>
    /// The String argument is optional. Any other token is pushed back, and end of input leaves the
    /// argument null.
    /// </summary>
    private AwaitStatement ProcessAwait()
    {
        var t = this.reader.Read();
        if (t != null && t.Type != TokenType.String)
        {
            this.reader.Unread(t);
            t = null;
        }

        return new AwaitStatement(t?.Text);
    }

    /// <summary>
    /// Same optional-String rule as ProcessAwait; without one the throw carries null text.
    /// </summary>
    private ThrowStatement ProcessThrow()
    {
        var t = this.reader.Read();
        if (t != null && t.Type != TokenType.String)
        {
            this.reader.Unread(t);
            t = null;
        }

        return new ThrowStatement(t?.Text);
    }

    /// <summary>
    /// Throws when the token is null or its type is not in the list. The NotNull attribute lets
    /// callers use the token as non-null after a call that returns.
    /// </summary>
    private static void Ensure([System.Diagnostics.CodeAnalysis.NotNull] Token? token, string message, params TokenType[] types)
    {
        if (token == null)
            throw new ScriptProcessorException(message, token);
        if (!types.Contains(token.Type))
            throw new ScriptProcessorException(message, token);
    }
    /// <summary>
    /// An invalid name, signalled by TryParse returning null, is fatal and reported at the value
    /// token.
    /// </summary>
    private static RuntimeVariableName ParseVariableName(Token value) => RuntimeVariableName.TryParse(value.Text) ?? throw new ScriptProcessorException($"Invalid variable name: {value.Text}", value);
    private void LogWarning(string message, Token? token = null) => this.Log(ScriptErrorLevel.Warning, message, token);
    private void LogError(string message, Token? token = null) => this.Log(ScriptErrorLevel.Error, message, token);
    /// <summary>
    /// The location is null when no token is given.
    /// </summary>
    private void Log(ScriptErrorLevel level, string message, Token? token)
    {
        this.errors.Add(new ScriptErrorInfo(level, message, token?.Location));
    }

    private void Reader_TokenError(object? sender, ScriptErrorEventArgs e) => this.errors.Add(e.Error);

    private static string? ExtractDescription(IList<Token> comments)
    {
        if (comments.Count == 0)
            return null;

        var sb = new StringBuilder();
        foreach (var comment in comments)
        {
            var text = comment.Text;
            if (text.StartsWith('#')) text = text[1..];
            else if (text.StartsWith("/*") || text.StartsWith("//")) text = text[2..];

            sb.AppendLine(text.Trim());
        }

        // Every loop pass appends a newline, so with at least one comment the length never goes
        // below the newline length.
        return sb.ToString(0, sb.Length - Environment.NewLine.Length);
    }

    /// <summary>
    /// Returns the interned instance when one already exists and otherwise returns the string
    /// unchanged, without adding it to the intern pool.
    /// </summary>
    private static string GetStringReference(string s) => string.IsInterned(s) ?? s;
}
