/*
 * A repository for user entities whose reads eager-load each user's Examiner. Inserts, updates and
 * deletes come unchanged from the base repository.
 */
using System.Linq.Expressions;
using Bralera.DataProvider.Api;
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Bralera.DataProvider.AmpliDbServer.Context;
using Microsoft.EntityFrameworkCore;

namespace Bralera.DataProvider.AmpliDbServer.Repositories.User;

public class UserRepository : Repository<AmpliDbUser>
{
    /// <summary>
    /// This holds the same context instance given to the base class.
    /// </summary>
    private readonly AmpliDbContext dbContext;

    public UserRepository(AmpliDbContext dbContext) : base(dbContext)
    {
        this.dbContext = dbContext;
    }

    /// <summary>
    /// It works like the base Get with Examiner included. A null searchCriteria returns every user
    /// visible through the query filters, and IncludeDeletedEntities removes those filters for both
    /// users and the included examiners.
    /// </summary>
    public override AmpliDbUser[] Get(SearchCriteria<AmpliDbUser>? searchCriteria = null)
    {
        IQueryable<AmpliDbUser> query = dbContext.Users
            .Include(user => user.Examiner);

        if (searchCriteria?.IncludeDeletedEntities == true)
        {
            query = query.IgnoreQueryFilters();
        }

        var predicate = searchCriteria?.Predicate;

        return predicate == null ? query.ToArray() : query.Where(predicate).ToArray();
    }

    /// <summary>
    /// This is the async form of Get, with the same Include and filter handling.
    /// </summary>
    public override async Task<AmpliDbUser[]> GetAsync(SearchCriteria<AmpliDbUser>? searchCriteria = null)
    {
        IQueryable<AmpliDbUser> query = dbContext.Users
            .Include(user => user.Examiner);

        if (searchCriteria?.IncludeDeletedEntities ?? false)
        {
            query = query.IgnoreQueryFilters();
        }

        return searchCriteria?.Predicate == null ? await query.ToArrayAsync() : await query.Where(searchCriteria.Predicate).ToArrayAsync();
    }
}
