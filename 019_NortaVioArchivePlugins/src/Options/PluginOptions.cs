using System.Collections.Generic;
using Archive.Configuration.Options;
using NortaVio.Archive.Base;

namespace NortaVio.Archive.Plugins.Options;

/// <summary>
/// Настройки универсального плагина.
/// </summary>
public class PluginOptions : ValueObject, IValidatableOptions
{

	/// <summary>
	/// Флаг - плагин включен.
	/// </summary>
	/// <remarks>
	/// Если отключен плагин не выполняется динамическая загрузка, а также формирование конфигурации.
	/// </remarks>
	public bool IsEnabled { get; set; }

	/// <summary>
	/// Имя файла сборки.
	/// </summary>
	public string? AssemblyName { get; set; }

	/// <summary>
	/// Имя плагина.
	/// </summary>
	public string? PluginName { get; set; }

	/// <summary>
	/// Параметры плагина.
	/// </summary>
	public Dictionary<string, string> Parameters { get; set; } = new();

	/// <summary>
	/// Disabled plugins pass without checks. For enabled ones the assembly name is checked before
	/// the plugin name, so only the first error is reported.
	/// </summary>
	public Result<Unit, string> Validate()
	{
		if (!IsEnabled)
		{
			return Result.Ok();
		}

		if (string.IsNullOrWhiteSpace(AssemblyName))
		{
			return CommonErrors.InvalidParameterValueResult(nameof(AssemblyName), AssemblyName,
				"parameter cannot be empty");
		}

		if (string.IsNullOrWhiteSpace(PluginName))
		{
			return CommonErrors.InvalidParameterValueResult(nameof(PluginName), PluginName,
				"parameter cannot be empty");
		}

		return Result.Ok();
	}

	/// <summary>
	/// Parameters are yielded in dictionary enumeration order, so equality depends on that order as
	/// well as on the contents.
	/// </summary>
	protected override IEnumerable<object> GetEqualityComponents()
	{
		yield return IsEnabled;
		yield return AssemblyName ?? string.Empty;
		yield return PluginName ?? string.Empty;
		foreach (var (key, value) in Parameters)
		{
			yield return key;
			yield return value;
		}
	}

}
