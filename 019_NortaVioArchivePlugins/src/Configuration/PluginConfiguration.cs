/*
 * Turns one PluginOptions entry into an immutable configuration. An enabled entry without an
 * assembly or plugin name is rejected with ArgumentNullException, while a disabled entry is copied
 * without checks.
 */
using System;
using System.Collections.Generic;
using NortaVio.Archive.Plugins.Design.Interfaces;
using NortaVio.Archive.Plugins.Options;

namespace NortaVio.Archive.Plugins.Configuration;

public class PluginConfiguration<TPlugin> where TPlugin : class, IPlugin
{
	public bool IsEnabled { get; }
	public string? AssemblyName { get; }
	public Dictionary<string, string> Parameters { get; }
	public string? PluginName { get; }

	public PluginConfiguration(PluginOptions pluginOptions)
	{
		if (pluginOptions.IsEnabled)
		{
			RequireAssemblyName(pluginOptions);
			RequirePluginName(pluginOptions);
		}

		IsEnabled = pluginOptions.IsEnabled;
		AssemblyName = pluginOptions.AssemblyName;
		Parameters = pluginOptions.Parameters;
		// The name is trimmed and lowercased so that lookups, which normalize the requested name
		// the same way, ignore case and surrounding spaces; for example " Files " becomes "files".
		PluginName = pluginOptions.PluginName?.Trim().ToLower();
	}

	private static void RequireAssemblyName(PluginOptions pluginOptions)
	{
		if (string.IsNullOrWhiteSpace(pluginOptions.AssemblyName))
		{
			throw new ArgumentNullException(nameof(PluginOptions.AssemblyName), "Plugin assembly name is required.");
		}
	}

	private static void RequirePluginName(PluginOptions pluginOptions)
	{
		if (string.IsNullOrWhiteSpace(pluginOptions.PluginName))
		{
			throw new ArgumentNullException(nameof(PluginOptions.PluginName), "Plugin name is required.");
		}
	}

}
