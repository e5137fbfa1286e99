namespace Privobex.Extensibility.Operations;

/// <summary>
/// Records unit test results for a build.
/// </summary>
[AppliesTo(PrivobexProduct.BuildMaster)]
public interface IUnitTestRecorder
{
    /// <summary>
    /// Records the result of a unit test.
    /// </summary>
    /// <param name="groupName">Name of the test group.</param>
    /// <param name="testName">Name of the test.</param>
    /// <param name="testStatus">Status of the test.</param>
    /// <param name="testResult">Result text of the test.</param>
    /// <param name="startTime">Time the test started.</param>
    /// <param name="duration">Duration of the test.</param>
    Task RecordUnitTestAsync(string groupName, string testName, UnitTestStatus testStatus, string testResult, DateTimeOffset startTime, TimeSpan duration);
}
