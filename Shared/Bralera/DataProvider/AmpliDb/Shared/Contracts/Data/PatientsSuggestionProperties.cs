using System.Collections.Generic;
using Bralera.DataProvider.AmpliDb.Shared.Model;

namespace Bralera.DataProvider.AmpliDb.Shared.Contracts.Data;

/// <summary>
/// Patient columns whose stored values are offered as suggestions, by column name and label.
/// </summary>
public static class PatientsSuggestionProperties
{
    public static readonly IReadOnlyDictionary<string, string> SuggestionProperties = new Dictionary<string, string>
    {
        { nameof(AmpliDbPatient.City), "City" },
        { nameof(AmpliDbPatient.Company), "Company" },
        { nameof(AmpliDbPatient.Department), "Department" },
        { nameof(AmpliDbPatient.EmploymentStatus), "Employment status" },
        { nameof(AmpliDbPatient.JobTitle), "Job title" },
        { nameof(AmpliDbPatient.Location), "Location" }
    };
}
