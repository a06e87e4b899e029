using System.Linq;
using Bralera.DataProvider.Api.Requests.Custom;
using Bralera.DataProvider.AmpliDb.Shared.Model;

namespace Bralera.DataProvider.AmpliDb.Shared.Helpers.Repository.QueryBuilder;

public static class PatientRepositoryHelper
{
    /// <summary>
    /// Filters by the request's predicate and narrows to its page of patients ordered by name.
    /// </summary>
    public static void AppendPaginationQuery<T>(ref IQueryable<T> query, PagePatientsRequest<T> request) where T : AmpliDbPatient
    {
        if (request.Predicate != null)
        {
            query = query.Where(request.Predicate);
        }

        query = query.OrderBy(patient => patient.LastName)
            .ThenBy(patient => patient.FirstName)
            .ThenBy(patient => patient.Guid)
            .Skip(request.PageIndex * request.PageSize)
            .Take(request.PageSize);
    }
}
