namespace Privobex.Security;

/// <summary>
/// Enumerates the BuildMaster privileges that can be checked.
/// </summary>
public enum BuildMasterSecuredTask
{
    /// <summary>
    /// Ability to manage BuildMaster settings.
    /// </summary>
    Admin_ConfigureBuildMaster = 100,
    /// <summary>
    /// Ability to manage BuildMaster application settings.
    /// </summary>
    Admin_ManageApplications = 101,
    /// <summary>
    /// Ability to create new applications.
    /// </summary>
    Applications_Manage = 102,
    /// <summary>
    /// Ability to view applications.
    /// </summary>
    Applications_View = 103,
    /// <summary>
    /// Ability to view application sources.
    /// </summary>
    Applications_ViewSources = 131,
    /// <summary>
    /// Ability to create builds.
    /// </summary>
    Builds_Create = 115,
    /// <summary>
    /// Ability to execute deployments.
    /// </summary>
    Builds_Deploy = 116,
    /// <summary>
    /// Ability to force the promotion of a build or other deployment-blocking events.
    /// </summary>
    Builds_Force = 117,
    /// <summary>
    /// Ability to edit builds and change the deployment status.
    /// </summary>
    Builds_Manage = 118,
    /// <summary>
    /// Ability to view a debug log from a deployment.
    /// </summary>
    Builds_ViewDeploymentDebugLogs = 119,
    /// <summary>
    /// Ability to view the deployment log. Note: this privilege grant the ability to view the output of the
    /// deployment, which may contain sensitive information, so granting this privilege to users is not recommended.
    /// </summary>
    Builds_ViewDeploymentLogs = 120,
    /// <summary>
    /// Ability to edit notes on builds.
    /// </summary>
    Builds_EditNotes = 111,
    /// <summary>
    /// Ability to add notes to builds.
    /// </summary>
    Builds_AddNotes = 130,
    /// <summary>
    /// Ability to deploy configuration files.
    /// </summary>
    ConfigurationFiles_Deploy = 105,
    /// <summary>
    /// Ability to edit the settings for a configuration file in an environment.
    /// </summary>
    ConfigurationFiles_EditInstance = 106,
    /// <summary>
    /// Ability to view the contents of a configuration file in an environment.
    /// </summary>
    ConfigurationFiles_ViewInstance = 107,
    /// <summary>
    /// Ability to manage BuildMaster infrastructure, such as environments, servers, custom variables, operations, deployment types, or reports.
    /// </summary>
    Infrastructure_Manage = 108,
    /// <summary>
    /// Ability to manage releases.
    /// </summary>
    Releases_Manage = 121,
    /// <summary>
    /// Ability to manage release issues.
    /// </summary>
    Releases_ManageIssues = 110,
    /// <summary>
    /// Ability to manage pipelines.
    /// </summary>
    Pipelines_Manage = 112,
    /// <summary>
    /// Ability to manage scripts.
    /// </summary>
    Scripts_Manage = 113,
    /// <summary>
    /// Ability to view the contents of scripts.
    /// </summary>
    Scripts_ViewContents = 114,
    /// <summary>
    /// Ability to deploy SQL Scripts.
    /// </summary>
    SqlScripts_Deploy = 124,
    /// <summary>
    /// Ability to manage SQL scripts.
    /// </summary>
    SqlScripts_Manage = 125,
    /// <summary>
    /// Ability to view the contents of SQL scripts.
    /// </summary>
    SqlScripts_ViewContents = 126,

    /// <summary>
    /// Ability to manage credentials.
    /// </summary>
    Credentials_Manage = 127,
    /// <summary>
    /// Ability to view passwords in credentials.
    /// </summary>
    Credentials_ViewPasswords = 128,
    /// <summary>
    /// Ability to manage calendars.
    /// </summary>
    Calendars_Manage = 129,
}
/// <summary>
/// Enumerates the Otter privileges that can be checked.
/// </summary>

public enum OtterSecuredTask
{
    /// <summary>
    /// Ability to manage Otter settings.
    /// </summary>
    Admin_ConfigureOtter = 1,
    /// <summary>
    /// Ability to view the error log.
    /// </summary>
    Admin_ViewErrorLog = 2,
    /// <summary>
    /// Ability to manage credentials.
    /// </summary>
    Credentials_Manage = 7,
    /// <summary>
    /// Ability to view passwords in credentials.
    /// </summary>
    Credentials_ViewPasswords = 8,
    /// <summary>
    /// Ability to create, update, or delete environments.
    /// </summary>
    Environments_Manage = 9,
    /// <summary>
    /// Ability to view debug logs.
    /// </summary>
    Executions_ViewDebugLogs = 11,
    /// <summary>
    /// Ability to create new jobs based on job templates.
    /// </summary>
    Jobs_CreateFromTemplate = 22,
    /// <summary>
    /// Ability to create jobs without a template.
    /// </summary>
    Jobs_CreateWithoutTemplate = 21,
    /// <summary>
    /// Ability to manage job templates.
    /// </summary>
    Jobs_ManageTemplates = 12,
    /// <summary>
    /// Ability to view jobs.
    /// </summary>
    Jobs_ViewHistory = 13,
    /// <summary>
    /// Ability to manage scripts.
    /// </summary>
    Scripts_Manage = 14,
    /// <summary>
    /// Ability to view the contents of scripts.
    /// </summary>
    Scripts_View = 15,
    /// <summary>
    /// Ability to manage servers.
    /// </summary>
    Servers_Manage = 17,
    /// <summary>
    /// Ability to view servers.
    /// </summary>
    Servers_View = 18,
    /// <summary>
    /// Ability to remediate server drift.
    /// </summary>
    Servers_RemediateDrift = 23,
    /// <summary>
    /// Ability to view server roles.
    /// </summary>
    ServerRoles_View = 6,
    /// <summary>
    /// Ability to manage server roles.
    /// </summary>
    ServerRoles_Manage = 16,
    /// <summary>
    /// Ability to manage variables.
    /// </summary>
    Variables_Manage = 19,
    /// <summary>
    /// Ability to view variables.
    /// </summary>
    Variables_View = 20
}
/// <summary>
/// Enumerates the ProGet privileges that can be checked.
/// </summary>
public enum ProGetSecuredTask
{
    /// <summary>
    /// Ability to administer core ProGet settings.
    /// </summary>
    Admin_ConfigureProGet = 8,
    /// <summary>
    /// Ability to administer ProGet connectors.
    /// </summary>
    Admin_ManageConnectors = 6,
    /// <summary>
    /// Ability to administer ProGet feeds, packages, retention policies, or BLOB store settings.
    /// </summary>
    Admin_ManageFeed = 7,
    /// <summary>
    /// Ability to manage scheduled tasks.
    /// </summary>
    Admin_ManageScheduledTasks = 27,
    /// <summary>
    /// Ability to view recent scheduled task executions.
    /// </summary>
    Admin_ViewScheduledTasks = 26,
    /// <summary>
    /// Ability to accept promotion requests.
    /// </summary>
    Feeds_AcceptPackagePromotions = 28,
    /// <summary>
    /// Ability to upload packages.
    /// </summary>
    Feeds_AddPackage = 4,
    /// <summary>
    /// Ability to delete feeds or packages.
    /// </summary>
    Feeds_DeletePackage = 3,
    /// <summary>
    /// Ability to unlist packages.
    /// </summary>
    Feeds_UnlistPackage = 32,
    /// <summary>
    /// Ability to download packages.
    /// </summary>
    Feeds_DownloadPackage = 2,
    /// <summary>
    /// Ability to overwrite existing packages.
    /// </summary>
    Feeds_OverwritePackage = 9,
    /// <summary>
    /// Ability to pull packages from remote connectors.
    /// </summary>
    Feeds_PullPackage = 5,
    /// <summary>
    /// Ability to view contents of feeds and packages.
    /// </summary>
    Feeds_ViewFeed = 1,
    /// <summary>
    /// Ability to update vulnerability assessments.
    /// </summary>
    Vulnerabilities_Assess = 29,

    /// <summary>
    /// Ability to manage credentials.
    /// </summary>
    Credentials_Manage = 30,
    /// <summary>
    /// Ability to view passwords in credentials.
    /// </summary>
    Credentials_ViewPasswords = 31,

    /// <summary>
    /// Ability to manage licenses.
    /// </summary>
    Licenses_Manage = 33,

    /// <summary>
    /// Ability to upload SBOMs.
    /// </summary>
    Projects_UploadSbom = 34,
    /// <summary>
    /// Ability to view SSC projects.
    /// </summary>
    Projects_View = 35,
    /// <summary>
    /// Ability to manage SSC projects.
    /// </summary>
    Projects_Manage = 36,
    /// <summary>
    /// Ability to resolve project issues.
    /// </summary>
    Projects_ResolveIssue = 37
}
