using System.Text.Json.Serialization;

namespace Privobex.Extensibility;

/// <summary>
/// Interface to identify a template container with a specific configuration.
/// </summary>
/// <typeparam name="TTemplate">Template type.</typeparam>
public interface ITemplateContainer<TTemplate>
{
    /// <summary>
    /// Gets or sets the template used to initialize this builder's configuration.
    /// </summary>
    TTemplate Template { get; set; }
}
