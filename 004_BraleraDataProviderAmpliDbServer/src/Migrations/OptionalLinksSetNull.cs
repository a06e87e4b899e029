using Bralera.DataProvider.AmpliDbServer.Context;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Bralera.DataProvider.AmpliDbServer.Migrations
{
    /// <summary>
    /// Deleting an examiner or an indicator clears the optional link to it, so the sessions and the
    /// indicators proxies that hold the link are kept.
    /// </summary>
    [DbContext(typeof(AmpliDbContext))]
    [Migration("20261214000000_OptionalLinksSetNull")]
    public class OptionalLinksSetNull : Migration
    {
        /// <summary>
        /// Each name must match the foreign key name the database already holds, including the
        /// shortened one, or the drop fails. The principal column is "Guid" for every entry.
        /// </summary>
        private static readonly (string Table, string Name, string Column, string PrincipalTable)[] links =
        {
            ("Sessions", "FK_Sessions_Examiners_ExaminerGuid", "ExaminerGuid", "Examiners"),
            ("IndicatorsProxies", "FK_IndicatorsProxies_FireServiceIndicators_FireServiceIndicator~", "FireServiceIndicatorGuid", "FireServiceIndicators"),
            ("IndicatorsProxies", "FK_IndicatorsProxies_HseIndicators_HseIndicatorGuid", "HseIndicatorGuid", "HseIndicators"),
            ("IndicatorsProxies", "FK_IndicatorsProxies_NihlIndicators_NihlIndicatorGuid", "NihlIndicatorGuid", "NihlIndicators"),
            ("IndicatorsProxies", "FK_IndicatorsProxies_PhlIndicators_PhlIndicatorGuid", "PhlIndicatorGuid", "PhlIndicators"),
            ("IndicatorsProxies", "FK_IndicatorsProxies_PtaIndicators_PtaIndicatorGuid", "PtaIndicatorGuid", "PtaIndicators"),
            ("IndicatorsProxies", "FK_IndicatorsProxies_PulheemsIndicators_PulheemsIndicatorGuid", "PulheemsIndicatorGuid", "PulheemsIndicators"),
        };

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SetNull only works if every listed dependent column accepts null.
            SetOnDelete(migrationBuilder, ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back restores cascading deletes, so sessions and proxies are removed again
            // along with their examiner or indicator.
            SetOnDelete(migrationBuilder, ReferentialAction.Cascade);
        }

        private static void SetOnDelete(MigrationBuilder migrationBuilder, ReferentialAction onDelete)
        {
            foreach (var link in links)
            {
                // The delete rule of a foreign key can't be altered in place, so each key is
                // dropped and re-added under the same name.
                migrationBuilder.DropForeignKey(name: link.Name, table: link.Table);
                migrationBuilder.AddForeignKey(name: link.Name, table: link.Table, column: link.Column,
                    principalTable: link.PrincipalTable, principalColumn: "Guid", onDelete: onDelete);
            }
        }
    }
}
