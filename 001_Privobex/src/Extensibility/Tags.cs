/*
 * Holds the fixed category tags that extension code can attach to its categories, each as a public
 * string constant. Because they are const, the values are inlined at compile time and can be used
 * anywhere a constant is required, such as attribute arguments. The class has no state or methods.
 */
using System;
using Privobex.Documentation;

namespace Privobex.Extensibility
{
#pragma warning disable 1591
    /// <summary>
    /// Provides tags for extensibility's extension categories.
    /// </summary>
    [Undisclosed]
    public static class Tags
    {
        public const string Actions = "actions";
        public const string Agents = "agents";
        /// <summary>
        /// The constant names do not always match their values: ProjectGroups and Projects carry
        /// "application-groups" and "applications", so code that matches tags must compare against
        /// the value, not the name.
        /// </summary>
        public const string ProjectGroups = "application-groups";
        public const string Projects = "applications";
        public const string Approvals = "approvals";
        public const string Artifacts = "artifacts";
        public const string Audit = "audit";
        /// <summary>
        /// These two values keep a leading capital, unlike the other values, so a case-sensitive
        /// comparison against an all-lowercase string will not match them.
        /// </summary>
        public const string Hedgehog = "Hedgehog";
        public const string HedgehogApi = "Hedgehog-api";
        /// <summary>
        /// PackageSets and PackageSetSchedules also differ from their values, which are "builds"
        /// and "build-schedules".
        /// </summary>
        public const string PackageSets = "builds";
        public const string PackageSetSchedules = "build-schedules";
        public const string ChangeControls = "change-controls";
        public const string ChangeScripts = "change-scripts";
        public const string Cloud = "cloud";
        public const string Credentials = "credentials";
        public const string Configuration = "configuration";
        public const string ConfigurationFiles = "configuration-files";
        public const string ContinuousIntegration = "continuous-integration";
        public const string Dashboards = "dashboards";
        public const string Databases = "databases";
        public const string Deployables = "deployables";
        public const string DeploymentPlans = "deployment-plans";
        public const string Deployments = "deployments";
        /// <summary>
        /// This value begins with a dot and contains no letters in uppercase, so it is spelled
        /// ".net" and not as the constant's name.
        /// </summary>
        public const string DotNet = ".net";
        public const string Email = "email";
        public const string Environments = "environments";
        public const string Errors = "errors";
        public const string Events = "events";
        public const string EventListeners = "event-listeners";
        public const string Executions = "executions";
        public const string Extensibility = "extensibility";
        public const string Files = "files";
        public const string Gadgets = "gadgets";
        public const string General = "general";
        public const string Http = "http";
        public const string ImportedDeployables = "imported-deployables";
        public const string IssueTracking = "issue-tracking";
        public const string Java = "java";
        public const string Ldap = "ldap";
        public const string Licensing = "licensing";
        public const string Math = "math";
        public const string Notifiers = "notifiers";
        public const string Packages = "packages";
        public const string Predicates = "predicates";
        public const string Promotions = "promotions";
        public const string Proxy = "proxy";
        public const string Recipes = "recipes";
        public const string Releases = "releases";
        public const string Reports = "reports";
        public const string ScriptRepository = "script-repository";
        public const string Strings = "strings";
        public const string Security = "security";
        public const string ServerGroups = "server-groups";
        public const string Servers = "servers";
        public const string Service = "service";
        public const string SourceControl = "source-control";
        public const string StaticAnalysis = "static-analysis";
        public const string Triggers = "triggers";
        public const string UnitTests = "unit-tests";
        public const string Updates = "updates";
        public const string Users = "users";
        public const string Variables = "variables";
        public const string Windows = "windows";
        /// <summary>
        /// This constant comes after Windows, outside the order by value that the others mostly
        /// follow; where a constant sits in the class has no effect on its value.
        /// </summary>
        public const string Pipelines = "pipelines";
    }
#pragma warning restore 1591
}
