/*
 * Reads a template name made of letters, digits, '_' and '-' as a TemplateName token, putting back
 * the first character outside that set. For "my-tmpl<" it yields "my-tmpl" and leaves '<' for the
 * next rule.
 */
using System;

namespace Privobex.ExecutionEngine.Parser.Tokenizer;

internal sealed class TemplateNameEvaluationRule : TokenEvaluationRule
{
    public override TokenResultSet? EvaluateRule(RewindableReader reader)
    {
        var startLocation = reader.Location;

        var c = reader.Read();
        if (c < 0)
            return null;

        // Null with the reader unchanged means no name starts here.
        if (!IsLegalTemplateCharacter((char)c))
        {
            reader.Unread((char)c);
            return null;
        }

        var builder = new StackBuffer(stackalloc char[64]);
        builder.Append((char)c);

        c = reader.Read();
        while (c >= 0 && IsLegalTemplateCharacter((char)c))
        {
            builder.Append((char)c);
            c = reader.Read();
        }

        if (c >= 0)
            reader.Unread((char)c);

        return new([new Token(builder.ToString(), TokenType.TemplateName, startLocation with { Length = builder.Length }, 0)], null, false);

        static bool IsLegalTemplateCharacter(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '-';
        }
    }
}
