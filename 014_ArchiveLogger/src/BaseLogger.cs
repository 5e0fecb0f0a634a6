// Base of the archive loggers: implements IBaseLogger through source-generated messages on a private logger field,
// so the [LoggerMessage] methods of subclasses keep finding only their own ILogger field.
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Archive.Logger;

public partial class BaseLogger<T> : IBaseLogger
{
    /// <summary>
    /// Built once for each closed generic type by LoggerMessage.DefineScope. The scope it opens has
    /// one property, function, holding the name passed in.
    /// </summary>
    private static readonly Func<ILogger, string?, IDisposable?> s_functionScope =
        LoggerMessage.DefineScope<string>("{function}");

    /// <summary>
    /// The only ILogger field of the class, so the generated message methods below, private and
    /// public, log through it.
    /// </summary>
    private readonly ILogger<T> _logger;

    /// <summary>Options for serializing values into log messages.</summary>
    protected static JsonSerializerOptions JsonOptions { get; } = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    public BaseLogger(ILogger<T> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Returns the instance given to the constructor, for code that needs the typed logger itself.
    /// </summary>
    public ILogger<T> GetLogger() => _logger;

    /// <summary>
    /// CallerMemberName fills name with the calling member; a call from Save gives function =
    /// "Save". When the provider returns no scope, NullScope.Instance is returned instead, so
    /// callers can always dispose the result in a using.
    /// </summary>
    public IDisposable BeginFunctionScope([CallerMemberName] string name = null) =>
        s_functionScope(_logger, name) ?? NullScope.Instance;

    /// <summary>
    /// The public wrappers add CallerMemberName defaults and forward to the private generated
    /// methods with event ids 8176 to 8179.
    /// </summary>
    public void DebugFunctionBegin([CallerMemberName] string name = null) => LogFunctionBegin(name);

    public void DebugFunctionEnd([CallerMemberName] string name = null) => LogFunctionEnd(name);

    /// <summary>
    /// name and duration come in both orders. DebugFunctionEnd("X", 12) binds here and logs X.
    /// DebugFunctionEnd(12) binds to the next overload, which fills name from the caller.
    /// </summary>
    public void DebugFunctionEnd(string name, long duration) => LogFunctionEnd(name, duration);

    public void DebugFunctionEnd(long duration, [CallerMemberName] string name = null) => LogFunctionEnd(name, duration);

    public void DebugFunctionEnd(string name, object result, long duration) => LogFunctionEnd(name, result, duration);

    /// <summary>
    /// The Debug messages use ids 8176 to 8186 and the Error messages 20477 to 20479; each id
    /// appears once.
    /// </summary>
    [LoggerMessage(EventId = 8176, Level = LogLevel.Debug, Message = "Begin {functionName}.")]
    private partial void LogFunctionBegin(string functionName);

    [LoggerMessage(EventId = 8177, Level = LogLevel.Debug, Message = "End {functionName}.")]
    private partial void LogFunctionEnd(string functionName);

    [LoggerMessage(EventId = 8178, Level = LogLevel.Debug, Message = "End {functionName}. Duration: {duration} ms.")]
    private partial void LogFunctionEnd(string functionName, long duration);

    [LoggerMessage(EventId = 8179, Level = LogLevel.Debug, Message = "End {functionName}. Result: {@result}. Duration: {duration} ms.")]
    private partial void LogFunctionEnd(string functionName, object result, long duration);

    [LoggerMessage(EventId = 8180, Level = LogLevel.Debug, Message = "{message}")]
    public partial void DebugGenericMessage(string message);

    [LoggerMessage(EventId = 8181, Level = LogLevel.Debug, Message = "Parameter {parameterName} received: {@parameterValue}.")]
    public partial void DebugParameterReceived(string parameterName, object parameterValue);

    [LoggerMessage(EventId = 8182, Level = LogLevel.Debug, Message = "Value {valueName}: {@value}.")]
    public partial void DebugValue(string valueName, object value);

    /// <summary>
    /// These take strings, so values appear exactly as the caller formatted them, unlike the
    /// destructured values above.
    /// </summary>
    [LoggerMessage(EventId = 8183, Level = LogLevel.Debug, Message = "Begin check of parameter {parameterName} = {parameterValue}.")]
    public partial void DebugParameterCheckBegin(string parameterName, string parameterValue);

    [LoggerMessage(EventId = 8184, Level = LogLevel.Debug, Message = "End check of parameter {parameterName} = {parameterValue}.")]
    public partial void DebugParameterCheckEnd(string parameterName, string parameterValue);

    [LoggerMessage(EventId = 8185, Level = LogLevel.Debug, Message = "Begin check of collection parameter {parameterName} = {parameterValues}.")]
    public partial void DebugParameterCollectionCheckBegin(string parameterName, string parameterValues);

    [LoggerMessage(EventId = 8186, Level = LogLevel.Debug, Message = "Begin check of element {index} of collection parameter {parameterName} = {parameterValue}.")]
    public partial void DebugParameterCollectionElementCheckBegin(string parameterName, int index, string parameterValue);

    /// <summary>
    /// The generator takes the Exception parameter as the entry's exception, not as a placeholder.
    /// The overload without it has its own id, 20479.
    /// </summary>
    [LoggerMessage(EventId = 20478, Level = LogLevel.Error, Message = "{errorMessage}")]
    public partial void ErrorGeneric(Exception exception, string errorMessage);

    [LoggerMessage(EventId = 20479, Level = LogLevel.Error, Message = "{errorMessage}")]
    public partial void ErrorGeneric(string errorMessage);

    /// <summary>
    /// parameterValue is a string here, so it is logged as text. The exception is kept apart from
    /// errorMessage.
    /// </summary>
    [LoggerMessage(EventId = 20477, Level = LogLevel.Error, Message = "Parameter {parameterName} = {parameterValue} has a wrong format: {errorMessage}")]
    public partial void ErrorParameterFormat(Exception exception, string parameterName, string parameterValue, string errorMessage);

    /// <summary>
    /// No-op scope used when the provider gives none. It holds no state, so one shared instance
    /// serves all calls.
    /// </summary>
    private sealed class NullScope : IDisposable
    {
        public static readonly NullScope Instance = new();

        public void Dispose()
        {
        }
    }
}
