/*
 * Binds a variable function's positional arguments to its properties through reflection and then
 * evaluates it. SetProperties orders the properties marked with VariableFunctionParameterAttribute
 * by index, coerces each argument to its property type through CoerceValue, and reports the first
 * unfilled required property. It then gathers any leftover arguments into the property named by
 * VariadicVariableFunctionAttribute. CoerceValue recurses through GetEnumerableType for
 * sequence-typed targets and otherwise converts from the runtime value's string or boolean form.
 */
using System.ComponentModel;
using System.Reflection;
using Privobex.ExecutionEngine;

namespace Privobex.Extensibility.VariableFunctions;

/// <summary>
/// This class helps facilitate the transition from custom VariableFunction implementations to the new
/// attribute-based property mapping approach.
/// </summary>
internal static class VariableFunctionPropertyMapper
{
    public static RuntimeValue SetProperties(VariableFunction function, IList<RuntimeValue> arguments, IVariableFunctionContext context)
    {
        var type = function.GetType();
        // Only properties carrying VariableFunctionParameterAttribute take part, and their
        // position in this sorted list decides which argument they get, not the index itself:
        // indexes 0, 2 and 5 take arguments 0, 1 and 2.
        var properties = type.GetProperties()
            .Select(p => new { Property = p, ParameterInfo = p.GetCustomAttribute<VariableFunctionParameterAttribute>() })
            .Where(a => a.ParameterInfo != null)
            .Select(a => new { a.Property, ParameterInfo = a.ParameterInfo!, Display = a.Property.GetCustomAttribute<DisplayNameAttribute>() })
            .OrderBy(a => a.ParameterInfo.Index)
            .Select(a => new
            {
                a.Property,
                a.ParameterInfo.Optional,
                a.Display?.DisplayName
            })
            .ToList();

        // Arguments beyond the parameter count are left for the variadic property; without one,
        // they are ignored.
        var num = Math.Min(properties.Count, arguments.Count);

        for (var i = 0; i < num; i++)
        {
            var arg = arguments[i];
            var prop = properties[i];

            var value = CoerceValue(arg, prop.Property.PropertyType);
            prop.Property.SetValue(function, value);
        }
        if (num < properties.Count)
        {
            // With three parameters and one argument, the first of the second and third that is
            // not Optional is reported; an optional parameter before a required one does not stop
            // the search.
            var missingRequired = properties.Skip(num).FirstOrDefault(p => !p.Optional);
            if (missingRequired != null)
            {
                throw new VariableFunctionArgumentMissingException(missingRequired.DisplayName ?? missingRequired.Property.Name);
            }
        }

        var variadicAttribute = type.GetCustomAttribute<VariadicVariableFunctionAttribute>();
        if (variadicAttribute != null)
        {
            var variadicProperty = type.GetProperty(variadicAttribute.VariadicPropertyName);
            if (variadicProperty != null)
            {
                // The variadic property must be declared exactly as IEnumerable<T>; any other type
                // leaves it unset.
                var variadicElementType = GetEnumerableType(variadicProperty.PropertyType);
                if (variadicElementType != null)
                {
                    // Starts after the positional arguments; when none remain, the property still
                    // receives an empty list.
                    var remainingArgs = arguments.Skip(num);
                    var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(variadicElementType))!;
                    foreach (var arg in remainingArgs)
                    {
                        list.Add(CoerceValue(arg, variadicElementType));
                    }
                    variadicProperty.SetValue(function, list);
                }
            }
        }

        // Delegate the actual evaluation down
        return function.Evaluate(context)!;
    }

    private static object CoerceValue(RuntimeValue value, Type type)
    {
        // Nullable<T> targets are coerced as T.
        var nonNullableType = Nullable.GetUnderlyingType(type) ?? type;

        // Only a target declared exactly as IEnumerable<T> is treated as a sequence; List<T> or
        // arrays fall through to the scalar conversions.
        var elementType = GetEnumerableType(nonNullableType);
        if (elementType != null)
        {
            var enumerable = value.AsEnumerable();
            if (enumerable == null)
            {
                // A scalar value given for a sequence target becomes a one-element array, so "a"
                // for IEnumerable<string> yields ["a"].
                var creation = Array.CreateInstance(elementType, 1);
                creation.SetValue(CoerceValue(value, elementType), 0);
                return creation;
            }
            else
            {
                var creation = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType))!;
                foreach (var item in enumerable)
                {
                    creation.Add(CoerceValue(item, elementType));
                }
                return creation;
            }
        }

        if (nonNullableType == typeof(string))
        {
            var s = value.AsString();
            if (s == null)
                throw new Exception("bad value");
            return s;
        }

        if (nonNullableType == typeof(bool))
        {
            var b = value.AsBoolean();
            if (b == null)
                throw new Exception("bad value");
            return b;
        }

        if (nonNullableType.IsEnum)
        {
            // For a Flags enum given a vector, each item is parsed by name and the results are
            // OR-ed together, so ["Read", "Write"] yields Read | Write.
            if (nonNullableType.IsDefined(typeof(FlagsAttribute)) && value.ValueType == RuntimeValueType.Vector)
            {
                var list = new List<dynamic>();
                foreach (var item in value.AsEnumerable())
                {
                    var enumValue = Enum.Parse(nonNullableType, item.AsString()!);
                    list.Add(enumValue);
                }

                if (list.Count > 0)
                {
                    dynamic combinedValue = list[0];
                    foreach (var item in list.Skip(1))
                    {
                        combinedValue |= item;
                    }
                    return combinedValue;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                var s = value.AsString();
                // Otherwise the single string is parsed as a member name or numeric value.
                return Enum.Parse(nonNullableType, s);
            }
        }

        var stringValue = value.AsString()!;
        // Remaining types are converted from the string form using the invariant culture.
        return System.Convert.ChangeType(stringValue, nonNullableType, System.Globalization.CultureInfo.InvariantCulture);
    }

    private static Type? GetEnumerableType(Type type)
    {
        if (!type.IsGenericType)
            return null;
        if (type.GetGenericTypeDefinition() != typeof(IEnumerable<>))
            return null;

        return type.GetGenericArguments()[0];
    }
}
