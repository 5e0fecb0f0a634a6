/*
 * Defines the first schema migration for an Oracle database: Up creates eighteen tables, seeds
 * four dictionary tables and adds indexes, and Down drops all eighteen tables again. Up creates
 * each principal table before any table whose foreign key points at it. It inserts dictionary rows
 * only after every table exists, then adds indexes on foreign key columns and on one thumbprint
 * column. Down drops dependent tables before their principals, so no drop is refused by a foreign
 * key that is still in place. Every foreign key except document_history.source_system_id cascades
 * on delete, so physically removing a source system or storage also removes most of the data
 * hanging off it.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace Archive.Database.Oracle.Migrations;

internal partial class InitialMigrate : Migration
{
    /// <summary>
    /// Creates the initial schema of the target model (see the designer file): tables, keys, indexes
    /// and the seeded dictionaries.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Unlike the other tables, the key is a string of up to 256 characters with no identity
        // annotation, so every insert must supply id. modified is a 64-bit integer column
        // (NUMBER(19)), not the TIMESTAMP(7) used by the modified columns of other tables, so the
        // database holds it as a number rather than a date. ocsp_url_priority is required and has
        // no default.
        migrationBuilder.CreateTable(
            name: "additional_ocsp_services",
            columns: table => new
            {
                id = table.Column<string>(type: "NVARCHAR2(256)", maxLength: 256, nullable: false),
                issuer_certificate_cn = table.Column<string>(type: "NVARCHAR2(128)", maxLength: 128, nullable: true),
                modified = table.Column<long>(type: "NUMBER(19)", nullable: false),
                ocsp_url = table.Column<string>(type: "NVARCHAR2(256)", maxLength: 256, nullable: true),
                ocsp_url_priority = table.Column<int>(type: "NUMBER(10)", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_additional_ocsp_services", x => x.id);
            });

        // The four dictionary_ tables share one shape. Each has a 16-bit identity key (NUMBER(5),
        // starting at 1 and stepping by 1) and free-text description and label columns. Their rows
        // are seeded later in Up with explicit ids. Of the four, only dictionary_claims is the
        // target of a foreign key.
        migrationBuilder.CreateTable(
            name: "dictionary_claims",
            columns: table => new
            {
                id = table.Column<short>(type: "NUMBER(5)", nullable: false)
                    .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                description = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                label = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_dictionary_claims", x => x.id);
            });

        // documents.status has the same NUMBER(5) type as this key, but no foreign key joins them,
        // so the database accepts a status value that has no row here.
        migrationBuilder.CreateTable(
            name: "dictionary_document_statuses",
            columns: table => new
            {
                id = table.Column<short>(type: "NUMBER(5)", nullable: false)
                    .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                description = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                label = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_dictionary_document_statuses", x => x.id);
            });

        // reports.status has the same NUMBER(5) type as this key, but no foreign key joins them,
        // so the database does not check reports.status against this table.
        migrationBuilder.CreateTable(
            name: "dictionary_report_statuses",
            columns: table => new
            {
                id = table.Column<short>(type: "NUMBER(5)", nullable: false)
                    .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                description = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                label = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_dictionary_report_statuses", x => x.id);
            });

        // documents.save_type matches this key's NUMBER(5) type, but no foreign key joins them, so
        // the database does not check the save type against these rows.
        migrationBuilder.CreateTable(
            name: "dictionary_save_types",
            columns: table => new
            {
                id = table.Column<short>(type: "NUMBER(5)", nullable: false)
                    .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                description = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                label = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_dictionary_save_types", x => x.id);
            });

        // Most of the schema hangs off this table: documents, document_links, reports,
        // source_system_certificates, source_system_storages and document_history all reference
        // its id. is_deleted is a NUMBER(1) flag. Setting it leaves the dependent rows in place,
        // whereas a physical DELETE cascades through every cascading key.
        migrationBuilder.CreateTable(
            name: "source_systems",
            columns: table => new
            {
                id = table.Column<int>(type: "NUMBER(10)", nullable: false)
                    .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                is_deleted = table.Column<bool>(type: "NUMBER(1)", nullable: false),
                name = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                notification_address = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_source_systems", x => x.id);
            });

        // documents and source_system_storages both reference this id with cascade. Physically
        // deleting a storage therefore removes its documents, with their history, metadata and
        // signatures, and its storage pairings, with their claim grants. Setting is_deleted leaves
        // all of these rows untouched.
        migrationBuilder.CreateTable(
            name: "storages",
            columns: table => new
            {
                id = table.Column<int>(type: "NUMBER(10)", nullable: false)
                    .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                is_deleted = table.Column<bool>(type: "NUMBER(1)", nullable: false),
                name = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_storages", x => x.id);
            });

        // This table has no foreign keys in either direction. certificate_raw is capped at 2000
        // bytes by RAW(2000). thumbprint has no index or uniqueness constraint, unlike
        // source_system_certificates.thumbprint.
        migrationBuilder.CreateTable(
            name: "superusers",
            columns: table => new
            {
                id = table.Column<int>(type: "NUMBER(10)", nullable: false)
                    .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                certificate_raw = table.Column<byte[]>(type: "RAW(2000)", nullable: true),
                name = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                thumbprint = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_superusers", x => x.id);
            });

        // document_id is stored as RAW(16), the same type as documents.id, but it is not declared
        // as a foreign key. A link row can therefore name an id with no documents row, and
        // deleting a document leaves its links in place. The only cascade that reaches this table
        // comes from source_systems.
        migrationBuilder.CreateTable(
            name: "document_links",
            columns: table => new
            {
                id = table.Column<long>(type: "NUMBER(19)", nullable: false)
                    .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                source_system_id = table.Column<int>(type: "NUMBER(10)", nullable: false),
                document_id = table.Column<Guid>(type: "RAW(16)", nullable: false),
                link = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                is_loaded = table.Column<bool>(type: "NUMBER(1)", nullable: false),
                signature_link = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_document_links", x => x.id);
                table.ForeignKey(
                    name: "FK_document_links_source_systems_source_system_id",
                    column: x => x.source_system_id,
                    principalTable: "source_systems",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Cascade);
            });

        // status and report_type are plain NUMBER(5) values with no foreign key. external_id is a
        // required RAW(16) Guid with no unique index, so the database does not reject duplicate
        // external ids. create_date is required, while delete_date may be null.
        migrationBuilder.CreateTable(
            name: "reports",
            columns: table => new
            {
                id = table.Column<long>(type: "NUMBER(19)", nullable: false)
                    .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                source_system_id = table.Column<int>(type: "NUMBER(10)", nullable: false),
                create_date = table.Column<DateTime>(type: "TIMESTAMP(7)", nullable: false),
                delete_date = table.Column<DateTime>(type: "TIMESTAMP(7)", nullable: true),
                external_id = table.Column<Guid>(type: "RAW(16)", nullable: false),
                parameters = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                status = table.Column<short>(type: "NUMBER(5)", nullable: false),
                report_type = table.Column<short>(type: "NUMBER(5)", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_reports", x => x.id);
                table.ForeignKey(
                    name: "FK_reports_source_systems_source_system_id",
                    column: x => x.source_system_id,
                    principalTable: "source_systems",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Cascade);
            });

        // The unique index on source_system_id, added later in Up, allows at most one row per
        // source system. thumbprint is limited to 450 characters, shorter than the 2000 used for
        // free text elsewhere, and gets its own filtered unique index.
        migrationBuilder.CreateTable(
            name: "source_system_certificates",
            columns: table => new
            {
                id = table.Column<int>(type: "NUMBER(10)", nullable: false)
                    .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                source_system_id = table.Column<int>(type: "NUMBER(10)", nullable: false),
                certificate_raw = table.Column<byte[]>(type: "RAW(2000)", nullable: true),
                modified = table.Column<DateTime>(type: "TIMESTAMP(7)", nullable: false),
                thumbprint = table.Column<string>(type: "NVARCHAR2(450)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_source_system_certificates", x => x.id);
                table.ForeignKey(
                    name: "FK_source_system_certificates_source_systems_source_system_id",
                    column: x => x.source_system_id,
                    principalTable: "source_systems",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Cascade);
            });

        // The key is a Guid stored as RAW(16) with no identity annotation, so every insert must
        // supply it. Each document needs both a source system and a storage. Both keys cascade, so
        // deleting either principal removes the document and then its history, metadata and
        // signatures. archive_until and modified may be null; created may not.
        migrationBuilder.CreateTable(
            name: "documents",
            columns: table => new
            {
                id = table.Column<Guid>(type: "RAW(16)", nullable: false),
                source_system_id = table.Column<int>(type: "NUMBER(10)", nullable: false),
                storage_id = table.Column<int>(type: "NUMBER(10)", nullable: false),
                archive_until = table.Column<DateTime>(type: "TIMESTAMP(7)", nullable: true),
                created = table.Column<DateTime>(type: "TIMESTAMP(7)", nullable: false),
                is_deleted = table.Column<bool>(type: "NUMBER(1)", nullable: false),
                modified = table.Column<DateTime>(type: "TIMESTAMP(7)", nullable: true),
                save_type = table.Column<short>(type: "NUMBER(5)", nullable: false),
                status = table.Column<short>(type: "NUMBER(5)", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_documents", x => x.id);
                table.ForeignKey(
                    name: "FK_documents_source_systems_source_system_id",
                    column: x => x.source_system_id,
                    principalTable: "source_systems",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Cascade);
                table.ForeignKey(
                    name: "FK_documents_storages_storage_id",
                    column: x => x.storage_id,
                    principalTable: "storages",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Pairs a source system with a storage under its own identity key. No unique index covers
        // the (source_system_id, storage_id) pair, so the same pairing can appear in several rows,
        // each with its own set of rows in source_system_storage_claims.
        migrationBuilder.CreateTable(
            name: "source_system_storages",
            columns: table => new
            {
                id = table.Column<int>(type: "NUMBER(10)", nullable: false)
                    .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                source_system_id = table.Column<int>(type: "NUMBER(10)", nullable: false),
                storage_id = table.Column<int>(type: "NUMBER(10)", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_source_system_storages", x => x.id);
                table.ForeignKey(
                    name: "FK_source_system_storages_source_systems_source_system_id",
                    column: x => x.source_system_id,
                    principalTable: "source_systems",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Cascade);
                table.ForeignKey(
                    name: "FK_source_system_storages_storages_storage_id",
                    column: x => x.storage_id,
                    principalTable: "storages",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Cascade);
            });

        // The unique index on report_id, added below, limits each report to one result row. This
        // makes the table a one-to-one extension of reports.
        migrationBuilder.CreateTable(
            name: "report_results",
            columns: table => new
            {
                id = table.Column<long>(type: "NUMBER(19)", nullable: false)
                    .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                report_id = table.Column<long>(type: "NUMBER(19)", nullable: false),
                result = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_report_results", x => x.id);
                // Deleting a report deletes its result row through this cascade.
                table.ForeignKey(
                    name: "FK_report_results_reports_report_id",
                    column: x => x.report_id,
                    principalTable: "reports",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Unlike the other children of source_systems, source_system_id is nullable here, so a
        // history entry need not name a source system. The document_id index is not unique, so a
        // document can have many history rows.
        migrationBuilder.CreateTable(
            name: "document_history",
            columns: table => new
            {
                id = table.Column<int>(type: "NUMBER(10)", nullable: false)
                    .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                document_id = table.Column<Guid>(type: "RAW(16)", nullable: false),
                source_system_id = table.Column<int>(type: "NUMBER(10)", nullable: true),
                action_name = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                action_date = table.Column<DateTime>(type: "TIMESTAMP(7)", nullable: true),
                action_details = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_document_history", x => x.id);
                table.ForeignKey(
                    name: "FK_document_history_documents_document_id",
                    column: x => x.document_id,
                    principalTable: "documents",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Cascade);
                // This key sets no onDelete, so it keeps the builder's default action instead of
                // cascading. It is the only foreign key in Up without ReferentialAction.Cascade.
                table.ForeignKey(
                    name: "FK_document_history_source_systems_source_system_id",
                    column: x => x.source_system_id,
                    principalTable: "source_systems",
                    principalColumn: "id");
            });

        // The unique index on document_id, created below, allows at most one metadata row per
        // document. source_system_create_date is required; the name, type and structure columns
        // are optional NVARCHAR2(2000) text.
        migrationBuilder.CreateTable(
            name: "document_metadata",
            columns: table => new
            {
                id = table.Column<int>(type: "NUMBER(10)", nullable: false)
                    .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                document_id = table.Column<Guid>(type: "RAW(16)", nullable: false),
                document_name = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                document_type = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                source_system_create_date = table.Column<DateTime>(type: "TIMESTAMP(7)", nullable: false),
                structure_name = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_document_metadata", x => x.id);
                table.ForeignKey(
                    name: "FK_document_metadata_documents_document_id",
                    column: x => x.document_id,
                    principalTable: "documents",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Cascade);
            });

        // The index on document_id is not unique, so a document can have many signature rows. hash
        // is required and capped at 64 bytes, and sign is optional and capped at 2000 bytes.
        // signer_certificate_issuer_cn uses the same 128-character limit as issuer_certificate_cn
        // in additional_ocsp_services.
        migrationBuilder.CreateTable(
            name: "document_signatures",
            columns: table => new
            {
                id = table.Column<long>(type: "NUMBER(19)", nullable: false)
                    .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                document_id = table.Column<Guid>(type: "RAW(16)", nullable: false),
                hash = table.Column<byte[]>(type: "RAW(64)", maxLength: 64, nullable: false),
                sign = table.Column<byte[]>(type: "RAW(2000)", nullable: true),
                signer_certificate_issuer_cn = table.Column<string>(type: "NVARCHAR2(128)", maxLength: 128, nullable: true),
                update_date = table.Column<DateTime>(type: "TIMESTAMP(7)", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_document_signatures", x => x.id);
                table.ForeignKey(
                    name: "FK_document_signatures_documents_document_id",
                    column: x => x.document_id,
                    principalTable: "documents",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Cascade);
            });

        // This table comes last in Up because it references both dictionary_claims and
        // source_system_storages, which must already exist. Each row grants one claim to one
        // source-system-to-storage pairing. No unique constraint stops the same claim from being
        // granted twice to one pairing.
        migrationBuilder.CreateTable(
            name: "source_system_storage_claims",
            columns: table => new
            {
                id = table.Column<int>(type: "NUMBER(10)", nullable: false)
                    .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                claim_id = table.Column<short>(type: "NUMBER(5)", nullable: false),
                source_system_storage_id = table.Column<int>(type: "NUMBER(10)", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_source_system_storage_claims", x => x.id);
                // Because this key cascades from dictionary_claims, deleting a seeded claim row
                // also removes every grant of that claim.
                table.ForeignKey(
                    name: "FK_source_system_storage_claims_dictionary_claims_claim_id",
                    column: x => x.claim_id,
                    principalTable: "dictionary_claims",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Cascade);
                table.ForeignKey(
                    name: "FK_source_system_storage_claims_source_system_storages_source_system_storage_id",
                    column: x => x.source_system_storage_id,
                    principalTable: "source_system_storages",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Cascade);
            });

        // This runs after every CreateTable, so the target table exists. It writes explicit ids 1
        // to 6 into the identity column. Because of the foreign key above,
        // source_system_storage_claims.claim_id can only hold one of these seeded ids or an id
        // added later.
        migrationBuilder.InsertData(
            table: "dictionary_claims",
            columns: new[] { "id", "description", "label" },
            values: new object[,]
            {
                { (short)1, "Право поиска документа по метаданным", "CanSearch" },
                { (short)2, "Право загружать новые документы", "CanAdd" },
                { (short)3, "Право изменять метаданные", "CanUpdate" },
                { (short)4, "Право помечать документы на удаление", "CanDelete" },
                { (short)5, "Право просмотра данных о документе", "CanLoad" },
                { (short)6, "Право управления хранилищем", "CanManage" }
            });

        // Seeds seven rows with ids 2 through 8. No foreign key ties documents.status to this
        // table, so the database does not restrict documents.status to these ids.
        migrationBuilder.InsertData(
            table: "dictionary_document_statuses",
            columns: new[] { "id", "description", "label" },
            values: new object[,]
            {
                { (short)2, "Ошибка обработки подписи", "SignatureProcessingError" },
                { (short)3, "Удален", "Deleted" },
                { (short)4, "Архивное хранение", "Archived" },
                { (short)5, "Ошибка проверки подписи", "SignatureVerificationError" },
                { (short)6, "Подготовка к хранению", "StoragePreparation" },
                { (short)7, "В процессе обработки", "UpdateInProcess" },
                { (short)8, "Требуется обновление подписи", "UpdateRequired" }
            });

        // Seeds four rows with ids 1 to 4. As with the other dictionaries, it writes explicit
        // values into an identity key.
        migrationBuilder.InsertData(
            table: "dictionary_report_statuses",
            columns: new[] { "id", "description", "label" },
            values: new object[,]
            {
                { (short)1, "Создан", "Created" },
                { (short)2, "Формируется", "InWork" },
                { (short)3, "Доступен", "Done" },
                { (short)4, "Удален", "Deleted" }
            });

        // Seeds two rows, ids 1 (label Temporary) and 2 (label Permanent). No foreign key links
        // documents.save_type to them.
        migrationBuilder.InsertData(
            table: "dictionary_save_types",
            columns: new[] { "id", "description", "label" },
            values: new object[,]
            {
                { (short)1, "Временное хранение", "Temporary" },
                { (short)2, "Постоянное хранение", "Permanent" }
            });

        // Indexes are created after the seed data: one on every foreign key column, plus
        // source_system_certificates.thumbprint. An index on a child's foreign key column lets the
        // database find child rows by their parent id, for example when a cascading delete removes
        // a principal row, instead of scanning the whole child table.
        migrationBuilder.CreateIndex(
            name: "IX_document_history_document_id",
            table: "document_history",
            column: "document_id");

        migrationBuilder.CreateIndex(
            name: "IX_document_history_source_system_id",
            table: "document_history",
            column: "source_system_id");

        migrationBuilder.CreateIndex(
            name: "IX_document_links_source_system_id",
            table: "document_links",
            column: "source_system_id");

        // unique: true turns the document_metadata-to-documents relation into one-to-one. A second
        // metadata insert for the same document_id fails with a unique constraint violation.
        migrationBuilder.CreateIndex(
            name: "IX_document_metadata_document_id",
            table: "document_metadata",
            column: "document_id",
            unique: true);

        // This index is not unique, so many signatures per document are allowed, unlike the
        // metadata index just above.
        migrationBuilder.CreateIndex(
            name: "IX_document_signatures_document_id",
            table: "document_signatures",
            column: "document_id");

        migrationBuilder.CreateIndex(
            name: "IX_documents_source_system_id",
            table: "documents",
            column: "source_system_id");

        migrationBuilder.CreateIndex(
            name: "IX_documents_storage_id",
            table: "documents",
            column: "storage_id");

        // This index is unique, so a report has zero or one result, and inserting a second result
        // for the same report fails.
        migrationBuilder.CreateIndex(
            name: "IX_report_results_report_id",
            table: "report_results",
            column: "report_id",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_reports_source_system_id",
            table: "reports",
            column: "source_system_id");

        // Unique on source_system_id: a source system holds zero or one certificate row. Storing a
        // different certificate therefore means updating or deleting the existing row, because a
        // second insert fails.
        migrationBuilder.CreateIndex(
            name: "IX_source_system_certificates_source_system_id",
            table: "source_system_certificates",
            column: "source_system_id",
            unique: true);

        // Makes thumbprint unique across all source systems, so the same thumbprint cannot be
        // stored for two systems. The filter leaves NULL thumbprints out of the index, so any
        // number of rows may have no thumbprint. The column name in the filter is written as a
        // double-quoted identifier.
        migrationBuilder.CreateIndex(
            name: "IX_source_system_certificates_thumbprint",
            table: "source_system_certificates",
            column: "thumbprint",
            unique: true,
            filter: "\"thumbprint\" IS NOT NULL");

        migrationBuilder.CreateIndex(
            name: "IX_source_system_storage_claims_claim_id",
            table: "source_system_storage_claims",
            column: "claim_id");

        migrationBuilder.CreateIndex(
            name: "IX_source_system_storage_claims_source_system_storage_id",
            table: "source_system_storage_claims",
            column: "source_system_storage_id");

        migrationBuilder.CreateIndex(
            name: "IX_source_system_storages_source_system_id",
            table: "source_system_storages",
            column: "source_system_id");

        migrationBuilder.CreateIndex(
            name: "IX_source_system_storages_storage_id",
            table: "source_system_storages",
            column: "storage_id");
    }

    /// <summary>
    /// Reverses Up by dropping every dependent table before the tables it references. For example,
    /// document_history, document_metadata and document_signatures go before documents, and
    /// source_system_storage_claims goes before both dictionary_claims and source_system_storages.
    /// Dropping a table also drops its indexes, keys and rows, so no separate DropIndex or
    /// DeleteData calls are needed.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // No foreign key points at additional_ocsp_services or the three dictionary tables dropped
        // next, so they can be dropped first.
        migrationBuilder.DropTable(
            name: "additional_ocsp_services");

        migrationBuilder.DropTable(
            name: "dictionary_document_statuses");

        migrationBuilder.DropTable(
            name: "dictionary_report_statuses");

        migrationBuilder.DropTable(
            name: "dictionary_save_types");

        // The leaf tables go next: each references documents, reports, source_systems or
        // source_system_storages, but no table references them.
        migrationBuilder.DropTable(
            name: "document_history");

        migrationBuilder.DropTable(
            name: "document_links");

        migrationBuilder.DropTable(
            name: "document_metadata");

        migrationBuilder.DropTable(
            name: "document_signatures");

        migrationBuilder.DropTable(
            name: "report_results");

        migrationBuilder.DropTable(
            name: "source_system_certificates");

        migrationBuilder.DropTable(
            name: "source_system_storage_claims");

        migrationBuilder.DropTable(
            name: "superusers");

        // documents and reports can be dropped only now, after their history, metadata, signatures
        // and results are gone.
        migrationBuilder.DropTable(
            name: "documents");

        migrationBuilder.DropTable(
            name: "reports");

        // dictionary_claims can be dropped now because source_system_storage_claims, the only
        // table that referenced it, has already been dropped.
        migrationBuilder.DropTable(
            name: "dictionary_claims");

        migrationBuilder.DropTable(
            name: "source_system_storages");

        // source_systems and storages come last because every table that referenced them has
        // already been dropped above.
        migrationBuilder.DropTable(
            name: "source_systems");

        migrationBuilder.DropTable(
            name: "storages");
    }
}
