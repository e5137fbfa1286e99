namespace Privobex.ExecutionEngine;

/// <summary>
/// A named script template whose body runs in a new frame when called.
/// </summary>
public sealed class NamedTemplate
{
    public NamedTemplate(string name, IEnumerable<TemplateArgumentInfo> parameters, ScopedStatementBlock body)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);
        ArgumentNullException.ThrowIfNull(parameters);
        ArgumentNullException.ThrowIfNull(body);

        this.Name = name;
        // The body is copied, so later edits to the caller's block do not affect the template.
        this.Body = body.Copy();
        var byName = new Dictionary<string, TemplateArgumentInfo>(StringComparer.OrdinalIgnoreCase);
        foreach (var parameter in parameters)
            byName.Add(parameter.Name.Name, parameter);
        this.Parameters = byName;
    }

    public string Name { get; }
    public ScopedStatementBlock Body { get; }
    /// <summary>
    /// Parameters by name without the sigil, in declaration order.
    /// </summary>
    public IReadOnlyDictionary<string, TemplateArgumentInfo> Parameters { get; }

    public void Write(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.Write("template ");
        writer.Write(this.Name);
        // Parameters are written in angle brackets, such as template name<$a, out $b>, and omitted
        // when there are none.
        if (this.Parameters.Count > 0)
        {
            writer.Write('<');
            var first = true;
            foreach (var param in this.Parameters.Values)
            {
                if (!first)
                    writer.Write(", ");
                else
                    first = false;

                if (param.IsOut)
                {
                    writer.Write("out ");
                    writer.Write(param.Name.ToString());
                }
                else
                {
                    writer.Write(param.Name.ToString());
                    if (param.DefaultValue != null)
                    {
                        writer.Write(" = ");
                        writer.WriteLiteral(param.DefaultValue, ',', '>');
                    }
                }
            }

            writer.Write('>');
        }

        writer.EnterBlock();
        this.Body.Write(writer);
        writer.ExitBlock();
    }
}
