namespace Privobex.ExecutionEngine.Parser.Tokenizer;

/// <summary>
/// States of the tokenizer; each selects the rule list that TokenizerRules builds for it.
/// </summary>
internal enum TokenizerState
{
    Block,
    TemplateName,
    TemplateArgumentList,
    TemplateArgumentDefaultValue,
    ActionArgumentList,
    ActionDefaultArgumentValue,
    ArgumentValue,
    Predicate,
    CallMethodName,
    CallMethodArgumentList,
    AssignVariable,
    AssignVariableValue,
    ForKeyword,
    ForContextValue,
    ForEachKeyword,
    WithKeyword,
    WithExpressionValue,
    ParenthesizedValue,
    AsyncToken,
    LogKeyword,
    ThrowMessage
}
