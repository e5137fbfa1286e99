using System;

namespace Privobex.ExecutionEngine
{
    /// <summary>
    /// A named runtime value that scripts can read and assign.
    /// </summary>
    public interface IRuntimeVariable
    {
        string Name { get; }
        RuntimeValueType Type { get; }

        RuntimeValue GetValue();
        void SetValue(RuntimeValue value);
    }
}
