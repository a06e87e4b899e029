/*
 * Script for a view with one row per patient that has at least one custom attribute value, holding
 * those name and value pairs as a JSON array; the inner joins leave out patients with no values.
 */
namespace Bralera.DataProvider.AmpliDbServer.Context.Initializers.Views
{
    internal class ExtendedPatientsCustomAttributesNamesAndValuesView : InitializerConfiguration
    {
        internal override string InitializerSchema => @$"USE ObdeVex;
       CREATE VIEW {InitializerName} AS

       SELECT Patients.Guid AS PatientGuid,
              JSON_ARRAYAGG(
                  JSON_OBJECT(
                'Name', PatientCustomAttributes.Name,
                'Value', PatientCustomAttributesValues.Value
                )
              ) AS CustomAttributes

       FROM Patients

       JOIN PatientCustomAttributesValues ON
              PatientCustomAttributesValues.PatientGuid = Patients.Guid
       JOIN PatientCustomAttributes ON
              PatientCustomAttributes.Guid = PatientCustomAttributesValues.AttributeGuid

       GROUP BY Patients.Guid";
    }
}
