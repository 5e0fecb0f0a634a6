/*
 * Loads every enabled document storage plugin once, while the provider is constructed, and then
 * answers lookups by plugin name over that fixed list. GetConfigurationOrDefault and
 * GetPluginOrDefault both go through GetConfiguredPluginOrDefault.
 */
using System.Collections.Generic;
using System.Linq;
using NortaVio.Archive.Plugins.Configuration;
using NortaVio.Archive.Plugins.Design.Interfaces;
using NortaVio.Archive.Plugins.Interfaces;

namespace NortaVio.Archive.Plugins;

public class DocumentStoragePluginProvider : PluginProvider<IDocumentStoragePlugin, DocumentStoragePluginConfiguration>,
	IDocumentStoragePluginProvider
{
	private readonly List<ConfiguredPlugin<IDocumentStoragePlugin, DocumentStoragePluginConfiguration>> _plugins;

	protected override List<ConfiguredPlugin<IDocumentStoragePlugin, DocumentStoragePluginConfiguration>> Plugins =>
		_plugins;

	/// <summary>
	/// Runs after the base constructor has set Configurations; if any enabled plugin fails to load,
	/// construction itself throws.
	/// </summary>
	public DocumentStoragePluginProvider(
		IPluginLoader<IDocumentStoragePlugin, DocumentStoragePluginConfiguration> pluginLoader,
		IPluginConfigurationProvider configurationManager)
		: base(pluginLoader, configurationManager)
		=> _plugins = Configurations.DocumentStorage
			.Where(x => x.IsEnabled)
			.Select(PluginLoader.LoadAndConfigure)
			.ToList();

	public ConfiguredPlugin<IDocumentStoragePlugin, DocumentStoragePluginConfiguration>? GetConfiguredPluginOrDefault(
		string pluginName)
	{
		if (string.IsNullOrWhiteSpace(pluginName))
		{
			return null;
		}

		var pluginNameProcessed = ProcessPluginName(pluginName);
		// Matches against names already trimmed and lowercased by PluginConfiguration, so " Files"
		// finds "files". SingleOrDefault throws if two enabled entries share the same normalized
		// name.
		return Plugins.SingleOrDefault(x => x.Configuration.PluginName == pluginNameProcessed);
	}

	public DocumentStoragePluginConfiguration? GetConfigurationOrDefault(string pluginName)
		=> GetConfiguredPluginOrDefault(pluginName)?.Configuration;

	public IDocumentStoragePlugin? GetPluginOrDefault(string pluginName)
		=> GetConfiguredPluginOrDefault(pluginName)?.Plugin;

	private static string ProcessPluginName(string pluginName) => pluginName.Trim().ToLower();

}
