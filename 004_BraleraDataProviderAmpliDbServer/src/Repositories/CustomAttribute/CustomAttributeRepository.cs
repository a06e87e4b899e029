/*
 * Reads patient custom attribute rows from the AmpliDb context, in a blocking and an awaitable
 * form that take the same steps. Each call starts from the entity's full set, switches off the
 * model's global query filters when asked, then adds the caller's predicate if there is one and
 * loads the result into an array.
 */
using Bralera.DataProvider.Api;
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Bralera.DataProvider.AmpliDbServer.Context;
using Microsoft.EntityFrameworkCore;

namespace Bralera.DataProvider.AmpliDbServer.Repositories.CustomAttribute;
   
    public class CustomAttributeRepository : Repository<AmpliDbPatientCustomAttribute>
    {
        private readonly AmpliDbContext dbContext;

        public CustomAttributeRepository(AmpliDbContext dbContext) : base(dbContext)
        {
            this.dbContext = dbContext;
        }

        /// <summary>
        /// A null searchCriteria acts like one with no predicate and filters left on, so every row
        /// the global filters allow is returned.
        /// </summary>
        public override AmpliDbPatientCustomAttribute[] Get(SearchCriteria<AmpliDbPatientCustomAttribute>? searchCriteria = default)
        {
            var queriable = dbContext.Set<AmpliDbPatientCustomAttribute>().AsQueryable();
            
            if (searchCriteria?.IncludeDeletedEntities == true)
            {
                // IgnoreQueryFilters drops every global query filter configured for this entity,
                // so rows those filters would hide are returned as well; the `== true` test treats
                // a null criteria and a false flag alike.
                queriable = queriable.IgnoreQueryFilters();
            }
            
            if (searchCriteria?.Predicate == null)
            {
                return queriable.ToArray();
            }

            return queriable.Where(searchCriteria.Predicate).ToArray();
        }

        public override async Task<AmpliDbPatientCustomAttribute[]> GetAsync(SearchCriteria<AmpliDbPatientCustomAttribute>? searchCriteria = default)
        {
            var queriable = dbContext.Set<AmpliDbPatientCustomAttribute>().AsQueryable();
            
            // Same test as in Get, written with `?? false` so that a null criteria counts as
            // false.
            if (searchCriteria?.IncludeDeletedEntities ?? false)
            {
                queriable = queriable.IgnoreQueryFilters();
            }
            
            if (searchCriteria?.Predicate == null)
            {
                return await queriable.ToArrayAsync();
            }

            return await queriable.Where(searchCriteria.Predicate).ToArrayAsync();
        }
    }
