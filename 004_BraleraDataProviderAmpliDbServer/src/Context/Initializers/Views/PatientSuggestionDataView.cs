/*
 * Script for a view of Patients whose columns are the suggestion property keys followed by the
 * public property names of AmpliDbObject, both gathered at each read.
 */
using Bralera.DataProvider.AmpliDb.Shared.Contracts.Data;
using Bralera.DataProvider.AmpliDb.Shared.Model;

namespace Bralera.DataProvider.AmpliDbServer.Context.Initializers.Views
{
    internal class PatientSuggestionDataView : InitializerConfiguration
    {
        internal override string InitializerSchema => @$"USE ObdeVex;
            CREATE VIEW {InitializerName} AS
            SELECT {string.Join(',', ColumnsToSelect)} FROM Patients;";

        private IEnumerable<string> AmpliDbObjectColumnNames =>
            typeof(AmpliDbObject)
                .GetProperties()
                .Select(item => item.Name);

        /// <summary>
        /// Union drops duplicates, so a key that is also a base property is selected only once.
        /// </summary>
        private IEnumerable<string> ColumnsToSelect =>
            PatientsSuggestionPropertiesColumnNames.Union(AmpliDbObjectColumnNames);

        private IEnumerable<string> PatientsSuggestionPropertiesColumnNames => PatientsSuggestionProperties
                .SuggestionProperties
                .Select(item => item.Key);
    }
}
