namespace Privobex.Extensibility.Operations;

/// <summary>
/// Status of a unit test.
/// </summary>
public enum UnitTestStatus
{
    /// <summary>
    /// Test passed.
    /// </summary>
    Passed,
    /// <summary>
    /// Test failed.
    /// </summary>
    Failed,
    /// <summary>
    /// Test was inconclusive.
    /// </summary>
    Inconclusive
}
