/*
 * Undoes this migration's schema by dropping sixteen tables in a fixed order. EF Core tooling uses
 * the attributes to link the migration to AmpliDbContext and to its identifier, and it runs Down
 * when the database is rolled back past this migration.
 */
using Bralera.DataProvider.AmpliDbServer.Context;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using MySqlConnector;

#nullable disable

namespace Bralera.DataProvider.AmpliDbServer.Migrations
{
    [DbContext(typeof(AmpliDbContext))]
    [Migration("20240101000000_InitialDbSchema")]
    public partial class InitialDbSchema : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The drops run one after another in the order listed. A table that is still
            // referenced by another table's foreign key can't be dropped, so a referencing table
            // must come before the table it points to.
            migrationBuilder.DropTable(
                name: "FireServiceIndicators");

            migrationBuilder.DropTable(
                name: "HseIndicators");

            migrationBuilder.DropTable(
                name: "InstrumentVerifications");

            migrationBuilder.DropTable(
                name: "NihlIndicators");

            migrationBuilder.DropTable(
                name: "PatientCustomAttributes");

            migrationBuilder.DropTable(
                name: "PatientCustomAttributesValues");

            migrationBuilder.DropTable(
                name: "PhlIndicators");

            migrationBuilder.DropTable(
                name: "PtaIndicators");

            migrationBuilder.DropTable(
                name: "PulheemsIndicators");

            migrationBuilder.DropTable(
                name: "Tests");

            migrationBuilder.DropTable(
                name: "Users");

            // The tables from here on are dropped after all the tables above.
            migrationBuilder.DropTable(
                name: "IndicatorsProxies");

            migrationBuilder.DropTable(
                name: "PreScreens");

            migrationBuilder.DropTable(
                name: "Sessions");

            migrationBuilder.DropTable(
                name: "Examiners");

            // Patients is dropped last, so any table with a foreign key to it must be dropped
            // earlier in this method.
            migrationBuilder.DropTable(
                name: "Patients");
        }
    }
}
