using System.Collections.Generic;

namespace NortaVio.Archive.Plugins.Options;

/// <summary>
/// Настройки плагина хранения документов и схем.
/// </summary>
public class DocumentStoragePluginOptions : PluginOptions
{

	/// <summary>
	/// Флаг - только чтение.
	/// </summary>
	///  <remarks>По умолчанию: true.</remarks>
	public bool ReadOnly { get; set; } = true;

	/// <summary>
	/// ReadOnly is appended after the base components, so two options differing only in this flag
	/// are unequal.
	/// </summary>
	protected override IEnumerable<object> GetEqualityComponents()
	{
		foreach (var component in base.GetEqualityComponents())
		{
			yield return component;
		}

		yield return ReadOnly;
	}

}
