/*
 * A repository for session entities that saves each inserted session on its own and loads sessions
 * together with their tests and examiner. On insert, the session is marked Added, while an
 * attached examiner and its user are marked Unchanged. Saving then writes the session row and
 * refers to the existing examiner and user rows instead of inserting them. Update and delete are
 * inherited from the base repository.
 */
using Bralera.DataProvider.Api;
using Bralera.DataProvider.Api.Requests.Generic;
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Bralera.DataProvider.AmpliDbServer.Context;
using Microsoft.EntityFrameworkCore;

namespace Bralera.DataProvider.AmpliDbServer.Repositories.Session;

public class SessionRepository : Repository<AmpliDbSession>
{
    /// <summary>
    /// This holds the same context instance that was passed to the base class.
    /// </summary>
    private readonly AmpliDbContext dbContext;

    public SessionRepository(AmpliDbContext dbContext) : base(dbContext)
    {
        this.dbContext = dbContext;
    }

    /// <summary>
    /// Null elements are skipped and left out of the result, so [s1, null, s2] returns [s1, s2]
    /// after two separate saves. If a later save throws, the sessions saved before it stay in the
    /// database.
    /// </summary>
    public override AmpliDbSession[] Insert(InsertRequest<AmpliDbSession> insertRequest)
    {
        var returnVal = new List<AmpliDbSession>();

        foreach (var ampliDbSession in insertRequest.Entities)
        {
            if (ampliDbSession == null) continue;

            SetStates(dbContext, ampliDbSession);
            dbContext.SaveChanges();
            returnVal.Add(ampliDbSession);
        }

        return returnVal.ToArray();
    }

    /// <summary>
    /// This is the async form of Insert, with the same skipping of nulls and one save per session.
    /// </summary>
    public override async Task<AmpliDbSession[]> InsertAsync(InsertRequest<AmpliDbSession> insertRequest)
    {
        List<AmpliDbSession> savedSessions = new();

        foreach (var ampliDbSession in insertRequest.Entities)
        {
            if (ampliDbSession == null)
                continue;

            SetStates(dbContext, ampliDbSession);

            await dbContext.SaveChangesAsync();

            savedSessions.Add(ampliDbSession);
        }

        return savedSessions.ToArray();
    }

    private void SetStates(AmpliDbContext dbContext, AmpliDbSession ampliDbSession)
    {
        // Setting the state through Entry tracks only the session itself, so its navigations are
        // handled below.
        dbContext.Entry(ampliDbSession).State = EntityState.Added;

        if (ampliDbSession.Examiner != null)
        {
            if (ampliDbSession.Examiner.User != null)
            {
                dbContext.Entry(ampliDbSession.Examiner.User).State = EntityState.Unchanged;
            }

            dbContext.Entry(ampliDbSession.Examiner).State = EntityState.Unchanged;
        }
    }

    /// <summary>
    /// Tests and Examiner are eager-loaded for every result. IgnoreQueryFilters also removes
    /// filters on those included navigations.
    /// </summary>
    public override AmpliDbSession[] Get(SearchCriteria<AmpliDbSession>? searchCriteria = null)
    {
        IQueryable<AmpliDbSession> query = dbContext.Sessions
            .Include(session => session.Tests)
            .Include(session => session.Examiner);

        if (searchCriteria?.IncludeDeletedEntities == true)
        {
            query = query.IgnoreQueryFilters();
        }

        return searchCriteria?.Predicate == null ? query.ToArray() : query.Where(searchCriteria.Predicate).ToArray();
    }

    public override async Task<AmpliDbSession[]> GetAsync(SearchCriteria<AmpliDbSession>? searchCriteria = null)
    {
        IQueryable<AmpliDbSession> query = dbContext.Sessions
            .Include(session => session.Tests)
            .Include(session => session.Examiner);

        if (searchCriteria?.IncludeDeletedEntities ?? false)
        {
            query = query.IgnoreQueryFilters();
        }

        return searchCriteria?.Predicate == null ? await query.ToArrayAsync() : await query.Where(searchCriteria.Predicate).ToArrayAsync();
    }
}
