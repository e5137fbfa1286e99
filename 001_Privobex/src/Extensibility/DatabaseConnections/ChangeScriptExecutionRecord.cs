using Privobex.Documentation;

#nullable enable

namespace Privobex.Extensibility.DatabaseConnections;

/// <summary>
/// An entry in the database log signifying that a change script has been successfully done.
/// </summary>
/// <param name="Id">The change script ID.</param>
/// <param name="Name">The change script name.</param>
/// <param name="ExecutionDate">UTC time stamp of execution.</param>
/// <param name="SuccessfullyExecuted">Whether the script was executed successfully.</param>
public sealed record ChangeScriptExecutionRecord(ChangeScriptId Id, string Name, DateTime ExecutionDate, bool SuccessfullyExecuted);
