using NortaVio.Archive.Plugins.Configuration;
using NortaVio.Archive.Plugins.Design.Interfaces;

namespace NortaVio.Archive.Plugins.Interfaces;

public interface IDocumentStoragePluginProvider : IPluginProvider<IDocumentStoragePlugin,
	DocumentStoragePluginConfiguration>
{

	/// <summary>
	/// Returns null for a blank name or when no plugin matches; throws if several enabled plugins
	/// share the normalized name.
	/// </summary>
	ConfiguredPlugin<IDocumentStoragePlugin, DocumentStoragePluginConfiguration>?
		GetConfiguredPluginOrDefault(string name);

	/// <summary>
	/// Возвращает конфигурацию плагина в зависимости от переданного наименования плагина.
	/// </summary>
	/// <param name="pluginName">Имя плагина.</param>
	/// <returns><see cref="DocumentStoragePluginConfiguration" />. Значение <c>null</c> если плагина с таким именем нет.</returns>
	DocumentStoragePluginConfiguration? GetConfigurationOrDefault(string pluginName);

	/// <summary>
	/// Возвращает плагин хранения файлов в зависимости от переданного наименования плагина.
	/// </summary>
	/// <param name="pluginName">Имя плагина.</param>
	/// <returns>Экземпляр <see cref="IDocumentStoragePlugin" />. Значение <c>null</c> если плагина с таким именем нет.</returns>
	IDocumentStoragePlugin? GetPluginOrDefault(string pluginName);
}
