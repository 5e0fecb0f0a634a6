// Logging members shared by every archive logger: function scopes and begin/end, parameters, values and generic errors.
using System.Runtime.CompilerServices;

namespace Archive.Logger;

/// <summary>
/// Implemented by BaseLogger&lt;T&gt;. The compiler reads caller-info attributes from the signature
/// it binds to, so calls made through this interface take their CallerMemberName defaults from
/// here.
/// </summary>
public interface IBaseLogger
{
    IDisposable BeginFunctionScope([CallerMemberName] string name = null);

    void DebugFunctionBegin([CallerMemberName] string name = null);

    void DebugFunctionEnd([CallerMemberName] string name = null);

    void DebugFunctionEnd(string name, long duration);

    /// <summary>
    /// Putting the duration first lets DebugFunctionEnd(ms) fill name from the caller. In the
    /// overload with the string first, the name must be given.
    /// </summary>
    void DebugFunctionEnd(long duration, [CallerMemberName] string name = null);

    /// <summary>
    /// result is logged with the @ operator, so a structured sink destructures it rather than
    /// printing ToString.
    /// </summary>
    void DebugFunctionEnd(string name, object result, long duration);

    void DebugGenericMessage(string message);

    void DebugParameterReceived(string name, object value);

    void DebugValue(string name, object value);

    void DebugParameterCheckBegin(string name, string value);

    void DebugParameterCheckEnd(string name, string value);

    void DebugParameterCollectionCheckBegin(string name, string values);

    void DebugParameterCollectionElementCheckBegin(string name, int index, string value);

    void ErrorGeneric(Exception exception, string message);

    void ErrorGeneric(string message);

    void ErrorParameterFormat(Exception exception, string name, string value, string message);
}
