using System.Collections.Generic;
using NortaVio.Archive.Plugins.Configuration;
using NortaVio.Archive.Plugins.Design.Interfaces;

namespace NortaVio.Archive.Plugins.Interfaces;

/// <summary>
/// Providers expose only plugins that were enabled in settings and loaded successfully.
/// </summary>
public interface IPluginProvider<TPlugin, TConfiguration>
where TPlugin : class, IPlugin
where TConfiguration : PluginConfiguration<TPlugin>
{

	/// <returns>
	/// Возвращает коллекцию плагинов с применением конфигурации из настроек приложения.
	/// </returns>
	IReadOnlyList<ConfiguredPlugin<TPlugin, TConfiguration>> GetEnabled();
}
