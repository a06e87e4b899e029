/*
 * Script for a view of patient identifiers with the shared record columns; its name is fixed
 * rather than taken from InitializerName.
 */
namespace Bralera.DataProvider.AmpliDbServer.Context.Initializers.Views
{
    internal class PatientIdentifierView : InitializerConfiguration
    {
        internal override string InitializerSchema => "USE ObdeVex;CREATE VIEW PatientIdentifierView AS SELECT Guid,PatientIdentifier,CreateDate,DeletionTimestamp,Id,IsDeleted,UpdateDate FROM Patients;";
    }
}
