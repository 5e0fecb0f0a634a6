using Archive.Configuration.Options;
using Archive.DAL.Base.Entitys;
using Archive.DAL.Common.Models.Configuration;
using static Archive.Enums.DocumentEnums;
using Archive.Enums.Policys;
using Archive.Helpers;
using NortaVio.Archive.Configuration.Management;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using NpgsqlTypes;

namespace Archive.DAL.Base
{
  /// <summary>
  /// Контекст базы данных Архива.
  /// </summary>
  public class ArchiveDbContext : DbContext
  {
    private readonly IOptionsManager<GeneralOptions> _optionsManager;

    public DatabaseProvider DatabaseProvider { get; }

    /// <summary>
    /// Набор данных Контейнеров хранения.
    /// </summary>
    public DbSet<ContainerEntity> Containers { get; set; }

    /// <summary>
    /// Набор данных Подписей контейнеров.
    /// </summary>
    public DbSet<SignatureEntity> Signs { get; set; }

    /// <summary>
    /// Набор данных Ссылок контейнеров.
    /// </summary>
    public DbSet<DocumentLinkEntity> DocumentLinks { get; set; }

    /// <summary>
    /// Набор данных Систем-источников (клиентов).
    /// </summary>
    public DbSet<SourceSystemEntity> SourceSystems { get; set; }

    /// <summary>
    /// Набор данных Сертификатов систем-источников (клиентов).
    /// </summary>
    public DbSet<SourceSystemCertificateEntity> SourceSystemCertificates { get; set; }

    /// <summary>
    /// Набор данных Заявок подписки хранилища на данные продуктов.
    /// </summary>
    public DbSet<SourceSystemStorageClaimEntity> SourceSystemStorageClaims { get; set; }

    /// <summary>
    /// Набор данных Справочника видов разрешений по подпискам.
    /// </summary>
    public DbSet<ClaimEntity> Claims { get; set; }

    /// <summary>
    /// Ленты истории событий по Контейнеру хранения (документу).
    /// </summary>
    public DbSet<DocumentHistoryEntity> History { get; set; }

    /// <summary>
    /// Набор данных Типов сохранения документов.
    /// </summary>
    public DbSet<SaveTypeEntity> SaveTypes { get; set; }

    /// <summary>
    /// Набор данных Состоянии Контейнера хранения (документа).
    /// </summary>
    public DbSet<DocumentStatusEntity> DocumentStatuses { get; set; }
    
    /// <summary>
    /// Набор данных Хранилищ Архива.
    /// </summary>
    public DbSet<StorageEntity> Storages { get; set; }

    /// <summary>
    /// Набор данных Хранилищ по подключениям системам-источникам.
    /// </summary>
    public DbSet<SourceSystemStorageEntity> SourceSystemStorages { get; set; }

    /// <summary>
    /// Набор данных Суперпользователей (администраторов Архива).
    /// </summary>
    public DbSet<SuperuserEntity> Superusers { get; set; }

    /// <summary>
    /// Набор данных Дополнительный OCSP-сервисов, не указанных в сертификатах.
    /// </summary>
    public DbSet<AdditionalOcspServiceEntity> AdditionalOcspServices { get; set; }

    /// <summary>
    /// Набор данных Метаданных контейнеров хранения.
    /// </summary>
    public DbSet<ContainerMetadataEntity> ContainerMetadatas { get; set; }

    /// <summary>
    /// Набор данных Уведомлений для Систем-источников/Суперпользователей.
    /// </summary>
    public DbSet<NotificationEntity> Notifications { get; set; }

    /// <summary>
    /// Набор данных Уведомлений для Суперпользователей.
    /// </summary>
    public DbSet<SuperuserNotificationEntity> SuperuserNotifications { get; set; }
    
    /// <summary>
    /// Набор данных Запросов на получение отчётов.
    /// </summary>
    public DbSet<ReportRequestEntity> ReportRequests { get; set; }
    
    /// <summary>
    /// Набор данных Отчётов.
    /// </summary>
    public DbSet<ReportDataEntity> ReportData { get; set; }

    [ActivatorUtilitiesConstructor]
    public ArchiveDbContext(
      DbContextOptions<ArchiveDbContext> contextOptions,
      IOptionsManager<GeneralOptions> generalOptionsManager
      ) : base(contextOptions)
    {
      _optionsManager = generalOptionsManager;
      var providerCode = _optionsManager.Get().DatabaseProvider;
      DatabaseProvider = DatabaseProviderParser.Parse(providerCode.Trim().ToLower());
      if (DatabaseProvider == DatabaseProvider.Unknown)
      {
        throw new ArgumentException($"Неизвестный провайдер баз данных: {providerCode}.");
      }
    }

    public ArchiveDbContext(
      DbContextOptions<ArchiveDbContext> options,
      GeneralOptions generalOptions
      ) : base(options)
    {
      var providerCode = generalOptions.DatabaseProvider;
      DatabaseProvider = DatabaseProviderParser.Parse(providerCode.Trim().ToLower());
      if (DatabaseProvider == DatabaseProvider.Unknown)
      {
        throw new ArgumentException($"Неизвестный провайдер баз данных: {providerCode}.");
      }
    }

    /// <inheritdoc cref="DbContext.OnConfiguring(DbContextOptionsBuilder)"/>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
      if (_optionsManager?.Get().EnableSensitiveDataLogging == true)
      {
        optionsBuilder.EnableSensitiveDataLogging(true);
      }
    }

    /// <inheritdoc cref="DbContext.OnModelCreating(ModelBuilder)"/>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
      // Один к многим
      modelBuilder
        .Entity<ContainerEntity>()
        .HasOne<SourceSystemEntity>(d => d.SourceSystem)
        .WithMany(d => d.Documents)
        .HasForeignKey(s => s.SourceSystemId);

      // Один к многим
      modelBuilder
        .Entity<ContainerEntity>()
        .HasMany<SignatureEntity>(o => o.Signatures)
        .WithOne(p => p.Document)
        .HasForeignKey(s => s.DocumentId);

      // отношение один ко многим
      modelBuilder
        .Entity<ContainerEntity>()
        .HasOne<StorageEntity>(d => d.Storage)
        .WithMany(s => s.Documents)
        .HasForeignKey(s => s.StorageId);

      if (DatabaseProvider == DatabaseProvider.Oracle)
      {
        // BLOB - для массива байт бинарных данных
        modelBuilder
          .Entity<SignatureEntity>()
          .Property(x => x.DocumentSign)
          .HasColumnType("BLOB");
        modelBuilder
          .Entity<SuperuserEntity>()
          .Property(x => x.CertificateRaw)
          .HasColumnType("BLOB");
        modelBuilder
          .Entity<SourceSystemCertificateEntity>()
          .Property(x => x.CertificateRaw)
          .HasColumnType("BLOB");
      }

      // Один к многим - Ленты истории событий системы-источника
      modelBuilder
        .Entity<SourceSystemEntity>()
        .HasMany<DocumentHistoryEntity>(s => s.HistoryRecords)
        .WithOne(d => d.SourceSystem)
        .HasForeignKey(d => d.SourceSystemId);

      // Один к одному - Сертификат системы-источника
      modelBuilder
        .Entity<SourceSystemCertificateEntity>()
        .HasOne<SourceSystemEntity>(c => c.SourceSystem)
        .WithOne(d => d.Certificate)
        .HasForeignKey<SourceSystemCertificateEntity>(d => d.SourceSystemId);

      // Индекс Сертификата - уникален в таблице
      modelBuilder
        .Entity<SourceSystemCertificateEntity>()
        .HasIndex(c => c.Thumbprint)
        .IsUnique();

      modelBuilder
        .Entity<DocumentLinkEntity>()
        .HasOne<SourceSystemEntity>(d => d.SourceSystem)
        .WithMany(d => d.DocumentLinks)
        .HasForeignKey(d => d.SourceSystemId);

      // Связь "многие к одному" Истории Контейнеров со своим контейнером
      modelBuilder
        .Entity<DocumentHistoryEntity>()
        .HasOne<ContainerEntity>(d => d.Document)
        .WithMany(d => d.HistoryRecords)
        .HasForeignKey(s => s.DocumentId);

      // Связь "многие к одному" - одна Система-источник имеет много записей Истории событий
      modelBuilder
        .Entity<DocumentHistoryEntity>()
        .HasOne<SourceSystemEntity>(d => d.SourceSystem)
        .WithMany(d => d.HistoryRecords)
        .HasForeignKey(s => s.SourceSystemId);

      // Связь "многие к одному" - одна система-источник хранилища имеет много записей систем-источников
      modelBuilder
        .Entity<SourceSystemStorageEntity>()
        .HasOne<SourceSystemEntity>(s => s.SourceSystem)
        .WithMany(s => s.SourceSystemStorages)
        .HasForeignKey(s => s.SourceSystemId);

      // Связь "многие к одному" - одно хранилище имеет много записей систем-источников
      modelBuilder
        .Entity<SourceSystemStorageEntity>()
        .HasOne<StorageEntity>(s => s.Storage)
        .WithMany(s => s.SourceSystemStorages)
        .HasForeignKey(s => s.StorageId);

      modelBuilder
        .Entity<SourceSystemStorageClaimEntity>()
        .HasOne<SourceSystemStorageEntity>(p => p.SourceSystemStorage)
        .WithMany(d => d.SourceSystemStorageClaims)
        .HasForeignKey(d => d.SourceSystemStorageId);

      modelBuilder
        .Entity<SourceSystemStorageClaimEntity>()
        .HasOne<ClaimEntity>(p => p.Claim)
        .WithMany(d => d.SourceSystemStorageClaims)
        .HasForeignKey(d => d.ClaimId);

      // Создание словаря 'TypeSave'
      modelBuilder
        .Entity<SaveTypeEntity>()
        .HasData(GetValuesShort<ContainerSaveType, SaveTypeEntity>());

      // Создание словаря 'Status'
      modelBuilder
        .Entity<DocumentStatusEntity>()
        .HasData(GetValuesShort<ContainerStatus, DocumentStatusEntity>());

      modelBuilder
        .Entity<ClaimEntity>()
        .HasData(GetValuesShort<ClaimEnum, ClaimEntity>());
    }

    private static IEnumerable<TEntity> GetValuesShort<TEnum, TEntity>()
      where TEnum : Enum, IConvertible
      where TEntity : BaseEnumEntity, new()
    {
      var enums = Enum.GetValues(typeof(TEnum));
      foreach (TEnum element in enums)
      {
        if (element.ToInt16(null) == 0)
          continue;

        var entity = new TEntity
        {
          Id = element.ToInt16(null),
          Label = element.ToString(),
          Description = element.GetDescription()
        };

        yield return entity;
      }
    }
  }



}
