using System;
using System.IO;
using NortaVio.Archive.Plugins.Interfaces;

namespace NortaVio.Archive.Plugins;

/// <summary>
/// Реализация <see cref="IPluginLocationProvider" />, возвращает расположение папки с плагинами.
/// </summary>
public class FolderPluginLocationProvider : IPluginLocationProvider
{

	/// <summary>
	/// Resolves to a "plugins" folder next to the application's base directory, one level up from
	/// it.
	/// </summary>
	public string Get() => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "plugins");

}
