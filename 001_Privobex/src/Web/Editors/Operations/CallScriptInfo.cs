/*
 * Pairs a script name with its argument descriptors. The constructor stores the parameter sequence
 * reference as given, without enumerating it.
 */
using System.Collections.Generic;

namespace Privobex.Web.Editors.Operations
{
    public sealed class CallScriptInfo
    {
        public CallScriptInfo(string name, IEnumerable<CallScriptArgument> parameters)
        {
            this.Name = name;
            this.Parameters = parameters;
        }

        public string Name { get; }
        public IEnumerable<CallScriptArgument> Parameters { get; }
    }
}
