/*
 * Pairs an argument name with its value; both are set in the constructor and cannot be changed
 * from outside.
 */
namespace Privobex.ExecutionEngine
{
    public sealed class ArgumentInfo
    {
        public ArgumentInfo(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }
}
