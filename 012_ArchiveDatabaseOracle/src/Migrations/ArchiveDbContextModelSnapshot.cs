/*
 * Describes the full Oracle schema for ArchiveDbContext as EF Core migrations last recorded it;
 * the migration tooling compares the live model against this picture to work out what the next
 * migration must change. BuildModel makes three passes over the same entity types, each looked up
 * by its full type name string. The first pass gives every entity its columns, key, indexes, table
 * name and seed rows. The second adds the foreign-key relationships and delete rules. The third
 * declares the navigations on the principal side of each relationship.
 */
using System;
using Archive.DAL.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

#nullable disable

namespace Archive.Database.Oracle.Migrations;

[DbContext(typeof(ArchiveDbContext))]
partial class ArchiveDbContextModelSnapshot : ModelSnapshot
{
    protected override void BuildModel(ModelBuilder modelBuilder)
    {
#pragma warning disable 612, 618
        // Relational:MaxIdentifierLength caps the length of names EF builds for constraints and
        // indexes at 128 characters. Longer names are shortened, so a rename here can change the
        // generated constraint names.
        modelBuilder
            .HasAnnotation("ProductVersion", "6.0.14")
            .HasAnnotation("Relational:MaxIdentifierLength", 128);

        // Sets identity columns that start at 1 and step by 1 as the model-wide default. Each
        // integer key below still calls UseIdentityColumn with the same seed and increment, so a
        // later change in one place does not move the other.
        OracleModelBuilderExtensions.UseIdentityColumns(modelBuilder, 1L, 1);

        // Only entity here whose key is a string with no ValueGeneratedOnAdd, so the caller must
        // supply Id on every insert. A duplicate Id fails on the primary key.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.AdditionalOcspServiceEntity", b =>
            {
                // HasMaxLength(256) and NVARCHAR2(256) agree, so EF validation and the column
                // reject the same over-long values.
                b.Property<string>("Id")
                    .HasMaxLength(256)
                    .HasColumnType("NVARCHAR2(256)")
                    .HasColumnName("id");

                b.Property<string>("IssuerCertificateCn")
                    .HasMaxLength(128)
                    .HasColumnType("NVARCHAR2(128)")
                    .HasColumnName("issuer_certificate_cn");

                // Modified is a 64-bit number in this table, while the other Modified columns in
                // the model are TIMESTAMP(7). Code that reads both must not treat them as the same
                // type.
                b.Property<long>("Modified")
                    .HasColumnType("NUMBER(19)")
                    .HasColumnName("modified");

                b.Property<string>("OcspUrl")
                    .HasMaxLength(256)
                    .HasColumnType("NVARCHAR2(256)")
                    .HasColumnName("ocsp_url");

                // Plain integer with no index or uniqueness, so two rows may share a priority. Any
                // order between equal priorities has to come from the query.
                b.Property<int>("OcspUrlPriority")
                    .HasColumnType("NUMBER(10)")
                    .HasColumnName("ocsp_url_priority");

                b.HasKey("Id");

                b.ToTable("additional_ocsp_services");
            });

        // Dictionary of permissions, linked to source-system/storage pairs through
        // source_system_storage_claims.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.ClaimEntity", b =>
            {
                // Id is an identity NUMBER(5), so generated values must stay within the short
                // range of the CLR property.
                b.Property<short>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("NUMBER(5)")
                    .HasColumnName("id");

                OraclePropertyBuilderExtensions
                    .UseIdentityColumn(b.Property<short>("Id"), 1L, 1);

                // No HasMaxLength, so the only limit is the 2000-character column type. Longer
                // text fails in the database rather than in EF validation.
                b.Property<string>("Description")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("description");

                b.Property<string>("Label")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("label");

                b.HasKey("Id");

                b.ToTable("dictionary_claims");

                // Seed rows carry explicit Ids 1 to 6 despite the identity column. Migrations
                // insert them with exactly those keys, and later seed changes become update or
                // delete steps keyed on Id. Application code that refers to these claims by number
                // depends on the Ids staying fixed.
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

        // Maps to the documents table: one archived document with its storage mode, status and
        // owning source system and storage.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.ContainerEntity", b =>
            {
                // A Guid key with ValueGeneratedOnAdd but no identity column, so EF creates the
                // value on the client when the entity is added and stores its 16 bytes in RAW(16).
                b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("RAW(16)")
                    .HasColumnName("id");

                // Nullable: a row with no ArchiveUntil has no end date recorded. TIMESTAMP(7)
                // keeps the fractional seconds of a .NET DateTime.
                b.Property<DateTime?>("ArchiveUntil")
                    .HasColumnType("TIMESTAMP(7)")
                    .HasColumnName("archive_until");

                b.Property<DateTime>("Created")
                    .HasColumnType("TIMESTAMP(7)")
                    .HasColumnName("created");

                // bool is stored as NUMBER(1) with 0 and 1. Setting the flag leaves the row in
                // place, unlike a real delete, which cascades through the relationships below.
                b.Property<bool>("IsDeleted")
                    .HasColumnType("NUMBER(1)")
                    .HasColumnName("is_deleted");

                b.Property<DateTime?>("Modified")
                    .HasColumnType("TIMESTAMP(7)")
                    .HasColumnName("modified");

                // SaveType and Status are bare NUMBER(5) columns with no foreign key in this
                // model. The values should match the Ids seeded in dictionary_save_types and
                // dictionary_document_statuses, but the database does not check them.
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

                // Both indexes back the required foreign keys to source_systems and storages
                // declared further down. They keep lookups by owner and cascade deletes from
                // scanning the whole table.
                b.HasIndex("SourceSystemId");

                b.HasIndex("StorageId");

                b.ToTable("documents");
            });

        // Holds one metadata row per document in document_metadata.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.ContainerMetadataEntity", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("NUMBER(10)")
                    .HasColumnName("id");

                OraclePropertyBuilderExtensions
                    .UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                // Foreign key to documents.id. The unique index below makes this a one-to-one
                // link.
                b.Property<Guid>("DocumentId")
                    .HasColumnType("RAW(16)")
                    .HasColumnName("document_id");

                b.Property<string>("DocumentName")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("document_name");

                b.Property<string>("DocumentType")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("document_type");

                // Not nullable, so every metadata row needs a creation date from the source
                // system.
                b.Property<DateTime>("SourceSystemCreateDate")
                    .HasColumnType("TIMESTAMP(7)")
                    .HasColumnName("source_system_create_date");

                b.Property<string>("StructureName")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("structure_name");

                b.HasKey("Id");

                // The unique index is what stops a second metadata row for the same document.
                // Inserting one fails with a constraint error, not a silent replace.
                b.HasIndex("DocumentId")
                    .IsUnique();

                b.ToTable("document_metadata");
            });

        // An append-style log of actions on documents, kept in document_history.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.DocumentHistoryEntity", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("NUMBER(10)")
                    .HasColumnName("id");

                OraclePropertyBuilderExtensions
                    .UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                // The CLR property is Action but the column is action_name. Raw SQL must use the
                // column name.
                b.Property<string>("Action")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("action_name");

                // Nullable, unlike most dates in the model, so a history row can exist without a
                // recorded time.
                b.Property<DateTime?>("ActionDate")
                    .HasColumnType("TIMESTAMP(7)")
                    .HasColumnName("action_date");

                b.Property<string>("ActionDetails")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("action_details");

                b.Property<Guid>("DocumentId")
                    .HasColumnType("RAW(16)")
                    .HasColumnName("document_id");

                // Nullable int, which makes the link to source_systems optional. A history row can
                // record an action with no source system attached.
                b.Property<int?>("SourceSystemId")
                    .HasColumnType("NUMBER(10)")
                    .HasColumnName("source_system_id");

                b.HasKey("Id");

                b.HasIndex("DocumentId");

                b.HasIndex("SourceSystemId");

                b.ToTable("document_history");
            });

        // Rows in document_links pair a document Guid with link strings and a loaded flag, owned
        // by a source system.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.DocumentLinkEntity", b =>
            {
                // A 64-bit identity key, so this table can grow well past the range of the int
                // keys used elsewhere.
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("NUMBER(19)")
                    .HasColumnName("id");

                OraclePropertyBuilderExtensions
                    .UseIdentityColumn(b.Property<long>("Id"), 1L, 1);

                // No relationship or index is declared on DocumentId in this model. The Guid is
                // stored as given and nothing ties it to an existing documents row.
                b.Property<Guid>("DocumentId")
                    .HasColumnType("RAW(16)")
                    .HasColumnName("document_id");

                b.Property<string>("DocumentLink")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("link");

                // Stored as NUMBER(1). Queries for pending links filter on this column, and it has
                // no index of its own.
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

                // Supports the required cascade relationship to source_systems declared below.
                b.HasIndex("SourceSystemId");

                b.ToTable("document_links");
            });

        // Dictionary table whose labels name the document states.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.DocumentStatusEntity", b =>
            {
                b.Property<short>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("NUMBER(5)")
                    .HasColumnName("id");

                OraclePropertyBuilderExtensions
                    .UseIdentityColumn(b.Property<short>("Id"), 1L, 1);

                b.Property<string>("Description")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("description");

                b.Property<string>("Label")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("label");

                b.HasKey("Id");

                b.ToTable("dictionary_document_statuses");

                // Seven rows seeded with Ids 2 through 8. The smallest Id present is 2, which
                // matters to any code that maps documents.status numbers onto this table.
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

        // Report requests per source system, stored in the reports table.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.ReportEntity", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("NUMBER(19)")
                    .HasColumnName("id");

                OraclePropertyBuilderExtensions
                    .UseIdentityColumn(b.Property<long>("Id"), 1L, 1);

                b.Property<DateTime>("CreateDate")
                    .HasColumnType("TIMESTAMP(7)")
                    .HasColumnName("create_date");

                b.Property<DateTime?>("DeleteDate")
                    .HasColumnType("TIMESTAMP(7)")
                    .HasColumnName("delete_date");

                // Guid identifier separate from the numeric key. No index or unique constraint
                // covers it here, so lookups by ExternalId scan the table and duplicates are not
                // blocked.
                b.Property<Guid>("ExternalId")
                    .HasColumnType("RAW(16)")
                    .HasColumnName("external_id");

                // Parameters is free text capped at 2000 characters by the column type alone.
                b.Property<string>("Parameters")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("parameters");

                // The property ReportStatus maps to the column status. Its values should match
                // dictionary_report_statuses Ids, but no foreign key enforces this.
                b.Property<short>("ReportStatus")
                    .HasColumnType("NUMBER(5)")
                    .HasColumnName("status");

                // ReportType is a bare number with no dictionary table in this model.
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

        // At most one stored result per report, kept in report_results.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.ReportsResultEntity", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("NUMBER(19)")
                    .HasColumnName("id");

                OraclePropertyBuilderExtensions
                    .UseIdentityColumn(b.Property<long>("Id"), 1L, 1);

                // Foreign key to reports.id. The unique index below turns the relationship into
                // one-to-one.
                b.Property<long>("ReportId")
                    .HasColumnType("NUMBER(19)")
                    .HasColumnName("report_id");

                // A result is limited to 2000 characters by its column type, and nothing in EF
                // checks that length before the insert.
                b.Property<string>("Result")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("result");

                b.HasKey("Id");

                b.HasIndex("ReportId")
                    .IsUnique();

                b.ToTable("report_results");
            });

        // Dictionary of report states, seeded below.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.ReportStatusEntity", b =>
            {
                b.Property<short>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("NUMBER(5)")
                    .HasColumnName("id");

                OraclePropertyBuilderExtensions
                    .UseIdentityColumn(b.Property<short>("Id"), 1L, 1);

                b.Property<string>("Description")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("description");

                b.Property<string>("Label")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("label");

                b.HasKey("Id");

                b.ToTable("dictionary_report_statuses");

                // Four seed rows with fixed Ids 1 to 4. Report status values written elsewhere
                // depend on these numbers.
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

        // Dictionary of storage modes for documents.save_type.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.SaveTypeEntity", b =>
            {
                b.Property<short>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("NUMBER(5)")
                    .HasColumnName("id");

                OraclePropertyBuilderExtensions
                    .UseIdentityColumn(b.Property<short>("Id"), 1L, 1);

                b.Property<string>("Description")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("description");

                b.Property<string>("Label")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("label");

                b.HasKey("Id");

                b.ToTable("dictionary_save_types");

                // Two seed rows, Id 1 and Id 2. A documents row with any other save_type value is
                // not rejected, because no foreign key exists.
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

        // Each row holds one signature over a document's hash. A document can have many rows, one
        // per signing or re-signing.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.SignatureEntity", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("NUMBER(19)")
                    .HasColumnName("id");

                OraclePropertyBuilderExtensions
                    .UseIdentityColumn(b.Property<long>("Id"), 1L, 1);

                // The only byte column marked IsRequired, so EF refuses to save a signature
                // without a hash. HasMaxLength(64) matches RAW(64), limiting it to 64 bytes.
                b.Property<byte[]>("DocumentHash")
                    .IsRequired()
                    .HasMaxLength(64)
                    .HasColumnType("RAW(64)")
                    .HasColumnName("hash");

                b.Property<Guid>("DocumentId")
                    .HasColumnType("RAW(16)")
                    .HasColumnName("document_id");

                // The signature bytes may be null and are limited to 2000 bytes by RAW(2000). A
                // larger signature fails on insert.
                b.Property<byte[]>("DocumentSign")
                    .HasColumnType("RAW(2000)")
                    .HasColumnName("sign");

                // Max length 128 on both the property and the column, the same as the issuer CN
                // field in additional_ocsp_services.
                b.Property<string>("SignerCertificateIssuerCn")
                    .HasMaxLength(128)
                    .HasColumnType("NVARCHAR2(128)")
                    .HasColumnName("signer_certificate_issuer_cn");

                b.Property<DateTime>("UpdateDate")
                    .HasColumnType("TIMESTAMP(7)")
                    .HasColumnName("update_date");

                b.HasKey("Id");

                // Non-unique index, which lets several signatures share one document. It also
                // supports the cascade from documents.
                b.HasIndex("DocumentId");

                b.ToTable("document_signatures");
            });

        // Holds the certificate bound to a source system, in source_system_certificates.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.SourceSystemCertificateEntity", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("NUMBER(10)")
                    .HasColumnName("id");

                OraclePropertyBuilderExtensions
                    .UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                // Raw certificate bytes, limited to 2000 bytes by the column type.
                b.Property<byte[]>("CertificateRaw")
                    .HasColumnType("RAW(2000)")
                    .HasColumnName("certificate_raw");

                b.Property<DateTime>("Modified")
                    .HasColumnType("TIMESTAMP(7)")
                    .HasColumnName("modified");

                b.Property<int>("SourceSystemId")
                    .HasColumnType("NUMBER(10)")
                    .HasColumnName("source_system_id");

                // Thumbprint is limited to 450 characters so it can carry the unique index below.
                b.Property<string>("Thumbprint")
                    .HasColumnType("NVARCHAR2(450)")
                    .HasColumnName("thumbprint");

                b.HasKey("Id");

                // Unique on SourceSystemId, so each source system has at most one certificate row.
                // This backs the one-to-one relationship set up later.
                b.HasIndex("SourceSystemId")
                    .IsUnique();

                // A filtered unique index: any number of rows may have a null thumbprint, but two
                // non-null thumbprints cannot match. The filter quotes the lower-case column name,
                // and quoted Oracle identifiers are case-sensitive, so it must match the column
                // name exactly.
                b.HasIndex("Thumbprint")
                    .IsUnique()
                    .HasFilter("\"thumbprint\" IS NOT NULL");

                b.ToTable("source_system_certificates");
            });

        // The client systems that own documents, links, reports and history, and that are linked
        // to storages.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.SourceSystemEntity", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("NUMBER(10)")
                    .HasColumnName("id");

                OraclePropertyBuilderExtensions
                    .UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                // Deleting a source_systems row cascades to its documents, links, reports,
                // certificate and storage links. Setting this flag leaves all of them in place.
                b.Property<bool>("IsDeleted")
                    .HasColumnType("NUMBER(1)")
                    .HasColumnName("is_deleted");

                b.Property<string>("Name")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("name");

                // Free text up to 2000 characters with no format enforced by the schema.
                b.Property<string>("NotificationAddress")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("notification_address");

                b.HasKey("Id");

                b.ToTable("source_systems");
            });

        // Grants one claim to one source-system/storage pair.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.SourceSystemStorageClaimEntity", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("NUMBER(10)")
                    .HasColumnName("id");

                OraclePropertyBuilderExtensions
                    .UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                // short, to match the NUMBER(5) key of dictionary_claims it refers to.
                b.Property<short>("ClaimId")
                    .HasColumnType("NUMBER(5)")
                    .HasColumnName("claim_id");

                b.Property<int>("SourceSystemStorageId")
                    .HasColumnType("NUMBER(10)")
                    .HasColumnName("source_system_storage_id");

                // The key is a surrogate identity, and no unique index covers (ClaimId,
                // SourceSystemStorageId). The same claim can be granted to a pair more than once
                // unless code prevents it.
                b.HasKey("Id");

                b.HasIndex("ClaimId");

                b.HasIndex("SourceSystemStorageId");

                b.ToTable("source_system_storage_claims");
            });

        // Links source systems to storages many-to-many. Its rows are what claims attach to.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.SourceSystemStorageEntity", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("NUMBER(10)")
                    .HasColumnName("id");

                OraclePropertyBuilderExtensions
                    .UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                b.Property<int>("SourceSystemId")
                    .HasColumnType("NUMBER(10)")
                    .HasColumnName("source_system_id");

                b.Property<int>("StorageId")
                    .HasColumnType("NUMBER(10)")
                    .HasColumnName("storage_id");

                b.HasKey("Id");

                // Separate indexes on each column, with no unique composite, so the same source
                // system and storage pair can appear in several rows.
                b.HasIndex("SourceSystemId");

                b.HasIndex("StorageId");

                b.ToTable("source_system_storages");
            });

        // Named storage locations that documents and source systems are assigned to.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.StorageEntity", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("NUMBER(10)")
                    .HasColumnName("id");

                OraclePropertyBuilderExtensions
                    .UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                b.Property<bool>("IsDeleted")
                    .HasColumnType("NUMBER(1)")
                    .HasColumnName("is_deleted");

                b.Property<string>("Name")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("name");

                b.HasKey("Id");

                b.ToTable("storages");
            });

        // Superuser records, keyed by identity, with certificate bytes, a name and a thumbprint.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.SuperuserEntity", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("NUMBER(10)")
                    .HasColumnName("id");

                OraclePropertyBuilderExtensions
                    .UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                b.Property<byte[]>("CertificateRaw")
                    .HasColumnType("RAW(2000)")
                    .HasColumnName("certificate_raw");

                b.Property<string>("Name")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("name");

                // Unlike the source system certificate thumbprint, this column is 2000 characters
                // wide with no index or uniqueness, so lookups by it scan the table.
                b.Property<string>("Thumbprint")
                    .HasColumnType("NVARCHAR2(2000)")
                    .HasColumnName("thumbprint");

                b.HasKey("Id");

                b.ToTable("superusers");
            });

        // The second pass over documents adds its required owners. Both use Cascade, so deleting a
        // source system or a storage deletes its documents and, through the rules below, their
        // metadata, history and signatures.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.ContainerEntity", b =>
            {
                // SourceSystem on documents pairs with the Documents collection on source systems.
                // IsRequired matches the non-nullable int column.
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
                // In a one-to-one relationship, EF cannot tell which side holds the key, so
                // HasForeignKey names ContainerMetadataEntity as the dependent.
                b.HasOne("Archive.DAL.Base.Entitys.ContainerEntity", "Document")
                    .WithOne("Metadata")
                    .HasForeignKey("Archive.DAL.Base.Entitys.ContainerMetadataEntity", "DocumentId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Document");
            });

        modelBuilder.Entity("Archive.DAL.Base.Entitys.DocumentHistoryEntity", b =>
            {
                // History rows are required children of a document and are deleted with it.
                b.HasOne("Archive.DAL.Base.Entitys.ContainerEntity", "Document")
                    .WithMany("HistoryRecords")
                    .HasForeignKey("DocumentId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // No IsRequired and no OnDelete, so this is optional and gets EF's default delete
                // behaviour for optional relationships instead of Cascade. History survives the
                // removal of its source system only if EF or the database clears source_system_id
                // first.
                b.HasOne("Archive.DAL.Base.Entitys.SourceSystemEntity", "SourceSystem")
                    .WithMany("HistoryRecords")
                    .HasForeignKey("SourceSystemId");

                b.Navigation("Document");

                b.Navigation("SourceSystem");
            });

        modelBuilder.Entity("Archive.DAL.Base.Entitys.DocumentLinkEntity", b =>
            {
                // Links are deleted together with their source system. No relationship to
                // documents is declared for this entity.
                b.HasOne("Archive.DAL.Base.Entitys.SourceSystemEntity", "SourceSystem")
                    .WithMany("DocumentLinks")
                    .HasForeignKey("SourceSystemId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("SourceSystem");
            });

        modelBuilder.Entity("Archive.DAL.Base.Entitys.ReportEntity", b =>
            {
                // Reports cascade from their source system, and their results cascade from them in
                // turn.
                b.HasOne("Archive.DAL.Base.Entitys.SourceSystemEntity", "SourceSystem")
                    .WithMany("Reports")
                    .HasForeignKey("SourceSystemId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("SourceSystem");
            });

        modelBuilder.Entity("Archive.DAL.Base.Entitys.ReportsResultEntity", b =>
            {
                // One-to-one from report to result, with ReportsResultEntity named as the side
                // holding the key. A result is deleted with its report.
                b.HasOne("Archive.DAL.Base.Entitys.ReportEntity", "Report")
                    .WithOne("ReportResult")
                    .HasForeignKey("Archive.DAL.Base.Entitys.ReportsResultEntity", "ReportId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Report");
            });

        modelBuilder.Entity("Archive.DAL.Base.Entitys.SignatureEntity", b =>
            {
                // Signatures are many per document and cascade with it.
                b.HasOne("Archive.DAL.Base.Entitys.ContainerEntity", "Document")
                    .WithMany("Signatures")
                    .HasForeignKey("DocumentId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Document");
            });

        modelBuilder.Entity("Archive.DAL.Base.Entitys.SourceSystemCertificateEntity", b =>
            {
                // One-to-one from source system to certificate, backed by the unique
                // SourceSystemId index. The certificate row is deleted with its source system.
                b.HasOne("Archive.DAL.Base.Entitys.SourceSystemEntity", "SourceSystem")
                    .WithOne("Certificate")
                    .HasForeignKey("Archive.DAL.Base.Entitys.SourceSystemCertificateEntity", "SourceSystemId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("SourceSystem");
            });

        modelBuilder.Entity("Archive.DAL.Base.Entitys.SourceSystemStorageClaimEntity", b =>
            {
                // Deleting a claim removes every grant of it to any source-system/storage pair.
                b.HasOne("Archive.DAL.Base.Entitys.ClaimEntity", "Claim")
                    .WithMany("SourceSystemStorageClaims")
                    .HasForeignKey("ClaimId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Grants are also removed when their source-system/storage link is deleted. That
                // link itself is deleted when either its source system or its storage goes.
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
                // Two cascade paths meet here. Deleting a source system or a storage removes the
                // link rows and, through them, the claim grants.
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

        // The final pass declares the principal-side navigations that match each WithMany or
        // WithOne named in the relationship pass.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.ClaimEntity", b =>
            {
                b.Navigation("SourceSystemStorageClaims");
            });

        // Metadata is a single reference, from the one-to-one. HistoryRecords and Signatures are
        // collections.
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

        // The source system is the principal for six navigations, all declared in the relationship
        // pass: one reference, Certificate, and five collections.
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

        // Storages expose their documents and their links to source systems. Both relationships
        // cascade when a storage is deleted.
        modelBuilder.Entity("Archive.DAL.Base.Entitys.StorageEntity", b =>
            {
                b.Navigation("Documents");

                b.Navigation("SourceSystemStorages");
            });
#pragma warning restore 612, 618
    }
}
