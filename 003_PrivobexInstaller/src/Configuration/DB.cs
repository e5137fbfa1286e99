using System.Data.SqlClient;

namespace Privobex.Installer.Configuration
{
    /// <summary>
    /// Database-related helper methods.
    /// </summary>
    public static class DB
    {
        /// <summary>
        /// Returns a value indicating whether the connected SQL Server version is supported.
        /// </summary>
        /// <param name="connection">The connection to test.</param>
        /// <returns>True if the version is supported; otherwise false.</returns>
        public static bool IsSupportedSqlVersion(SqlConnection connection)
        {
            using (var cmd = new SqlCommand("SELECT SERVERPROPERTY('productversion')", connection))
            {
                // productversion is text such as "10.50.1600.1", whose major part 10 passes.
                // "9.00.5000.00" fails, and a null or unparsable result returns false.
                if (System.Version.TryParse(cmd.ExecuteScalar()?.ToString(), out var version) && version.Major >= 10)
                    return true;
            }

            return false;
        }
    }
}
