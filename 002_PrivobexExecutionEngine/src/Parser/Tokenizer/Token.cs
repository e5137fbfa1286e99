/*
 * Holds one lexical token: its text, type and source location, the errors rules attached to it,
 * and its delimiter length.
 */
using System;
using System.Collections.Immutable;
using System.Runtime.InteropServices;

namespace Privobex.ExecutionEngine.Parser.Tokenizer;

public sealed class Token
{
    private readonly byte headAndTailLength;

    public Token(string text, TokenType type, ScriptLocation location, int headAndTailLength = 0)
    {
        // The length is kept in one byte. HeadLength and TailLength both return this value, so the
        // opening and closing delimiters are taken as equal in length.
        this.headAndTailLength = (byte)headAndTailLength;

        this.Text = text;
        this.Type = type;
        this.Location = location;
        this.Errors = [];
    }

    public string Text { get; }

    public TokenType Type { get; }

    /// <summary>
    /// Location.Line counts from zero; this gives the one-based number.
    /// </summary>
    public int LineNumber => this.Location.Line + 1;
    public ScriptLocation Location { get; }

    public ImmutableArray<ScriptErrorInfo> Errors { get; private set; }

    public int HeadLength => headAndTailLength;
    public int TailLength => headAndTailLength;

    public static bool IsValidTokenCharacter(char c) => char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '/' || c == '\\';

    public override string ToString() => this.Text;

    internal void AddError(ScriptErrorInfo error)
    {
        var oldArray = this.Errors;

        // Builds an array one element longer and wraps it without copying, so an Errors value read
        // earlier keeps its old contents.
        var length = 0;
        var tempArray = new ScriptErrorInfo[1 + oldArray.Length];
        var slice = tempArray.AsSpan(length, oldArray.Length);
        oldArray.AsSpan().CopyTo(slice);
        length += slice.Length;
        tempArray[length++] = error;

        this.Errors = ImmutableCollectionsMarshal.AsImmutableArray(tempArray);
    }
}
