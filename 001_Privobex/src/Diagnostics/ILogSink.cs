namespace Privobex.Diagnostics;

/// <summary>
/// Receives logged messages; the LogDebug, LogInformation, LogWarning and LogError extensions
/// write to any sink.
/// </summary>
public interface ILogSink
{
    void Log(IMessage message);
}
