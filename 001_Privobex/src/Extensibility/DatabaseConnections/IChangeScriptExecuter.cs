namespace Privobex.Extensibility.DatabaseConnections;

/// <summary>
/// Provides the ability to execute change scripts.
/// </summary>
public interface IChangeScriptExecuter
{
    /// <summary>Gets the maximum script version for the particular <see cref="IDatabaseConnection"/> implementation.</summary>
    int MaxChangeScriptVersion { get; }

    /// <summary>Initializes the database, creating the script tracking table.</summary>
    /// <param name="cancellationToken">Used to cancel operation.</param>
    /// <returns>Task representing operation.</returns>
    Task InitializeDatabaseAsync(CancellationToken cancellationToken = default);
    /// <summary>Upgrades older change script databases to the latest format.</summary>
    /// <param name="canoncialGuids">A set of canonical GUIDs for the specified connection.</param>
    /// <param name="cancellationToken">Used to cancel operation.</param>
    /// <returns>Task representing operation.</returns>
    /// <exception cref="ChangeScriptException">Thrown if the schema change fails.</exception>
    Task UpgradeSchemaAsync(IReadOnlyDictionary<int, Guid> canoncialGuids, CancellationToken cancellationToken = default);
    /// <summary>Queries the change scripts stored in the database.</summary>
    /// <param name="cancellationToken">Used to cancel operation.</param>
    /// <returns>The requested information.</returns>
    Task<ChangeScriptState> GetStateAsync(CancellationToken cancellationToken = default);
    /// <summary>Executes a change script.</summary>
    /// <param name="scriptId">The pair id for the change script.</param>
    /// <param name="scriptName">The name of the change script.</param>
    /// <param name="scriptText">The script text to execute.</param>
    /// <param name="cancellationToken">Used to cancel operation.</param>
    /// <returns>Task representing operation.</returns>
    Task ExecuteChangeScriptAsync(ChangeScriptId scriptId, string scriptName, string scriptText, CancellationToken cancellationToken = default);
}
