/*
 * Loads a plugin assembly from the plugin folder into a new PluginLoadContext and creates the
 * single type that implements TPlugin. It then initializes that instance with the configured
 * parameters and wraps it together with its configuration.
 */
using System;
using System.IO;
using System.Linq;
using NortaVio.Archive.Plugins.Configuration;
using NortaVio.Archive.Plugins.Design.Interfaces;
using NortaVio.Archive.Plugins.Interfaces;

namespace NortaVio.Archive.Plugins;

public class PluginLoader<TPlugin, TConfiguration> : IPluginLoader<TPlugin, TConfiguration>
where TPlugin : class, IPlugin
where TConfiguration : PluginConfiguration<TPlugin>
{

	private readonly IPluginLocationProvider _pluginLocationProvider;

	public PluginLoader(IPluginLocationProvider pluginLocationProvider)
	{
		_pluginLocationProvider = pluginLocationProvider;
	}

	public virtual ConfiguredPlugin<TPlugin, TConfiguration> LoadAndConfigure(TConfiguration pluginConfiguration)
	{
		// Providers filter out disabled entries before calling this method, so the check only
		// guards direct callers.
		if (!pluginConfiguration.IsEnabled)
		{
			throw new InvalidOperationException("Cannot load disabled plugin.");
		}

		if (string.IsNullOrWhiteSpace(pluginConfiguration.AssemblyName))
		{
			throw new ArgumentNullException(nameof(pluginConfiguration.AssemblyName), "Assembly name is required.");
		}

		var plugin = Load(pluginConfiguration.AssemblyName);
		plugin.Initialize(pluginConfiguration.Parameters);
		return new ConfiguredPlugin<TPlugin, TConfiguration>(plugin, pluginConfiguration);
	}

	private TPlugin Load(string assemblyName)
	{
		var pluginLocation = Path.Combine(_pluginLocationProvider.Get(), assemblyName);
		var loadContext = new PluginLoadContext(pluginLocation);
		// Single requires exactly one type in the assembly that is assignable to TPlugin; zero or
		// several matches throw InvalidOperationException. Activator then needs a public
		// parameterless constructor on that type.
		var plugin = loadContext.LoadFromAssemblyPath(pluginLocation)!.GetTypes()
			.Single(x => typeof(TPlugin).IsAssignableFrom(x));

		if (Activator.CreateInstance(plugin) is not TPlugin loadedPlugin)
		{
			throw new InvalidOperationException($"Unable to load plugin {typeof(TPlugin)} from assembly {assemblyName}.");
		}

		return loadedPlugin;
	}

}
