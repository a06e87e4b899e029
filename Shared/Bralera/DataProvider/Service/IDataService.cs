using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Bralera.DataProvider.Api;
using Bralera.DataProvider.Api.Requests.Custom;
using Bralera.DataProvider.Api.Requests.Generic;

namespace Bralera.DataProvider.Service;

/// <summary>Reads and writes records of any type through the repository registered for it.</summary>
public interface IDataService
{
    /// <summary>
    /// With no ids given, params passes an empty array, not null.
    /// </summary>
    void Delete<T>(params Guid[] ids);

    void Delete<T>(DeleteRequest deleteRequest);

    Task DeleteAsync<T>(params Guid[] ids);

    Task DeleteAsync<T>(DeleteRequest deleteRequest);

    T[] Get<T>(Expression<Func<T, bool>> predicate = null);

    T[] Get<T>(SearchCriteria<T> searchCriteria);

    /// <summary>
    /// The session overloads require T to implement ITest.
    /// </summary>
    T[] Get<T>(ISession session, Expression<Func<T, bool>> predicate = null) where T : ITest;

    T[] Get<T>(SearchTestsRequest<T> searchCriteria) where T : ITest;

    Task<T[]> GetAsync<T>(ISession session, Expression<Func<T, bool>> predicate = null) where T : ITest;

    Task<T[]> GetAsync<T>(Expression<Func<T, bool>> predicate = null);

    Task<T[]> GetAsync<T>(SearchCriteria<T> searchCriteria);

    /// <summary>
    /// Overloads are chosen at compile time. A caller with an unconstrained T, such as
    /// GenericController, binds to GetAsync(SearchCriteria) even when the runtime object is a
    /// SearchTestsRequest.
    /// </summary>
    Task<T[]> GetAsync<T>(SearchTestsRequest<T> searchCriteria) where T : ITest;

    T[] Insert<T>(params T[] items);

    T[] Insert<T>(ISession session, params T[] items) where T : ITest;

    T[] Insert<T>(InsertRequest<T> insertRequest);

    T[] Insert<T>(InsertTestsRequest<T> insertRequest) where T : ITest;

    Task<T[]> InsertAsync<T>(ISession session, params T[] items) where T : ITest;

    Task<T[]> InsertAsync<T>(params T[] items);

    Task<T[]> InsertAsync<T>(InsertRequest<T> insertRequest);

    Task<T[]> InsertAsync<T>(InsertTestsRequest<T> insertRequest) where T : ITest;

    void Update<T>(params T[] items);

    void Update<T>(ISession session, params T[] items) where T : ITest;

    void Update<T>(UpdateTestsRequest<T> updateRequest) where T : ITest;

    void Update<T>(UpdateRequest<T> updateRequest);

    Task UpdateAsync<T>(params T[] items);

    Task UpdateAsync<T>(ISession session, params T[] items) where T : ITest;

    Task UpdateAsync<T>(UpdateRequest<T> updateRequest);

    Task UpdateAsync<T>(UpdateTestsRequest<T> updateRequest) where T : ITest;
}
