/*
 * Runs a schema deployment against one database through a DbRoutineBase, which holds the
 * connection, the current database and the open transaction, so each step here is a call on that
 * shared routine in a fixed order. A deploy first connects, then locks and backs up an existing
 * database, and can build it from a baseline unit. It then checks checksums, runs at most one
 * pre-upgrade unit, applies the upgrade units above the stored version inside one transaction, and
 * last runs at most one post-upgrade unit. Checksums are computed and stored after the baseline
 * and after each upgrade unit, and compared before any upgrade starts, so changes made outside the
 * migrator stop the deploy. Each synchronous method has an async twin with the same steps, and the
 * async ones stop passing on cancellation once changes are committed or being undone. Messages
 * from the routine's Tracing event go into this class's TraceSource until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Применяет обновления к базе данных.
    /// </summary>
    public sealed class Migrator : IDisposable
    {
        /// <summary>
        /// Рабочая программа, которая выполняет методы для изменения структуры базы данных.
        /// </summary>
        private readonly DbRoutineBase dbRoutine;

        /// <summary>
        /// Значение, указывающее был ли объект удален.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Создает новый экземпляр класса.
        /// </summary>
        /// <param name="dbRoutine">Рабочая программа.</param>
        /// <exception cref="ArgumentNullException">Параметр <paramref name="dbRoutine"/> равен <see langword="null"/>.</exception>
        public Migrator(DbRoutineBase dbRoutine)
        {
            // The check comes before the event subscription below, so a null routine fails with
            // ArgumentNullException rather than a NullReferenceException on the subscription.
            if (dbRoutine == null)
            {
                throw new ArgumentNullException(nameof(dbRoutine));
            }

            // The source is created at SourceLevels.All, so any filtering is left to the listeners
            // attached to it; Dispose closes it.
            this.Trace = new TraceSource("NortaVio.DbMigrator", SourceLevels.All);
            this.dbRoutine = dbRoutine;
            // The subscription gives dbRoutine a reference back to this instance, and Dispose
            // removes it; dbRoutine itself is never disposed here, so its lifetime stays with the
            // caller.
            this.dbRoutine.Tracing += this.DbRoutineTracing;

            // Off by default, so upgrades are committed unless the caller turns it on before
            // deploying.
            this.TestMode = false;
        }

        /// <summary>
        /// Получает <see cref="TraceSource"/>, используемый для трассировки операций.
        /// </summary>
        public TraceSource Trace { get; }

        /// <summary>
        /// Получает или задает режим тестового обновления, в котором вносимые структурные изменения отменяются в конце.
        /// </summary>
        public bool TestMode { get; set; }

        /// <summary>
        /// Устанавливает базу данных в соответствии с указанным пакетом обновлений.
        /// </summary>
        /// <param name="package">Пакет обновлений.</param>
        /// <param name="mode">Режим начала или окончания использования базы данных.</param>
        /// <exception cref="ObjectDisposedException">Объект был удалён.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="package"/> равен <see langword="null"/>.</exception>
        /// <exception cref="DbException">Произошла ошибка доступа к базе данных.</exception>
        /// <exception cref="DatabaseIncompatibleException">
        /// Текущая или целевая база данных несовместимы с рабочей программой.
        /// </exception>
        public void Deploy(MigrationPackage package, DeployMode mode) =>
            this.DeployVersion(package, -1, mode);

        /// <summary>
        /// Асинхронно устанавливает базу данных в соответствии с указанным пакетом обновлений.
        /// </summary>
        /// <param name="package">Пакет обновлений.</param>
        /// <param name="mode">Режим начала или окончания использования базы данных.</param>
        /// <param name="cancellationToken">
        /// Токен, используемый для запроса об отмене операции.
        /// </param>
        /// <returns>Задание, представляющее выполнение операции.</returns>
        /// <exception cref="ObjectDisposedException">Объект был удалён.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="package"/> равен <see langword="null"/>.</exception>
        /// <exception cref="DbException">Произошла ошибка доступа к базе данных.</exception>
        /// <exception cref="DatabaseIncompatibleException">
        /// Текущая или целевая база данных несовместимы с рабочей программой.
        /// </exception>
        public async Task DeployAsync(MigrationPackage package, DeployMode mode, CancellationToken cancellationToken) =>
            await this.DeployVersionAsync(package, -1, mode, cancellationToken).ConfigureAwait(false);

        /// <summary>
        /// Устанавливает базу данных в соответствии с указанной версией в указанном пакете обновлений.
        /// </summary>
        /// <param name="package">Пакет обновлений.</param>
        /// <param name="targetVersion">
        /// Целевая версия обновления. Указание значения, меньшего 0, приводит к использованию версии пакета обновлений.
        /// </param>
        /// <param name="mode">Режим начала или окончания использования базы данных.</param>
        /// <exception cref="ObjectDisposedException">Объект был удалён.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="package"/> равен <see langword="null"/>.</exception>
        /// <exception cref="DbException">Произошла ошибка доступа к базе данных.</exception>
        /// <exception cref="DatabaseIncompatibleException">
        /// Текущая или целевая база данных несовместимы с рабочей программой.
        /// </exception>
        public void DeployVersion(MigrationPackage package, int targetVersion, DeployMode mode)
        {
            // Every public entry point starts with this check, so a migrator whose TraceSource has
            // been closed by Dispose is never used.
            this.ThrowIfDisposed();

            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            // Started before connecting, so the time logged at the end covers the connection,
            // backup, initialization and upgrade.
            Stopwatch deployTimer = Stopwatch.StartNew();

            // The object returned by Connect is disposed when this block exits, also when a step
            // below throws.
            using (this.dbRoutine.Connect())
            {
                this.Trace.TraceInformation("Имя сервера: " + this.dbRoutine.DataSource + ". Целевая база данных: " + this.dbRoutine.DatabaseName + ".");
                // Flushed after every message, as throughout this class, so listeners show
                // progress while long steps are still running.
                this.Trace.Flush();

                // Only an existing database is switched to, locked and backed up; when it does not
                // exist, all three are skipped.
                if (this.dbRoutine.IsTargetDatabaseExists())
                {
                    this.dbRoutine.ChangeDatabase(this.dbRoutine.DatabaseName);
                    // Set before the backup and before any change, and undone only by the
                    // RestoreAccessMode calls below, with true after a failed upgrade and false
                    // after a successful one.
                    this.dbRoutine.SetExclusiveAccessMode();
                    this.dbRoutine.BackupDatabase();

                    // For CreateNew the backup runs first and the drop afterwards, so the old
                    // contents are backed up before InitDatabase builds the database again. Trace
                    // for an existing database with CreateNew: switch, lock, backup, drop,
                    // InitDatabase with creation, then UpgradeDatabase.
                    if (mode == DeployMode.CreateNew)
                    {
                        this.dbRoutine.DropTargetDatabase();
                    }
                }
                else if (mode == DeployMode.UpgradeExisting || mode == DeployMode.BeginUseEmpty)
                {
                    // UpgradeExisting and BeginUseEmpty both need an existing database; CreateNew
                    // goes on and creates one.
                    throw new InvalidOperationException("База данных не существует.");
                }

                // Passed to UpgradeDatabase, where true makes it commit even when TestMode is on.
                bool newDatabaseCreated = false;

                if (mode == DeployMode.CreateNew || mode == DeployMode.BeginUseEmpty)
                {
                    // CreateNew asks InitDatabase to create the database first; BeginUseEmpty
                    // keeps the existing one and only runs the baseline in it.
                    this.InitDatabase(package, targetVersion, mode == DeployMode.CreateNew);
                    newDatabaseCreated = true;
                }

                // Only the upgrade step is wrapped, so RestoreAccessMode(true) runs for its
                // failures before the exception goes on to the caller.
                try
                {
                    this.UpgradeDatabase(package, targetVersion, newDatabaseCreated);
                }
                catch
                {
                    this.dbRoutine.RestoreAccessMode(true);
                    throw;
                }
                // Reached after any upgrade that returns normally, including one whose changes
                // were rolled back in test mode.
                this.dbRoutine.RestoreAccessMode(false);
            }

            deployTimer.Stop();
            // The escaped separators format the TimeSpan as hours, minutes, seconds and
            // milliseconds, for example 83.5 seconds as 00:01:23.500.
            this.Trace.TraceInformation("Работы над целевой базой данных {0} успешно выполнены. Прошедшее время {1:hh\\:mm\\:ss\\.fff}.", this.dbRoutine.DatabaseName, deployTimer.Elapsed);
            this.Trace.Flush();
        }

        /// <summary>
        /// Асинхронно устанавливает базу данных в соответствии с указанной версией в указанном пакете обновлений.
        /// </summary>
        /// <param name="package">Пакет обновлений.</param>
        /// <param name="targetVersion">
        /// Целевая версия обновления. Указание значения, меньшего 0, приводит к использованию версии пакета обновлений.
        /// </param>
        /// <param name="mode">Режим начала или окончания использования базы данных.</param>
        /// <param name="cancellationToken">
        /// Токен, используемый для запроса об отмене операции.
        /// </param>
        /// <returns>Задание, представляющее выполнение операции.</returns>
        public async Task DeployVersionAsync(MigrationPackage package, int targetVersion, DeployMode mode, CancellationToken cancellationToken)
        {
            // Same sequence as DeployVersion, with each routine call awaited and the token passed
            // on until the access mode is restored.
            this.ThrowIfDisposed();

            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            Stopwatch deployTimer = Stopwatch.StartNew();

            using (await this.dbRoutine.ConnectAsync(cancellationToken).ConfigureAwait(false))
            {
                this.Trace.TraceInformation("Имя сервера: " + this.dbRoutine.DataSource + ". Целевая база данных: " + this.dbRoutine.DatabaseName + ".");
                this.Trace.Flush();

                if (await this.dbRoutine.IsTargetDatabaseExistsAsync(cancellationToken).ConfigureAwait(false))
                {
                    await this.dbRoutine.ChangeDatabaseAsync(this.dbRoutine.DatabaseName, cancellationToken).ConfigureAwait(false);
                    await this.dbRoutine.SetExclusiveAccessModeAsync(cancellationToken).ConfigureAwait(false);
                    await this.dbRoutine.BackupDatabaseAsync(cancellationToken).ConfigureAwait(false);

                    if (mode == DeployMode.CreateNew)
                    {
                        await this.dbRoutine.DropTargetDatabaseAsync(cancellationToken).ConfigureAwait(false);
                    }
                }
                else if (mode == DeployMode.UpgradeExisting || mode == DeployMode.BeginUseEmpty)
                {
                    throw new InvalidOperationException("База данных не существует.");
                }

                bool newDatabaseCreated = false;

                if (mode == DeployMode.CreateNew || mode == DeployMode.BeginUseEmpty)
                {
                    // Awaited before the try below, as in DeployVersion, so only upgrade failures
                    // lead to RestoreAccessModeAsync(true).
                    await this.InitDatabaseAsync(package, targetVersion, mode == DeployMode.CreateNew, cancellationToken)
                                                .ConfigureAwait(false);

                    newDatabaseCreated = true;
                }

                try
                {
                    await this.UpgradeDatabaseAsync(package, targetVersion, newDatabaseCreated, cancellationToken).ConfigureAwait(false);
                }
                catch
                {
                    // The token is replaced so that a cancellation that caused or came with the
                    // failure cannot also stop the access mode from being restored.
                    cancellationToken = CancellationToken.None;
                    await this.dbRoutine.RestoreAccessModeAsync(true, cancellationToken).ConfigureAwait(false);

                    throw;
                }
                // Likewise on success: once the upgrade has returned, the access mode is restored
                // without regard to cancellation.
                cancellationToken = CancellationToken.None;
                await this.dbRoutine.RestoreAccessModeAsync(false, cancellationToken).ConfigureAwait(false);
            }

            deployTimer.Stop();
            this.Trace.TraceInformation("Работы над целевой базой данных {0} успешно выполнены. Прошедшее время {1:hh\\:mm\\:ss\\.fff}.", this.dbRoutine.DatabaseName, deployTimer.Elapsed);
            this.Trace.Flush();
        }

        /// <summary>
        /// Проверяет контрольные суммы базы данных.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Объект был удалён.</exception>
        /// <exception cref="DbException">Произошла ошибка доступа к базе данных.</exception>
        /// <exception cref="DatabaseIncompatibleException">Текущая база данных несовместима с рабочей программой.</exception>
        public void VerifyDatabaseChecksums()
        {
            this.ThrowIfDisposed();

            // No Connect call is made here, so the method relies on the connection state dbRoutine
            // already has; the switch makes the check run against DatabaseName.
            this.dbRoutine.ChangeDatabase(this.dbRoutine.DatabaseName);
            // Exceptions from the comparison reach the caller unchanged, and nothing is written,
            // because the internal method always rolls back.
            this.VerifyDatabaseChecksumsInternal();
        }

        /// <summary>
        /// Проверяет контрольные суммы базы данных.
        /// </summary>
        /// <param name="cancellationToken">
        /// Токен, используемый для запроса об отмене операции.
        /// </param>
        /// <returns>Задание, представляющее выполнение операции.</returns>
        /// <exception cref="ObjectDisposedException">Объект был удалён.</exception>
        /// <exception cref="DbException">Произошла ошибка доступа к базе данных.</exception>
        /// <exception cref="DatabaseIncompatibleException">Текущая база данных несовместима с рабочей программой.</exception>
        public async Task VerifyDatabaseChecksumsAsync(CancellationToken cancellationToken)
        {
            this.ThrowIfDisposed();

            await this.dbRoutine.ChangeDatabaseAsync(this.dbRoutine.DatabaseName, cancellationToken).ConfigureAwait(false);
            // The token reaches both reads, and the finally in the internal method still runs the
            // rollback if one of them is cancelled.
            await this.VerifyDatabaseChecksumsInternalAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Восстанавливает контрольные суммы базы данных, если они не соответствуют текущей базе данных.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Объект был удалён.</exception>
        /// <exception cref="DbException">Произошла ошибка доступа к базе данных.</exception>
        /// <exception cref="DatabaseIncompatibleException">Текущая база данных несовместима с рабочей программой.</exception>
        public void RepairDatabaseChecksums()
        {
            this.ThrowIfDisposed();

            this.dbRoutine.ChangeDatabase(this.dbRoutine.DatabaseName);

            try
            {
                // One transaction covers reading, comparing and possibly rewriting the checksums,
                // so new checksums are committed only when the whole sequence succeeds.
                this.dbRoutine.BeginTransaction();

                // The version is read only for the log line; the repair does not use it.
                int databaseVersion = this.dbRoutine.ReadDatabaseVersion();
                this.Trace.TraceInformation(string.Format("Текущая версия базы данных {0}, выполняется проверка контрольных сумм...", databaseVersion));
                this.Trace.Flush();

                // Computed once before the comparison, so the same value is both the one checked
                // and the one written on a mismatch.
                IDbChecksums actual = this.dbRoutine.ComputeChecksums();

                try
                {
                    // A DatabaseIncompatibleException from this comparison is what triggers the
                    // repair. It is caught here and not rethrown, so a mismatch ends normally
                    // after the write.
                    this.dbRoutine.ReadChecksums()
                        .CheckCompatibility(actual);

                    this.Trace.TraceInformation("Восстановление контрольных сумм не требуется.");
                    this.Trace.Flush();
                }
                catch (DatabaseIncompatibleException)
                {
                    // Replaces the stored checksums with the current state, so whatever differed
                    // becomes the reference for later checks.
                    this.dbRoutine.WriteChecksums(actual);
                    this.Trace.TraceInformation("Контрольные суммы восстановлены.");
                    this.Trace.Flush();
                }

                this.dbRoutine.CommitTransaction();
            }
            catch (Exception ex)
            {
                // Reached for any other exception, including one from WriteChecksums or
                // CommitTransaction.
                string message = "При попытке восстановления контрольных сумм произошла ошибка." + Environment.NewLine + ex.Message;

                this.Trace.TraceEvent(TraceEventType.Error, 0, message);
                this.Trace.Flush();

                // The rollback is tried only while the connection is open; otherwise the log only
                // records that nothing was committed.
                if (this.dbRoutine.Connection.State == ConnectionState.Open)
                {
                    try
                    {
                        this.dbRoutine.RollBackTransaction();

                        this.Trace.TraceInformation("Выполнен откат изменений.");
                        this.Trace.Flush();
                    }
                    catch (DbException rollbackEx)
                    {
                        // A failed rollback is logged and not rethrown, so the rethrow below
                        // reports the original exception and not the rollback error.
                        string rollbackMessage = "При попытке отката изменений произошла ошибка." + Environment.NewLine + rollbackEx.Message;

                        this.Trace.TraceEvent(TraceEventType.Error, 0, rollbackMessage);
                        this.Trace.Flush();
                    }
                }
                else
                {
                    this.Trace.TraceInformation("Соединение с базой данных закрыто без фиксации изменений.");
                    this.Trace.Flush();
                }

                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Асинхронно восстанавливает контрольные суммы базы данных, если они не соответствуют текущей базе данных.
        /// </summary>
        /// <param name="cancellationToken">
        /// Токен, используемый для запроса об отмене операции.
        /// </param>
        /// <returns>Задание, представляющее выполнение операции.</returns>
        /// <exception cref="ObjectDisposedException">Объект был удалён.</exception>
        /// <exception cref="DbException">Произошла ошибка доступа к базе данных.</exception>
        /// <exception cref="DatabaseIncompatibleException">Текущая база данных несовместима с рабочей программой.</exception>
        public async Task RepairDatabaseChecksumsAsync(CancellationToken cancellationToken)
        {
            this.ThrowIfDisposed();

            await this.dbRoutine.ChangeDatabaseAsync(this.dbRoutine.DatabaseName, cancellationToken).ConfigureAwait(false);

            try
            {
                // BeginTransaction, CommitTransaction and RollBackTransaction are called
                // synchronously even inside this async method.
                this.dbRoutine.BeginTransaction();

                int databaseVersion = await this.dbRoutine.ReadDatabaseVersionAsync(cancellationToken).ConfigureAwait(false);
                this.Trace.TraceInformation(string.Format("Текущая версия базы данных {0}, выполняется проверка контрольных сумм...", databaseVersion));
                this.Trace.Flush();

                IDbChecksums actual = await this.dbRoutine.ComputeChecksumsAsync(cancellationToken).ConfigureAwait(false);

                // The read is awaited inside the parentheses, so CheckCompatibility runs on the
                // returned checksums and not on the task.
                try
                {
                    (await this.dbRoutine.ReadChecksumsAsync(cancellationToken).ConfigureAwait(false))
                        .CheckCompatibility(actual);

                    this.Trace.TraceInformation("Восстановление контрольных сумм не требуется.");
                    this.Trace.Flush();
                }
                catch (DatabaseIncompatibleException)
                {
                    await this.dbRoutine.WriteChecksumsAsync(actual, cancellationToken).ConfigureAwait(false);
                    this.Trace.TraceInformation("Контрольные суммы восстановлены.");
                    this.Trace.Flush();
                }

                this.dbRoutine.CommitTransaction();
            }
            catch (Exception ex)
            {
                // Same handling as in RepairDatabaseChecksums; the rollback here is synchronous
                // and takes no token.
                string message = "При попытке восстановления контрольных сумм произошла ошибка." + Environment.NewLine + ex.Message;

                this.Trace.TraceEvent(TraceEventType.Error, 0, message);
                this.Trace.Flush();

                if (this.dbRoutine.Connection.State == ConnectionState.Open)
                {
                    try
                    {
                        this.dbRoutine.RollBackTransaction();

                        this.Trace.TraceInformation("Выполнен откат изменений.");
                        this.Trace.Flush();
                    }
                    catch (DbException rollbackEx)
                    {
                        string rollbackMessage = "При попытке отката изменений произошла ошибка." + Environment.NewLine + rollbackEx.Message;

                        this.Trace.TraceEvent(TraceEventType.Error, 0, rollbackMessage);
                        this.Trace.Flush();
                    }
                }
                else
                {
                    this.Trace.TraceInformation("Соединение с базой данных закрыто без фиксации изменений.");
                    this.Trace.Flush();
                }

                // The original exception, including an OperationCanceledException from the token,
                // reaches the caller.
                throw;
            }
        }

        /// <summary>
        /// Освобождает занятые ресурсы.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Освобождает неуправляемые и, при необходимости, управляемые ресурсы.
        /// </summary>
        /// <param name="disposing">
        /// Значение <see langword="true"/>, чтобы освободить управляемые и неуправляемые ресурсы;
        /// значение <see langword="false"/>, чтобы освободить только неуправляемые ресурсы.
        /// </param>
        private void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!this.disposed)
            {
                // All the cleanup is managed, so when disposing is false only the flag changes.
                if (disposing)
                {
                    // Detached before the source is closed, so a Tracing event that dbRoutine
                    // raises later does not reach a closed TraceSource.
                    this.dbRoutine.Tracing -= this.DbRoutineTracing;
                    this.Trace.Close();
                }

                // Set while dbRoutine stays as it was, so the caller can go on using or disposing
                // it.
                this.disposed = true;
            }
        }

        /// <summary>
        /// Вызывает исключение <see cref="ObjectDisposedException"/>, если объект был удалён.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ThrowIfDisposed()
        {
            if (this.disposed)
            {
                // Passing null as the object name gives an ObjectDisposedException without a name
                // in its message.
                throw new ObjectDisposedException(null);
            }
        }

        /// <summary>
        /// Compares the stored checksums with freshly computed ones and lets CheckCompatibility
        /// throw on a mismatch. Both reads run inside a transaction that the finally rolls back on
        /// success as well as on failure, so this method never commits anything.
        /// </summary>
        private void VerifyDatabaseChecksumsInternal()
        {
            try
            {
                this.dbRoutine.BeginTransaction();

                IDbChecksums saved = this.dbRoutine.ReadChecksums();
                IDbChecksums actual = this.dbRoutine.ComputeChecksums();

                // Called on the saved set with the actual set as argument, in the same order as
                // the other comparisons in this class.
                saved.CheckCompatibility(actual);
            }
            finally
            {
                this.dbRoutine.RollBackTransaction();
            }
        }

        /// <summary>
        /// Async twin; if a read is cancelled, the synchronous rollback in finally still runs
        /// before the exception goes on.
        /// </summary>
        private async Task VerifyDatabaseChecksumsInternalAsync(CancellationToken cancellationToken)
        {
            try
            {
                this.dbRoutine.BeginTransaction();

                IDbChecksums saved = await this.dbRoutine.ReadChecksumsAsync(cancellationToken).ConfigureAwait(false);
                IDbChecksums actual = await this.dbRoutine.ComputeChecksumsAsync(cancellationToken).ConfigureAwait(false);

                saved.CheckCompatibility(actual);
            }
            finally
            {
                this.dbRoutine.RollBackTransaction();
            }
        }

        /// <summary>
        /// Builds the schema from one baseline unit and records its version and checksums.
        /// createNewDatabase is true only for CreateNew, where the database was dropped or never
        /// existed.
        /// </summary>
        private void InitDatabase(MigrationPackage package, int targetVersion, bool createNewDatabase)
        {
            // !(Version > targetVersion) keeps baselines at or below the target; with
            // targetVersion -1 that leaves only baselines whose Version is negative.
            IEnumerable<IUnit> baselineCandidates = package.Units
                                                           .Where(i => i.Kind == UnitKind.Baseline && !(i.Version > targetVersion));

            // With no target, exactly one such baseline must exist or Single throws. With a
            // target, the highest baseline not above it is used: baselines 0, 3 and 7 with target
            // 5 leave 0 and 3, so 3 is chosen. If none qualify, Last throws.
            IUnit baseline = targetVersion < 0
                        ? baselineCandidates.Single()
                        : baselineCandidates.OrderBy(i => i.Version)
                                            .Last();

            this.Trace.TraceInformation("Создание новой базы данных...");
            this.Trace.Flush();

            if (createNewDatabase)
            {
                this.dbRoutine.CreateTargetDatabase();
            }

            // Switches to the target before the baseline runs, whether the database was just
            // created or already existed.
            this.dbRoutine.ChangeDatabase(this.dbRoutine.DatabaseName);

            try
            {
                // Runs before the transaction, so a failing baseline has nothing to roll back, but
                // a database created above is still dropped in the catch.
                baseline.Execute(this.dbRoutine);

                // A baseline with a negative version records the package version instead: a
                // baseline at -1 in a package at version 12 is stored as version 12.
                int version = baseline.Version >= 0 ? baseline.Version : package.Version;

                this.dbRoutine.BeginTransaction();
                // The commit comes only after both the version table and its first row are
                // written.
                this.dbRoutine.CreateVersionTable();

                // Computed after the baseline has run, so the stored checksums describe the newly
                // built schema, which the first check in UpgradeDatabase then compares against.
                IDbChecksums checksums = this.dbRoutine.ComputeChecksums();
                this.dbRoutine.WriteDatabaseVersion(version, baseline.Name, checksums);

                this.dbRoutine.CommitTransaction();

                this.Trace.TraceInformation("Выполнено создание новой базы данных, версия {0}.", version);
                this.Trace.Flush();
            }
            catch (Exception ex)
            {
                string message = "Не удалось создать новую базу данных." + Environment.NewLine + ex.Message;
                this.Trace.TraceEvent(TraceEventType.Error, 0, message);
                this.Trace.Flush();

                try
                {
                    // The rollback and the drop share one try, so if the rollback throws a
                    // DbException the drop is skipped and the error is only logged. Only a database
                    // created by this call is dropped; with BeginUseEmpty the existing one stays.
                    if (this.dbRoutine.IsTransactionIncomplete)
                    {
                        this.dbRoutine.RollBackTransaction();
                    }

                    // Удаляем созданную базу, чтобы в будущем была возможность создать базу с тем же именем.
                    if (createNewDatabase)
                    {
                        this.dbRoutine.DropTargetDatabase();
                    }

                    this.Trace.TraceInformation("Изменения отменены.");
                    this.Trace.Flush();
                }
                catch (DbException rollbackEx)
                {
                    // The rollback error is logged and not rethrown, so the rethrow below still
                    // reports the original failure.
                    string rollbackMessage = "При попытке отката изменений возникла ошибка." + Environment.NewLine + rollbackEx.Message;
                    this.Trace.TraceEvent(TraceEventType.Error, 0, rollbackMessage);
                    this.Trace.Flush();
                }

                // The caller gets the original exception after the cleanup, even when the cleanup
                // failed.
                throw;
            }
        }

        /// <summary>
        /// Async twin of InitDatabase with the same baseline choice, version rule and cleanup.
        /// </summary>
        private async Task InitDatabaseAsync(MigrationPackage package, int targetVersion, bool createNewDatabase, CancellationToken cancellationToken)
        {
            IEnumerable<IUnit> baselineCandidates = package.Units
                                                           .Where(i => i.Kind == UnitKind.Baseline && !(i.Version > targetVersion));

            IUnit baseline = targetVersion < 0
                        ? baselineCandidates.Single()
                        : baselineCandidates.OrderBy(i => i.Version)
                                            .Last();

            this.Trace.TraceInformation("Создание новой базы данных...");
            this.Trace.Flush();

            if (createNewDatabase)
            {
                await this.dbRoutine.CreateTargetDatabaseAsync(cancellationToken).ConfigureAwait(false);
            }

            await this.dbRoutine.ChangeDatabaseAsync(this.dbRoutine.DatabaseName, cancellationToken).ConfigureAwait(false);

            try
            {
                await baseline.ExecuteAsync(this.dbRoutine, cancellationToken).ConfigureAwait(false);

                int version = baseline.Version >= 0 ? baseline.Version : package.Version;

                this.dbRoutine.BeginTransaction();
                await this.dbRoutine.CreateVersionTableAsync(cancellationToken).ConfigureAwait(false);

                IDbChecksums checksums = await this.dbRoutine.ComputeChecksumsAsync(cancellationToken).ConfigureAwait(false);
                await this.dbRoutine.WriteDatabaseVersionAsync(version, baseline.Name, checksums, cancellationToken).ConfigureAwait(false);

                this.dbRoutine.CommitTransaction();

                this.Trace.TraceInformation("Выполнено создание новой базы данных, версия {0}.", version);
                this.Trace.Flush();
            }
            catch (Exception ex)
            {
                string message = "Не удалось создать новую базу данных." + Environment.NewLine + ex.Message;
                this.Trace.TraceEvent(TraceEventType.Error, 0, message);
                this.Trace.Flush();

                try
                {
                    // Cleared once cleanup starts, so the drop below cannot be cancelled by the
                    // token that may have caused the failure.
                    cancellationToken = CancellationToken.None;

                    // Synchronous, like the other transaction calls in the async methods.
                    if (this.dbRoutine.IsTransactionIncomplete)
                    {
                        this.dbRoutine.RollBackTransaction();
                    }

                    // Удаляем созданную базу, чтобы в будущем была возможность создать базу с тем же именем.
                    if (createNewDatabase)
                    {
                        await this.dbRoutine.DropTargetDatabaseAsync(cancellationToken).ConfigureAwait(false);
                    }

                    this.Trace.TraceInformation("Изменения отменены.");
                    this.Trace.Flush();
                }
                catch (DbException rollbackEx)
                {
                    string rollbackMessage = "При попытке отката изменений возникла ошибка." + Environment.NewLine + rollbackEx.Message;
                    this.Trace.TraceEvent(TraceEventType.Error, 0, rollbackMessage);
                    this.Trace.Flush();
                }

                throw;
            }
        }

        /// <summary>
        /// Works in three stages that fail in different ways: a pre-upgrade unit outside any
        /// transaction, then all pending upgrade units inside one transaction, then a post-upgrade
        /// unit after that transaction has ended.
        /// </summary>
        private void UpgradeDatabase(MigrationPackage package, int targetVersion, bool newDatabaseCreated)
        {
            // Runs before the pre-upgrade unit, so a database changed outside the migrator is
            // rejected before any script runs.
            this.VerifyDatabaseChecksumsInternal();

            // SingleOrDefault allows zero or one pre-upgrade unit; two or more throw
            // InvalidOperationException before any unit runs.
            IUnit? preUpgradeUnit = package.Units.SingleOrDefault(i => i.Kind == UnitKind.PreUpgrade);

            if (preUpgradeUnit != null)
            {
                this.Trace.TraceInformation("Выполнение подготавливающего скрипта...");
                this.Trace.Flush();

                try
                {
                    // Runs before BeginTransaction, so the rollback in the catch further down does
                    // not undo its changes.
                    preUpgradeUnit.Execute(this.dbRoutine);
                    this.Trace.TraceInformation("Подготавливающий скрипт выполнен.");
                    this.Trace.Flush();
                }
                catch (Exception ex)
                {
                    string message = "При попытке выполнения подготавливающего скрипта возникла ошибка." + Environment.NewLine + ex.Message;
                    this.Trace.TraceEvent(TraceEventType.Error, 0, message);
                    this.Trace.Flush();

                    // Rethrown after logging, so DeployVersion restores the access mode with true.
                    throw;
                }
            }

            try
            {
                this.dbRoutine.BeginTransaction();

                IDbChecksums saved = this.dbRoutine.ReadChecksums();
                IDbChecksums actual = this.dbRoutine.ComputeChecksums();

                // A second check, now after the pre-upgrade unit, so that unit must leave
                // unchanged whatever the checksums cover, or the upgrade stops here.
                saved.CheckCompatibility(actual);

                // Read inside the same transaction that then receives the new version rows.
                int databaseVersion = this.dbRoutine.ReadDatabaseVersion();

                this.Trace.TraceInformation(string.Format("Текущая версия базы данных {0}, выполняется проверка наличия обновлений базы данных...", databaseVersion));
                this.Trace.Flush();

                // Pending units are those above the stored version and, when a target is given,
                // not above it, in ascending order. With stored version 3, target 6 and upgrade
                // units 2, 4, 5 and 7, units 4 then 5 run; with target -1, units 4, 5 and 7 run.
                IOrderedEnumerable<IUnit> upgradeCandidates = package.Units
                                                                     .Where(i => i.Kind == UnitKind.Upgrade
                                                                            && i.Version > databaseVersion
                                                                            && (targetVersion < 0 || !(i.Version > targetVersion)))
                                                                     .OrderBy(i => i.Version);

                // The query is deferred, so Any, Count and the loop each evaluate it again over
                // package.Units; databaseVersion is a local set once above, so all three apply the
                // same filter.
                if (upgradeCandidates.Any())
                {
                    this.Trace.TraceInformation("Найдено скриптов обновления базы данных: {0}.", upgradeCandidates.Count());
                    this.Trace.Flush();

                    foreach (IUnit unit in upgradeCandidates)
                    {
                        this.Trace.TraceInformation("Выполнение обновления базы данных до версии {0}...", unit.Version);
                        this.Trace.Flush();

                        Stopwatch unitTimer = Stopwatch.StartNew();
                        unit.Execute(this.dbRoutine);

                        // Computed again after each unit and written with that unit's version, so
                        // each version row carries the checksums of the schema that unit produced.
                        IDbChecksums actualAfter = this.dbRoutine.ComputeChecksums();
                        this.dbRoutine.WriteDatabaseVersion(unit.Version, unit.Name, actualAfter);

                        unitTimer.Stop();

                        this.Trace.TraceInformation("Выполнено обновление базы данных до версии {0} за {1:F3} секунд.", unit.Version, unitTimer.Elapsed.TotalSeconds);
                        this.Trace.Flush();
                    }
                }
                else
                {
                    this.Trace.TraceInformation("Обновлений не найдено.");
                    this.Trace.Flush();
                }

                // The non-short-circuit | gives the same result as || here: the transaction is
                // committed unless TestMode is on and the database already existed, so a database
                // created in this call is always committed.
                if (!this.TestMode | newDatabaseCreated)
                {
                    this.dbRoutine.CommitTransaction();
                }
                else
                {
                    // In test mode the units run and are then rolled back, so the log shows their
                    // timings while nothing from this transaction is committed.
                    this.dbRoutine.RollBackTransaction();

                    this.Trace.TraceInformation("Выполнен откат изменений, так как включен режим выполнения без фиксации изменений.");
                    this.Trace.Flush();
                }
            }
            catch (Exception ex)
            {
                // Covers a checksum mismatch, a failing unit and a failing commit. The commit
                // happens only once, after the loop, so the versions written for earlier units are
                // not committed when a later unit fails.
                string message = "При попытке обновления базы данных произошла ошибка." + Environment.NewLine + ex.Message;
                this.Trace.TraceEvent(TraceEventType.Error, 0, message);
                this.Trace.Flush();

                if (this.dbRoutine.Connection.State == ConnectionState.Open)
                {
                    try
                    {
                        this.dbRoutine.RollBackTransaction();

                        this.Trace.TraceInformation("Выполнен откат изменений.");
                        this.Trace.Flush();
                    }
                    catch (DbException rollbackEx)
                    {
                        string rollbackMessage = "При попытке отката изменений произошла ошибка." + Environment.NewLine + rollbackEx.Message;

                        this.Trace.TraceEvent(TraceEventType.Error, 0, rollbackMessage);
                        this.Trace.Flush();
                    }
                }
                else
                {
                    this.Trace.TraceInformation("Соединение с базой данных закрыто без фиксации изменений.");
                    this.Trace.Flush();
                }

                // Rethrown, so DeployVersion restores the access mode with true.
                throw;
            }

            // Reached only after the transaction has ended without an exception, which includes a
            // test-mode rollback; at most one post-upgrade unit is allowed, as with the
            // pre-upgrade unit.
            IUnit? postUpgradeUnit = package.Units.SingleOrDefault(i => i.Kind == UnitKind.PostUpgrade);

            if (postUpgradeUnit != null)
            {
                this.Trace.TraceInformation("Выполнение завершающего скрипта...");
                this.Trace.Flush();

                try
                {
                    // A failure here comes after the commit, so the applied upgrades stay in place
                    // while the exception still reaches DeployVersion as a failure.
                    postUpgradeUnit.Execute(this.dbRoutine);
                    this.Trace.TraceInformation("Завершающий скрипт выполнен.");
                    this.Trace.Flush();
                }
                catch (Exception ex)
                {
                    string message = "При попытке выполнения завершающего скрипта возникла ошибка." + Environment.NewLine + ex.Message;
                    this.Trace.TraceEvent(TraceEventType.Error, 0, message);
                    this.Trace.Flush();

                    throw;
                }
            }
        }

        /// <summary>
        /// Async twin of UpgradeDatabase with the same stages, unit selection and commit rule.
        /// </summary>
        private async Task UpgradeDatabaseAsync(MigrationPackage package, int targetVersion, bool newDatabaseCreated, CancellationToken cancellationToken)
        {
            await this.VerifyDatabaseChecksumsInternalAsync(cancellationToken).ConfigureAwait(false);

            IUnit? preUpgradeUnit = package.Units.SingleOrDefault(i => i.Kind == UnitKind.PreUpgrade);

            if (preUpgradeUnit is not null)
            {
                this.Trace.TraceInformation("Выполнение подготавливающего скрипта...");
                this.Trace.Flush();

                try
                {
                    await preUpgradeUnit.ExecuteAsync(this.dbRoutine, cancellationToken).ConfigureAwait(false);
                    this.Trace.TraceInformation("Подготавливающий скрипт выполнен.");
                    this.Trace.Flush();
                }
                catch (Exception ex)
                {
                    string message = "При попытке выполнения подготавливающего скрипта возникла ошибка." + Environment.NewLine + ex.Message;
                    this.Trace.TraceEvent(TraceEventType.Error, 0, message);
                    this.Trace.Flush();

                    throw;
                }
            }

            try
            {
                // Synchronous, as in the other async methods; only the reads, the units and the
                // checksum writes are awaited.
                this.dbRoutine.BeginTransaction();

                IDbChecksums saved = await this.dbRoutine.ReadChecksumsAsync(cancellationToken).ConfigureAwait(false);
                IDbChecksums actual = await this.dbRoutine.ComputeChecksumsAsync(cancellationToken).ConfigureAwait(false);

                saved.CheckCompatibility(actual);

                int databaseVersion = await this.dbRoutine.ReadDatabaseVersionAsync(cancellationToken).ConfigureAwait(false);

                this.Trace.TraceInformation(string.Format("Текущая версия базы данных {0}, выполняется проверка наличия обновлений базы данных...", databaseVersion));
                this.Trace.Flush();

                IOrderedEnumerable<IUnit> upgradeCandidates = package.Units
                                                                     .Where(i => i.Kind == UnitKind.Upgrade
                                                                                 && i.Version > databaseVersion
                                                                                 && (targetVersion < 0 || !(i.Version > targetVersion)))
                                                                     .OrderBy(i => i.Version);

                if (upgradeCandidates.Any())
                {
                    this.Trace.TraceInformation("Найдено скриптов обновления базы данных: {0}.", upgradeCandidates.Count());
                    this.Trace.Flush();

                    foreach (IUnit unit in upgradeCandidates)
                    {
                        this.Trace.TraceInformation("Выполнение обновления базы данных до версии {0}...", unit.Version);
                        this.Trace.Flush();

                        Stopwatch unitTimer = Stopwatch.StartNew();

                        await unit.ExecuteAsync(this.dbRoutine, cancellationToken).ConfigureAwait(false);

                        IDbChecksums actualAfter = await this.dbRoutine.ComputeChecksumsAsync(cancellationToken).ConfigureAwait(false);
                        await this.dbRoutine.WriteDatabaseVersionAsync(unit.Version, unit.Name, actualAfter, cancellationToken).ConfigureAwait(false);

                        unitTimer.Stop();

                        this.Trace.TraceInformation("Выполнено обновление базы данных до версии {0} за {1:F3} секунд.", unit.Version, unitTimer.Elapsed.TotalSeconds);
                        this.Trace.Flush();
                    }
                }
                else
                {
                    this.Trace.TraceInformation("Обновлений не найдено.");
                    this.Trace.Flush();
                }

                if (!this.TestMode | newDatabaseCreated)
                {
                    this.dbRoutine.CommitTransaction();
                }
                else
                {
                    this.dbRoutine.RollBackTransaction();

                    this.Trace.TraceInformation("Выполнен откат изменений, так как включен режим выполнения без фиксации изменений.");
                    this.Trace.Flush();
                }
            }
            catch (Exception ex)
            {
                string message = "При попытке обновления базы данных произошла ошибка." + Environment.NewLine + ex.Message;
                this.Trace.TraceEvent(TraceEventType.Error, 0, message);
                this.Trace.Flush();

                if (this.dbRoutine.Connection.State == ConnectionState.Open)
                {
                    try
                    {
                        this.dbRoutine.RollBackTransaction();

                        this.Trace.TraceInformation("Выполнен откат изменений.");
                        this.Trace.Flush();
                    }
                    catch (DbException rollbackEx)
                    {
                        string rollbackMessage = "При попытке отката изменений произошла ошибка." + Environment.NewLine + rollbackEx.Message;

                        this.Trace.TraceEvent(TraceEventType.Error, 0, rollbackMessage);
                        this.Trace.Flush();
                    }
                }
                else
                {
                    this.Trace.TraceInformation("Соединение с базой данных закрыто без фиксации изменений.");
                    this.Trace.Flush();
                }

                throw;
            }

            // Once the transaction has ended, the token is dropped, so the post-upgrade unit
            // cannot be cancelled between the commit and its end.
            cancellationToken = CancellationToken.None;

            IUnit? postUpgradeUnit = package.Units.SingleOrDefault(i => i.Kind == UnitKind.PostUpgrade);

            if (postUpgradeUnit is not null)
            {
                this.Trace.TraceInformation("Выполнение завершающего скрипта...");
                this.Trace.Flush();

                try
                {
                    // Runs with CancellationToken.None, set just above.
                    await postUpgradeUnit.ExecuteAsync(this.dbRoutine, cancellationToken).ConfigureAwait(false);
                    this.Trace.TraceInformation("Завершающий скрипт выполнен.");
                    this.Trace.Flush();
                }
                catch (Exception ex)
                {
                    string message = "При попытке выполнения завершающего скрипта возникла ошибка." + Environment.NewLine + ex.Message;
                    this.Trace.TraceEvent(TraceEventType.Error, 0, message);
                    this.Trace.Flush();

                    throw;
                }
            }
        }

        /// <summary>
        /// Вызывается при получении сообщения о событии.
        /// </summary>
        /// <param name="sender">Объект, инициировавший событие.</param>
        /// <param name="e">Информация о событии трассировки.</param>
        private void DbRoutineTracing(object? sender, TraceEventArgs e)
        {
            // Keeps the routine's event type, so listeners filter its messages like this class's
            // own; the event id is always 0.
            this.Trace.TraceEvent(e.EventType, 0, e.Message);
            this.Trace.Flush();
        }
    }
}
