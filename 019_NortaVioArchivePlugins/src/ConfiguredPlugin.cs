/*
 * Pairs a loaded plugin instance with the configuration it was initialized from, so callers can
 * read settings such as the plugin name next to the instance. A null for either argument throws
 * ArgumentNullException.
 */
using System;
using NortaVio.Archive.Plugins.Configuration;
using NortaVio.Archive.Plugins.Design.Interfaces;

namespace NortaVio.Archive.Plugins;

public class ConfiguredPlugin<TPlugin, TConfiguration>
where TPlugin : class, IPlugin
where TConfiguration : PluginConfiguration<TPlugin>
{
	public TPlugin Plugin { get; }
	public TConfiguration Configuration { get; }

	public ConfiguredPlugin(TPlugin plugin, TConfiguration configuration)
	{
		if (plugin is null)
		{
			throw new ArgumentNullException(nameof(plugin), "Configured plugin is required.");
		}

		if (configuration is null)
		{
			throw new ArgumentNullException(nameof(configuration), "Plugin configuration is required.");
		}

		Plugin = plugin;
		Configuration = configuration;
	}

}
