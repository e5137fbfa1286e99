/*
 * Defines a configuration for a named text file and an operation that ensures it. CollectAsync
 * reads the file's current state into a new FileConfiguration and gives null Text when the file is
 * absent. ConfigureAsync writes the template's text, which creates or replaces the file. Both
 * resolve Name against the working directory the context supplies.
 */
using Privobex.Diagnostics;
using Privobex.Extensibility;
using Privobex.Extensibility.Configurations;
using Privobex.Extensibility.Operations;
using Privobex.Serialization;

namespace HelloExtension;

/// <summary>
/// A text file in the server's working directory.
/// </summary>
[ScriptAlias("File")]
public sealed class FileConfiguration : PersistedConfiguration
{
    [Persistent]
    [ConfigurationKey]
    [ScriptAlias("Name")]
    public string? Name { get; set; }

    [Persistent]
    [ScriptAlias("Text")]
    public string? Text { get; set; }
}

/// <summary>
/// Ensures that a text file has the given text.
/// </summary>
[ScriptAlias("Ensure-File")]
public sealed class EnsureFileOperation : EnsureOperation<FileConfiguration>
{
    public override Task<PersistedConfiguration?> CollectAsync(IOperationCollectionContext context)
    {
        // The null-forgiving operators only silence warnings. A null Name still makes Path.Combine
        // throw ArgumentNullException.
        var path = Path.Combine(context.WorkingDirectory, this.Template!.Name!);
        return Task.FromResult<PersistedConfiguration?>(new FileConfiguration
        {
            Name = this.Template.Name,
            Text = File.Exists(path) ? File.ReadAllText(path) : null
        });
    }

    public override async Task ConfigureAsync(IOperationExecutionContext context)
    {
        var path = Path.Combine(context.WorkingDirectory, this.Template!.Name!);
        this.LogInformation($"Writing {this.Template.Name}...");
        await File.WriteAllTextAsync(path, this.Template.Text, context.CancellationToken);
    }
}
