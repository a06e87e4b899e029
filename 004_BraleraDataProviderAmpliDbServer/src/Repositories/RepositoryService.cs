/*
 * Routes data-service calls to the IRepository<T> registered in the dependency-injection container
 * for each entity type. Convenience overloads that take Guids, items or a predicate wrap them in
 * the matching request object and forward it to the request-based overload. That overload resolves
 * the repository and returns its result or task unchanged. Overloads for ITest types add a session
 * to the Tests request variants. A repository is resolved on every call, so its lifetime follows
 * its container registration.
 */
using System.Linq.Expressions;
using Bralera.DataProvider.Api;
using Bralera.DataProvider.Api.Requests.Custom;
using Bralera.DataProvider.Api.Requests.Generic;
using Bralera.DataProvider.Repository;
using Bralera.DataProvider.Service;
using Microsoft.Extensions.DependencyInjection;

namespace Bralera.DataProvider.AmpliDbServer.Repositories;

public class RepositoryService : IDataService
{
    /// <summary>
    /// Repositories are resolved from this provider per call rather than held as fields.
    /// </summary>
    private readonly IServiceProvider serviceProvider;

    public RepositoryService(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    /// <summary>
    /// The request is built with only EntityGuids set, so ShouldDeletePermanently keeps its
    /// default.
    /// </summary>
    public void Delete<T>(params Guid[] ids)
    {
        Delete<T>(new DeleteRequest { EntityGuids = ids });
    }

    public void Delete<T>(DeleteRequest deleteRequest)
    {
        var repo = ResolveRepository<T>();

        repo.Delete(deleteRequest);
    }

    /// <summary>
    /// The repository's task is returned without awaiting. A resolution failure therefore throws
    /// synchronously, while repository validation errors surface in the task.
    /// </summary>
    public Task DeleteAsync<T>(params Guid[] ids)
    {
        return DeleteAsync<T>(new DeleteRequest { EntityGuids = ids });
    }

    public Task DeleteAsync<T>(DeleteRequest deleteRequest)
    {
        var repo = ResolveRepository<T>();

        return repo.DeleteAsync(deleteRequest);
    }

    /// <summary>
    /// With no predicate, null criteria go straight to the repository. Otherwise the predicate is
    /// wrapped in a SearchCriteria whose IncludeDeletedEntities keeps its default.
    /// </summary>
    public T[] Get<T>(Expression<Func<T, bool>>? predicate = null)
    {
        if (predicate == null)
        {
            var repo = ResolveRepository<T>();

            return repo.Get(null);
        }
        return Get(new SearchCriteria<T> { Predicate = predicate });
    }

    public T[] Get<T>(SearchCriteria<T> searchCriteria)
    {
        var repo = ResolveRepository<T>();

        return repo.Get(searchCriteria);
    }

    /// <summary>
    /// The predicate, which may be null, travels inside the Tests request together with the session
    /// instead of taking the null shortcut of the plain overload.
    /// </summary>
    public T[] Get<T>(ISession session, Expression<Func<T, bool>>? predicate = null) where T : ITest
    {
        return Get(new SearchTestsRequest<T>
        {
            Predicate = predicate,
            Session = session
        });
    }

    public T[] Get<T>(SearchTestsRequest<T> searchCriteria) where T : ITest
    {
        var repo = ResolveRepository<T>();

        return repo.Get(searchCriteria);
    }

    public Task<T[]> GetAsync<T>(ISession session, Expression<Func<T, bool>>? predicate = null) where T : ITest
    {
        return GetAsync(new SearchTestsRequest<T>
        {
            Predicate = predicate,
            Session = session
        });
    }

    /// <summary>
    /// This mirrors the sync Get: a null predicate skips building a SearchCriteria.
    /// </summary>
    public Task<T[]> GetAsync<T>(Expression<Func<T, bool>>? predicate = null)
    {
        if (predicate == null)
        {
            var repo = ResolveRepository<T>();

            return repo.GetAsync(null);
        }
        return GetAsync(new SearchCriteria<T> { Predicate = predicate });
    }

    public Task<T[]> GetAsync<T>(SearchCriteria<T> searchCriteria)
    {
        var repo = ResolveRepository<T>();

        return repo.GetAsync(searchCriteria);
    }

    public Task<T[]> GetAsync<T>(SearchTestsRequest<T> searchCriteria) where T : ITest
    {
        var repo = ResolveRepository<T>();

        return repo.GetAsync(searchCriteria);
    }

    /// <summary>
    /// With no arguments, Entities is an empty array, and the repository's entity check decides
    /// whether that is accepted.
    /// </summary>
    public T[] Insert<T>(params T[] items)
    {
        return Insert<T>(new InsertRequest<T> { Entities = items });
    }

    /// <summary>
    /// The explicit type argument together with InsertTestsRequest selects the Tests overload
    /// below.
    /// </summary>
    public T[] Insert<T>(ISession session, params T[] items) where T : ITest
    {
        return Insert<T>(new InsertTestsRequest<T> { Entities = items, Session = session });
    }

    public T[] Insert<T>(InsertRequest<T> insertRequest)
    {
        var repo = ResolveRepository<T>();

        return repo.Insert(insertRequest);
    }

    public T[] Insert<T>(InsertTestsRequest<T> insertRequest) where T : ITest
    {
        var repo = ResolveRepository<T>();

        return repo.Insert(insertRequest);
    }

    public Task<T[]> InsertAsync<T>(ISession session, params T[] items) where T : ITest
    {
        return InsertAsync(new InsertTestsRequest<T> { Entities = items, Session = session });
    }

    public Task<T[]> InsertAsync<T>(params T[] items)
    {
        return InsertAsync(new InsertRequest<T> { Entities = items });
    }

    public Task<T[]> InsertAsync<T>(InsertRequest<T> insertRequest)
    {
        var repo = ResolveRepository<T>();

        return repo.InsertAsync(insertRequest);
    }

    public Task<T[]> InsertAsync<T>(InsertTestsRequest<T> insertRequest) where T : ITest
    {
        var repo = ResolveRepository<T>();

        return repo.InsertAsync(insertRequest);
    }

    /// <summary>
    /// Only Entities is set on the request. Validation is left to the repository.
    /// </summary>
    public void Update<T>(params T[] items)
    {
        Update(new UpdateRequest<T> { Entities = items });
    }

    public void Update<T>(ISession session, params T[] items) where T : ITest
    {
        Update(new UpdateTestsRequest<T> { Entities = items, Session = session });
    }

    public void Update<T>(UpdateTestsRequest<T> updateRequest) where T : ITest
    {
        var repo = ResolveRepository<T>();

        repo.Update(updateRequest);
    }

    public void Update<T>(UpdateRequest<T> updateRequest)
    {
        var repo = ResolveRepository<T>();

        repo.Update(updateRequest);
    }

    public Task UpdateAsync<T>(params T[] items)
    {
        return UpdateAsync(new UpdateRequest<T> { Entities = items });
    }

    /// <summary>
    /// The session is copied into the Tests request alongside the items.
    /// </summary>
    public Task UpdateAsync<T>(ISession session, params T[] items) where T : ITest
    {
        return UpdateAsync(new UpdateTestsRequest<T> { Entities = items, Session = session });
    }

    public Task UpdateAsync<T>(UpdateRequest<T> updateRequest)
    {
        var repo = ResolveRepository<T>();

        return repo.UpdateAsync(updateRequest);
    }

    public Task UpdateAsync<T>(UpdateTestsRequest<T> updateRequest) where T : ITest
    {
        var repo = ResolveRepository<T>();

        return repo.UpdateAsync(updateRequest);
    }

    /// <summary>
    /// GetRequiredService throws InvalidOperationException when IRepository&lt;T&gt; has no
    /// registration.
    /// </summary>
    private IRepository<T> ResolveRepository<T>()
    {
        var repo = serviceProvider.GetRequiredService<IRepository<T>>();
        if (repo == null)
        {
            throw new ArgumentOutOfRangeException($"IRepository<{typeof(T)}> is not registered within the container.");
        }

        return repo;
    }
}
