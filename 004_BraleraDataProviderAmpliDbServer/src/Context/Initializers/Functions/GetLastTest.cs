/*
 * Defines a database function that takes a patient Guid and returns the Guid of that patient's
 * latest test that is not deleted. It finds the test by joining tests to sessions to patients.
 */
using Bralera.DataProvider.AmpliDb.Shared.Model;

namespace Bralera.DataProvider.AmpliDbServer.Context.Initializers.Functions;

internal class GetLastTest : FunctionInitializerConfiguration
{
    /// <summary>
    /// Sorting by TimeOfTest descending with LIMIT 1 picks the newest test. If the patient has no
    /// matching test, the subquery, and so the function, returns NULL.
    /// </summary>
    internal override string InitializerSchema => $@"CREATE FUNCTION {InitializerName}(PatientGuid char(36))
            RETURNS char(36) DETERMINISTIC
            RETURN
            (SELECT {Tests}.{nameof(Guid)}
            FROM {Tests}
            JOIN {Sessions} ON {Tests}.{SessionGuid} = {Sessions}.{nameof(Guid)}
            JOIN {Patients} ON {Sessions}.{PatientGuid} = {Patients}.{nameof(Guid)}
            WHERE {Patients}.{nameof(Guid)} = PatientGuid
            AND {Tests}.{nameof(AmpliDbObject.IsDeleted)} {NotOperator} 1
            ORDER BY {Tests}.{TimeOfTest} DESC
            LIMIT 1);";
}
