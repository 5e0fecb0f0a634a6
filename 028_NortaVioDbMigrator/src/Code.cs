/*
 * Wraps a class marked with MigrationAttribute as an upgrade unit whose version comes from that
 * attribute; TryParse is the only way to build one and returns null for unmarked types. Execute
 * and ExecuteAsync each open an AssemblyResolver over the package, create a fresh instance of the
 * class and run it through IMigration or IMigrationAsync. The synchronous path tries IMigration
 * first and the asynchronous path tries IMigrationAsync first, so either kind of migration can run
 * from either entry point.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace NortaVio.DbMigrator
{
	internal class Code : IUnit
    {
        /// <summary>
        /// A new instance is created on every Execute call through Activator.CreateInstance, so the
        /// class needs a public parameterless constructor.
        /// </summary>
        private readonly Type implementationType;
        /// <summary>
        /// Handed to the migration itself and used to build the AssemblyResolver around each run.
        /// </summary>
        private readonly MigrationPackage package;

        /// <summary>
        /// Иницаилизизует класс <see cref="Code" />
        /// </summary>
        /// <param name="migrationImplementation"> Класс, содержащий код миграции. </param>
        /// <param name="version"> Номер версии БД. </param>
        /// <param name="package"> Пакет миграций. </param>
        private Code(Type migrationImplementation, int version, MigrationPackage package)
        {
            this.implementationType = migrationImplementation;
            this.package = package;

            // The full type name also appears in the InvalidCastException message.
            this.Name = migrationImplementation.FullName;
            this.Kind = UnitKind.Upgrade;
            this.Version = version;
        }
        public string Name { get; }

        public UnitKind Kind { get; }

        public int Version { get; }

        /// <summary> Обработать класс, если данный класс реализует миграцию. </summary>
        /// <param name="migrationImplementation"> Класс, вероятно, содержащий код микации. </param>
        /// <param name="package"> Пакет миграций. </param>
        /// <returns> Если класс содержит реализацию миграции - обрабатывает класс,
        /// в противном случае - null (если класс не является миграцией). </returns>
        public static Code TryParse(Type migrationImplementation, MigrationPackage package)
        {
            // Classes without the attribute are not migrations, and the caller gets null rather
            // than an exception.
            var migrationAttribute = migrationImplementation.GetCustomAttribute<MigrationAttribute>();
            if (migrationAttribute == null)
            {
                return null;
            }

            return new Code(migrationImplementation, migrationAttribute.Version, package);
        }

        /// <inheritdoc />
        public void Execute(IContext ctx)
        {
            using (var resolver = new AssemblyResolver(package))
            {
                // The instance is created and run inside the using block, so the resolver is
                // disposed only after the migration returns or throws.
                var instance = Activator.CreateInstance(implementationType);
                
                // A class implementing both interfaces runs only its synchronous Execute here.
                if (instance is IMigration migration)
                {
                    migration.Execute(ctx, package);
                    return;
                }

                if (instance is IMigrationAsync migration2)
                {
                    // Blocks the calling thread until the async migration ends; cancellation is
                    // not available on this path.
                    migration2.ExecuteAsync(ctx, package, CancellationToken.None).GetAwaiter().GetResult();
                    return;
                }

                // Reached only when the class implements neither interface; the resolver is still
                // disposed on the way out.
                throw CreateInvalidCastException();
            }
        }
        /// <inheritdoc />
        public async Task ExecuteAsync(IContext ctx, CancellationToken cancellationToken)
        {
            using (var resolver = new AssemblyResolver(package))
            {
                var instance = Activator.CreateInstance(implementationType);
                if (instance is IMigrationAsync migration)
                {
                    await migration.ExecuteAsync(ctx, package, cancellationToken).ConfigureAwait(false);
                    return;
                }

                if (instance is IMigration migration2)
                {
                    // A synchronous migration runs on the current thread and does not observe
                    // cancellationToken.
                    migration2.Execute(ctx, package);
                    return;
                }

                throw CreateInvalidCastException();
            }
        }
        /// <inheritdoc />
        public object ExecuteScalar(IContext ctx)
        {
            throw new NotImplementedException("Операция не поддерживается.");
        }
        /// <inheritdoc />
        public Task<object> ExecuteScalarAsync(IContext ctx, CancellationToken cancellationToken)
        {
            throw new NotImplementedException("Операция не поддерживается.");
        }

        private Exception CreateInvalidCastException()
        {
            // For example, a class named A.M at version 3 yields "Класс миграции A.M (версия 3)
            // …".
            return new InvalidCastException(string.Format("Класс миграции {0} (версия {1}) не реализует интерфейс миграции ", Name, Version)
                + "(необходима реализация интерфейса IMigration или IMigrationAsync).");
        }
    }
}
