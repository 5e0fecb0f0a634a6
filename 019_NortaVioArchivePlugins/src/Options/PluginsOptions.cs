using System.Collections.Generic;
using Archive.Configuration.Options;
using NortaVio.Archive.Base;

namespace NortaVio.Archive.Plugins.Options;

/// <summary>
/// Настройки плагинов.
/// </summary>
public class PluginsOptions : ValueObject, IOptionsWithSection, IValidatableOptions, IOptionsWithName
{
	/// <summary>
	/// Имя настроек.
	/// </summary>
	public static string Name => SectionName;

	/// <summary>
	/// Имя секции в файле конфигурации.
	/// </summary>
	public static string SectionName => "Plugins";

	/// <summary>
	/// Настройки плагинов хранения документов и схем.
	/// </summary>
	public List<DocumentStoragePluginOptions> DocumentStorage { get; set; } = new();

	/// <summary>
	/// Настройки плагинов коннектора SAN.
	/// </summary>
	public List<PluginOptions> SanConnector { get; set; } = new();

	/// <summary>
	/// Stops at the first invalid entry, document storage entries before SAN connectors; later
	/// errors are not reported.
	/// </summary>
	public Result<Unit, string> Validate()
	{
		foreach (var documentStorage in DocumentStorage)
		{
			var result = documentStorage.Validate();
			if (result.IsErr)
			{
				return result;
			}
		}

		foreach (var sanConnector in SanConnector)
		{
			var result = sanConnector.Validate();
			if (result.IsErr)
			{
				return result;
			}
		}

		return Result.Ok();
	}

	/// <summary>
	/// Entries are compared by position, so the same plugins in another order make the options
	/// unequal.
	/// </summary>
	protected override IEnumerable<object> GetEqualityComponents()
	{
		foreach (var documentStoragePluginOptions in DocumentStorage)
		{
			yield return documentStoragePluginOptions;
		}

		foreach (var sanConnectorPluginOptions in SanConnector)
		{
			yield return sanConnectorPluginOptions;
		}
	}

}
