using System;
using System.Collections.Generic;

namespace Privobex.ExecutionEngine
{
    /// <summary>
    /// A named script method whose body runs in a new frame when called.
    /// </summary>
    public sealed class NamedMethod
    {
        public NamedMethod(string name, IEnumerable<ArgumentInfo> parameters, ScopedStatementBlock body)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            if (body == null)
                throw new ArgumentNullException("body");

            this.Name = name;
            // The body is copied, so later edits to the caller's block do not affect the method.
            this.Body = body.Copy();
            this.Parameters = new ArgumentList(parameters);
        }

        public string Name { get; private set; }
        public ScopedStatementBlock Body { get; private set; }
        public ArgumentList Parameters { get; private set; }

        public void Write(ScriptWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.Write("template ");
            writer.Write(this.Name);
            // Parameters are written in angle brackets, such as template name<a, b>, and omitted
            // when there are none.
            if (this.Parameters.Count > 0)
            {
                writer.Write('<');
                var first = true;
                foreach (var param in Parameters)
                {
                    if (!first)
                        writer.Write(", ");
                    else
                        first = false;
                    writer.Write(param.Name);
                }

                writer.Write('>');
            }

            writer.EnterBlock();
            this.Body.Write(writer);
            writer.ExitBlock();
        }
    }
}
