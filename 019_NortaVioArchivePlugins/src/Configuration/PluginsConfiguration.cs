/*
 * Builds one configuration per options entry for each plugin kind, disabled entries included, so
 * providers must filter on IsEnabled themselves. ToList runs every constructor at once, so an
 * enabled entry without a name throws here.
 */
using System.Collections.Generic;
using System.Linq;
using NortaVio.Archive.Plugins.Design.Interfaces;
using NortaVio.Archive.Plugins.Options;

namespace NortaVio.Archive.Plugins.Configuration;

public class PluginsConfiguration
{
	public IReadOnlyList<DocumentStoragePluginConfiguration> DocumentStorage { get; }

	public IReadOnlyList<PluginConfiguration<ISanConnectorPlugin>> SanConnector { get; }

	public PluginsConfiguration(PluginsOptions pluginsOptions)
	{
		DocumentStorage = pluginsOptions.DocumentStorage
			.Select(x => new DocumentStoragePluginConfiguration(x)).ToList();
		SanConnector = pluginsOptions.SanConnector.Select(x => new PluginConfiguration<ISanConnectorPlugin>(x))
			.ToList();
	}
}
