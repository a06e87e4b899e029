/*
 * Reads examiner rows from the AmpliDb context, synchronously or asynchronously, with the same
 * steps as the custom attribute reads. Global query filters are skipped only when the criteria ask
 * for deleted entities, and the predicate, when given, is added to the query before it runs and
 * the rows are loaded into an array.
 */
using Bralera.DataProvider.Api;
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Bralera.DataProvider.AmpliDbServer.Context;
using Microsoft.EntityFrameworkCore;

namespace Bralera.DataProvider.AmpliDbServer.Repositories.Examiner;
   
    public class ExaminerRepository : Repository<AmpliDbExaminer>
    {
        private readonly AmpliDbContext dbContext;

        public ExaminerRepository(AmpliDbContext dbContext) : base(dbContext)
        {
            this.dbContext = dbContext;
        }

        public override AmpliDbExaminer[] Get(SearchCriteria<AmpliDbExaminer>? searchCriteria = default)
        {
            var queriable = dbContext.Set<AmpliDbExaminer>().AsQueryable();

            if (searchCriteria?.IncludeDeletedEntities == true)
            {
                queriable = queriable.IgnoreQueryFilters();
            }
            
            if (searchCriteria?.Predicate == null)
            {
                return queriable.ToArray();
            }

            return queriable.Where(searchCriteria.Predicate).ToArray();
        }

        /// <summary>
        /// Unlike Get, this parameter has no default, so callers must pass a value. Null is still
        /// accepted and returns all rows the global filters allow.
        /// </summary>
        public override async Task<AmpliDbExaminer[]> GetAsync(SearchCriteria<AmpliDbExaminer>? searchCriteria)
        {
            var queriable = dbContext.Set<AmpliDbExaminer>().AsQueryable();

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
