using System;
using System.IO;
using NortaVio.Archive.Plugins.Interfaces;
using Microsoft.Extensions.Hosting;

namespace NortaVio.Archive.Plugins;

/// <summary>
/// Реализация <see cref="IPluginLocationProvider" />, возвращает расположение папки с плагинами.
/// </summary>
public class FolderPluginLocationProvider : IPluginLocationProvider
{

	private readonly IHostEnvironment _hostEnvironment;

	public FolderPluginLocationProvider(IHostEnvironment hostEnvironment)
	{
		_hostEnvironment = hostEnvironment;
	}

	/// <summary>
	/// Resolves to a "plugins" folder next to the application's content root, one level up from
	/// it, the same folder the plugin-config.json is read from.
	/// </summary>
	public string Get() => Path.Combine(_hostEnvironment.ContentRootPath, "..", "plugins");

}
