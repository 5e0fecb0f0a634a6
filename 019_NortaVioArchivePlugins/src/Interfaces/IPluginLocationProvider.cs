namespace NortaVio.Archive.Plugins.Interfaces;

/// <summary>
/// Провайдер расположения плагинов.
/// </summary>
public interface IPluginLocationProvider
{

	/// <summary>
	/// Возвращает папку, где расположены плагины.
	/// </summary>
	string Get();

}
