#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace Archive.Database.Oracle.Migrations;

public partial class InitialMigrate : Migration
{
    /// <summary>
    /// Rolls back the initial schema by dropping every table it created. Tables that hold foreign
    /// keys are dropped first, then the tables they point to, so no drop runs while a constraint
    /// still refers to its target.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(
            name: "additional_ocsp_services");

        migrationBuilder.DropTable(
            name: "dictionary_document_statuses");

        migrationBuilder.DropTable(
            name: "dictionary_report_statuses");

        migrationBuilder.DropTable(
            name: "dictionary_save_types");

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

        // documents and reports are dropped only after their history, links, metadata, signatures
        // and results tables are gone.
        migrationBuilder.DropTable(
            name: "documents");

        migrationBuilder.DropTable(
            name: "reports");

        migrationBuilder.DropTable(
            name: "dictionary_claims");

        // source_system_storages is dropped before source_systems and storages because it refers
        // to both.
        migrationBuilder.DropTable(
            name: "source_system_storages");

        migrationBuilder.DropTable(
            name: "source_systems");

        migrationBuilder.DropTable(
            name: "storages");
    }
}
