/*
 * Abstract base that adds shared SQL text for function initializers: table and column names, "1"
 * as the true literal and <> as the inequality operator; it adds nothing to override.
 */
namespace Bralera.DataProvider.AmpliDbServer.Context.Initializers
{
    internal abstract class FunctionInitializerConfiguration : InitializerConfiguration
    {
        internal const string Patients = "Patients";
        internal const string Sessions = "Sessions";
        internal const string Tests = "Tests";
        internal const string TimeOfTest = "TimeOfTest";
        internal const string SessionGuid = "SessionGuid";
        internal const string PatientGuid = "PatientGuid";
        internal const string BooleanTrueValue = "1";
        internal const string NotOperator = "<>";
    }
}
