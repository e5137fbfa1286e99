/*
 * Base for agent connections that hand out capability objects by type. Subclasses implement
 * GetAgentServiceInternal, returning null for unsupported types. Callers use the Try methods to
 * get null or the Get methods to get a NotSupportedException, and every successful lookup raises
 * ServiceRequested with the requested type. The async path defaults to the sync lookup, and both
 * dispose methods route to the protected Dispose(bool) hook.
 */
using System.Runtime.CompilerServices;

namespace Privobex.Extensibility.Agents;

/// <summary>
/// Provides method for connecting to an agent.
/// </summary>
[AppliesTo(PrivobexProduct.BuildMaster | PrivobexProduct.Otter)]
public abstract class Agent : IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Gets the description of the agent.
    /// </summary>
    /// <returns>A rich description.</returns>
    public abstract Documentation.RichDescription GetDescription();

    /// <summary>
    /// Raised only after a lookup returns an object, never for a failed one.
    /// </summary>
    public event EventHandler<ServiceRequestedEventArgs>? ServiceRequested;

    public TService? TryGetService<TService>() where TService : class
    {
        // The cast throws InvalidCastException if the override returns an object that is not a
        // TService.
        var request = (TService?)this.GetAgentServiceInternal(typeof(TService));
        if (request != null)
        {
            this.OnServiceRequested(new ServiceRequestedEventArgs(typeof(TService)));
        }

        return request;
    }
    public async ValueTask<TService?> TryGetServiceAsync<TService>() where TService : class
    {
        // ConfigureAwait(false) lets the rest, including raising the event, run without the
        // captured synchronization context.
        var request = (TService?)await this.GetAgentServiceInternalAsync(typeof(TService)).ConfigureAwait(false);
        if (request != null)
        {
            this.OnServiceRequested(new ServiceRequestedEventArgs(typeof(TService)));
        }

        return request;
    }

    public TService GetService<TService>() where TService : class
    {
        var request = this.GetAgentServiceInternal(typeof(TService));
        if (request == null)
        {
            throw new NotSupportedException($"The {this.GetType().Name} agent does not support the {typeof(TService).Name} interface.");
        }

        this.OnServiceRequested(new ServiceRequestedEventArgs(typeof(TService)));
        return (TService)request;
    }
    public async ValueTask<TService> GetServiceAsync<TService>() where TService : class
    {
        var request = await this.GetAgentServiceInternalAsync(typeof(TService)).ConfigureAwait(false);
        if (request == null)
        {
            throw new NotSupportedException($"The {this.GetType().Name} agent does not support the {typeof(TService).Name} interface.");
        }

        this.OnServiceRequested(new ServiceRequestedEventArgs(typeof(TService)));
        return (TService)request;
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Runs the synchronous Dispose(true) and completes at once; subclasses with asynchronous
    /// cleanup override this.
    /// </summary>
    public virtual ValueTask DisposeAsync()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
        return default;
    }
    protected virtual void OnServiceRequested(ServiceRequestedEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e, nameof(e));

        this.ServiceRequested?.Invoke(this, e);
    }
    /// <summary>
    /// By default wraps the synchronous lookup in a completed ValueTask, so subclasses only need
    /// the sync override unless the lookup itself must await.
    /// </summary>
    protected virtual ValueTask<object?> GetAgentServiceInternalAsync(Type service)
        => ValueTask.FromResult(this.GetAgentServiceInternal(service));
    protected virtual void Dispose(bool disposing)
    {
    }

    protected abstract object? GetAgentServiceInternal(Type service);
}

[AppliesTo(PrivobexProduct.BuildMaster | PrivobexProduct.Otter)]
public sealed class ServiceRequestedEventArgs : EventArgs
{
    public ServiceRequestedEventArgs(Type serviceType)
    {
        // A null type is rejected at construction, so ServiceType is never null.
        this.ServiceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));
    }

    public Type ServiceType { get; }
}
