/*
 * Describes one script parameter and parses it from a one-line declaration made of a name, an
 * optional list of comma-separated options in parentheses, and an optional colon followed by a
 * description. Parse moves through the input with one shared cursor, index, which its local reader
 * functions advance, and each reader skips leading whitespace first. Any malformed piece throws
 * FormatException that reports the cursor position reached. For example, Path(var,
 * default="C:\tmp", sensitive): Target folder gives Name Path, Usage InputVariable, DefaultValue
 * C:\tmp, Sensitive true and Description Target folder.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Privobex.Extensibility.ScriptLanguages
{
    public class ScriptParameterInfo
    {
        public ScriptParameterInfo()
        {
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string DefaultValue { get; set; }
        public bool Sensitive { get; set; }
        public ScriptParameterUsage Usage { get; set; }
        public bool Optional { get; set; }
        public string Category { get; set; }
        public ScriptParameterType Type { get; set; }
        public string ValidationExpression { get; set; }
        public IReadOnlyList<string> SuggestableValues { get; set; }

        public static ScriptParameterInfo Parse(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                throw new ArgumentNullException(nameof(input));

            var result = new ScriptParameterInfo();
            int index = 0;

            // A name may contain letters, digits, underscore, hyphen and dot. Input that starts
            // with any other character, such as "(" or ":", leaves Name null and fails here.
            result.Name = ReadToken();
            if (string.IsNullOrEmpty(result.Name))
                throw new FormatException($"Expected parameter name at {index}.");

            // These are declared outside the loop so that assert and refuseValue can check the
            // option currently being read, which means those helpers are only meaningful after
            // value is assigned.
            string name = null;
            string value = null;

            if (ReadChar('('))
            {
                // Besides rejecting a repeated option, this set also receives the extra keys usage
                // and type, so only one usage form and only one type name can appear.
                var optionsUsed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Each of these shorthand names sets the usage directly and must be given no
                // value.
                var structuredOptionNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "var", "input", "inputvariable",
                    "out", "output", "outputvariable",
                    "env", "environmentvariable", "environment",
                    "arg", "argument", "args", "arguments"
                };
                do
                {
                    name = ReadToken();
                    if (string.IsNullOrEmpty(name))
                        throw new FormatException($"Expected option name at {index}.");
                    if (!optionsUsed.Add(name))
                        throw new FormatException($"Cannot specify \"{name}\" option twice at {index}.");

                    // An option written without "=" gets a null value, and the branch below
                    // decides whether a value is required or forbidden.
                    value = ReadChar('=') ? ReadValue() : null;
                    if (name.Equals("category", StringComparison.OrdinalIgnoreCase))
                    {
                        assert();
                        result.Category = value;
                    }
                    else if (name.Equals("default", StringComparison.OrdinalIgnoreCase))
                    {
                        assert();
                        result.DefaultValue = value;
                    }
                    else if (name.Equals("usage", StringComparison.OrdinalIgnoreCase) || structuredOptionNames.Contains(name))
                    {
                        var resolvedUsage = AH.CoalesceString(value, name);
                        if (name.Equals("usage", StringComparison.OrdinalIgnoreCase))
                            assert();
                        else
                        {
                            refuseValue();
                            // Adding the usage key makes pairs such as var with out, or var with
                            // usage=out, collide: the second one fails either here or at the
                            // duplicate check above.
                            if (!optionsUsed.Add("usage"))
                                throw new FormatException($"Cannot specify \"{resolvedUsage}\" at {index} if another usage has been specified.");
                        }

                        // The match ignores case, and any usage value outside these spellings is
                        // rejected.
                        result.Usage = resolvedUsage.ToLowerInvariant() switch
                        {
                            "var" or "input" or "inputvariable" => ScriptParameterUsage.InputVariable,
                            "out" or "output" or "outputvariable" => ScriptParameterUsage.OutputVariable,
                            "env" or "environmentvariable" or "environment" => ScriptParameterUsage.EnvironmentVariable,
                            "arg" or "argument" or "args" or "arguments" => ScriptParameterUsage.Arguments,
                            _ => throw new FormatException($"Invalid value \"{resolvedUsage}\" for usage at {index}. Must be var, out, env, or args.")
                        };
                    }
                    else if (name.Equals("optional", StringComparison.OrdinalIgnoreCase))
                    {
                        refuseValue();
                        result.Optional = true;
                    }
                    else if (name.Equals("sensitive", StringComparison.OrdinalIgnoreCase))
                    {
                        refuseValue();
                        result.Sensitive = true;
                    }
                    else if (name.Equals("values", StringComparison.OrdinalIgnoreCase))
                    {
                        assert();
                        // An unquoted value cannot contain a comma, because a comma ends the
                        // option, so suggestions must be quoted. values="a,b,c" gives three
                        // entries, values="a,,b" gives two because empty entries are dropped, and
                        // values=a fails the count.
                        result.SuggestableValues = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (result.SuggestableValues.Count < 2)
                            throw new FormatException($"Expected at least two comma-separated values for \"values\" at {index}.");
                    }
                    else if (Enum.TryParse(name, true, out ScriptParameterType type))
                    {
                        // Any other option name that matches a ScriptParameterType member,
                        // ignoring case, selects the type, and the type key allows only one such
                        // name.
                        refuseValue();
                        if (!optionsUsed.Add("type"))
                            throw new FormatException($"Cannot specify \"{name}\" at {index} if another type has been specified .");

                        result.Type = type;
                    }
                    else
                        throw new FormatException($"Unknown option \"{name}\" at {index}.");

                } while (ReadChar(','));

                // The loop stops at the first option that is not followed by a comma, so the list
                // must close right there.
                if (!ReadChar(')'))
                    throw new FormatException($"Expected \",\" or \")\" at {index}.");
            }

            if (ReadChar(':'))
            {
                // The description is the rest of the input, taken verbatim after leading
                // whitespace. If nothing follows the colon, Description stays null.
                ReadMatch(char.IsWhiteSpace);
                if (index < input.Length)
                    result.Description = input.Substring(index);
            }

            return result;

            void assert()
            {
                if (string.IsNullOrEmpty(value))
                    throw new FormatException($"Expected value for \"{name}\" at {index}.");
            }

            void refuseValue()
            {
                if (!string.IsNullOrEmpty(value))
                    throw new FormatException($"Unexpected value for \"{name}\" at {index}.");
            }

            // Advances the shared cursor over the longest run of matching characters and returns
            // that run. When nothing matches it returns null and leaves index unchanged.
            string ReadMatch(Predicate<char> isMatch)
            {
                var start = index;
                while (index < input.Length && isMatch(input[index]))
                    index++;

                if (index <= start)
                    return null;

                return input.Substring(start, index - start);
            }

            // Leading whitespace is consumed even when the character does not match, so a failed
            // check still moves the cursor.
            bool ReadChar(char token)
            {
                ReadMatch(char.IsWhiteSpace);

                if (index < input.Length && input[index] == token)
                {
                    index++;
                    return true;
                }

                return false;
            }

            string ReadToken()
            {
                ReadMatch(char.IsWhiteSpace);

                return ReadMatch(c => char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.');
            }

            // Unquoted values are read as tokens. Inside quotes, a backtick directly before a
            // quote is dropped and the quote is kept, so `" yields a literal quote, while any
            // other backtick stays in the value. Reaching the end without a closing quote returns
            // whatever was collected, without an error.
            string ReadValue()
            {
                if (!ReadChar('"'))
                    return ReadToken();

                var buffer = new StringBuilder();

                while (index < input.Length)
                {
                    if (input[index] == '"')
                    {
                        index++;
                        break;
                    }
                    else if (input[index] == '`')
                    {
                        if (peek() == '"')
                            index++;
                    }

                    buffer.Append(input[index]);
                    index++;
                }

                ReadMatch(char.IsWhiteSpace);

                return buffer.ToString();
            }

            // Looks one character past the cursor and returns null at the end of the input.
            char? peek()
            {
                if (index + 1 >= input.Length)
                    return null;

                return input[index + 1];
            }
        }
    }
}
