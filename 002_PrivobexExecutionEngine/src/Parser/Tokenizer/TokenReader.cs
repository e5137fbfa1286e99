/*
 * Turns script text into tokens on demand through a stack of tokenizer states that starts at
 * Block. Each state selects an ordered rule list from a table built once and shared by every
 * reader. The first rule that returns a result supplies the tokens, and that result can pop the
 * current state and push another, which decides which rules see the following text. Along the way
 * the reader raises TokenError for errors carried by tokens. In Block state it also collects
 * leading header comments and the latest run of comments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Privobex.ExecutionEngine.Parser.Tokenizer;

public sealed partial class TokenReader : IDisposable
{
    /// <summary>
    /// Built on first use and then reused by all instances, so the rule objects in it are shared
    /// across readers.
    /// </summary>
    private static readonly Lazy<SortedList<TokenizerState, TokenEvaluationRule[]>> rulesLookup = new(TokenizerRules.BuildRules);

    private readonly TextReader textReader;
    private readonly RewindableReader reader;

    private readonly Stack<TokenizerState> stateStack = new();
    private readonly Stack<Token> unread = new();
    private readonly List<Token> lastComments = new();
    private readonly List<Token> headerComments = new();

    private IEnumerator<Token>? currentTokenReader;
    private bool lastTokenWasComment;
    private bool inHeader = true;

    public TokenReader(TextReader textReader)
    {
        this.textReader = textReader ?? throw new ArgumentNullException(nameof(textReader));
        this.reader = new(textReader);
        this.stateStack.Push(TokenizerState.Block);
        this.SkipComments = true;
    }
    public TokenReader(string text)
        : this(new StringReader(text ?? string.Empty))
    {
    }

    internal event EventHandler<ScriptErrorEventArgs>? TokenError;

    public bool SkipComments { get; set; }
    public IList<Token> PreviousComments => this.lastComments;
    public IList<Token> HeaderComments => this.headerComments;

    internal Token? LastToken { get; private set; }

    public Token? Read() => this.Read(false);
    /// <summary>
    /// Comments are dropped here only when SkipComments is set; the comment bookkeeping in
    /// ReadNextInternal runs either way.
    /// </summary>
    public Token? Read(bool errorIfEnd)
    {
        var nextToken = this.ReadNextInternal();
        while (nextToken != null && this.SkipComments && nextToken.Type == TokenType.Comment)
            nextToken = this.ReadNextInternal();

        if (nextToken == null && errorIfEnd)
            throw new InvalidOperationException("End of file reached.");

        // At end of input LastToken keeps the previous token instead of becoming null.
        this.LastToken = nextToken ?? this.LastToken;
        return nextToken;
    }

    public void Unread(Token token) => this.unread.Push(token);

    public void ClearComments() => this.lastComments.Clear();

    public void Dispose()
    {
        this.textReader.Dispose();
        this.currentTokenReader?.Dispose();
    }

    [GeneratedRegex(@"^\s*##\s*AH:", RegexOptions.Compiled | RegexOptions.ExplicitCapture)]
    internal static partial Regex AHCommentRegex();

    private Token? ReadNextInternal()
    {
        // Tokens pushed back through Unread come out last-in first-out and bypass error reporting
        // and comment tracking.
        if (this.unread.Count > 0)
            return this.unread.Pop();

        // A rule may return several tokens or none, so rules keep being evaluated until the
        // current result has a token left to hand out.
        while (this.currentTokenReader == null || !this.currentTokenReader.MoveNext())
        {
            if (this.currentTokenReader != null)
            {
                this.currentTokenReader.Dispose();
                this.currentTokenReader = null;
            }

            var state = this.stateStack.Peek();
            var rules = rulesLookup.Value[state];
            TokenResultSet? results = null;

            this.reader.SkipWhiteSpace();

            if (this.reader.EndOfStream)
                return null;

            foreach (var rule in rules)
            {
                results = rule.EvaluateRule(this.reader);
                if (results is not null)
                    break;
            }

            // No rule matched, so one Unknown token is produced and the state does not change.
            if (results is null)
            {
                return this.ReadUnknownToken();
            }

            // The pop happens before the push, so a result that carries both replaces the current
            // state. For example, a name read in ForKeyword leaves ForContextValue on top.
            if (results.ExitState)
                this.stateStack.Pop();
            if (results.TargetState.HasValue)
                this.stateStack.Push(results.TargetState.Value);

            this.currentTokenReader = results.Tokens.GetEnumerator();
        }

        var token = this.currentTokenReader.Current;

        if (token != null && token.Errors.Length > 0)
        {
            foreach (var error in token.Errors)
                this.OnTokenError(new ScriptErrorEventArgs(error));
        }

        // This check uses the state after this token's rule ran. Leading comments that match
        // AHCommentRegex become header comments. The first comment that does not match, or the
        // first other token, ends the header. After that, each run of consecutive comments
        // replaces the previous run in lastComments.
        if (token?.Type == TokenType.Comment && this.stateStack.Peek() == TokenizerState.Block)
        {
            if (!this.lastTokenWasComment)
                this.lastComments.Clear();

            if (this.inHeader)
            {
                if (AHCommentRegex().IsMatch(token.Text))
                    this.headerComments.Add(token);
                else
                    this.inHeader = false;
            }

            if (!this.inHeader)
            {
                this.lastComments.Add(token);
                this.lastTokenWasComment = true;
            }
            else
                this.lastTokenWasComment = false;
        }
        else
        {
            this.lastTokenWasComment = false;
            this.inHeader = false;
        }

        return this.currentTokenReader.Current;
    }

    private Token? ReadUnknownToken()
    {
        var builder = new StringBuilder();
        var location = this.reader.Location;
        var c = this.reader.Read();

        while (c >= 0 && (char.IsLetterOrDigit((char)c) || c == '_' || c == '-'))
        {
            builder.Append((char)c);
            c = this.reader.Read();
        }

        if (c >= 0)
        {
            if (builder.Length > 0)
                this.reader.Unread((char)c);
            else
                builder.Append((char)c);
        }

        Token token = new(builder.ToString(), TokenType.Unknown, location with { Length = builder.Length }, 0);
        token.AddError(new(ScriptErrorLevel.Warning, "Unexpected symbol: " + token.Text, location with { Length = builder.Length }));

        return token;
    }
    private void OnTokenError(ScriptErrorEventArgs e) => this.TokenError?.Invoke(this, e);
}
