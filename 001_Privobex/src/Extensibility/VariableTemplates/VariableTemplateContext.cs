/*
 * Carries the application, optional release, build, pipeline stage and variable values that
 * variable templates are resolved against, and serves as both a credential and a resource
 * resolution context. Every constructor chains into the five-argument one, with omitted values
 * left null. Through the credential interface the environment is always null, and the resource
 * interface sees the application ID as a nullable int that is always set.
 */
#nullable enable

using System.Collections.Generic;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;

namespace Privobex.Extensibility.VariableTemplates;

public sealed class VariableTemplateContext : ICredentialResolutionContext, IResourceResolutionContext
{
    public VariableTemplateContext(int applicationId)
        : this(applicationId, null, null, null)
    {
    }
    public VariableTemplateContext(int applicationId, IReadOnlyDictionary<string, string?> variables)
        : this(applicationId, null, null, null, variables)
    {
    }
    public VariableTemplateContext(int applicationId, int releaseId)
        : this(applicationId, releaseId, null, null)
    {
    }
    public VariableTemplateContext(int applicationId, int releaseId, IReadOnlyDictionary<string, string?> variables)
        : this(applicationId, releaseId, null, null, variables)
    {
    }
    public VariableTemplateContext(int applicationId, int? releaseId, int? buildId, string? pipelineStageName)
        : this(applicationId, releaseId, buildId, pipelineStageName, null)
    {
    }
    public VariableTemplateContext(int applicationId, int? releaseId, int? buildId, string? pipelineStageName, IReadOnlyDictionary<string, string?>? variables)
    {
        this.ApplicationId = applicationId;
        this.ReleaseId = releaseId;
        this.BuildId = buildId;
        this.PipelineStageName = pipelineStageName;
        this.Variables = variables;
    }

    public int ApplicationId { get; }
    public int? ReleaseId { get; }
    public int? BuildId { get; }
    public string? PipelineStageName { get; }
    /// <summary>
    /// Null when the object is built through an overload that takes no variables dictionary.
    /// </summary>
    public IReadOnlyDictionary<string, string?>? Variables { get; }

    int? ICredentialResolutionContext.EnvironmentId => null;
    int? IResourceResolutionContext.ApplicationId => this.ApplicationId;
}
