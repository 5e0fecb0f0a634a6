using NortaVio.Archive.Plugins.Configuration;
using NortaVio.Archive.Plugins.Design.Interfaces;

namespace NortaVio.Archive.Plugins.Interfaces;

/// <summary>
/// Implementations throw for disabled configurations rather than skipping them.
/// </summary>
public interface IPluginLoader<TPlugin, TConfiguration>
where TPlugin : class, IPlugin
where TConfiguration : PluginConfiguration<TPlugin>
{

	/// <summary>
	/// Выполняет динамическую загрузку плагина из сборки и выполняет его инициализацию с помощью переданной конфигурации.
	/// </summary>
	/// <param name="pluginConfiguration"><see cref="PluginConfiguration{TPlugin}" />.</param>
	/// <returns>Экземпляр  <see cref="ConfiguredPlugin{TPlugin,TConfiguration}" />.</returns>
	ConfiguredPlugin<TPlugin, TConfiguration> LoadAndConfigure(TConfiguration pluginConfiguration);

}
