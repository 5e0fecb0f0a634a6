using NortaVio.Archive.Plugins.Interfaces;
using NortaVio.Archive.Plugins.Options;
using Microsoft.Extensions.Options;

namespace NortaVio.Archive.Plugins.Configuration;

/// <summary>
/// Реализация <see cref="IPluginConfigurationProvider" />, которая создает конфигурацию плагинов
/// на основе <see cref="PluginsOptions" />.
/// </summary>
public class PluginConfigurationProvider : IPluginConfigurationProvider
{

	private readonly PluginsConfiguration _pluginsConfigurations;

	/// <summary>
	/// Options are read once here; later changes to the bound settings do not reach the
	/// configuration returned by Load.
	/// </summary>
	public PluginConfigurationProvider(IOptions<PluginsOptions> options)
	{
		var pluginsOptions = options.Value;

		_pluginsConfigurations = new(pluginsOptions);

	}

	/// <summary>
	/// Always returns the same instance built in the constructor.
	/// </summary>
	public PluginsConfiguration Load() => _pluginsConfigurations;

}
