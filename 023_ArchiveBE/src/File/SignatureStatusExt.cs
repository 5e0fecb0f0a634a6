/*
 * Holds one signature's status, keyed by its number in the container, typed with the same enum as
 * the container status.
 */
namespace Archive.BE.File;

using static Archive.Enums.DocumentEnums;

/// <summary>
/// Статус подписи в контейнере для отображения.
/// </summary>
public class SignatureStatusExt
{
	/// <summary>
	/// Идентификатор подписи в контейнере.
	/// </summary>
	public required long SignatureId
	{
		get;
		set;
	}

	/// <summary>
	/// Статус подписи.
	/// </summary>
	public required ContainerStatus SignatureStatus
	{
		get;
		set;
	}
}
