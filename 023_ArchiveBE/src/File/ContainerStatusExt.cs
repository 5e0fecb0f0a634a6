/*
 * Pairs a container's overall status with a status list for each signature inside it, for display.
 */
namespace Archive.BE.File;

using System.Collections.Generic;
using static Archive.Enums.DocumentEnums;

/// <summary>
/// Статусы контейнера и подписей для отображения.
/// </summary>
public class ContainerStatusExt
{
	/// <summary>
	/// Статус контейнера.
	/// </summary>
	public required ContainerStatus ContainerStatus
	{
		get;
		set;
	}

	/// <summary>
	/// Статусы подписей в контейнере.
	/// </summary>
	public required IReadOnlyList<SignatureStatusExt> SignatureStatuses
	{
		// Required, so callers must set it when creating the object; an empty list is allowed.
		get;
		set;
	}
}
