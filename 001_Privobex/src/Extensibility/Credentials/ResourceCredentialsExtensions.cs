/*
 * Extension methods that resolve the credential named by an IHasCredentials object and copy its
 * values into that object. TryGetCredentials parses the name, tries each IHasCredentials<T> type
 * when the name carries no type, and otherwise defers to ResourceCredentials.TryCreate. SetValues
 * calls it, copies values into the target's still-empty mapped properties, and then clears the
 * name.
 */
using System;
using System.Linq;
using System.Reflection;
using Privobex.Serialization;

namespace Privobex.Extensibility.Credentials;

public static class ResourceCredentialsExtensions
{
    public static TCredential? TryGetCredentials<TCredential>(this IHasCredentials<TCredential> obj)
        where TCredential : ResourceCredentials, new()
    {
        if (obj == null)
            throw new ArgumentNullException(nameof(obj));

        // Uses TCredential's alias and no scope, so only unscoped records can match.
        return ResourceCredentials.TryCreate<TCredential>(obj.CredentialName);
    }
    public static ResourceCredentials? TryGetCredentials(this IHasCredentials obj)
    {
        return obj.TryGetCredentials(null, null);
    }
    public static ResourceCredentials? TryGetCredentials(this IHasCredentials obj, int? environmentId, int? applicationId)
    {
        if (obj == null)
            throw new ArgumentNullException(nameof(obj));

        // A name that does not parse gives null rather than an exception.
        var parsedCredentialName = CredentialName.TryParse(obj.CredentialName);
        if (parsedCredentialName == null)
        {
            return null;
        }
        else if (parsedCredentialName.TypeName == null)
        {
            // If credential name doesn't encode type, use IHasCredentials<> on this; and try to evaluate it with that resource credential
            var types = from i in obj.GetType().GetInterfaces()
                        where i.IsGenericType
                        where i.GetGenericTypeDefinition() == typeof(IHasCredentials<>)
                        let t = i.GetGenericArguments()[0]
                        orderby Attribute.IsDefined(t, typeof(ObsoleteAttribute))
                        select t;

            // Non-obsolete types come first because false sorts before true, and the first type
            // that resolves wins. If none resolves, the call below runs with a null type name and
            // TryCreate returns null.
            foreach (var t in types)
            {
                var scriptAlias = t.GetCustomAttribute<ScriptAliasAttribute>();
                var nameToResolve = new CredentialName(scriptAlias?.Alias ?? t.Name, parsedCredentialName.Name);
                var creds = ResourceCredentials.TryCreate(nameToResolve.TypeName, nameToResolve.Name, environmentId, applicationId, true);
                if (creds != null)
                    return creds;
            }
        }

        return ResourceCredentials.TryCreate(parsedCredentialName.TypeName, parsedCredentialName.Name, environmentId, applicationId, true);
    }

    public static void SetValues(this IHasCredentials target)
    {
        target.SetValues(null, null);
    }
    public static void SetValues(this IHasCredentials target, int? environmentId)
    {
        target.SetValues(environmentId, null);
    }
    public static void SetValues(this IHasCredentials target, int? environmentId, int? applicationId)
    {
        if (target == null)
            throw new ArgumentNullException(nameof(target));

        var credentials = target.TryGetCredentials(environmentId, applicationId);
        if (credentials == null)
            return;

        // A credential pinned to an environment may only be applied in that same environment; one
        // with no environment is accepted anywhere.
        if (credentials.EnvironmentId != null && credentials.EnvironmentId != environmentId)
            throw new CredentialsEnvironmentException(credentials, environmentId);

        foreach (var p in CredentialMappedProperty.GetCredentialMappedProperties(target.GetType()))
        {
            // Only properties still null on the target receive values, so anything set on the
            // target itself is kept.
            if (p.Property.GetValue(target) == null)
                p.SetValue(target, credentials);
        }

        target.CredentialName = null;
    }
}
