using System;

namespace NortaVio.DbMigrator
{
	/// <summary>
	/// Атрибут совместимой версии БД.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class CompatibleDbVersionAttribute : Attribute
	{
		/// <summary>
		/// Номер версии.
		/// </summary>
		public int Version { get; }

		/// <summary>
		/// Конструктор атрибута.
		/// </summary>
		public CompatibleDbVersionAttribute(int version)
		{
			// The attribute may be repeated on an assembly, so each instance adds one more
			// compatible version.
			Version = version;
		}
	}
}
