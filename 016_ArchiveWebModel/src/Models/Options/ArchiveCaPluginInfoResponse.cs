namespace Archive.Web.Model.Models.Options;

/// <summary>
/// Информация о плагине.
/// </summary>
public class ArchiveCaPluginInfoResponse
{
    /// <summary>
    /// Имя.
    /// </summary>
    public string PluginName { get; set; }

    /// <summary>
    /// Признак того, что только для чтения.
    /// </summary>
    public bool ReadOnly { get; set; }

    /// <summary>
    /// Ctor.
    /// </summary>
    /// <param name="pluginName"></param>
    /// <param name="readOnly"></param>
    public ArchiveCaPluginInfoResponse(string pluginName, bool readOnly)
    {
        // Both values come only from the constructor; the setters remain for serialization.
        PluginName = pluginName;
        ReadOnly = readOnly;
    }
}
