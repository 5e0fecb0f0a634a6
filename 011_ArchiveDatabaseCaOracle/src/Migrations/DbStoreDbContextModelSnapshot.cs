/*
 * Records the Entity Framework Core model of DbStoreDbContext as mapped to Oracle: three tables
 * with their column types, keys, seed rows and one foreign key. Migrations tooling compares this
 * recorded model with the current one to work out which schema changes a new migration needs.
 * BuildModel first sets model-wide annotations and identity defaults, then declares each entity's
 * columns and key, and only then adds the relationship between document_databases and db_links.
 */
using System;
using Archive.DAL.DbStore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Archive.Database.Ca.Oracle.Migrations
{
    /// <summary>
    /// The attribute binds this snapshot to DbStoreDbContext, so tooling uses it only for that
    /// context.
    /// </summary>
    [DbContext(typeof(DbStoreDbContext))]
    internal class DbStoreDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "6.0.21")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Sets a model-wide default of identity columns that start at 1 and step by 1.
            OracleModelBuilderExtensions.UseIdentityColumns(modelBuilder, 1L, 1);

            modelBuilder.Entity("Archive.DAL.DbStore.Entities.DbAvailabilityEntity", b =>
                {
                    b.Property<short>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(5)")
                        .HasColumnName("id");

                    // The database assigns Id values from 1 upward, so new rows need no Id from
                    // the application.
                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<short>("Id"), 1L, 1);

                    b.Property<string>("Description")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("description");

                    b.Property<string>("Label")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("label");

                    b.HasKey("Id");

                    b.ToTable("dictionary_availabilities");

                    // HasData needs explicit keys, so the three rows carry Ids 1, 2 and 3 with the
                    // labels Active, ReadOnly and Offline.
                    b.HasData(
                        new
                        {
                            Id = (short)1,
                            Description = "Активна",
                            Label = "Active"
                        },
                        new
                        {
                            Id = (short)2,
                            Description = "Только чтение",
                            Label = "ReadOnly"
                        },
                        new
                        {
                            Id = (short)3,
                            Description = "Отключена",
                            Label = "Offline"
                        });
                });

            modelBuilder.Entity("Archive.DAL.DbStore.Entities.DbLinkEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("id");

                    OraclePropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                    // Same NUMBER(5) type as the availability Id, but no foreign key is declared
                    // for it, so the database does not check its values.
                    b.Property<short>("Availability")
                        .HasColumnType("NUMBER(5)")
                        .HasColumnName("availability");

                    b.Property<string>("ConnectionString")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("connection_string");

                    b.Property<string>("DatabaseId")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("database_id");

                    b.Property<DateTime>("From")
                        .HasColumnType("TIMESTAMP(7)")
                        .HasColumnName("from");

                    // Only To is nullable; From always needs a value.
                    b.Property<DateTime?>("To")
                        .HasColumnType("TIMESTAMP(7)")
                        .HasColumnName("to");

                    b.HasKey("Id");

                    b.ToTable("db_links");
                });

            modelBuilder.Entity("Archive.DAL.DbStore.Entities.DocumentDatabaseEntity", b =>
                {
                    // A string key with no value generation, so every row must be given its Id
                    // before insert.
                    b.Property<string>("Id")
                        .HasColumnType("NVARCHAR2(450)")
                        .HasColumnName("id");

                    b.Property<int>("DatabaseId")
                        .HasColumnType("NUMBER(10)")
                        .HasColumnName("database_id");

                    b.Property<string>("DocumentId")
                        .HasColumnType("NVARCHAR2(2000)")
                        .HasColumnName("document_id");

                    b.HasKey("Id");

                    // The index on DatabaseId serves lookups and joins through the foreign key
                    // declared below.
                    b.HasIndex("DatabaseId");

                    b.ToTable("document_databases");
                });

            // This second block for the same entity adds its relationship after every entity type
            // above has been declared.
            modelBuilder.Entity("Archive.DAL.DbStore.Entities.DocumentDatabaseEntity", b =>
                {
                    // Deleting a db_links row also deletes its document_databases rows, and
                    // IsRequired keeps DatabaseId non-null. WithMany() is empty, so DbLinkEntity
                    // has no collection back to these rows.
                    b.HasOne("Archive.DAL.DbStore.Entities.DbLinkEntity", "DbLink")
                        .WithMany()
                        .HasForeignKey("DatabaseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("DbLink");
                });
#pragma warning restore 612, 618
        }
    }
}
