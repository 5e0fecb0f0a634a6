using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NortaVio.DbSchema;
using NortaVio.DbSchema.Comparers;

namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Класс, выполняющий проверку целостности пакета миграции.
    /// </summary>
    public class InspectorIntegrity
    {
        /// <summary>
        /// Объект, выполняющий общие операции над СУБД.
        /// </summary>
        private readonly DbRoutineBase dbRoutine;

        /// <summary>
        /// Имя схемы.
        /// </summary>
        private readonly string schemaName;

        /// <summary>
        /// Загрузчик схемы БД.
        /// </summary>
        private readonly IFetcher fetcher;

        /// <summary>
        /// Инициализирует экземляр класса <see cref="InspectorIntegrity" />.
        /// </summary>
        /// <param name="dbRoutine">Объект, выполняющий операции над СУБД.</param>
        /// <param name="schemaName">Имя схемы. Если параметр равен <c>null</c>, используется имя схемы по умолчанию.</param>
        /// <param name="fetcher">Загрузчик схемы БД. Если параметр равен <c>null</c>, будет использован загрузчик по умолчанию, <see cref="Fetcher" />.</param>
        /// <exception cref="T:System.ArgumentNullException">Будет выброшено, если <paramref name="dbRoutine" /> равен <c>null</c>.</exception>
        public InspectorIntegrity(DbRoutineBase dbRoutine, string schemaName = null, IFetcher fetcher = null)
        {
            this.dbRoutine = dbRoutine ?? throw new ArgumentNullException(nameof(dbRoutine));
            // A null schema name falls back to the routine's default schema, so both fetched
            // schemas use the same name.
            this.schemaName = schemaName ?? this.dbRoutine.GetDefaultSchemaName();
            this.fetcher = fetcher ?? new Fetcher();
        }

        /// <summary>
        /// Проверка на совместимость версий пакета миграции и сборки, из которой выполняется проверка.
        /// </summary>
        /// <param name="package">Пакет миграции.</param>
        /// <param name="assembly">Сборка, в которой проверяется совместимость с пакетом миграции.</param>
        /// <exception cref="T:System.ArgumentNullException">Будет выброшено, если <paramref name="package" /> или <paramref name="assembly" /> равны <c>null</c>.</exception>
        /// <exception cref="IntegrityException">Выбрасывается, если <paramref name="package" /> не совместим с <paramref name="assembly" />.</exception>
        public static void CheckVersionCompatibility(MigrationPackage package, Assembly assembly)
        {
            if (package == null)
                throw new ArgumentNullException(nameof(package));

            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));

            // An assembly may declare several compatible database versions; matching any one of
            // them is enough.
            var requiredVersions = assembly.GetCustomAttributes<CompatibleDbVersionAttribute>();
            if (requiredVersions == null || !requiredVersions.Any())
                throw new IntegrityException($"Сборка {assembly.FullName} не имеет атрибута с номером версии совместимой базы данных.");

            // The package version is the highest unit version, so the assembly must declare
            // exactly that number.
            if (!requiredVersions.Any(i => i.Version == package.Version))
                throw new IntegrityException($"Версия пакета миграции несовместима со сборкой {assembly.FullName}.");
        }

        /// <summary>
        /// Проверка целостности пакета миграции.
        /// </summary>
        /// <param name="package">Пакет миграции.</param>
        public void Check(MigrationPackage package)
        {
            var baselines = MigrationPackageCheck(package);

            Schema schemaDeployed;
            using (var migrator = new Migrator(this.dbRoutine))
            {
                // Version -1 means the current ("last") baseline, deployed fresh so its schema can
                // serve as the reference the upgraded database must match.
                migrator.DeployVersion(package, -1, DeployMode.CreateNew);
                using (this.dbRoutine.Connect())
                {
                    // The connection is switched to the target database explicitly, so the schema
                    // is read from the deployed database and not from the connection's initial
                    // one.
                    this.dbRoutine.ChangeDatabase(this.dbRoutine.DatabaseName);
                    schemaDeployed = this.fetcher.Fetch(this.dbRoutine.Connection, this.schemaName);
                    // The target database is dropped after fetching so the next CreateNew
                    // deployment starts from an empty server under the same name.
                    this.dbRoutine.DropTargetDatabase();
                }

                // The baselines passed MigrationPackageCheck, so at least one has Version >= 0 and
                // the highest one is picked; "last" baselines carry a negative version and sort
                // first, so they are never chosen here. For baselines 0, 5 and -1 the upgrade test
                // starts from version 5.
                int versionPre = baselines.OrderBy(i => i.Version).Last().Version;
                // The old version is created from scratch and then upgraded in place to the
                // latest; this must run after the first database is dropped because both
                // deployments use the same target database name.
                migrator.DeployVersion(package, versionPre, DeployMode.CreateNew);
                migrator.DeployVersion(package, -1, DeployMode.UpgradeExisting);

                Schema schemaMigrated;
                using (this.dbRoutine.Connect())
                {
                    this.dbRoutine.ChangeDatabase(this.dbRoutine.DatabaseName);
                    schemaMigrated = this.fetcher.Fetch(this.dbRoutine.Connection, this.schemaName);
                    this.dbRoutine.DropTargetDatabase();
                }

                // Comparison happens only after both databases are dropped; a mismatch throws, but
                // neither database is left behind either way.
                SchemaEqualityCheck(schemaDeployed, schemaMigrated, versionPre);
            }
        }

        /// <summary>
        /// Проверка целостности пакета миграции.
        /// </summary>
        /// <param name="package">Пакет миграции.</param>
        /// <param name="cancellationToken">Токен, на событие отмены асинхронной операции.</param>
        public async Task CheckAsync(MigrationPackage package, CancellationToken cancellationToken)
        {
            var baselines = MigrationPackageCheck(package);

            Schema schemaDeployed;
            using (var migrator = new Migrator(this.dbRoutine))
            {
                // The steps mirror Check and must keep the same order: deploy last, fetch, drop,
                // then deploy the old baseline and upgrade, fetch, drop.
                await migrator.DeployVersionAsync(package, -1, DeployMode.CreateNew, cancellationToken).ConfigureAwait(false);
                using (await this.dbRoutine.ConnectAsync(cancellationToken).ConfigureAwait(false))
                {
                    await this.dbRoutine.ChangeDatabaseAsync(this.dbRoutine.DatabaseName, cancellationToken).ConfigureAwait(false);
                    schemaDeployed = await this.fetcher.FetchAsync(this.dbRoutine.Connection, this.schemaName, cancellationToken).ConfigureAwait(false);
                    await this.dbRoutine.DropTargetDatabaseAsync(cancellationToken).ConfigureAwait(false);
                }

                // Same choice of starting baseline as in Check: the highest non-negative baseline
                // version.
                int versionPre = baselines.OrderBy(i => i.Version).Last().Version;
                await migrator.DeployVersionAsync(package, versionPre, DeployMode.CreateNew, cancellationToken).ConfigureAwait(false);
                await migrator.DeployVersionAsync(package, -1, DeployMode.UpgradeExisting, cancellationToken).ConfigureAwait(false);

                Schema schemaMigrated;
                using (await this.dbRoutine.ConnectAsync(cancellationToken).ConfigureAwait(false))
                {
                    await this.dbRoutine.ChangeDatabaseAsync(this.dbRoutine.DatabaseName, cancellationToken).ConfigureAwait(false);
                    schemaMigrated = await this.fetcher.FetchAsync(this.dbRoutine.Connection, this.schemaName, cancellationToken).ConfigureAwait(false);
                    await this.dbRoutine.DropTargetDatabaseAsync(cancellationToken).ConfigureAwait(false);
                }

                SchemaEqualityCheck(schemaDeployed, schemaMigrated, versionPre);
            }
        }

        private static void SchemaEqualityCheck(Schema schema1, Schema schema2, int versionPre)
        {
            // None sets no ignore flag, so every compared schema detail counts: any difference
            // between a fresh install and an upgraded database is an integrity failure.
            var comparer = new SchemaEqualityComparer(ComparisonMode.None);
            if (!comparer.Equals(schema1, schema2))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Нарушена целостность пакета миграции. Выполнены следующие шаги:");
                // The message lists both deployment paths so the reader knows which two schemas
                // were compared.
                sb.AppendLine("1) развернута версия last;");
                sb.AppendLine($"2) развернута версия {versionPre} и выполнено обновление до версии last.");
                sb.AppendLine(comparer.Message);
                throw new IntegrityException(sb.ToString());
            }
        }

        /// <summary>
        /// Validates the package structure before anything touches the database and returns all
        /// baselines, both "last" and numbered ones.
        /// </summary>
        private static IEnumerable<IUnit> MigrationPackageCheck(MigrationPackage package)
        {
            if (package == null)
                throw new ArgumentNullException(nameof(package));

            var baseline = package.Units.Where(i => i.Kind == UnitKind.Baseline);
            // A "last" baseline is recognised by a negative version; exactly one must exist.
            int baselineCurrentCount = baseline.Count(i => i.Version < 0);
            if (baselineCurrentCount == 0)
                throw new IntegrityException("Пакет миграции не содержит ни одного актуального базиса. Актуальный базис в качестве номера версии в имени должен содержать ключевое слово last.");
            if (baselineCurrentCount > 1)
                throw new IntegrityException("Пакет миграции содержит более одного актуального базиса. Актуальный базис в качестве номера версии в имени содержит ключевое слово last.");
            // At least one numbered baseline is required, otherwise Check would have no older
            // version to upgrade from.
            if (baseline.Count(i => i.Version >= 0) == 0)
                throw new IntegrityException("Пакет миграции не содержит базиса, отличного от актуального.");

            // Only Upgrade units must have unique versions; baselines may share a number with an
            // upgrade.
            var duplicates = package.Units.Where(i => i.Kind == UnitKind.Upgrade).GroupBy(i => i.Version).Where(i => i.Count() > 1).ToArray();
            if (duplicates.Length != 0)
            {
                // Each duplicate is reported as "#version: name; name." with invariant formatting,
                // so numbers read the same under any culture.
                var lines = duplicates.Select(ver => string.Format(CultureInfo.InvariantCulture, "#{0}: {1}.", ver.Key, string.Join("; ", ver.Select(unit => unit.Name))));
                throw new IntegrityException("Пакет миграции содержит дублирующиеся номера миграций.\n" + string.Join("\n", lines));
            }

            // At most one PreUpgrade and one PostUpgrade script are allowed; zero is accepted.
            if (package.Units.Count(i => i.Kind == UnitKind.PreUpgrade) > 1)
                throw new IntegrityException("Пакет миграции содержит более одного PreUpgrade скриптов.");

            if (package.Units.Count(i => i.Kind == UnitKind.PostUpgrade) > 1)
                throw new IntegrityException("Пакет миграции содержит более одного PostUpgrade скриптов.");

            return baseline;
        }
    }

    /// <summary>
    /// Списов сборок и ресурсов, указанных в виде "сборка - ресурс". Использовать в сборках пакета миграции. Если пакет миграции имеет атрибут  <see cref="MigrationPackageAttribute" />.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
    public sealed class MapReferenceAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует экземляр класса <see cref="MapReferenceAttribute" />.
        /// </summary>
        /// <param name="assemblyFullName">Полное имя сборки.</param>
        /// <param name="resourceName">Имя ресурса сборки.</param>
        public MapReferenceAttribute(string assemblyFullName, string resourceName)
        {
            this.AssemblyFullName = assemblyFullName;
            this.ResourceName = resourceName;
        }

        /// <summary>
        /// Полное имя сборки.
        /// </summary>
        public string AssemblyFullName { get; private set; }

        /// <summary>
        /// Имя ресурса сборки.
        /// </summary>
        public string ResourceName { get; private set; }
    }

    /// <summary>
    /// Метка для сборок, содержащих скрипты миграции базы данных.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MigrationPackageAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует экземляр класса <see cref="MigrationPackageAttribute" />.
        /// </summary>
        public MigrationPackageAttribute()
        {
        }
    }

    /// <summary>
    /// Определяет элемент миграции версии для класса обновления БД.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class MigrationAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует экземляр класса <see cref="MigrationAttribute" />.
        /// </summary>
        /// <param name="version">Версия миграции.</param>
        public MigrationAttribute(int version)
        {
            this.Version = version;
        }

        /// <summary>
        /// Версия миграции.
        /// </summary>
        public int Version { get; private set; }
    }

    /// <summary>
    /// Пакет миграции.
    /// </summary>
    public class MigrationPackage
    {
        /// <summary>
        /// Сборка, содержащая скрипты миграции базы данных.
        /// </summary>
        private readonly Assembly sourceAssembly;

        /// <summary>
        /// Инициализирует экземпляр класса <see cref="MigrationPackage" />.
        /// </summary>
        /// <param name="assemblyFileName">Имя файла сборки, содержащей скрипты миграции базы данных.</param>
        public MigrationPackage(string assemblyFileName)
            : this(Assembly.LoadFrom(assemblyFileName))
        {
        }

        /// <summary>
        /// Инициализирует экземпляр класса <see cref="MigrationPackage" />.
        /// </summary>
        /// <param name="assembly">Сборка, содержащая скрипты миграции базы данных.</param>
        public MigrationPackage(Assembly assembly)
            : this(assembly, true)
        {
        }

        /// <summary>
        /// Инициализирует экземпляр класса <see cref="MigrationPackage" />.
        /// </summary>
        /// <param name="assembly">Сборка, содержащая скрипты миграции базы данных.</param>
        /// <param name="checkMigrationPackageAttribute">Признак необходимости выполнения проверки на наличие атрибута <see cref="MigrationPackageAttribute" />.</param>
        public MigrationPackage(Assembly assembly, bool checkMigrationPackageAttribute)
        {
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));

            this.sourceAssembly = assembly;

            if (checkMigrationPackageAttribute)
            {
                Type attrType = typeof(MigrationPackageAttribute);
                var valueAttr = this.sourceAssembly.GetCustomAttributes(attrType);
                if (valueAttr == null || !valueAttr.Any())
                {
                    throw new InvalidOperationException("Сборка пакета миграции не содержит атрибут " + attrType.Name + " (" + attrType.AssemblyQualifiedName + ").");
                }
            }

            // Path is the folder of the loaded assembly file, not the file itself.
            this.Path = System.IO.Path.GetDirectoryName(sourceAssembly.Location);

            var attrs = this.sourceAssembly.GetCustomAttributes<MapReferenceAttribute>();
            // ToDictionary throws on two MapReference attributes with the same assembly name, so
            // each assembly may be mapped to one resource only.
            this.MapReference = attrs.ToDictionary(i => i.AssemblyFullName, i => i.ResourceName);

            // Resources and exported types that are not recognised as units are skipped silently.
            var scripts =
                from i in this.sourceAssembly.GetManifestResourceNames().Select(i => new { name = i, unit = Script.TryParse(i, this.GetResourceStream) })
                where i.unit != null
                select i.unit;

            var routines =
                from i in this.sourceAssembly.ExportedTypes.Select(i => new { type = i, unit = Code.TryParse(i, this) })
                where i.unit != null
                select i.unit;

            // Union removes units that compare equal, so a script and a code unit are kept apart
            // only as far as IUnit equality distinguishes them.
            this.Units = scripts.Union<IUnit>(routines).ToArray();
            this.Version = -1;
            if (this.Units.Any())
            {
                // The package version is the highest unit version; a package holding only the
                // "last" baseline gets a negative maximum.
                this.Version = this.Units.Max(i => i.Version);
            }

            // Negative results, including an empty package, are clamped so Version is never below
            // 0.
            if (this.Version < 0)
            {
                this.Version = 0;
            }
        }

        /// <summary>
        /// Список сборок и ресурсов, указанных в виде "сборка - ресурс".
        /// </summary>
        public IReadOnlyDictionary<string, string> MapReference { get; }

        /// <summary>
        /// Путь к пакету миграции.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Версия миграции.
        /// </summary>
        public int Version { get; }

        /// <summary>
        /// Перечень скриптов миграции.
        /// </summary>
        public IEnumerable<IUnit> Units { get; }

        /// <summary>
        /// Получает элемент пакета
        /// </summary>
        /// <param name="name">Имя сборки/скрипта/файла.</param>
        /// <returns>Сборка/скрипт/файл</returns>
        public IUnit this[string name]
        {
            get
            {
                // Lookup ignores case and throws when no unit or more than one unit matches the
                // name.
                return this.Units.Single(i => i.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Получить поток на ресурс сборки.
        /// </summary>
        /// <param name="scriptName">Имя ресурса.</param>
        /// <returns>Поток.</returns>
        public Stream GetResourceStream(string scriptName)
        {
            // Returns whatever GetManifestResourceStream returns, including null for an unknown
            // resource name; the caller owns and disposes the stream.
            return this.sourceAssembly.GetManifestResourceStream(scriptName);
        }
    }
}
