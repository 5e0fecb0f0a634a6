namespace Archive.Cryptography.Logging;

/// <summary>
/// Log entries around native (P/Invoke) calls; implemented by CryptographyLogger.
/// </summary>
public interface ICryptographyLogger
{
    void DebugPinvokeBegin(string functionName);

    void DebugPinvokeEnd(string functionName);

    void ErrorPinvoke(int errorCode, string functionName);

    void ErrorPinvoke(int errorCode, string functionName, string functionArguments);
}
