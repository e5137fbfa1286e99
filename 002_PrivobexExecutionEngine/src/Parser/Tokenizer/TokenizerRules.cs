/*
 * Builds the table that maps each tokenizer state to the ordered list of rules TokenReader tries
 * in that state. TokenReader takes the first rule that returns a result, so within each array the
 * order decides which rule wins when several could match. The table is built once. Its rule
 * instances, several of which appear in more than one state, are shared by every TokenReader.
 */
using System;
using System.Collections.Generic;

namespace Privobex.ExecutionEngine.Parser.Tokenizer;

internal static class TokenizerRules
{
    //
    // NOTE: It is *super important* that rules start or end the "enclosed block" with what appears first in the script!
    // i.e. There is a very noticable difference between: { value, } and { , value}, these rules have to account for that!
    //
    public static SortedList<TokenizerState, TokenEvaluationRule[]> BuildRules()
    {
        // These five instances are placed in several tables below. Because the table is shared by
        // all readers, a rule stored here must not keep state between calls.
        var commentRule = new CommentEvaluationRule();
        var singleStringRule = new QuotedValueEvaluationRule('\'');
        var doubleStringRule = new QuotedValueEvaluationRule('"');
        var sentinelStringRule = new SentinelValueEvaluationRule();
        var variableNameRule = new VariableNameEvaluationRule();

        // Statement-level rules. The comment rule runs first, then the keyword entries, then the
        // delimiter set. The positional-action rule gets the input only when none of those
        // produced a result.
        var blockRules = new TokenEvaluationRule[]
        {
            commentRule,
            new KeywordEvaluationRule("module", TokenizerState.TemplateName),
            new KeywordEvaluationRule("template", TokenizerState.TemplateName),
            new KeywordEvaluationRule("call", TokenizerState.CallMethodName),
            new KeywordEvaluationRule("set", TokenizerState.AssignVariable),
            new KeywordEvaluationRule("global", TokenizerState.AssignVariable),
            new KeywordEvaluationRule("for", TokenizerState.ForKeyword),
            new KeywordEvaluationRule("foreach", TokenizerState.ForEachKeyword),
            new KeywordEvaluationRule("if", TokenizerState.Predicate),
            new KeywordEvaluationRule("with", TokenizerState.WithKeyword),
            new KeywordEvaluationRule("log-debug", TokenizerState.LogKeyword),
            new KeywordEvaluationRule("log-information", TokenizerState.LogKeyword),
            new KeywordEvaluationRule("log-warning", TokenizerState.LogKeyword),
            new KeywordEvaluationRule("log-error", TokenizerState.LogKeyword),
            new KeywordEvaluationRule("else"),
            new KeywordEvaluationRule("try"),
            new KeywordEvaluationRule("catch"),
            new KeywordEvaluationRule("throw", TokenizerState.ThrowMessage),
            new KeywordEvaluationRule("warn"),
            new KeywordEvaluationRule("error"),
            new KeywordEvaluationRule("normal"),
            new KeywordEvaluationRule("fail"),
            new KeywordEvaluationRule("force"),
            new KeywordEvaluationRule("break"),
            new KeywordEvaluationRule("continue"),
            new KeywordEvaluationRule("return"),
            new KeywordEvaluationRule("await", TokenizerState.AsyncToken),
            new DelimiterTokenEvaluationRule(
                DelimiterRule.Enter('{', TokenType.BeginBlock, TokenizerState.Block),
                DelimiterRule.Enter('(', TokenType.BeginActionArgumentList, TokenizerState.ActionArgumentList, TokenType.ActionName),
                DelimiterRule.NoChange(';', TokenType.StatementSeparator),
                DelimiterRule.Exit('}', TokenType.EndBlock),
                DelimiterRule.NoChange("::", TokenType.ScopeResolutionOperator, returnType: TokenType.Namespace)
            ),
            new ActionWithPositionalArgumentEvaluationRule()
        };

        // Table named by the 'for' entry. SymbolStringEvaluationRule reads letters and digits,
        // pops this state and pushes ForContextValue, so after 'for i' the stack holds
        // ForContextValue above the enclosing state.
        var forKeywordRules = new TokenEvaluationRule[]
        {
            commentRule,
            new SymbolStringEvaluationRule(TokenizerState.ForContextValue, true)
        };

        // The SymbolString rule here carries no state change and comes last, so it only takes
        // input that the variable-name rule and the 'in' entry left unmatched. The 'in' entry is
        // the one given ForContextValue.
        var forEachKeywordRules = new TokenEvaluationRule[]
        {
            commentRule,
            variableNameRule,
            new KeywordEvaluationRule("in", TokenizerState.ForContextValue, true),
            new SymbolStringEvaluationRule()
        };

        // Table named by the 'with' entry. WithValueEvaluationRule is tried before the '=', ','
        // and '{' delimiters.
        var withContextNameRules = new TokenEvaluationRule[]
        {
            commentRule,
            new WithValueEvaluationRule(),
            new DelimiterTokenEvaluationRule(
                DelimiterRule.Enter('=', TokenType.WithKeyValueSeparator, TokenizerState.WithExpressionValue),
                DelimiterRule.NoChange(',', TokenType.WithItemSeparator),
                DelimiterRule.Enter('{', TokenType.BeginBlock, TokenizerState.Block, overrideableState: true)
            )
        };

        // Value side of a 'with' item. Each delimiter has its own rule object, so '=', ',' and '{'
        // are tried one after another in that order. The quoted and sentinel rules come before the
        // bare-value rule, so a value opening with a quote or a valid sentinel marker is read as a
        // string literal before the bare-value rule sees it. Here bare values are bounded by ','
        // and '{'.
        var withContextValueRules = new TokenEvaluationRule[]
        {
            commentRule,
            new DelimiterTokenEvaluationRule(
                DelimiterRule.NoChange('=', TokenType.WithKeyValueSeparator)
            ),
            new DelimiterTokenEvaluationRule(
                DelimiterRule.Exit(',', TokenType.WithItemSeparator)
            ),
            new DelimiterTokenEvaluationRule(
                DelimiterRule.Exit('{', TokenType.BeginBlock)
            ),
            new OverrideStateChangeRule(singleStringRule, overrideableState: true),
            new OverrideStateChangeRule(doubleStringRule, overrideableState: true),
            new OverrideStateChangeRule(sentinelStringRule, overrideableState: true),
            new OverrideStateChangeRule(new ImplicitValueEvaluationRule([',', '{']), overrideableState: true)
        };

        // Table named by the 'module' and 'template' entries. TemplateNameEvaluationRule reads
        // letters, digits, '_' and '-', so for "my-tmpl<x>" it yields "my-tmpl" and the '<'
        // reaches the delimiter rule.
        var templateNameRules = new TokenEvaluationRule[]
        {
            commentRule,
            new TemplateNameEvaluationRule(),
            new DelimiterTokenEvaluationRule(
                DelimiterRule.Enter('<', TokenType.BeginTemplateArgumentList, TokenizerState.TemplateArgumentList),
                DelimiterRule.Enter('{', TokenType.BeginBlock, TokenizerState.Block, overrideableState: true)
            )
        };

        // Inside a template's argument list the 'out' entry is tried before the shared
        // variable-name rule.
        var templateArgListRules = new TokenEvaluationRule[]
        {
            commentRule,
            new KeywordEvaluationRule("out"),
            variableNameRule,
            new DelimiterTokenEvaluationRule(
                DelimiterRule.Enter('=', TokenType.TemplateDefaultArgumentValueSeparator, TokenizerState.TemplateArgumentDefaultValue),
                DelimiterRule.NoChange(',', TokenType.ArgumentSeparator),
                DelimiterRule.Exit('>', TokenType.EndTemplateArgumentList)
            )
        };

        // Table named by the 'call' entry. It has no name-reading rule of its own, only the
        // comment rule and the '::' and '(' delimiters.
        var callMethodNameRules = new TokenEvaluationRule[]
        {
            commentRule,
            new DelimiterTokenEvaluationRule(
                DelimiterRule.NoChange("::", TokenType.ScopeResolutionOperator, returnType: TokenType.Namespace),
                DelimiterRule.Enter('(', TokenType.BeginCallTemplateArgumentList, TokenizerState.CallMethodArgumentList, returnType: TokenType.TemplateName, overrideableState: true)
            )
        };

        // Argument lists of 'call' and of actions use the same separators, ',', ':' and '=>'. They
        // differ only in the token type given to the closing ')'.
        var callMethodParameterRules = new TokenEvaluationRule[]
        {
            commentRule,
            new DelimiterTokenEvaluationRule(
                DelimiterRule.NoChange(',', TokenType.ArgumentSeparator),
                DelimiterRule.Enter(':', TokenType.ArgumentNameSeparator, TokenizerState.ArgumentValue, returnType: TokenType.ArgumentName),
                DelimiterRule.Enter("=>", TokenType.ArgumentNameSeparator, TokenizerState.ArgumentValue, returnType: TokenType.ArgumentName),
                DelimiterRule.Exit(')', TokenType.EndCallTemplateArgumentList)
            )
        };

        // Kept apart from the call table so that the closing ')' yields EndActionArgumentList.
        var actionArgListRules = new TokenEvaluationRule[]
        {
            commentRule,
            new DelimiterTokenEvaluationRule(
                DelimiterRule.NoChange(',', TokenType.ArgumentSeparator),
                DelimiterRule.Enter(':', TokenType.ArgumentNameSeparator, TokenizerState.ArgumentValue, returnType: TokenType.ArgumentName),
                DelimiterRule.Enter("=>", TokenType.ArgumentNameSeparator, TokenizerState.ArgumentValue, returnType: TokenType.ArgumentName),
                DelimiterRule.Exit(')', TokenType.EndActionArgumentList)
            )
        };

        // Conditions in the table named by 'if'. Operators, parentheses and '{' come from one
        // delimiter rule. String and bare-value rules are tried only after it, and the bare-value
        // rule is given '&', '|', '=', '!', ')' and '{' as its bounds.
        var predicateRules = new TokenEvaluationRule[]
        {
            commentRule,
            new DelimiterTokenEvaluationRule(
                DelimiterRule.NoChange('!', TokenType.PredicateOperator),
                DelimiterRule.NoChange("&&", TokenType.PredicateOperator),

                DelimiterRule.NoChange("||", TokenType.PredicateOperator),

                DelimiterRule.NoChange("==", TokenType.PredicateOperator),

                DelimiterRule.NoChange("=", TokenType.PredicateOperator),

                DelimiterRule.NoChange("!=", TokenType.PredicateOperator),

                DelimiterRule.NoChange('(', TokenType.BeginPredicate),
                DelimiterRule.NoChange(')', TokenType.EndPredicate),
                DelimiterRule.Enter('{', TokenType.BeginBlock, TokenizerState.Block, overrideableState: true)
            ),
            singleStringRule,
            doubleStringRule,
            sentinelStringRule,
            new ImplicitValueEvaluationRule(['&', '|', '=', '!', ')', '{'])
        };

        // Table named by 'set' and 'global'. The 'global' and 'local' entries come first. Next is
        // a bare value bounded by '=' or ';', wrapped in OverrideStateChangeRule with
        // AssignVariableValue as its target.
        var variableAssignRules = new TokenEvaluationRule[]
        {
            commentRule,
            new KeywordEvaluationRule("global"),
            new KeywordEvaluationRule("local"),
            new OverrideStateChangeRule(new ImplicitValueEvaluationRule(['=', ';']), TokenizerState.AssignVariableValue, true),
            new DelimiterTokenEvaluationRule(
                DelimiterRule.Exit(';', TokenType.StatementSeparator)
            )
        };

        // Right side of an assignment. '=' and ';' are checked by separate delimiter rules before
        // any value rule. Then come quoted, sentinel and bare values, the last bounded by ';'.
        var variableAssignValueRules = new TokenEvaluationRule[]
        {
            commentRule,
            new DelimiterTokenEvaluationRule(
                DelimiterRule.NoChange('=', TokenType.VariableValueSeparator)
            ),
            new DelimiterTokenEvaluationRule(
                DelimiterRule.Exit(';', TokenType.StatementSeparator)
            ),
            new OverrideStateChangeRule(singleStringRule, overrideableState: true),
            new OverrideStateChangeRule(doubleStringRule, overrideableState: true),
            new OverrideStateChangeRule(sentinelStringRule, overrideableState: true),
            new OverrideStateChangeRule(new ImplicitValueEvaluationRule([';']), overrideableState: true),
        };

        // Value inside parentheses: string literals are tried before the bare-value rule, which is
        // bounded by ')'.
        var parenthesizedValueRules = new TokenEvaluationRule[]
        {
            commentRule,
            new OverrideStateChangeRule(singleStringRule, overrideableState: true),
            new OverrideStateChangeRule(doubleStringRule, overrideableState: true),
            new OverrideStateChangeRule(sentinelStringRule, overrideableState: true),
            new OverrideStateChangeRule(new ImplicitValueEvaluationRule([')']), overrideableState: true),
        };

        // A named argument's value: string literals first, then bare values bounded by ',' and
        // ')'.
        var argumentValueRules = new TokenEvaluationRule[]
        {
            commentRule,
            new OverrideStateChangeRule(singleStringRule, overrideableState: true),
            new OverrideStateChangeRule(doubleStringRule, overrideableState: true),
            new OverrideStateChangeRule(sentinelStringRule, overrideableState: true),
            new OverrideStateChangeRule(new ImplicitValueEvaluationRule([',', ')']), overrideableState: true),
        };

        // Value following 'for' or a foreach's 'in': bare values are bounded by a newline or '{'.
        var forContextValueRules = new TokenEvaluationRule[]
        {
            commentRule,
            new OverrideStateChangeRule(singleStringRule, overrideableState: true),
            new OverrideStateChangeRule(doubleStringRule, overrideableState: true),
            new OverrideStateChangeRule(sentinelStringRule, overrideableState: true),
            new OverrideStateChangeRule(new ImplicitValueEvaluationRule(['\n', '{']), overrideableState: true),
        };

        // The string rules here are used as they are, not wrapped in OverrideStateChangeRule, and
        // the '(' delimiter is checked before them. Bare values are bounded by '(', ',' and ';'.
        var actionDefaultArgValueRules = new TokenEvaluationRule[]
        {
            commentRule,
            new DelimiterTokenEvaluationRule(
                DelimiterRule.Enter('(', TokenType.BeginActionArgumentList, TokenizerState.ActionArgumentList, overrideableState: true),
                DelimiterRule.Exit(';', TokenType.StatementSeparator),
                DelimiterRule.NoChange(',', TokenType.ArgumentSeparator)
            ),
            singleStringRule,
            doubleStringRule,
            sentinelStringRule,
            new ImplicitValueEvaluationRule(['(', ',', ';'])
        };

        // Table named by 'await'. A ';' is checked first. Otherwise
        // SymbolStringEvaluationRule(null, true) reads one word of letters and digits and pops
        // this state without pushing, so 'await job1' yields "job1" and returns to the enclosing
        // state.
        var asyncTokenRules = new TokenEvaluationRule[]
        {
            commentRule,
            new DelimiterTokenEvaluationRule(
                DelimiterRule.Exit(';', TokenType.StatementSeparator)
            ),
            new SymbolStringEvaluationRule(null, true)
        };

        // Default value in a template's argument list. There are only quoted and bare-value rules
        // and no sentinel rule, so text opening with '>' is never read as a sentinel string here.
        // Bare values are bounded by ',' and '>'.
        var templateArgDefaultValueRules = new TokenEvaluationRule[]
        {
            commentRule,
            new OverrideStateChangeRule(singleStringRule, overrideableState: true),
            new OverrideStateChangeRule(doubleStringRule, overrideableState: true),
            new OverrideStateChangeRule(new ImplicitValueEvaluationRule([',', '>']), overrideableState: true),
        };

        // Message in the table named by the log entries: string literals first, then a bare value
        // bounded by ';'.
        var logKeywordRules = new TokenEvaluationRule[]
        {
            commentRule,
            new OverrideStateChangeRule(singleStringRule, overrideableState: true),
            new OverrideStateChangeRule(doubleStringRule, overrideableState: true),
            new OverrideStateChangeRule(sentinelStringRule, overrideableState: true),
            new OverrideStateChangeRule(new ImplicitValueEvaluationRule([';']), overrideableState: true),
        };

        // Table named by 'throw'. The ';' delimiter is checked before the message rules, which are
        // used without OverrideStateChangeRule.
        var throwMessageRules = new TokenEvaluationRule[]
        {
            commentRule,
            new DelimiterTokenEvaluationRule(
                DelimiterRule.Exit(';', TokenType.StatementSeparator)
            ),
            singleStringRule,
            doubleStringRule,
            sentinelStringRule,
            new ImplicitValueEvaluationRule([';'])
        };

        // Capacity is the number of TokenizerState values. TokenReader indexes this list with the
        // state on top of its stack, and the SortedList indexer throws KeyNotFoundException for a
        // missing key, so each state any rule can push needs an entry. Listing the same state
        // twice throws ArgumentException while the list is built.
        var rules = new SortedList<TokenizerState, TokenEvaluationRule[]>(Enum.GetValues(typeof(TokenizerState)).Length)
        {
            { TokenizerState.Block, blockRules },
            { TokenizerState.TemplateName, templateNameRules },
            { TokenizerState.TemplateArgumentList, templateArgListRules },
            { TokenizerState.ActionArgumentList, actionArgListRules },
            { TokenizerState.Predicate, predicateRules },
            { TokenizerState.CallMethodName, callMethodNameRules },
            { TokenizerState.CallMethodArgumentList, callMethodParameterRules },
            { TokenizerState.AssignVariable, variableAssignRules },
            { TokenizerState.AssignVariableValue, variableAssignValueRules },
            { TokenizerState.ForKeyword, forKeywordRules },
            { TokenizerState.ForEachKeyword, forEachKeywordRules },
            { TokenizerState.WithKeyword, withContextNameRules },
            { TokenizerState.WithExpressionValue, withContextValueRules },

            { TokenizerState.ArgumentValue, argumentValueRules },
            { TokenizerState.ForContextValue, forContextValueRules },
            { TokenizerState.ActionDefaultArgumentValue, actionDefaultArgValueRules },
            { TokenizerState.ParenthesizedValue, parenthesizedValueRules },
            { TokenizerState.AsyncToken, asyncTokenRules },
            { TokenizerState.TemplateArgumentDefaultValue, templateArgDefaultValueRules },
            { TokenizerState.LogKeyword, logKeywordRules },
            { TokenizerState.ThrowMessage, throwMessageRules },
        };

        return rules;
    }
}
