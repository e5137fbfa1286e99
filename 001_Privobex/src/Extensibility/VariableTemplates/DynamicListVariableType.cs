/*
 * Template types deriving from this supply their allowed list values asynchronously for a given
 * context.
 */
#nullable enable

using System.Collections.Generic;

namespace Privobex.Extensibility.VariableTemplates;

public abstract class DynamicListVariableType : VariableTemplateType
{
    public abstract IAsyncEnumerable<string> EnumerateListValuesAsync(VariableTemplateContext context);
}
