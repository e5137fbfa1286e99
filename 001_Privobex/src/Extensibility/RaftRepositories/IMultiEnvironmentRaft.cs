using System.Collections.Generic;
using System.Threading.Tasks;

#nullable enable

namespace Privobex.Extensibility.RaftRepositories
{
    /// <summary>
    /// Optional interface that allows a raft repository to expose different sources of raft items, e.g. Development/Test/Production.
    /// </summary>
    public interface IMultiEnvironmentRaft
    {
        /// <summary>
        /// Returns true if this repository supports multiple environments; false otherwise.
        /// </summary>
        bool HasMultipleEnvironments { get; }

        /// <summary>
        /// Gets the current environment.
        /// </summary>
        string? ActualEnvironment { get; }

        /// <summary>
        /// Retrieves a list of available environment names.
        /// </summary>
        /// <returns>List of available environment names.</returns>
        IEnumerable<string> GetEnvironments();

        /// <summary>
        /// Sets the environment to the specified value.
        /// </summary>
        /// <param name="environmentName">Name of the environment to set.</param>
        Task<bool> SetEnvironmentAsync(string environmentName);
    }
}
