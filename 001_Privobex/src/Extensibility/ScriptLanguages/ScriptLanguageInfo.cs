/*
 * Base type for a scripting language that turns script files into ScriptInfo and converts between
 * script calls and operation statements. GetScriptInfo wraps the subclass parser and always
 * returns an object, recording any parse exception as its load error. GetActionStatement and
 * ReadActionStatement map between ScriptStatementInfo and ActionStatement in opposite directions.
 * Both rely on ReadAttributes, which reflects over an operation type's attributes to learn its
 * alias, namespace, and how the script name and parameters are spelled. FindImplementingProperty
 * locates the properties behind IScriptingOperation's members.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using System.Reflection;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.RaftRepositories;
using Privobex.IO;

#nullable enable

namespace Privobex.Extensibility.ScriptLanguages;

/// <summary>
/// Represents a specific scripting language.
/// </summary>
[AppliesTo(PrivobexProduct.BuildMaster | PrivobexProduct.Otter)]
public abstract class ScriptLanguageInfo
{
    public abstract string LanguageName { get; }
    public virtual string? SyntaxName => null;
    public abstract string FileExtension { get; }
    public virtual FileResource? Icon => null;
    public abstract ScriptParameterUsage ParameterUsage { get; }

    /// <summary>
    /// The call operation type is always a candidate in ReadActionStatement; the verify and ensure
    /// types default to null and are then skipped.
    /// </summary>
    public abstract Type CallOperationType { get; }
    public virtual Type? VerifyOperationType => null;
    public virtual Type? EnsureOperationType => null;

    /// <summary>
    /// Creates a <see cref="ScriptInfo" /> object from the supplied raft item.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="script" /> is a null reference (Nothing in Visual Basic).</exception>
    public ScriptInfo GetScriptInfo(RaftItem2 script)
    {
        if (script == null)
            throw new ArgumentNullException(nameof(script));

        ScriptInfo info;

        // Any exception from the subclass parser becomes a ScriptInfo with LoadError set, so a bad
        // script gives an object rather than a throw.
        try
        {
            info = this.ParseScriptInfo(script);
        }
        catch (Exception loadError)
        {
            info = new ScriptInfo(loadError);
        }

        // These are set after either branch because the parser does not receive them;
        // ScriptInfo.GetCommandLineInstructions depends on Language being set.
        info.FileName = script.ItemName;
        info.Language = this;
        return info;
    }

    public virtual ActionStatement GetActionStatement(ScriptStatementInfo scriptStatementInfo, ActionStatement? originalStatement = null)
    {
        if (scriptStatementInfo == null)
            throw new ArgumentNullException(nameof(scriptStatementInfo));

        var metadata = ReadAttributes(scriptStatementInfo.OperationType);

        var arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var positionalArguments = new List<string>(1);
        // A null ScriptNameAlias means ReadAttributes found the script name to be the default
        // property under its own name, so it goes in as the first positional argument.
        if (metadata.ScriptNameAlias != null)
        {
            arguments.Add(metadata.ScriptNameAlias, scriptStatementInfo.ScriptName);
        }
        else
        {
            positionalArguments.Add(scriptStatementInfo.ScriptName);
        }

        // The parameters map is always written under the parameters alias, even when it is empty.
        arguments.Add(metadata.ParametersAlias, FormatParameters(scriptStatementInfo.Parameters));

        // A qualified name is used only when a namespace attribute exists, has a namespace, and
        // does not prefer unqualified names.
        var name = (metadata.Namespace == null || metadata.PreferUnqualified) ? new QualifiedName(metadata.OperationAlias) : new QualifiedName(metadata.OperationAlias, metadata.Namespace);

        // Original arguments are copied only where the key is not already present (ignoring case),
        // so the script name and parameters always come from scriptStatementInfo; original
        // positional arguments are not kept.
        if (originalStatement != null)
        {
            foreach (var originalArgument in originalStatement.Arguments)
            {
                if (!arguments.ContainsKey(originalArgument.Key))
                    arguments[originalArgument.Key] = originalArgument.Value;
            }
        }

        return new ActionStatement(name, arguments, positionalArguments, null);
    }

    public virtual ScriptStatementInfo ReadActionStatement(ActionStatement actionStatement)
    {
        if (actionStatement == null)
            throw new ArgumentNullException(nameof(actionStatement));

        // Candidates are tried in order call, verify, ensure, and the first whose alias matches
        // wins.
        var candidateOperationTypes = new[] { this.CallOperationType, this.VerifyOperationType, this.EnsureOperationType }.Where(t => t != null);
        // The local name must equal the alias ignoring case, and the namespace must be empty or
        // match; an unqualified name therefore also matches a namespaced operation.
        bool isMatch(ScriptLanguageInfo.ScriptOperationMetadata g)
        {
            var name = actionStatement.ActionName;
            return name.Name.Equals(g.OperationAlias, StringComparison.OrdinalIgnoreCase)
                && (string.IsNullOrEmpty(name.Namespace) || name.Namespace.Equals(g.Namespace, StringComparison.OrdinalIgnoreCase));
        }

        ScriptLanguageInfo.ScriptOperationMetadata? metadata = null;
        foreach (var operationType in candidateOperationTypes)
        {
            // ReadAttributes throws NotSupportedException for a candidate that lacks the required
            // aliases, even before a later candidate could match.
            var candidate = ReadAttributes(operationType!);
            if (isMatch(candidate))
            {
                metadata = candidate;
                break;
            }
        }

        if (metadata == null)
            throw new ArgumentException($"{actionStatement.ActionName} is not one of the scripting operations supported by this type.");

        string scriptName;
        // The first positional argument is used only when the script name is the default property
        // and such an argument exists; otherwise the named argument is looked up, with an empty
        // key when there is no alias, and a failed lookup throws.
        if (metadata.NameIsDefault && actionStatement.PositionalArguments.Length > 0)
        {
            scriptName = actionStatement.PositionalArguments[0];
        }
        else if (!actionStatement.Arguments.TryGetValue(metadata.ScriptNameAlias ?? string.Empty, out scriptName))
        {
            throw new ArgumentException($"{actionStatement.ActionName} is missing the required ScriptName argument.");
        }

        var parameters = new Dictionary<string, string>(comparer: StringComparer.OrdinalIgnoreCase);
        // A missing parameters argument, or one that does not parse to a map, leaves the
        // dictionary empty rather than raising an error.
        if (actionStatement.Arguments.TryGetValue(metadata.ParametersAlias, out var parametersText))
        {
            var literalString = ProcessedString.Parse(parametersText).Value as MapTextValue;
            if (literalString != null)
            {
                // Each map value fragment is rendered back to text through ProcessedString,
                // mirroring the parsing in FormatParameters.
                foreach (var p in literalString.Map)
                    parameters[p.Key] = new ProcessedString(p.Value).ToString();
            }
        }

        return new ScriptStatementInfo(scriptName, parameters, metadata.OperationType);
    }

    protected abstract ScriptInfo ParseScriptInfo(RaftItem2 script);
    /// <summary>
    /// Returns null by default; ScriptInfo calls this only for non-null arguments when
    /// ParameterUsage includes Arguments.
    /// </summary>
    protected internal virtual RichDescription? GetCommandLineInstructions(ScriptInfo info, string? arguments) => null;

    /// <summary>
    /// Matches properties by their accessor methods rather than by name, and returns null when the
    /// interface has no such property or no match is found; callers turn that null into
    /// NotSupportedException.
    /// </summary>
    private static PropertyInfo FindImplementingProperty(Type type, Type interfaceType, string propertyName)
    {
        var interfaceProperty = interfaceType.GetProperty(propertyName);
        var interfaceAccessors = interfaceProperty?.GetAccessors();
        if (interfaceAccessors == null || interfaceAccessors.Length == 0)
            return null!;

        var methods = new List<MethodBase>(2);

        // The map pairs each interface method with the type's implementing method at the same
        // index; GetInterfaceMap throws if the type does not implement the interface.
        var map = type.GetInterfaceMap(interfaceType);
        for (int i = 0; i < map.InterfaceMethods.Length; i++)
        {
            if (interfaceAccessors.Contains(map.InterfaceMethods[i]))
                methods.Add(map.TargetMethods[i]);
        }

        // Only properties returned by GetProperties, which are public, are examined.
        foreach (var p in type.GetProperties())
        {
            if (p.GetAccessors().Intersect(methods).Any())
                return p;
        }

        return null!;
    }

    /// <summary>
    /// Each value is parsed into a text fragment, and all fragments are rendered together as a
    /// single map value; keys that differ only by case collapse so that the later one wins.
    /// </summary>
    private static string FormatParameters(IReadOnlyDictionary<string, string> parameters)
    {
        var ph = new Dictionary<string, TextValueFragment>(parameters.Count, StringComparer.OrdinalIgnoreCase);
        foreach (var param in parameters)
            ph[param.Key] = ProcessedString.Parse(param.Value).Value;

        return new ProcessedString(new MapTextValue(ph)).ToString();
    }

    /// <summary>
    /// Every required alias that is missing raises NotSupportedException, so an operation type must
    /// carry aliases for itself and its Parameters property.
    /// </summary>
    private static ScriptOperationMetadata ReadAttributes(Type operationType)
    {
        var scriptNameProperty = FindImplementingProperty(operationType, typeof(IScriptingOperation), nameof(IScriptingOperation.ScriptName))
            ?? throw new NotSupportedException($"{nameof(IScriptingOperation.ScriptName)} property was not found on {operationType.FullName}.");
        var nameIsDefault = operationType.GetCustomAttribute<DefaultPropertyAttribute>(true)?.Name == scriptNameProperty.Name;
        string? scriptNameAlias;
        // The script name becomes positional-only (null alias) when it is the default property and
        // its preferred alias equals its property name; a default ScriptName aliased ScriptName
        // gives null, while an alias of Name keeps Name.
        if (operationType.GetCustomAttribute<DefaultPropertyAttribute>(true)?.Name == scriptNameProperty.Name && ScriptAliasAttribute.GetPreferredScriptAlias(scriptNameProperty)?.Alias == scriptNameProperty.Name)
        {
            scriptNameAlias = null;
        }
        else
        {
            scriptNameAlias = ScriptAliasAttribute.GetPreferredScriptAlias(scriptNameProperty)?.Alias;

            // Only a default-property script name may lack an alias.
            if (string.IsNullOrEmpty(scriptNameAlias) && !nameIsDefault)
                throw new NotSupportedException($"{nameof(IScriptingOperation.ScriptName)} property on {operationType.FullName} does not have a {nameof(ScriptAliasAttribute)}.");
        }

        var parametersProperty = FindImplementingProperty(operationType, typeof(IScriptingOperation), nameof(IScriptingOperation.Parameters))
            ?? throw new NotSupportedException($"{nameof(IScriptingOperation.Parameters)} property was not found on {operationType.FullName}.");
        var parametersAlias = ScriptAliasAttribute.GetPreferredScriptAlias(parametersProperty)?.Alias
            ?? throw new NotSupportedException($"{nameof(IScriptingOperation.Parameters)} property on {operationType.FullName} does not have a {nameof(ScriptAliasAttribute)}.");

        var operationAlias = ScriptAliasAttribute.GetPreferredScriptAlias(operationType)?.Alias
            ?? throw new NotSupportedException($"{operationType.FullName} does not have a {nameof(ScriptAliasAttribute)}.");
        // A namespace attribute on the type overrides one on its assembly.
        var operationNamespaceAttr = operationType.GetCustomAttribute<ScriptNamespaceAttribute>() ?? operationType.Assembly.GetCustomAttribute<ScriptNamespaceAttribute>();
        var operationNamespace = operationNamespaceAttr?.Namespace;
        // With no namespace attribute at all, unqualified names are preferred.
        var preferUnqualified = operationNamespaceAttr == null || operationNamespaceAttr.PreferUnqualified;

        return new(nameIsDefault, scriptNameAlias, parametersAlias, operationNamespace, operationAlias, preferUnqualified, operationType);
    }

    /// <summary>
    /// Result of ReadAttributes; ReadActionStatement also passes its OperationType on into
    /// ScriptStatementInfo.
    /// </summary>
    private sealed class ScriptOperationMetadata
    {
        public ScriptOperationMetadata(bool nameIsDefault, string? scriptNameAlias, string parametersAlias, string? namespaceName, string operationAlias, bool preferUnqualified, Type operationType)
        {
            this.NameIsDefault = nameIsDefault;
            this.ScriptNameAlias = scriptNameAlias;
            this.ParametersAlias = parametersAlias;
            this.Namespace = namespaceName;
            this.OperationAlias = operationAlias;
            this.PreferUnqualified = preferUnqualified;
            this.OperationType = operationType;
        }

        public bool NameIsDefault { get; }
        public string? ScriptNameAlias { get; }
        public string ParametersAlias { get; }
        public string? Namespace { get; }
        public string OperationAlias { get; }
        public bool PreferUnqualified { get; }
        public Type OperationType { get; }
    }
}
