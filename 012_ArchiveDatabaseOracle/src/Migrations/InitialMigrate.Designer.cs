using System;
using Archive.DAL.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Archive.Database.Oracle.Migrations
{
    [DbContext(typeof(ArchiveDbContext))]
    [Migration("20231117135629_InitialMigrate")]
    internal partial class InitialMigrate : Migration
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "6.0.14")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            OracleModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            modelBuilder.Entity("Archive.DAL.Base.Entitys.AdditionalOcspServiceEntity", b =>
                {
                    b.Property<string>("Id")
                        .HasMaxLength(256)
                        .HasColumnType("NVARCHAR2(256)")
                        .HasColumnName("id");

                    b.Property<string>("IssuerCertificateCn")
                        .HasMaxLength(128)
                        .HasColumnType("NVARCHAR2(128)")
                        .HasColumnName("issuer_certificate_cn");

                    b.Property<long>("Modified")
                        .HasColumnType("NUMBER(19)")
                        .HasColumnName("modified");

                    b.Property<string>("OcspUrl")
                        .HasMaxLength(256)
                        .HasColumnType("NVARCHAR2(256)")
                        .HasColumnName("ocsp_url");

                    b.Property<int>("OcspUrlPriority")
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("ocsp_url_priority");

                    b.HasKey("Id");

                    b.ToTable("additional_ocsp_services");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.ClaimEntity", b =>
                {
                    b.Property<short>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(5)")
                        .HasColumnName("id");

                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<short>("Id"));

                    b.Property<string>("Description")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("description");

                    b.Property<string>("Label")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("label");

                    b.HasKey("Id");

                    b.ToTable("dictionary_claims");

                    b.HasData(
                        new
                        {
                            Id = (short)1,
                            Description = "Право поиска документа по метаданным",
                            Label = "CanSearch"
                        },
                        new
                        {
                            Id = (short)2,
                            Description = "Право загружать новые документы",
                            Label = "CanAdd"
                        },
                        new
                        {
                            Id = (short)3,
                            Description = "Право изменять метаданные",
                            Label = "CanUpdate"
                        },
                        new
                        {
                            Id = (short)4,
                            Description = "Право помечать документы на удаление",
                            Label = "CanDelete"
                        },
                        new
                        {
                            Id = (short)5,
                            Description = "Право просмотра данных о документе",
                            Label = "CanLoad"
                        },
                        new
                        {
                            Id = (short)6,
                            Description = "Право управления хранилищем",
                            Label = "CanManage"
                        });
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.ContainerEntity", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("RAW(16)")
                        .HasColumnName("id");

                    b.Property<DateTime?>("ArchiveUntil")
                        .HasColumnType("TIMESTAMP(7)")
                        .HasColumnName("archive_until");

                    b.Property<DateTime>("Created")
                        .HasColumnType("TIMESTAMP(7)")
                        .HasColumnName("created");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("NUMBER(1)")
                        .HasColumnName("is_deleted");

                    b.Property<DateTime?>("Modified")
                        .HasColumnType("TIMESTAMP(7)")
                        .HasColumnName("modified");

                    b.Property<short>("SaveType")
                        .HasColumnType("NUMBER(5)")
                        .HasColumnName("save_type");

                    b.Property<int>("SourceSystemId")
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("source_system_id");

                    b.Property<short>("Status")
                        .HasColumnType("NUMBER(5)")
                        .HasColumnName("status");

                    b.Property<int>("StorageId")
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("storage_id");

                    b.HasKey("Id");

                    b.HasIndex("SourceSystemId");

                    b.HasIndex("StorageId");

                    b.ToTable("documents");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.ContainerMetadataEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("id");

                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<Guid>("DocumentId")
                        .HasColumnType("RAW(16)")
                        .HasColumnName("document_id");

                    b.Property<string>("DocumentName")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("document_name");

                    b.Property<string>("DocumentType")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("document_type");

                    b.Property<DateTime>("SourceSystemCreateDate")
                        .HasColumnType("TIMESTAMP(7)")
                        .HasColumnName("source_system_create_date");

                    b.Property<string>("StructureName")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("structure_name");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId")
                        .IsUnique();

                    b.ToTable("document_metadata");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.DocumentHistoryEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("id");

                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<string>("Action")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("action_name");

                    b.Property<DateTime?>("ActionDate")
                        .HasColumnType("TIMESTAMP(7)")
                        .HasColumnName("action_date");

                    b.Property<string>("ActionDetails")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("action_details");

                    b.Property<Guid>("DocumentId")
                        .HasColumnType("RAW(16)")
                        .HasColumnName("document_id");

                    b.Property<int?>("SourceSystemId")
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("source_system_id");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.HasIndex("SourceSystemId");

                    b.ToTable("document_history");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.DocumentLinkEntity", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(19)")
                        .HasColumnName("id");

                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<long>("Id"));

                    b.Property<Guid>("DocumentId")
                        .HasColumnType("RAW(16)")
                        .HasColumnName("document_id");

                    b.Property<string>("DocumentLink")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("link");

                    b.Property<bool>("IsLoaded")
                        .HasColumnType("NUMBER(1)")
                        .HasColumnName("is_loaded");

                    b.Property<string>("SignatureLink")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("signature_link");

                    b.Property<int>("SourceSystemId")
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("source_system_id");

                    b.HasKey("Id");

                    b.HasIndex("SourceSystemId");

                    b.ToTable("document_links");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.DocumentStatusEntity", b =>
                {
                    b.Property<short>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(5)")
                        .HasColumnName("id");

                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<short>("Id"));

                    b.Property<string>("Description")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("description");

                    b.Property<string>("Label")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("label");

                    b.HasKey("Id");

                    b.ToTable("dictionary_document_statuses");

                    b.HasData(
                        new
                        {
                            Id = (short)2,
                            Description = "Ошибка обработки подписи",
                            Label = "SignatureProcessingError"
                        },
                        new
                        {
                            Id = (short)3,
                            Description = "Удален",
                            Label = "Deleted"
                        },
                        new
                        {
                            Id = (short)4,
                            Description = "Архивное хранение",
                            Label = "Archived"
                        },
                        new
                        {
                            Id = (short)5,
                            Description = "Ошибка проверки подписи",
                            Label = "SignatureVerificationError"
                        },
                        new
                        {
                            Id = (short)6,
                            Description = "Подготовка к хранению",
                            Label = "StoragePreparation"
                        },
                        new
                        {
                            Id = (short)7,
                            Description = "В процессе обработки",
                            Label = "UpdateInProcess"
                        },
                        new
                        {
                            Id = (short)8,
                            Description = "Требуется обновление подписи",
                            Label = "UpdateRequired"
                        });
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.ReportEntity", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(19)")
                        .HasColumnName("id");

                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<long>("Id"));

                    b.Property<DateTime>("CreateDate")
                        .HasColumnType("TIMESTAMP(7)")
                        .HasColumnName("create_date");

                    b.Property<DateTime?>("DeleteDate")
                        .HasColumnType("TIMESTAMP(7)")
                        .HasColumnName("delete_date");

                    b.Property<Guid>("ExternalId")
                        .HasColumnType("RAW(16)")
                        .HasColumnName("external_id");

                    b.Property<string>("Parameters")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("parameters");

                    b.Property<short>("ReportStatus")
                        .HasColumnType("NUMBER(5)")
                        .HasColumnName("status");

                    b.Property<short>("ReportType")
                        .HasColumnType("NUMBER(5)")
                        .HasColumnName("report_type");

                    b.Property<int>("SourceSystemId")
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("source_system_id");

                    b.HasKey("Id");

                    b.HasIndex("SourceSystemId");

                    b.ToTable("reports");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.ReportsResultEntity", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(19)")
                        .HasColumnName("id");

                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<long>("Id"));

                    b.Property<long>("ReportId")
                        .HasColumnType("NUMBER(19)")
                        .HasColumnName("report_id");

                    b.Property<string>("Result")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("result");

                    b.HasKey("Id");

                    b.HasIndex("ReportId")
                        .IsUnique();

                    b.ToTable("report_results");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.ReportStatusEntity", b =>
                {
                    b.Property<short>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(5)")
                        .HasColumnName("id");

                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<short>("Id"));

                    b.Property<string>("Description")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("description");

                    b.Property<string>("Label")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("label");

                    b.HasKey("Id");

                    b.ToTable("dictionary_report_statuses");

                    b.HasData(
                        new
                        {
                            Id = (short)1,
                            Description = "Создан",
                            Label = "Created"
                        },
                        new
                        {
                            Id = (short)2,
                            Description = "Формируется",
                            Label = "InWork"
                        },
                        new
                        {
                            Id = (short)3,
                            Description = "Доступен",
                            Label = "Done"
                        },
                        new
                        {
                            Id = (short)4,
                            Description = "Удален",
                            Label = "Deleted"
                        });
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.SaveTypeEntity", b =>
                {
                    b.Property<short>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(5)")
                        .HasColumnName("id");

                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<short>("Id"));

                    b.Property<string>("Description")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("description");

                    b.Property<string>("Label")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("label");

                    b.HasKey("Id");

                    b.ToTable("dictionary_save_types");

                    b.HasData(
                        new
                        {
                            Id = (short)1,
                            Description = "Временное хранение",
                            Label = "Temporary"
                        },
                        new
                        {
                            Id = (short)2,
                            Description = "Постоянное хранение",
                            Label = "Permanent"
                        });
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.SignatureEntity", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(19)")
                        .HasColumnName("id");

                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<long>("Id"));

                    b.Property<byte[]>("DocumentHash")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("RAW(64)")
                        .HasColumnName("hash");

                    b.Property<Guid>("DocumentId")
                        .HasColumnType("RAW(16)")
                        .HasColumnName("document_id");

                    b.Property<byte[]>("DocumentSign")
                        .HasColumnType("RAW(2000)")
                        .HasColumnName("sign");

                    b.Property<string>("SignerCertificateIssuerCn")
                        .HasMaxLength(128)
                        .HasColumnType("NVARCHAR2(128)")
                        .HasColumnName("signer_certificate_issuer_cn");

                    b.Property<DateTime>("UpdateDate")
                        .HasColumnType("TIMESTAMP(7)")
                        .HasColumnName("update_date");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.ToTable("document_signatures");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.SourceSystemCertificateEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("id");

                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<byte[]>("CertificateRaw")
                        .HasColumnType("RAW(2000)")
                        .HasColumnName("certificate_raw");

                    b.Property<DateTime>("Modified")
                        .HasColumnType("TIMESTAMP(7)")
                        .HasColumnName("modified");

                    b.Property<int>("SourceSystemId")
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("source_system_id");

                    b.Property<string>("Thumbprint")
                        .HasColumnType("NVARCHAR2(450)")
                        .HasColumnName("thumbprint");

                    b.HasKey("Id");

                    b.HasIndex("SourceSystemId")
                        .IsUnique();

                    b.HasIndex("Thumbprint")
                        .IsUnique()
                        .HasFilter("\"thumbprint\" IS NOT NULL");

                    b.ToTable("source_system_certificates");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.SourceSystemEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("id");

                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("NUMBER(1)")
                        .HasColumnName("is_deleted");

                    b.Property<string>("Name")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("name");

                    b.Property<string>("NotificationAddress")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("notification_address");

                    b.HasKey("Id");

                    b.ToTable("source_systems");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.SourceSystemStorageClaimEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("id");

                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<short>("ClaimId")
                        .HasColumnType("NUMBER(5)")
                        .HasColumnName("claim_id");

                    b.Property<int>("SourceSystemStorageId")
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("source_system_storage_id");

                    b.HasKey("Id");

                    b.HasIndex("ClaimId");

                    b.HasIndex("SourceSystemStorageId");

                    b.ToTable("source_system_storage_claims");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.SourceSystemStorageEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("id");

                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<int>("SourceSystemId")
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("source_system_id");

                    b.Property<int>("StorageId")
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("storage_id");

                    b.HasKey("Id");

                    b.HasIndex("SourceSystemId");

                    b.HasIndex("StorageId");

                    b.ToTable("source_system_storages");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.StorageEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("id");

                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("NUMBER(1)")
                        .HasColumnName("is_deleted");

                    b.Property<string>("Name")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("name");

                    b.HasKey("Id");

                    b.ToTable("storages");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.SuperuserEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("id");

                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<byte[]>("CertificateRaw")
                        .HasColumnType("RAW(2000)")
                        .HasColumnName("certificate_raw");

                    b.Property<string>("Name")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("name");

                    b.Property<string>("Thumbprint")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("thumbprint");

                    b.HasKey("Id");

                    b.ToTable("superusers");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.ContainerEntity", b =>
                {
                    b.HasOne("Archive.DAL.Base.Entitys.SourceSystemEntity", "SourceSystem")
                        .WithMany("Documents")
                        .HasForeignKey("SourceSystemId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Archive.DAL.Base.Entitys.StorageEntity", "Storage")
                        .WithMany("Documents")
                        .HasForeignKey("StorageId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("SourceSystem");

                    b.Navigation("Storage");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.ContainerMetadataEntity", b =>
                {
                    b.HasOne("Archive.DAL.Base.Entitys.ContainerEntity", "Document")
                        .WithOne("Metadata")
                        .HasForeignKey("Archive.DAL.Base.Entitys.ContainerMetadataEntity", "DocumentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Document");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.DocumentHistoryEntity", b =>
                {
                    b.HasOne("Archive.DAL.Base.Entitys.ContainerEntity", "Document")
                        .WithMany("HistoryRecords")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Archive.DAL.Base.Entitys.SourceSystemEntity", "SourceSystem")
                        .WithMany("HistoryRecords")
                        .HasForeignKey("SourceSystemId");

                    b.Navigation("Document");

                    b.Navigation("SourceSystem");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.DocumentLinkEntity", b =>
                {
                    b.HasOne("Archive.DAL.Base.Entitys.SourceSystemEntity", "SourceSystem")
                        .WithMany("DocumentLinks")
                        .HasForeignKey("SourceSystemId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("SourceSystem");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.ReportEntity", b =>
                {
                    b.HasOne("Archive.DAL.Base.Entitys.SourceSystemEntity", "SourceSystem")
                        .WithMany("Reports")
                        .HasForeignKey("SourceSystemId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("SourceSystem");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.ReportsResultEntity", b =>
                {
                    b.HasOne("Archive.DAL.Base.Entitys.ReportEntity", "Report")
                        .WithOne("ReportResult")
                        .HasForeignKey("Archive.DAL.Base.Entitys.ReportsResultEntity", "ReportId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Report");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.SignatureEntity", b =>
                {
                    b.HasOne("Archive.DAL.Base.Entitys.ContainerEntity", "Document")
                        .WithMany("Signatures")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Document");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.SourceSystemCertificateEntity", b =>
                {
                    b.HasOne("Archive.DAL.Base.Entitys.SourceSystemEntity", "SourceSystem")
                        .WithOne("Certificate")
                        .HasForeignKey("Archive.DAL.Base.Entitys.SourceSystemCertificateEntity", "SourceSystemId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("SourceSystem");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.SourceSystemStorageClaimEntity", b =>
                {
                    b.HasOne("Archive.DAL.Base.Entitys.ClaimEntity", "Claim")
                        .WithMany("SourceSystemStorageClaims")
                        .HasForeignKey("ClaimId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Archive.DAL.Base.Entitys.SourceSystemStorageEntity", "SourceSystemStorage")
                        .WithMany("SourceSystemStorageClaims")
                        .HasForeignKey("SourceSystemStorageId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Claim");

                    b.Navigation("SourceSystemStorage");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.SourceSystemStorageEntity", b =>
                {
                    b.HasOne("Archive.DAL.Base.Entitys.SourceSystemEntity", "SourceSystem")
                        .WithMany("SourceSystemStorages")
                        .HasForeignKey("SourceSystemId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Archive.DAL.Base.Entitys.StorageEntity", "Storage")
                        .WithMany("SourceSystemStorages")
                        .HasForeignKey("StorageId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("SourceSystem");

                    b.Navigation("Storage");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.ClaimEntity", b =>
                {
                    b.Navigation("SourceSystemStorageClaims");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.ContainerEntity", b =>
                {
                    b.Navigation("HistoryRecords");

                    b.Navigation("Metadata");

                    b.Navigation("Signatures");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.ReportEntity", b =>
                {
                    b.Navigation("ReportResult");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.SourceSystemEntity", b =>
                {
                    b.Navigation("Certificate");

                    b.Navigation("DocumentLinks");

                    b.Navigation("Documents");

                    b.Navigation("HistoryRecords");

                    b.Navigation("Reports");

                    b.Navigation("SourceSystemStorages");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.SourceSystemStorageEntity", b =>
                {
                    b.Navigation("SourceSystemStorageClaims");
                });

            modelBuilder.Entity("Archive.DAL.Base.Entitys.StorageEntity", b =>
                {
                    b.Navigation("Documents");

                    b.Navigation("SourceSystemStorages");
                });
#pragma warning restore 612, 618
        }
    }
}
