/*
 * Creates and removes the two document store tables in an Oracle database. It also records the
 * entity model as it stood when this migration was added. Up builds the configuration table and
 * the document_infos table, and Down drops them again. BuildTargetModel lets the tooling know
 * which model this migration produces. The Migration attribute's id sets the order in which
 * migrations are applied, and the DbContext attribute ties this migration to the document store
 * context.
 */
using System;
using Archive.DAL.DocumentStore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Oracle.EntityFrameworkCore.Metadata;

#nullable disable

namespace Archive.Database.Ca.DocumentStore.Oracle.Migrations
{
    [DbContext(typeof(DocumentStoreDbContext))]
    [Migration("20231204125711_InitialCreate")]
    internal class InitialCreate : Migration
    {
        /// <summary>
        /// The two tables are created with no foreign keys between them, so the order of creation
        /// does not matter.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "configuration",
                columns: table => new
                {
                    database_id = table.Column<string>(type: "NVARCHAR2(450)", nullable: false)
                },
                constraints: table =>
                {
                    // The key constraint name PK_configuration is what Oracle reports if a
                    // duplicate database_id is inserted.
                    table.PrimaryKey("PK_configuration", x => x.database_id);
                });

            // Only id is declared non-nullable. Every other column accepts null, so a row can be
            // inserted with just an id and filled in later.
            migrationBuilder.CreateTable(
                name: "document_infos",
                columns: table => new
                {
                    id = table.Column<string>(type: "NVARCHAR2(450)", nullable: false),
                    external_path = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                    accessed = table.Column<DateTime>(type: "TIMESTAMP(7)", nullable: true),
                    uploaded = table.Column<DateTime>(type: "TIMESTAMP(7)", nullable: true),
                    filesize = table.Column<long>(type: "NUMBER(19)", nullable: true),
                    plugin_name = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                    storage_format = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                    large_object_handle = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                    content = table.Column<byte[]>(type: "BLOB", nullable: true)
                },
                constraints: table =>
                {
                    // The id primary key enforces uniqueness. Inserting the same id twice fails
                    // instead of creating a second row.
                    table.PrimaryKey("PK_document_infos", x => x.id);
                });
        }

        /// <summary>
        /// Down reverses Up by dropping both tables, which deletes every row in them. With no
        /// dependencies between the tables, the drop order is free.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "configuration");

            migrationBuilder.DropTable(
                name: "document_infos");
        }

        /// <summary>
        /// The model recorded here matches the current model snapshot entry for entry. Column
        /// names, types and keys all line up with the tables that Up creates.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "6.0.21")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            OracleModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            modelBuilder.Entity("Archive.DAL.DocumentStore.Entities.ConfigurationEntity", b =>
                {
                    b.Property<string>("DatabaseId")
                        .HasColumnType("NVARCHAR2(450)")
                        .HasColumnName("database_id");

                    b.HasKey("DatabaseId");

                    b.ToTable("configuration");
                });

            modelBuilder.Entity("Archive.DAL.DocumentStore.Entities.DocumentInfoEntity", b =>
                {
                    b.Property<string>("Id")
                        .HasColumnType("NVARCHAR2(450)")
                        .HasColumnName("id");

                    b.Property<byte[]>("Content")
                        .HasColumnType("BLOB")
                        .HasColumnName("content");

                    b.Property<string>("ExternalPath")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("external_path");

                    b.Property<long?>("FileSize")
                        .HasColumnType("NUMBER(19)")
                        .HasColumnName("filesize");

                    b.Property<string>("LargeObjectHandle")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("large_object_handle");

                    b.Property<DateTime?>("LastAccessTime")
                        .HasColumnType("TIMESTAMP(7)")
                        .HasColumnName("accessed");

                    b.Property<string>("PluginName")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("plugin_name");

                    b.Property<string>("StorageFormat")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("storage_format");

                    b.Property<DateTime?>("UploadTime")
                        .HasColumnType("TIMESTAMP(7)")
                        .HasColumnName("uploaded");

                    b.HasKey("Id");

                    b.ToTable("document_infos");
                });
        }
    }
}
