/*
 * Checks that the database schema version is one of a fixed set of compatible versions. The set
 * comes from a list or from an assembly's CompatibleDbVersionAttribute values. The real read is
 * throttled to once per ten seconds through a static timestamp and semaphore shared by every
 * instance, so one instance's successful check also covers all others for that period. Both entry
 * points use double-checked timing: a lock-free read, then a re-read under the semaphore, and the
 * timestamp advances only after a successful check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace NortaVio.DbMigrator
{

	/// <summary>
	/// Класс задачи проверки совместимости версий БД.
	/// </summary>
	public sealed class DbVersionVerifier
	{
		private const int CheckVersionPeriodSeconds = 10; // период проверки совместимости версий

		/// <summary>
		/// SemaphoreSlim rather than lock, so the async path can await entry.
		/// </summary>
		private static readonly SemaphoreSlim CheckVersionLockObject = new SemaphoreSlim(1, 1);
		/// <summary>
		/// FILETIME of the last successful check; it starts at zero, which maps to the year 1601,
		/// so the first call always checks.
		/// </summary>
		private static long lastCheckVersionMark;
		private readonly IEnumerable<int> compatibleVersions;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="compatibleVersions">Множество совместимых версий схемы БД.</param>
		public DbVersionVerifier(IEnumerable<int> compatibleVersions)
		{
			if (compatibleVersions == null)
			{
				throw new ArgumentNullException(nameof(compatibleVersions));
			}

			// Copied to an array so a lazy sequence, such as the Select in CreateFor, is evaluated
			// once.
			this.compatibleVersions = compatibleVersions.ToArray();
		}

		/// <summary>
		/// Создает проверку совместимости по сборке.
		/// </summary>
		/// <param name="assembly"> Сборка, для которой проверяется совместимость. </param>
		public static DbVersionVerifier CreateFor(Assembly assembly)
		{
			if (assembly == null)
			{
				throw new ArgumentNullException(nameof(assembly));
			}

			var attributes = assembly.GetCustomAttributes<CompatibleDbVersionAttribute>();
			// At least one attribute is required; duplicate versions are harmless.
			if (attributes == null || !attributes.Any())
			{
				var attributeType = typeof(CompatibleDbVersionAttribute);
				var assemblyName = assembly.GetName();
				throw new InvalidOperationException($"Сборка '{assemblyName.Name}' ({assemblyName.FullName}) не содержит атрибут '{attributeType.Name}' ({attributeType.AssemblyQualifiedName}).");
			}

			return new DbVersionVerifier(attributes.Select(i => i.Version));
		}

		/// <summary>
		/// Проверяет текущую схему БД на совместимость.
		/// </summary>
		/// <param name="dbRoutine">Интерфейс для работы с БД.</param>
		public void CheckDatabaseCompatibility(DbRoutineBase dbRoutine)
		{
			if (dbRoutine == null)
			{
				throw new ArgumentNullException(nameof(dbRoutine));
			}

			// Interlocked.Read keeps the 64-bit read whole. Example: last check at 12:00:00; a
			// call at 12:00:07 gives 11:59:57, not later, so it skips; a call at 12:00:11 gives
			// 12:00:01 and checks.
			var lastTs = DateTimeOffset.FromFileTime(Interlocked.Read(ref lastCheckVersionMark)).ToUniversalTime();
			var collectTimeTs = DateTimeOffset.UtcNow.AddSeconds(-CheckVersionPeriodSeconds);
			if (collectTimeTs > lastTs)
			{
				CheckVersionLockObject.Wait();
				try
				{
					// Re-read after waiting because a caller ahead in the queue may already have
					// refreshed the mark.
					lastTs = DateTimeOffset.FromFileTime(lastCheckVersionMark).ToUniversalTime();
					if (collectTimeTs > lastTs)
					{
						CheckDatabaseCompatibilityInternal(dbRoutine);
						// If IntegrityException is thrown, the mark stays unchanged and the next
						// caller checks again.
						lastCheckVersionMark = DateTimeOffset.UtcNow.ToFileTime();
					}
				}
				finally
				{
					CheckVersionLockObject.Release();
				}
			}
		}

		/// <summary>
		/// Проверяет текущую схему БД на совместимость.
		/// </summary>
		/// <param name="dbRoutine">Интерфейс для работы с БД.</param>
		/// <param name="cancellationToken"> Токен отмены. </param>
		public async Task CheckDatabaseCompatibilityAsync(DbRoutineBase dbRoutine, CancellationToken cancellationToken)
		{
			if (dbRoutine == null)
			{
				throw new ArgumentNullException(nameof(dbRoutine));
			}

			var lastTs = DateTimeOffset.FromFileTime(Interlocked.Read(ref lastCheckVersionMark)).ToUniversalTime();
			var collectTimeTs = DateTimeOffset.UtcNow.AddSeconds(-CheckVersionPeriodSeconds);
			if (collectTimeTs > lastTs)
			{
				// Cancellation while waiting throws before the try, so Release is correctly
				// skipped.
				await CheckVersionLockObject.WaitAsync(cancellationToken).ConfigureAwait(false);
				try
				{
					lastTs = DateTimeOffset.FromFileTime(lastCheckVersionMark).ToUniversalTime();
					if (collectTimeTs > lastTs)
					{
						await this.CheckDatabaseCompatibilityInternalAsync(dbRoutine, cancellationToken).ConfigureAwait(false);
						lastCheckVersionMark = DateTimeOffset.UtcNow.ToFileTime();
					}
				}
				finally
				{
					CheckVersionLockObject.Release();
				}
			}
		}
		private void CheckDatabaseCompatibilityInternal(DbRoutineBase dbRoutine)
		{
			var version = dbRoutine.ReadDatabaseVersion();
			if (!this.compatibleVersions.Any(i => i == version))
			{
				throw new IntegrityException("Несовместимая версия базы данных.");
			}
		}

		private async Task CheckDatabaseCompatibilityInternalAsync(DbRoutineBase dbRoutine, CancellationToken cancellationToken)
		{
			var version = await dbRoutine.ReadDatabaseVersionAsync(cancellationToken).ConfigureAwait(false);
			if (!this.compatibleVersions.Any(i => i == version))
			{
				throw new IntegrityException("Несовместимая версия базы данных.");
			}
		}
	}
}
