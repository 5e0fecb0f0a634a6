/*
 * Base for plugin providers. Its constructor keeps the loader and reads the plugin configuration
 * once, and derived classes fill Plugins from Configurations in their own constructors. GetEnabled
 * returns whatever list the derived class built; both shown providers put only enabled entries in
 * it.
 */
using System.Collections.Generic;
using NortaVio.Archive.Plugins.Configuration;
using NortaVio.Archive.Plugins.Design.Interfaces;
using NortaVio.Archive.Plugins.Interfaces;

namespace NortaVio.Archive.Plugins;

public abstract class PluginProvider<TPlugin, TConfiguration> : IPluginProvider<TPlugin, TConfiguration>
where TPlugin : class, IPlugin
where TConfiguration : PluginConfiguration<TPlugin>
{
	protected readonly IPluginLoader<TPlugin, TConfiguration> PluginLoader;
	protected readonly IPluginConfigurationProvider ConfigurationProvider;

	protected abstract List<ConfiguredPlugin<TPlugin, TConfiguration>> Plugins { get; }
	protected PluginsConfiguration Configurations { get; }

	public PluginProvider(IPluginLoader<TPlugin, TConfiguration> pluginLoader,
		IPluginConfigurationProvider configurationProvider)
	{
		PluginLoader = pluginLoader;
		ConfigurationProvider = configurationProvider;
		Configurations = ConfigurationProvider.Load();
	}

	public IReadOnlyList<ConfiguredPlugin<TPlugin, TConfiguration>> GetEnabled() => Plugins;

}
