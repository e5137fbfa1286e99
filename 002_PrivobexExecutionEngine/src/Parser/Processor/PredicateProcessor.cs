/*
 * Parses a condition from the token stream into a Predicate tree by operator precedence. String
 * tokens become TruePredicate operands on resultStack. Operators and opening brackets wait on
 * operatorStack, and EvaluateStack folds one operator at a time into a combined predicate. Reading
 * stops at the first token of any other type, which must be BeginBlock; it is pushed back for the
 * caller, and all remaining operators are folded. Empty-stack Pop or Peek throws
 * InvalidOperationException, which ReadPredicate turns into ScriptProcessorException like every
 * other malformed case.
 */
using Privobex.ExecutionEngine.Parser.Tokenizer;

namespace Privobex.ExecutionEngine.Parser.Processor;

internal sealed class PredicateProcessor
{
    private readonly TokenReader reader;
    private readonly Stack<Token> operatorStack = new();
    private readonly Stack<Predicate> resultStack = new();

    private PredicateProcessor(TokenReader reader)
    {
        this.reader = reader;
    }

    /// <summary>
    /// Pops one operator and replaces its operands on resultStack with the result; any other popped
    /// token, such as an unmatched opening bracket, is dropped without effect.
    /// </summary>
    private void EvaluateStack()
    {
        if (this.operatorStack.Count == 0)
            return;

        var token = this.operatorStack.Pop();

        if (token.Text == "!")
        {
            // not
            var right = this.resultStack.Pop();
            this.resultStack.Push(new NotPredicate(right));
        }
        else if (token.Text == "==" || token.Text == "=" || token.Text == "!=" || token.Text == "&&" || token.Text == "||")
        {
            // Right is popped first because it was pushed last, so the operands keep their source
            // order.
            var right = this.resultStack.Pop();
            var left = this.resultStack.Pop();

            if (token.Text == "==" || token.Text == "=")
            {
                // Equality only joins two bare operands, so "a == b == c" fails here once the
                // first comparison is no longer a TruePredicate.
                if (left is not TruePredicate tLeft || right is not TruePredicate tRight)
                    throw new InvalidOperationException();
                this.resultStack.Push(new EqualityPredicate(tLeft.Value, tRight.Value));
            }
            else if (token.Text == "!=")
            {
                if (left is not TruePredicate tLeft || right is not TruePredicate tRight)
                    throw new InvalidOperationException();
                this.resultStack.Push(new InequalityPredicate(tLeft.Value, tRight.Value));
            }
            else if (token.Text == "&&")
                this.resultStack.Push(new AndPredicate(left, right));
            else
                this.resultStack.Push(new OrPredicate(left, right));
        }
    }

    private Predicate ReadPredicateInternal()
    {
        Token? token;
        while (true)
        {
            token = this.reader.Read() ?? throw new InvalidOperationException();
            if (token.Type == TokenType.BeginPredicate)
            {
                this.operatorStack.Push(token);
            }
            else if (token.Type == TokenType.PredicateOperator)
            {
                // Only strictly higher-ranked operators are folded first, so operators of equal
                // rank group to the right: for "a && b || c", || does not fold &&, and the final
                // fold gives And(a, Or(b, c)).
                while (this.operatorStack.Count > 0 && GetPrecedence(this.operatorStack.Peek().Text!) > GetPrecedence(token.Text!))
                {
                    EvaluateStack();
                }

                this.operatorStack.Push(token);
            }
            else if (token.Type == TokenType.EndPredicate)
            {
                // Folds everything back to the matching bracket; a closing bracket with no opener
                // makes Peek throw on the empty stack.
                while (this.operatorStack.Peek().Type != TokenType.BeginPredicate)
                {
                    EvaluateStack();
                }
                // Removes the bracket itself, which yields no predicate.
                this.operatorStack.Pop();
            }
            else if (token.Type == TokenType.String)
            {
                this.resultStack.Push(new TruePredicate(token.Text!));
            }
            else
            {
                // Any other token type ends the condition and is checked below.
                break;
            }
        }

        if (token.Type == TokenType.BeginBlock)
        {
            // Puts the block opener back so the caller's block parsing still sees it.
            this.reader.Unread(token);

            while (this.operatorStack.Count > 0)
            {
                EvaluateStack();
            }
        }
        else
        {
            throw new InvalidOperationException();
        }


        // More than one result means operands with no operator between them, as in "a b {"; an
        // empty stack makes the Pop below throw.
        if (this.resultStack.Count > 1)
            throw new InvalidOperationException();

        return this.resultStack.Pop();
    }

    /// <summary>
    /// A malformed condition is reported as a parse error at the last token read.
    /// </summary>
    public static Predicate ReadPredicate(TokenReader reader)
    {
        try
        {
            // A fresh processor per call starts both stacks empty.
            return new PredicateProcessor(reader).ReadPredicateInternal();
        }
        catch (InvalidOperationException)
        {
            throw new ScriptProcessorException("Invalid condition.", reader.LastToken);
        }
    }

    /// <summary>
    /// Ranks comparisons above "!" and "!" above everything else, which falls to 100.
    /// </summary>
    private static int GetPrecedence(string op)
    {
        return op switch
        {
            "==" or "=" or "!=" => 1000,
            "!" => 900,
            _ => 100,
        };
    }

    /// <summary>
    /// Tree node that holds either a leaf Value or an operator with one or two child nodes.
    /// </summary>
    private sealed class PredicateValue
    {
        public PredicateValue(string operatorText, PredicateValue value)
        {
            this.Operator = operatorText;
            // A unary node keeps an operator child in Value1 but copies a leaf child's string into
            // Value, leaving Value1 null.
            if (value.Operator != null)
                this.Value1 = value;
            else
                this.Value = value.Value;
        }
        public PredicateValue(string operatorText, PredicateValue value1, PredicateValue value2)
        {
            this.Operator = operatorText;
            this.Value1 = value1;
            this.Value2 = value2;
        }

        public PredicateValue(string value)
        {
            this.Value = value;
        }

        public string? Operator { get; }
        public string? Value { get; }
        public PredicateValue? Value1 { get; }
        public PredicateValue? Value2 { get; }
    }
}
