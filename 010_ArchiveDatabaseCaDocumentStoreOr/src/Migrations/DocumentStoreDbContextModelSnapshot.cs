/*
 * Describes to Entity Framework Core the schema that the document store context currently maps to,
 * so that the migrations tooling can compare a changed entity model against it when a new
 * migration is added. It declares two entities, each bound to its own table with a single string
 * primary key. One table holds only a database id. The other holds document metadata and optional
 * inline content. Entities and properties are named by string, so this description does not depend
 * on the current shape of the entity classes.
 */
using System;
using Archive.DAL.DocumentStore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Oracle.EntityFrameworkCore.Metadata;

#nullable disable

namespace Archive.Database.Ca.DocumentStore.Oracle.Migrations
{
    [DbContext(typeof(DocumentStoreDbContext))]
    class DocumentStoreDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "6.0.21")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Sets identity columns as the Oracle strategy for generated keys. It only matters for
            // numeric generated keys, and both keys here are strings.
            OracleModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            modelBuilder.Entity("Archive.DAL.DocumentStore.Entities.ConfigurationEntity", b =>
                {
                    // The key column is limited to 450 characters and is required, because a
                    // primary key column cannot be null.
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

                    // The content is stored inline as a BLOB and is nullable. A row can therefore
                    // describe a document whose bytes are stored elsewhere, for example under the
                    // external path or the large object handle.
                    b.Property<byte[]>("Content")
                        .HasColumnType("BLOB")
                        .HasColumnName("content");

                    b.Property<string>("ExternalPath")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("external_path");

                    // A nullable long maps to NUMBER(19), which has enough digits for the full
                    // long range, up to 9,223,372,036,854,775,807.
                    b.Property<long?>("FileSize")
                        .HasColumnType("NUMBER(19)")
                        .HasColumnName("filesize");

                    b.Property<string>("LargeObjectHandle")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("large_object_handle");

                    // The property and column names differ here: LastAccessTime is stored in
                    // "accessed", and UploadTime below is stored in "uploaded".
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
