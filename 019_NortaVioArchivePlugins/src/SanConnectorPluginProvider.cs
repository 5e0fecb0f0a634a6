/*
 * Loads every enabled SAN connector plugin once at construction, in configuration order, and
 * serves them through GetEnabled. Unlike the document storage provider, it offers no lookup by
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using NortaVio.Archive.Plugins.Configuration;
using NortaVio.Archive.Plugins.Design.Interfaces;
using NortaVio.Archive.Plugins.Interfaces;

namespace NortaVio.Archive.Plugins;

public class SanConnectorPluginProvider : PluginProvider<ISanConnectorPlugin, PluginConfiguration<ISanConnectorPlugin>>
{
	private readonly List<ConfiguredPlugin<ISanConnectorPlugin, PluginConfiguration<ISanConnectorPlugin>>> _plugins;

	protected override List<ConfiguredPlugin<ISanConnectorPlugin, PluginConfiguration<ISanConnectorPlugin>>> Plugins =>
		_plugins;

	public SanConnectorPluginProvider(
		IPluginLoader<ISanConnectorPlugin, PluginConfiguration<ISanConnectorPlugin>> pluginLoader,
		IPluginConfigurationProvider configurationManager)
		: base(pluginLoader, configurationManager)
		=> _plugins = Configurations.SanConnector
			.Where(x => x.IsEnabled)
			.Select(PluginLoader.LoadAndConfigure)
			.ToList();

}
