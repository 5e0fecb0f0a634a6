using NortaVio.Archive.Plugins.Configuration;

namespace NortaVio.Archive.Plugins.Interfaces;

/// <summary>
/// Провайдер конфигурации плагинов.
/// </summary>
public interface IPluginConfigurationProvider
{

	/// <summary>
	/// Returns the plugin configurations built from application settings, including disabled
	/// entries.
	/// </summary>
	PluginsConfiguration Load();

}
