using System.Threading.Tasks;
using Bralera.DataProvider.Api;
using Bralera.DataProvider.Api.Requests.Generic;

namespace Bralera.DataProvider.Repository;

/// <summary>Store for one record type.</summary>
public interface IRepository<T>
{
    /// <summary>
    /// Insert returns the stored entities as an array. Update and delete return nothing.
    /// </summary>
    T[] Insert(InsertRequest<T> insertRequest);

    Task<T[]> InsertAsync(InsertRequest<T> insertRequest);

    T[] Get(SearchCriteria<T> searchCriteria = null);

    Task<T[]> GetAsync(SearchCriteria<T> searchCriteria = null);

    void Update(UpdateRequest<T> updateRequest);

    Task UpdateAsync(UpdateRequest<T> updateRequest);

    void Delete(DeleteRequest deleteRequest);

    Task DeleteAsync(DeleteRequest deleteRequest);
}
