using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Privobex.ExecutionEngine.Variables
{
    /// <summary>
    /// Base class for text values that can be evaluated and written out.
    /// </summary>
    public abstract class TextValueBase
    {
        /// <summary>
        /// The constructor is internal, so only this assembly can derive new text value kinds.
        /// </summary>
        internal TextValueBase()
        {
        }

        /// <summary>
        /// Unless overridden, inner writing is the same as outer writing; next is passed on
        /// unchanged.
        /// </summary>
        internal virtual void WriteInner(TextWriter writer, TextValueBase next) => this.WriteOuter(writer, next);

        internal abstract RuntimeValue Evaluate(IVariableEvaluationContext context);
        internal abstract Task<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context);
        internal abstract void WriteOuter(TextWriter writer, TextValueBase next);
    }
}
