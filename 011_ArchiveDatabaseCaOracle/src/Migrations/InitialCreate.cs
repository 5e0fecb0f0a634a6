/*
 * Builds the initial Oracle schema for the archive's database registry: a table of database links,
 * a dictionary of availability states seeded with three rows, and a table that maps documents to a
 * linked database. Up creates the three tables, seeds the dictionary and indexes the mapping
 * table's foreign key column. Down drops the tables again, removing the mapping table before the
 * table it references.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Archive.Database.Ca.Oracle.Migrations
{
    /// <inheritdoc />
    internal partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each link row gets an Oracle identity id counting up from 1 in steps of 1; from is
            // required while to may be null, so a row's time span can stay open-ended.
            migrationBuilder.CreateTable(
                name: "db_links",
                columns: table => new
                {
                    id = table.Column<int>(type: "NUMBER(10)", nullable: false)
                        .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                    connection_string = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                    database_id = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                    availability = table.Column<short>(type: "NUMBER(5)", nullable: false),
                    from = table.Column<DateTime>(type: "TIMESTAMP(7)", nullable: false),
                    to = table.Column<DateTime>(type: "TIMESTAMP(7)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_db_links", x => x.id);
                });

            // Dictionary ids are NUMBER(5) shorts, the same type as db_links.availability.
            migrationBuilder.CreateTable(
                name: "dictionary_availabilities",
                columns: table => new
                {
                    id = table.Column<short>(type: "NUMBER(5)", nullable: false)
                        .Annotation("Oracle:Identity", "START WITH 1 INCREMENT BY 1"),
                    description = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                    label = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_dictionary_availabilities", x => x.id);
                });

            // The key here is a caller-supplied string of at most 450 characters rather than an
            // identity, and database_id holds the id of a db_links row.
            migrationBuilder.CreateTable(
                name: "document_databases",
                columns: table => new
                {
                    id = table.Column<string>(type: "NVARCHAR2(450)", nullable: false),
                    document_id = table.Column<string>(type: "NVARCHAR2(2000)", nullable: true),
                    database_id = table.Column<int>(type: "NUMBER(10)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_document_databases", x => x.id);
                    // With cascade, deleting a db_links row also deletes every mapping row that
                    // points to it.
                    table.ForeignKey(
                        name: "FK_document_databases_db_links_database_id",
                        column: x => x.database_id,
                        principalTable: "db_links",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Seeds ids 1 to 3 with Russian descriptions and the labels Active, ReadOnly and
            // Offline.
            migrationBuilder.InsertData(
                table: "dictionary_availabilities",
                columns: new[] { "id", "description", "label" },
                values: new object[] { (short)1, "Активна", "Active" });

            migrationBuilder.InsertData(
                table: "dictionary_availabilities",
                columns: new[] { "id", "description", "label" },
                values: new object[] { (short)2, "Только чтение", "ReadOnly" });

            migrationBuilder.InsertData(
                table: "dictionary_availabilities",
                columns: new[] { "id", "description", "label" },
                values: new object[] { (short)3, "Отключена", "Offline" });

            // Indexes the foreign key column so the rows for one link can be found without
            // scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_document_databases_database_id",
                table: "document_databases",
                column: "database_id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "dictionary_availabilities");

            // document_databases must be dropped before db_links, because its foreign key
            // references db_links and Oracle will not drop a table that another table's constraint
            // still references.
            migrationBuilder.DropTable(
                name: "document_databases");

            migrationBuilder.DropTable(
                name: "db_links");
        }
    }
}
