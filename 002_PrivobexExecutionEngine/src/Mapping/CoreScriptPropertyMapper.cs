/*
 * Copies script action arguments onto operation objects and reads operation results back into
 * script variables. SetPropertiesAsync takes one of two routes. A target that implements
 * ICustomArgumentMapper gets evaluated values handed to it directly. Any other target has its
 * properties found by reflection over the type and its base types, keyed by the script aliases
 * that subclasses supply. Strings are turned into typed property values by CoerceValue, and
 * ReadOutputs does the reverse through GetVariableValue. When an OperationInputState is passed in,
 * it collects each value that was applied, so a caller can hash an operation's inputs.
 */
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility.Operations;

#nullable enable

namespace Privobex.ExecutionEngine.Mapping;

public abstract class CoreScriptPropertyMapper
{
    /// <summary>
    /// Generic definition of the template container interface; ExtractTemplateContainerType
    /// compares each interface of a target against it.
    /// </summary>
    protected abstract Type TemplateContainerType { get; }

    protected abstract PropertyInfo GetTemplateContainerTemplateProperty(Type templateType);

    protected abstract IEnumerable<string> GetScriptAliases(PropertyInfo property);

    /// <summary>
    /// Sorts properties into two groups: those returning true are mapped only by ReadOutputs, and
    /// the rest are mapped only as inputs.
    /// </summary>
    protected abstract bool IsOutputProperty(PropertyInfo property);

    /// <summary>
    /// When this is false, argument text is assigned without evaluation, and no variable context is
    /// needed for that property.
    /// </summary>
    protected abstract bool ShouldExpandVariables(PropertyInfo property);

    protected virtual ICustomArgumentMapper? GetCustomArgumentMapper(object instance) => instance as ICustomArgumentMapper;

    /// <summary>
    /// Order of application is: the positional default property, then DefaultValueAttribute
    /// defaults, then named arguments. Named arguments therefore override both earlier steps.
    /// </summary>
    public async Task SetPropertiesAsync(object target, ActionStatement action, IVariableEvaluationContext? variableContext, OperationInputState? hash)
    {
        ArgumentNullException.ThrowIfNull(target, nameof(target));
        ArgumentNullException.ThrowIfNull(action, nameof(action));

        // Only the first positional argument is used, as the value of the default property.
        var defaultValue = action.PositionalArguments.Length > 0 ? action.PositionalArguments[0] : null;
        var arguments = action.Arguments;

        var customMapper = this.GetCustomArgumentMapper(target);
        if (customMapper is not null)
        {
            if (defaultValue is not null)
            {
                var pValue = await ProcessedString.Parse(defaultValue).EvaluateValueAsync(variableContext).ConfigureAwait(false);
                customMapper.DefaultArgument = pValue;
                hash?.AddPositional(pValue);
            }

            // Named values are kept under case-insensitive keys, so an argument given as "Name"
            // can be looked up as "name".
            var named = new Dictionary<string, RuntimeValue>(StringComparer.OrdinalIgnoreCase);
            foreach (var arg in arguments)
            {
                var value = await ProcessedString.Parse(arg.Value).EvaluateValueAsync(variableContext).ConfigureAwait(false);
                hash?.AddProperty(arg.Key, value);
                named[arg.Key] = value;
            }

            customMapper.NamedArguments = named;

            // Each declared out argument starts as an empty scalar, and the custom mapper fills it
            // in; ReadOutputs reads these entries afterwards.
            var outArgs = action.OutArguments.Keys.ToDictionary(k => k, v => new RuntimeValue(string.Empty), StringComparer.OrdinalIgnoreCase);
            customMapper.OutArguments = outArgs!;
            return; // we're done here; we don't need to deal with reflection at all
        }

        var targetType = target.GetType();

        // special case: target is the Template Container type; instead of setting this, we need
        // to find the TemplateContainer<T>.Template property (presumably the `template` Operation's
        // Template property) and set target as a new instance of type T, then populate IT instead

        var templateContainerType = this.ExtractTemplateContainerType(targetType);
        // From here on, targetType and target refer to the template's T and its instance, not to
        // the container.
        if (templateContainerType != null)
        {
            targetType = templateContainerType;

            // set the template container's Template property, so JobContext stores this along with the job
            var templateContainerProp = this.GetTemplateContainerTemplateProperty(templateContainerType);
            var template = templateContainerProp.GetValue(target);
            if (template == null)
            {
                // An existing Template value is reused; a new one is created only when the
                // property is still null.
                template = Activator.CreateInstance(targetType);
                templateContainerProp.SetValue(target, template);
            }

            // now the template container's Template property WILL be populated with the contents of the template; redirect
            // target to it so the arguments can be set on its property
            target = template!;
        }

        PropertyInfo? defaultProperty = null;
        if (defaultValue != null)
        {
            // The positional argument is dropped unless the type has a DefaultPropertyAttribute
            // that names an existing property.
            var defaultAttrib = targetType.GetCustomAttribute<DefaultPropertyAttribute>();
            if (defaultAttrib != null)
            {
                defaultProperty = targetType.GetProperty(defaultAttrib.Name);
                if (defaultProperty != null)
                {
                    var val = await this.SetPropertyValueAsync(target, variableContext, defaultValue, defaultProperty).ConfigureAwait(false);
                    hash?.AddPositional(val);
                }
            }
        }

        // Maps each alias to an input property, so the lookups below go by script name rather than
        // by CLR property name.
        var targetProperties = this.GetTargetProperties(targetType);

        var propertiesWithDefaults = GetPropertiesWithDefaults(targetProperties);

        foreach (var (property, propertyValue) in propertiesWithDefaults)
        {
            // Skipping this keeps an attribute default from overwriting the value just set from
            // the positional argument.
            if (defaultProperty == property)
                continue;

            await this.SetPropertyValueAsync(target, variableContext, propertyValue, property).ConfigureAwait(false);
        }

        // Arguments whose key matches no input alias are ignored, and they are not added to the
        // hash either.
        foreach (var arg in arguments)
        {
            targetProperties.TryGetValue(arg.Key, out var property);
            if (property != null)
            {
                var val = await this.SetPropertyValueAsync(target, variableContext, arg.Value, property).ConfigureAwait(false);
                hash?.AddProperty(arg.Key, val);
            }
        }
    }

    /// <summary>
    /// Variables whose key matches no output alias, or no custom out argument, are left unchanged.
    /// </summary>
    public void ReadOutputs(object target, IEnumerable<KeyValuePair<string, RuntimeVariableName>> variables, IExecuterContext executerContext)
    {
        var customMapper = this.GetCustomArgumentMapper(target);
        if (customMapper is not null)
        {
            foreach (var v in variables)
            {
                if (customMapper.OutArguments.TryGetValue(v.Key, out var outArg))
                {
                    executerContext.SetVariableValue(v.Value, outArg);
                }
            }
        }
        else
        {
            // Only properties for which IsOutputProperty is true are included; if several share an
            // alias, the first one found is used.
            var outputPropertyMap =
                (from t in GetBaseTypes(target.GetType())
                 from p in t.GetProperties(BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.Instance)
                 from a in this.GetScriptAliases(p)
                 where this.IsOutputProperty(p)
                 select new { Property = p, Alias = a })
                .GroupBy(p => p.Alias, p => p.Property, OtterScriptSymbolComparer.Instance)
                .ToDictionary(g => g.Key, g => g.First(), OtterScriptSymbolComparer.Instance);

            foreach (var v in variables)
            {
                outputPropertyMap.TryGetValue(v.Key, out var correspondingPropInfo);

                if (correspondingPropInfo != null)
                {
                    // The conversion follows the declared type of the script variable, so the same
                    // property can fill a scalar, a vector or a map.
                    var val = GetVariableValue(correspondingPropInfo.GetValue(target), correspondingPropInfo.PropertyType, v.Value.Type);
                    executerContext.SetVariableValue(v.Value, val);
                }
            }
        }
    }

    /// <summary>
    /// This overload needs arguments that are already evaluated. Attribute defaults still go
    /// through SetPropertyValueAsync and are expanded there, so a null variableContext throws if
    /// any defaulted property expands variables.
    /// </summary>
    public async Task SetNamedPropertiesAsync(object target, IEnumerable<KeyValuePair<string, RuntimeValue>> arguments, IVariableEvaluationContext? variableContext)
    {
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(arguments);

        var targetProperties = this.GetTargetProperties(target.GetType());
        var propertiesWithDefaults = GetPropertiesWithDefaults(targetProperties);

        // first set any defaults that are defined
        foreach (var (property, propertyValue) in propertiesWithDefaults)
        {
            await this.SetPropertyValueAsync(target, variableContext, propertyValue, property).ConfigureAwait(false);
        }

        // then if overriden, set them
        foreach (var arg in arguments)
        {
            targetProperties.TryGetValue(arg.Key, out var property);
            if (property != null)
            {
                // Values are coerced directly, with no variable expansion, and are not recorded in
                // any hash.
                var val = CoerceValue(arg.Value, property);
                property.SetValue(target, val);
            }
        }
    }
    public Task SetNamedPropertiesAsync(object target, IEnumerable<KeyValuePair<string, RuntimeValue>> arguments) => this.SetNamedPropertiesAsync(target, arguments, null);

    public object? CoerceValue(RuntimeValue value, PropertyInfo property) => CoerceValue(value, property, null);
    /// <summary>
    /// The type parameter allows recursion on element types; if it is null, the property's own type
    /// is used. Error messages always name the property.
    /// </summary>
    public object? CoerceValue(RuntimeValue value, PropertyInfo property, Type? type)
    {
        type ??= property.PropertyType;

        // A nullable type such as int? is coerced as int.
        var resolvedType = Nullable.GetUnderlyingType(type) ?? type;

        // Dictionary interfaces are checked before enumerables, so an IDictionary is never handled
        // as a sequence of pairs.
        if (IsDictionaryType(resolvedType))
        {
            if (value.ValueType != RuntimeValueType.Map)
                throw new ValueCoercionException("Invalid value for property " + property.Name + "; expected map.");

            return value.AsDictionary();
        }

        var enumerableType = GetEnumerableType(resolvedType);
        if (enumerableType != null)
        {
            var ret = value.AsEnumerable();
            // A scalar becomes a one-element array. For example, "5" for an IEnumerable<int>
            // yields int[] { 5 }.
            if (ret == null)
            {
                var arr = Array.CreateInstance(enumerableType, 1);
                arr.SetValue(CoerceValue(value, property, enumerableType), 0);
                return arr;
            }
            else
            {
                // A vector becomes a List<T>, and each item is coerced on its own against the
                // element type.
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(enumerableType))!;
                foreach (var v in ret)
                    list.Add(CoerceValue(v, property, enumerableType));
                return list;
            }
        }

        try
        {
            return CoerceScalarValue(value, resolvedType, property);
        }
        catch (Exception ex) when (ex is not ValueCoercionException)
        {
            throw new ValueCoercionException(value, resolvedType, property.Name);
        }
    }

    /// <summary>
    /// Only a type whose generic definition is exactly IEnumerable&lt;T&gt; matches;
    /// List&lt;string&gt; or string[] returns null.
    /// </summary>
    public static Type? GetEnumerableType(Type type)
    {
        if (!type.IsGenericType)
            return null;

        if (type.GetGenericTypeDefinition() != typeof(IEnumerable<>))
            return null;

        return type.GenericTypeArguments[0];
    }

    public static bool IsDictionaryType(Type type) => IsDictionaryType(type, out _, out _);
    public static bool IsDictionaryType(Type type, [MaybeNullWhen(false)] out Type keyType, [MaybeNullWhen(false)] out Type valueType)
    {
        keyType = null;
        valueType = null;

        if (!type.IsGenericType)
            return false;

        var genericType = type.GetGenericTypeDefinition();
        // Only the interface definitions match; a concrete Dictionary<,> property type returns
        // false.
        if (genericType == typeof(IReadOnlyDictionary<,>) || genericType == typeof(IDictionary<,>))
        {
            var args = type.GetGenericArguments();
            keyType = args[0];
            valueType = args[1];
            return true;
        }

        return false;
    }

    /// <summary>
    /// Handles string, bool, SecureString, enums and RuntimeValue. Other types go through
    /// Convert.ChangeType on the string form, so "42" becomes 42 for an int property.
    /// </summary>
    protected virtual object? CoerceScalarValue(RuntimeValue value, Type type, PropertyInfo property)
    {
        if (type == typeof(string))
            return value.AsString() ?? throw new ValueCoercionException(value, type, property.Name);

        if (type == typeof(bool))
        {
            var conv = value.AsBoolean();
            if (conv is null)
                throw new ValueCoercionException(value, type, property.Name);

            return conv.GetValueOrDefault();
        }

        if (type == typeof(SecureString))
        {
            var str = value.AsString();
            if (str is null)
                throw new ValueCoercionException(value, type, property.Name);

            var ss = new SecureString();
            foreach (var c in str)
                ss.AppendChar(c);

            // Once marked read-only, the SecureString cannot be appended to or changed.
            ss.MakeReadOnly();

            return ss;
        }

        if (type.IsEnum)
        {
            // For a [Flags] enum, a vector such as ["Read", "Write"] is parsed item by item and
            // combined with bitwise OR into Read | Write.
            if (Attribute.IsDefined(type, typeof(FlagsAttribute)) && value.ValueType == RuntimeValueType.Vector)
            {
                var values = new List<object>();
                foreach (var item in value.AsEnumerable()!)
                {
                    var parsed = Enum.Parse(type, item.AsString()!);
                    values.Add(parsed);
                }

                if (values.Count > 0)
                {
                    object bitmask = values[0];
                    foreach (var item in values.Skip(1))
                    {
                        bitmask = (dynamic)bitmask | (dynamic)item;
                    }
                    return bitmask;
                }
                else
                {
                    // An empty vector gives a boxed int 0, not a value of the enum type.
                    return 0;
                }
            }
            else
            {
                // Names are matched case-sensitively by Enum.Parse.
                return Enum.Parse(type, value.AsString()!);
            }
        }

        if (type == typeof(RuntimeValue))
            return value;

        return Convert.ChangeType(value.AsString(), type);
    }

    /// <summary>
    /// Yields the type itself first, then each base type up to and including object.
    /// </summary>
    private static IEnumerable<Type> GetBaseTypes(Type type)
    {
        var currentType = type;
        while (currentType != null)
        {
            yield return currentType;
            currentType = currentType.BaseType!;
        }
    }

    /// <summary>
    /// Returns the T of the first matching container interface, or null when the type implements
    /// none.
    /// </summary>
    private Type? ExtractTemplateContainerType(Type type)
    {
        var ifaceType = type.GetInterfaces().Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == this.TemplateContainerType);
        return ifaceType.Select(t => t.GetGenericArguments()[0]).FirstOrDefault();
    }

    /// <summary>
    /// Converts a property value into a runtime value of the requested variable kind; a
    /// RuntimeValue property is returned as it is.
    /// </summary>
    private static RuntimeValue GetVariableValue(object? data, Type type, RuntimeValueType variableType)
    {
        if (type == typeof(RuntimeValue))
            return (RuntimeValue)data!;

        var enumerableType = GetEnumerableType(type);

        if (variableType == RuntimeValueType.Scalar)
        {
            if (enumerableType == null)
            {
                return data?.ToString() ?? string.Empty;
            }
            else
            {
                // A sequence read into a scalar variable keeps only its first item's text, or an
                // empty string when the sequence is empty.
                return ((IEnumerable)data!).Cast<object>().DefaultIfEmpty(string.Empty).First()?.ToString() ?? string.Empty;
            }
        }

        if (variableType == RuntimeValueType.Vector)
        {
            if (enumerableType != null)
            {
                var values = ((IEnumerable)data!).Cast<object>();
                return new RuntimeValue(values.Select(o => GetVariableValue(o, enumerableType, RuntimeValueType.Scalar)));
            }
            else
            {
                // A non-sequence read into a vector variable becomes a single-item vector.
                return new RuntimeValue([data?.ToString() ?? string.Empty]);
            }
        }

        if (variableType == RuntimeValueType.Map)
        {
            if (data is IDictionary<string, RuntimeValue> map)
            {
                return new RuntimeValue(map);
            }

            if (data is IReadOnlyDictionary<string, RuntimeValue> roMap)
            {
                // The read-only map is copied into a new dictionary before it is wrapped.
                return new RuntimeValue(roMap.ToDictionary(v => v.Key, v => v.Value));
            }

            throw new ExecutionFailureException("Cannot convert from " + type.FullName + " to map. Only IReadOnlyDictionary<string, RuntimeValue> and IDictionary<string, RuntimeValue> are supported types.");
        }

        throw new ArgumentException("Unexpected value type: " + variableType.ToString());
    }

    /// <summary>
    /// Returns the value before coercion, either evaluated or raw. Callers add that value to the
    /// input hash, not the typed property value.
    /// </summary>
    private async ValueTask<RuntimeValue> SetPropertyValueAsync(object target, IVariableEvaluationContext? variableContext, string propertyValue, PropertyInfo property)
    {
        RuntimeValue value;
        if (!this.ShouldExpandVariables(property))
        {
            // The raw text is assigned as it is, so variable references in it stay unevaluated.
            value = propertyValue;
        }
        else
        {
            // A context is required only for properties that expand variables.
            ArgumentNullException.ThrowIfNull(variableContext, nameof(variableContext));
            value = await ProcessedString.Parse(propertyValue).EvaluateValueAsync(variableContext).ConfigureAwait(false);
        }

        var coercedValue = this.CoerceValue(value, property);
        property.SetValue(target, coercedValue);

        return value;
    }

    /// <summary>
    /// Only DefaultValueAttribute values that are strings count; defaults of other types are
    /// skipped.
    /// </summary>
    private static IEnumerable<(PropertyInfo Property, string PropertyValue)> GetPropertiesWithDefaults(Dictionary<string, PropertyInfo> targetProperties)
    {
        return
            from p in targetProperties.Values.Select(p => new { Property = p, DefaultValue = p?.GetCustomAttribute<DefaultValueAttribute>()?.Value as string })
            where p.DefaultValue != null
            select (p.Property, p.DefaultValue!);
    }

    /// <summary>
    /// Lists public instance properties for the type and each base type. Because GetProperties also
    /// returns inherited members, the same property can appear more than once, and only the first
    /// per alias is kept.
    /// </summary>
    private Dictionary<string, PropertyInfo> GetTargetProperties(Type targetType)
    {
        var targetProperties =
            (from t in GetBaseTypes(targetType)
             from p in t.GetProperties(BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.Instance)
             from a in this.GetScriptAliases(p)
             where !this.IsOutputProperty(p)
             select new { Property = p, Alias = a })
            .GroupBy(p => p.Alias, p => p.Property, OtterScriptSymbolComparer.Instance)
            .ToDictionary(g => g.Key, g => g.First(), OtterScriptSymbolComparer.Instance);

        return targetProperties;
    }
}
