/*
 * Defines one operation that builds a greeting from Name, logs it Times times and exposes it as
 * the Greeting output. The assembly attribute places the extension's operations in the Hello
 * namespace. A Times of zero or less logs nothing, but Greeting is still set.
 */
using System.ComponentModel;
using Privobex;
using Privobex.Diagnostics;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;

[assembly: ScriptNamespace("Hello", PreferUnqualified = true)]

namespace HelloExtension;

/// <summary>
/// Greets someone, as many times as asked, and returns the greeting.
/// </summary>
[ScriptAlias("Greet")]
[DefaultProperty(nameof(Name))]
public sealed class GreetOperation : ExecuteOperation
{
    [Required]
    [ScriptAlias("Name")]
    public string? Name { get; set; }

    [ScriptAlias("Times")]
    [DefaultValue("1")]
    public int Times { get; set; }

    [Output]
    [ScriptAlias("Greeting")]
    public string? Greeting { get; set; }

    public override Task ExecuteAsync(IOperationExecutionContext context)
    {
        this.Greeting = $"Hello, {this.Name}!";
        for (int i = 0; i < this.Times; i++)
            this.LogInformation(this.Greeting);

        return Complete;
    }
}
