using System.Security;
using Privobex.Documentation;
using Privobex.Web;

namespace Privobex.Extensibility.IssueTrackers;

/// <summary>
/// Service credentials for an issue tracker.
/// </summary>
public interface IIssueTrackerServiceCredentials
{
    /// <summary>
    /// Gets or sets the user name.
    /// </summary>
    string? UserName { get; set; }
    /// <summary>
    /// Gets or sets the password.
    /// </summary>
    SecureString? Password { get; set; }
    /// <summary>
    /// Gets or sets a service URL.
    /// </summary>
    string? ServiceUrl { get; set; }

    /// <summary>Validates the current state of the credential.</summary>
    /// <param name="cancellationToken">Used to cancel validation.</param>
    /// <returns>Task representing the validation results.</returns>
    ValueTask<ValidationResults> ValidateAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Gets a description of the credential being used to access the ALM system.
    /// </summary>
    /// <returns>A rich description of the username and/or API key.</returns>
    RichDescription GetCredentialDescription();
    /// <summary>
    /// Gets a description of the URL.
    /// </summary>
    /// <returns>A rich description of the service URL.</returns>
    RichDescription GetServiceDescription();
}
