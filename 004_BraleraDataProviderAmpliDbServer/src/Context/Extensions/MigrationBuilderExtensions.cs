/*
 * Adds migration steps that drop and recreate SQL functions, helper tables and views from
 * initializer classes. Each group has a fixed list of initializer types. For each type in list
 * order, an instance is made and its drop statement and its create statement are emitted as raw
 * SQL in the migration transaction. Callers choose which groups to rebuild, and in what order, by
 * calling the three methods.
 */
using Bralera.DataProvider.AmpliDbServer.Context.Initializers;
using Bralera.DataProvider.AmpliDbServer.Context.Initializers.Functions;
using Bralera.DataProvider.AmpliDbServer.Context.Initializers.Tables;
using Bralera.DataProvider.AmpliDbServer.Context.Initializers.Views;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Bralera.DataProvider.AmpliDbServer.Context.Extensions;

internal static class MigrationBuilderExtensions
{
    /// <summary>
    /// Each array is processed in its own order. An entry whose SQL refers to another object in the
    /// same group must come after that object.
    /// </summary>
    private static readonly Type[] FunctionsConfigurationsArray = new Type[]
        {
            typeof(GetLastTest),
            typeof(GetMaxPtaOrder)
        };

    private static readonly Type[] TablesConfigurationsArray = new Type[]
        {
            typeof(HseOrder),
        };

    private static readonly Type[] ViewsConfigurationsArray = new Type[]
        {
            typeof(IndicatorsView),
            typeof(ExtendedPatientsCustomAttributesNamesAndValuesView),
            typeof(ExtendedPatientsView),
            typeof(PatientIdentifierView),
            typeof(PatientSuggestionDataView)
        };

    public static MigrationBuilder RecreateFunctions(this MigrationBuilder migrationBuilder)
    {
        foreach (var initializerConfiguration in GetInitializersInstances(FunctionsConfigurationsArray))
        {
            if (initializerConfiguration is not null)
            {
                // The drop comes first so the migration can run again over an existing object.
                // Without it, the create statement would fail because the name already exists.
                migrationBuilder.Sql($"DROP FUNCTION IF EXISTS {initializerConfiguration.InitializerName};", suppressTransaction: false);
                migrationBuilder.Sql(initializerConfiguration.InitializerSchema, false);
            }
        }

        return migrationBuilder;
    }

    public static MigrationBuilder RecreateTables(this MigrationBuilder migrationBuilder)
    {
        foreach (var initializerConfiguration in GetInitializersInstances(TablesConfigurationsArray))
        {
            if (initializerConfiguration is not null)
            {
                migrationBuilder.Sql($"DROP TABLE IF EXISTS {initializerConfiguration.InitializerName};", suppressTransaction: false);
                migrationBuilder.Sql(initializerConfiguration.InitializerSchema, false);
            }
        }

        return migrationBuilder;
    }

    public static MigrationBuilder RecreateViews(this MigrationBuilder migrationBuilder)
    {
        foreach (var initializerConfiguration in GetInitializersInstances(ViewsConfigurationsArray))
        {
            if (initializerConfiguration is not null)
            {
                // A table is dropped as well as a view, so a name that was once created as a table
                // can be replaced by a view.
                migrationBuilder.Sql($"DROP TABLE IF EXISTS {initializerConfiguration.InitializerName};", suppressTransaction: false);
                migrationBuilder.Sql($"DROP VIEW IF EXISTS {initializerConfiguration.InitializerName};", suppressTransaction: false);
                migrationBuilder.Sql(initializerConfiguration.InitializerSchema, false);
            }
        }

        return migrationBuilder;
    }

    /// <summary>
    /// The types are enumerated lazily, one new instance per type. A type that does not derive from
    /// InitializerConfiguration yields null, and the callers skip it.
    /// </summary>
    private static IEnumerable<InitializerConfiguration?> GetInitializersInstances(IEnumerable<Type> configurationsTypesOrder)
    {
        foreach (var configurationType in configurationsTypesOrder)
        {
            yield return Activator.CreateInstance(configurationType) as InitializerConfiguration;
        }
    }
}
