/*
 * Re-checks database compatibility whenever a routine's connection opens. The monitor subscribes
 * to the routine's ConnectionStateChange event when it is constructed. On each transition into the
 * open state it hands the routine to its verifier. It owns neither the routine nor the verifier:
 * Dispose only detaches the handler, and until then the routine's event keeps the monitor
 * reachable.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;

namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Следит за версией базы данных.
    /// </summary>
    public sealed class DbVersionMonitor : IDisposable
    {
        private readonly DbRoutineBase dbRoutine;
        private readonly DbVersionVerifier versionVerifier;
        private bool disposed;

        /// <summary>
        /// Создаёт новый экземпляр для слежения за версией базы данных.
        /// </summary>
        /// <param name="dbRoutine">Объект, реализующий базовую функциональность для работы с базами данных.</param>
        /// <param name="assembly">Сборка, для которой необходимо выполнить проверку версии базы данных.</param>
        public DbVersionMonitor(DbRoutineBase dbRoutine, Assembly assembly = null)
            : this(dbRoutine, DbVersionVerifier.CreateFor(assembly ?? Assembly.GetCallingAssembly()))
        {
        }

        /// <summary>
        /// Создаёт новый экземпляр для слежения за версией базы данных.
        /// </summary>
        public DbVersionMonitor(DbRoutineBase dbRoutine, DbVersionVerifier versionVerifier)
        {
            this.dbRoutine = dbRoutine ?? throw new ArgumentNullException(nameof(dbRoutine));
            this.versionVerifier = versionVerifier ?? throw new ArgumentNullException(nameof(versionVerifier));
            this.dbRoutine.ConnectionStateChange += OnConnectionStateChange;
        }

        /// <summary>
        /// Освобождает все неуправляемые ресурсы, используемые этим объектом.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    dbRoutine.ConnectionStateChange -= OnConnectionStateChange;
                }
                disposed = true;
            }
        }

        private void OnConnectionStateChange(object sender, StateChangeEventArgs e)
        {
            // Only a transition into Open from another state triggers the check, for example
            // Closed to Open; events that keep the state at Open or move away from it are ignored.
            // Any exception from the verifier propagates out of the event raise, and from there
            // out of the code that opened the connection.
            if (e.CurrentState == ConnectionState.Open && e.OriginalState != ConnectionState.Open)
            {
                versionVerifier.CheckDatabaseCompatibility(dbRoutine);
            }
        }
    }
}
