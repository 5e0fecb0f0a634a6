using NortaVio.Archive.Plugins.Design.Interfaces;
using NortaVio.Archive.Plugins.Options;

namespace NortaVio.Archive.Plugins.Configuration;

/// <summary>
/// Конфигурация плагина хранения документов и схем.
/// </summary>
public class DocumentStoragePluginConfiguration : PluginConfiguration<IDocumentStoragePlugin>
{
	/// <summary>
	/// Флаг - только чтение.
	/// </summary>
	public bool ReadOnly { get; }

	public DocumentStoragePluginConfiguration(DocumentStoragePluginOptions pluginOptions) : base(pluginOptions)
	{
		// Copies the flag so the configuration does not depend on later changes to the options
		// object.
		ReadOnly = pluginOptions.ReadOnly;
	}
}
