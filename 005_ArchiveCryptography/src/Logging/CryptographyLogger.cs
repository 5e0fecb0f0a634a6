/*
 * Declares source-generated, strongly typed log methods for native (P/Invoke) calls. Debug entries
 * mark the start and end of a call, and error entries carry the native error code, optionally with
 * the call's arguments. The generator fills in the method bodies from the LoggerMessage attributes
 * and writes through this partial class's ILogger field.
 */
using System.Text.Json;
using Archive.Cryptography.Models;
using Archive.Logger;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace Archive.Cryptography.Logging;

public partial class CryptographyLogger<TLogger> : BaseLogger<TLogger>, ICryptographyLogger
{
    /// <summary>
    /// The logger the generated methods write to; it is kept here as well as passed to the base
    /// class.
    /// </summary>
    private readonly ILogger<TLogger> _logger;

    public CryptographyLogger(ILogger<TLogger> logger) : base(logger)
    {
        _logger = logger;
    }

    [LoggerMessage(
        EventId = 4096,
        Level = LogLevel.Debug,
        Message = "P/Invoke {functionName}() begin.")]
    public partial void DebugPinvokeBegin(string functionName);

    [LoggerMessage(
        EventId = 4097,
        Level = LogLevel.Debug,
        Message = "P/Invoke {functionName}() end.")]
    public partial void DebugPinvokeEnd(string functionName);

    [LoggerMessage(
        EventId = 16387,
        Level = LogLevel.Error,
        Message = "Ошибка при вызове нативной функции. Вызываемая функция: {functionName}(). Код ошибки: {errorCode}.")]
    public partial void ErrorPinvoke(int errorCode, string functionName);

    [LoggerMessage(
        EventId = 16388,
        Level = LogLevel.Error,
        Message = "Ошибка при вызове нативной функции. Вызываемая функция: {functionName}({functionArguments}). Код ошибки: {errorCode}.")]
    public partial void ErrorPinvoke(int errorCode, string functionName, string functionArguments);
}
