/*
 * Defines a database function returning the highest PtaOrder in IndicatorsView, or NULL when the
 * view is empty.
 */
namespace Bralera.DataProvider.AmpliDbServer.Context.Initializers.Functions;

internal class GetMaxPtaOrder : FunctionInitializerConfiguration
{
    internal override string InitializerSchema => $@"CREATE FUNCTION {InitializerName}()
            RETURNS INT DETERMINISTIC
            RETURN (SELECT MAX(PtaOrder) FROM IndicatorsView);";
}
