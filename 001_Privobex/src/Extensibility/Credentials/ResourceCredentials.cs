/*
 * Base type for legacy credentials that are looked up by name and type among the stored credential
 * records, rebuilt from their XML configuration and scoped to an application and environment.
 * Create and TryCreate follow one path: FindBestMatchingCredentials picks the record, Persistence
 * rebuilds the object, ApplyParentConfiguration can fill its empty properties from a named parent,
 * and the record's own scope ids are applied last. Create throws when nothing is found; TryCreate
 * returns null, also when deserialization fails. Subclasses override ToSecureResource and
 * ToSecureCredentials to convert to the newer types.
 */
using System;
using System.Linq;
using System.Reflection;
using Privobex.Extensibility.SecureResources;
using Privobex.Serialization;

namespace Privobex.Extensibility.Credentials
{
    /// <summary>
    /// A legacy credential type.
    /// </summary>
    public abstract class ResourceCredentials : SecureCredentials
    {
        /// <summary>
        /// The scope ids come from the matched record, from a parent during inheritance, or from
        /// the UsernamePassword fallback. Only code in this assembly can assign them.
        /// </summary>
        public int? EnvironmentId { get; internal set; }
        public int? ApplicationId { get; internal set; }

        public static TCredential Create<TCredential>(string credentialName)
            where TCredential : ResourceCredentials
        {
            if (string.IsNullOrEmpty(credentialName))
                throw new ArgumentNullException(nameof(credentialName));

            // The type name is the ScriptAlias of TCredential, or its class name when it has none.
            // For example, BuildMasterCredentials resolves under "BuildMaster".
            return (TCredential)ResourceCredentials.Create(
                (typeof(TCredential).GetCustomAttribute<ScriptAliasAttribute>()?.Alias ?? typeof(TCredential).Name)!,
                credentialName
            );
        }

        public static ResourceCredentials Create(string credentialTypeName, string credentialName)
        {
            // Resolves with no scope, so only records with neither an environment nor an
            // application can match; parent inheritance is on.
            return ResourceCredentials.Create(credentialTypeName, credentialName, null, null, true);
        }
        public static ResourceCredentials Create(string credentialTypeName, string credentialName, int? environmentId, int? applicationId, bool inheritFromParent)
        {
            if (string.IsNullOrEmpty(credentialName))
                throw new ArgumentNullException(nameof(credentialName));
            if (string.IsNullOrEmpty(credentialTypeName))
                throw new ArgumentNullException(nameof(credentialTypeName));

            var credentialInfo = ResourceCredentials.FindBestMatchingCredentials(credentialTypeName, credentialName, environmentId, applicationId);
            if (credentialInfo == null && credentialTypeName == "UsernamePassword")
            {
                // some legacy contexts only resolve the name and type (this is fixed when the actual resource gets resolved)
                // if we still can't find it, let's see if there's a shim up the cascade we can use

                if (SecureCredentials.TryCreate(credentialName, new CredentialResolutionContext(applicationId, environmentId)) is Privobex.Extensions.Credentials.UsernamePasswordCredentials upCreds)
                {
                    // This fallback copies the user name and password from the newer credential
                    // type and takes its scope from the requested ids, since no stored record is
                    // involved.
                    return new UsernamePasswordCredentials
                    {
                        UserName = upCreds.UserName,
                        Password = upCreds.Password,
                        ApplicationId = applicationId,
                        EnvironmentId = environmentId,
                    };
                }
            }

            if (credentialInfo == null)
            {
                throw new InvalidOperationException($"Could not find a {credentialTypeName} Resource Credentials named \"{credentialName}\"; this error may occur if you renamed a credential, or one is not found at the current scope. To resolve, edit this item's configuration, ensure a credential is selected, and then save.");
            }

            // Deserialization errors propagate from here, unlike in TryCreate.
            var credentials = (ResourceCredentials)Persistence.DeserializeFromPersistedObjectXml(credentialInfo.Configuration)!;
            if (inheritFromParent)
            {
                // Inheritance runs before the scope assignments below. Ids set on the record
                // therefore replace those the parent supplied, while a record with no ids keeps
                // the parent's scope.
                ApplyParentConfiguration(credentials, credentialTypeName, credentialName);
            }

            // use these values
            if (credentialInfo.EnvironmentId != null)
            {
                credentials.EnvironmentId = credentialInfo.EnvironmentId;
            }

            if (credentialInfo.ApplicationId != null)
            {
                credentials.ApplicationId = credentialInfo.ApplicationId;
            }

            return credentials;
        }


        public static TCredential TryCreate<TCredential>(string credentialName)
            where TCredential : ResourceCredentials
        {
            if (string.IsNullOrEmpty(credentialName))
                return null;

            return (TCredential)ResourceCredentials.TryCreate(
                (typeof(TCredential).GetCustomAttribute<ScriptAliasAttribute>()?.Alias ?? typeof(TCredential).Name)!,
                credentialName
            );
        }
        public static ResourceCredentials TryCreate(string credentialTypeName, string credentialName)
        {
            return ResourceCredentials.TryCreate(credentialTypeName, credentialName, null, null, true);
        }
        /// <summary>
        /// Mirrors Create step for step but reports every miss as null: empty inputs, no matching
        /// record, and a configuration that fails to deserialize.
        /// </summary>
        public static ResourceCredentials TryCreate(string credentialTypeName, string credentialName, int? environmentId, int? applicationId, bool inheritFromParent)
        {
            if (string.IsNullOrEmpty(credentialName) || string.IsNullOrEmpty(credentialTypeName))
                return null;

            var credentialInfo = ResourceCredentials.FindBestMatchingCredentials(credentialTypeName, credentialName, environmentId, applicationId);

            if (credentialInfo == null && credentialTypeName == "UsernamePassword")
            {
                // some legacy contexts only resolve the name and type (this is fixed when the actual resource gets resolved)
                // if we still can't find it, let's see if there's a shim up the cascade we can use

                if (SecureCredentials.TryCreate(credentialName, new CredentialResolutionContext(applicationId, environmentId)) is Privobex.Extensions.Credentials.UsernamePasswordCredentials upCreds)
                {
                    return new UsernamePasswordCredentials
                    {
                        UserName = upCreds.UserName,
                        Password = upCreds.Password,
                        ApplicationId = applicationId,
                        EnvironmentId = environmentId,
                    };
                }
            }

            if (credentialInfo == null)
            {
                return null;
            }

            ResourceCredentials credentials;
            try
            {
                credentials = (ResourceCredentials)Persistence.DeserializeFromPersistedObjectXml(credentialInfo.Configuration)!;
            }
            catch
            {
                // if we hit a type or assembly load error, just return null
                return null;
            }

            if (inheritFromParent)
            {
                ApplyParentConfiguration(credentials, credentialTypeName, credentialName);
            }

            // use these values
            if (credentialInfo.EnvironmentId != null)
            {
                credentials.EnvironmentId = credentialInfo.EnvironmentId;
            }

            if (credentialInfo.ApplicationId != null)
            {
                credentials.ApplicationId = credentialInfo.ApplicationId;
            }

            return credentials;
        }

        /// <summary>
        /// A candidate needs a ResourceCredentials instance type and a case-insensitive name match,
        /// and each of its scope ids must be unset or equal to the request. Candidates sort by
        /// exact legacy type name first, then records with both ids, then with an application, then
        /// with an environment. For environment 3 and application 7, records scoped (app 7, env 3),
        /// (app 7 only) and (neither) rank in that order. The later Where runs lazily, so
        /// candidates are deserialized only until one passes.
        /// </summary>
        private static SDK.CredentialsInfo FindBestMatchingCredentials(string credentialTypeName, string credentialName, int? environmentId, int? applicationId)
        {
            // If we have a name match AND (type match OR (type is subtype of))
            return SDK.GetCredentials()
                    .Where(c => typeof(ResourceCredentials).IsAssignableFrom(c.InstanceType))
                    .Where(c => c.Name.Equals(credentialName, StringComparison.OrdinalIgnoreCase) && (c.EnvironmentId == null || c.EnvironmentId == environmentId) && (c.ApplicationId == null || c.ApplicationId == applicationId))
                    .OrderBy(c => string.Equals(c.LegacyResourceCredentialTypeName, credentialTypeName, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                    .ThenBy(c => c.ApplicationId == null || c.EnvironmentId == null ? 1 : 0)
                    .ThenBy(c => c.ApplicationId == null ? 1 : 0)
                    .ThenBy(c => c.EnvironmentId == null ? 1 : 0)
                    .Where(c => IsTypeOrSubType(c, credentialTypeName))
                    .FirstOrDefault();
        }

        /// <summary>
        /// First accepts a case-insensitive match on the stored legacy type name. Otherwise it
        /// deserializes the configuration and walks the class chain up to, but not including,
        /// ResourceCredentials, comparing each ScriptAlias. A class deriving from one aliased
        /// "UsernamePassword" thus matches a request for that alias.
        /// </summary>
        internal static bool IsTypeOrSubType(SDK.CredentialsInfo credentialInfo, string credentialTypeName)
        {
            if (string.Equals(credentialInfo.LegacyResourceCredentialTypeName, credentialTypeName, StringComparison.OrdinalIgnoreCase))
                return true;

            Type credentialType;
            try
            {
                credentialType = ((ResourceCredentials)Persistence.DeserializeFromPersistedObjectXml(credentialInfo.Configuration)).GetType();
            }
            catch
            {
                // if we hit a type or assembly load error, just return false, will just keep going with the other match candidates
                return false;
            }

            while (credentialType != null && credentialType != typeof(ResourceCredentials))
            {
                if (credentialTypeName.Equals(credentialType.GetCustomAttribute<ScriptAliasAttribute>()?.Alias, StringComparison.OrdinalIgnoreCase))
                    return true;

                // move to the parent type
                credentialType = credentialType.BaseType;
            }

            return false;
        }

        /// <summary>
        /// Holds, per thread, the credential names whose parent lookup is in progress. ThreadStatic
        /// fields start null on every thread, hence the lazy creation below.
        /// </summary>
        [ThreadStatic]
        private static HashSet<string> resolvingCredentialNames;

        /// <summary>
        /// Fills only null persistent properties from the named parent, so values set on the child
        /// always win. A parent that is the child itself or already in the chain being resolved is
        /// skipped to avoid endless recursion, and a parent of a different concrete type is ignored.
        /// </summary>
        private static void ApplyParentConfiguration(ResourceCredentials targetCredentials, string credentialTypeName, string credentialName)
        {
            if (targetCredentials is not CascadedResourceCredentials parentCredentials)
                return;

            var resolving = resolvingCredentialNames ??= new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // For example, with A → B → A, while A resolves B, B's parent A is found in the set
            // and the walk stops there. A null parent name is checked as an empty string.
            if (string.Equals(credentialName, parentCredentials.ParentCredentialName, StringComparison.OrdinalIgnoreCase) || resolving.Contains(parentCredentials.ParentCredentialName ?? string.Empty))
                return;

            ResourceCredentials upperCredentials;
            resolving.Add(credentialName);
            try
            {
                // The parent is looked up with no scope and with inheritance on, so its own
                // parents are applied first. The finally block removes the name even if the lookup
                // throws.
                upperCredentials = ResourceCredentials.TryCreate(credentialTypeName, parentCredentials.ParentCredentialName);
            }
            finally
            {
                resolving.Remove(credentialName);
            }
            if (upperCredentials == null)
                return;

            // Only a parent of exactly the same runtime class is used.
            if (targetCredentials.GetType() != upperCredentials.GetType())
                return;

            // get scope of cascaded resource
            targetCredentials.EnvironmentId = upperCredentials.EnvironmentId;
            targetCredentials.ApplicationId = upperCredentials.ApplicationId;

            // GetValue boxes value types, so non-nullable value-type properties are never null and
            // never inherited. ParentCredentialName is excluded so the child keeps its own link.
            foreach (var p in targetCredentials.GetType().GetPersistentProperties(true).Where(p => p.CanRead && p.CanWrite && p.Name != nameof(parentCredentials.ParentCredentialName)))
            {
                if (p.GetValue(targetCredentials) == null)
                {
                    var inheritValue = p.GetValue(upperCredentials);
                    p.SetValue(targetCredentials, inheritValue);
                }
            }
        }

        public virtual SecureResource ToSecureResource()
        {
            // PrivobexProductCredentials overrides this default to pick a product-specific
            // resource.
            return new ResourceCredentialResourceWrapper(this);
        }
        public virtual SecureCredentials ToSecureCredentials()
        {
            // UsernamePasswordCredentials overrides this default to return the newer credential
            // type.
            return this;
        }
    }
}
