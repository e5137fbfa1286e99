namespace Privobex.Extensibility.DatabaseConnections;

/// <summary>
/// Provides the ability to backup and restore databases.
/// </summary>
public interface IBackupRestore
{
    /// <summary>Backs up a specific database to a backup file.</summary>
    /// <param name="databaseName">The database to target, ignoring the value in the connection string.</param>
    /// <param name="destinationPath">Destination path for the backup file on the SQL Server's filesystem.</param>
    /// <param name="cancellationToken">Used to abort the task.</param>
    /// <returns>Task representing the backup.</returns>
    Task BackupDatabaseAsync(string databaseName, string destinationPath, CancellationToken cancellationToken = default);
    /// <summary>Restores a specific database from a backup file.</summary>
    /// <param name="databaseName">The database to target, ignoring the value in the connection string.</param>
    /// <param name="sourcePath">Path to the backup file on the SQL Server's filesystem.</param>
    /// <param name="cancellationToken">Used to abort the task.</param>
    /// <returns>Task representing the restore.</returns>
    Task RestoreDatabaseAsync(string databaseName, string sourcePath, CancellationToken cancellationToken = default);
}
