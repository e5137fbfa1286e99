namespace Privobex.ExecutionEngine.Parser.Tokenizer;

/// <summary>
/// Kinds of token produced by the tokenizer rules and read by the token processor.
/// </summary>
public enum TokenType
{
    Unknown,
    Comment,
    Keyword,
    String,
    VariableName,
    ActionName,
    Namespace,
    TemplateName,
    ArgumentName,
    ScopeResolutionOperator,
    StatementSeparator,
    BeginBlock,
    EndBlock,
    BeginActionArgumentList,
    EndActionArgumentList,
    BeginCallTemplateArgumentList,
    EndCallTemplateArgumentList,
    BeginTemplateArgumentList,
    EndTemplateArgumentList,
    TemplateDefaultArgumentValueSeparator,
    ArgumentSeparator,
    ArgumentNameSeparator,
    VariableValueSeparator,
    BeginPredicate,
    EndPredicate,
    PredicateOperator,
    WithKeyValueSeparator,
    WithItemSeparator
}
