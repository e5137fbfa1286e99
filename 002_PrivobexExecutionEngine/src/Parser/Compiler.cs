using Privobex.ExecutionEngine.Parser.Processor;
using Privobex.ExecutionEngine.Parser.Tokenizer;

namespace Privobex.ExecutionEngine.Parser;

/// <summary>
/// Parses OtterScripts and turns them into intermediate representations.
/// </summary>
public static class Compiler
{
    /// <summary>
    /// Event that allows validation of statements created by the compiler, for extensions which
    /// would like to emit errors when a statement is misused.
    /// </summary>
    public static event EventHandler<ValidateStatementEventArgs>? GlobalValidateStatement;

    /// <summary>
    /// Parses a script from a text source.
    /// </summary>
    /// <param name="reader">Text reader that contains the contents of an OtterScript file.</param>
    /// <returns>Result of the parse operation.</returns>
    public static ScriptProcessorOutput Compile(TextReader reader)
    {
        ArgumentNullException.ThrowIfNull(reader);

        var output = TokenProcessor.ProcessDocument(new TokenReader(reader));
        // Validation runs only when parsing produced a script. Otherwise the parse output is
        // returned unchanged.
        if (output.Script != null)
        {
            // Validate is lazy, so its results are collected once here. Without this, both All and
            // Concat would run the whole validation again, including the handlers.
            var errors = new List<ScriptErrorInfo>(Validate(output.Script));

            // Any Error-level validation result drops the script, while warnings keep it. Parse
            // errors are listed before validation errors.
            return new ScriptProcessorOutput(
                errors.All(e => e.Level != ScriptErrorLevel.Error) ? output.Script : null,
                output.Errors.Concat(errors),
                output.AdditionalHeaders
            );
        }
        else
        {
            return output;
        }
    }
    /// <summary>
    /// Parses a script from a stream.
    /// </summary>
    /// <param name="stream">Stream that contains the contents of an OtterScript file.</param>
    /// <returns>Result of the parse operation.</returns>
    public static ScriptProcessorOutput Compile(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);

        return Compile(new StreamReader(stream));
    }
    /// <summary>
    /// Parses a script from a file.
    /// </summary>
    /// <param name="fileName">The file to open for reading.</param>
    /// <returns>Result of the parse operation.</returns>
    public static ScriptProcessorOutput Compile(string fileName)
    {
        // An empty file name is rejected with ArgumentNullException, the same as null.
        if (string.IsNullOrEmpty(fileName))
            throw new ArgumentNullException(nameof(fileName));

        using var reader = File.OpenText(fileName);
        return Compile(reader);
    }
    /// <summary>
    /// Parses a script from a string.
    /// </summary>
    /// <param name="script">Script text.</param>
    /// <returns>Result of the parse operation.</returns>
    public static ScriptProcessorOutput CompileText(string? script)
    {
        // A null script compiles as empty text.
        using var sr = new StringReader(script ?? string.Empty);
        return Compile(sr);
    }

    /// <summary>
    /// Validates a statement.
    /// </summary>
    /// <param name="script">Script to validate.</param>
    /// <param name="validateStatement">Event to trigger when validating a statement.</param>
    /// <param name="skipGlobalValidation">True to skip validating with <see cref="GlobalValidateStatement"/>.</param>
    public static IEnumerable<ScriptErrorInfo> Validate(ScopedStatementBlock script, EventHandler<ValidateStatementEventArgs>? validateStatement = null, bool skipGlobalValidation = false)
    {
        // Validate is an iterator, so this check runs on the first enumeration, not at the call.
        ArgumentNullException.ThrowIfNull(script);

        // When both are present, the global handlers run before the caller's handler.
        var handler = skipGlobalValidation ? null : GlobalValidateStatement;
        if (handler != null && validateStatement != null)
            handler = handler + validateStatement;
        else
            handler ??= validateStatement;           

        foreach (var context in script.Traverse())
        {
            var statements = context.Scope.Statements;
            for (int i = 0; i < statements.Length; i++)
            {
                var statement = statements[i];
                // Each statement's own checks are reported before any errors from the handlers.
                foreach (var err in statement.ValidateInternal(context))
                    yield return err;

                if (handler != null)
                {
                    // Handlers receive the statement's index within its scope's statement list,
                    // not the statement object.
                    var e = new ValidateStatementEventArgs(context, i);
                    handler(null, e);

                    if (e.Errors != null)
                    {
                        foreach (var err in e.Errors)
                            yield return err;
                    }
                }
            }
        }
    }
}
