/*
 * Reads instrument verification records with their Examiner eagerly loaded. Get and GetAsync start
 * from InstrumentVerifications, lift the global query filters when deleted entities are requested,
 * and then branch. Without a predicate they apply their own IsDeleted test. With a predicate they
 * apply only the caller's expression.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Bralera.DataProvider.Api;
using Bralera.DataProvider.Api.Requests.Generic;
using Bralera.DataProvider.AmpliDb.Shared;
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Bralera.DataProvider.AmpliDbServer.Context;
using Microsoft.EntityFrameworkCore;

namespace Bralera.DataProvider.AmpliDbServer.Repositories.InstrumentVerification
{
    public class InstrumentVerificationRepository: Repository<AmpliDbInstrumentVerification>
    {
        private readonly AmpliDbContext dbContext;

        public InstrumentVerificationRepository(AmpliDbContext dbContext) : base(dbContext)
        {
            this.dbContext = dbContext;
        }


        public override AmpliDbInstrumentVerification[] Get(SearchCriteria<AmpliDbInstrumentVerification>? searchCriteria = null)
        {
            var data = dbContext.InstrumentVerifications
                                            .Include(instrumentVerification => instrumentVerification.Examiner)
                                            .AsQueryable();

            // Kept in a local because the no-predicate query below reads it as well as the filter
            // decision.
            var includeDeleted = searchCriteria?.IncludeDeletedEntities == true;
            if (includeDeleted)
            {
                data = data.IgnoreQueryFilters();
            }
            
            // Without a predicate, only rows whose IsDeleted is false are returned, unless deleted
            // rows are asked for.
            if (searchCriteria?.Predicate == null)
            {
                // includeDeleted is captured into the expression, so when it is true the condition
                // holds for every row and nothing is dropped.
                return data.Where(instrumentVerification => includeDeleted || instrumentVerification.IsDeleted == false).ToArray();
            }

            // A supplied predicate replaces the IsDeleted test, so which deleted rows come back
            // depends on that predicate and on any model filters still active.
            return data.Where(searchCriteria.Predicate).ToArray();
        }

        public override async Task<AmpliDbInstrumentVerification[]> GetAsync(SearchCriteria<AmpliDbInstrumentVerification>? searchCriteria = null)
        {
            var data = dbContext.InstrumentVerifications
                                 .Include(instrumentVerification => instrumentVerification.Examiner)
                                 .AsQueryable();

            // Null criteria give false here, so deleted rows stay excluded, as in Get.
            var includeDeleted = searchCriteria?.IncludeDeletedEntities ?? false;
            if (includeDeleted)
            {
                data = data.IgnoreQueryFilters();
            }

            if (searchCriteria?.Predicate == null)
            {
                return await data.Where(instrumentVerification => includeDeleted || instrumentVerification.IsDeleted == false)
                                 .ToArrayAsync();
            }

            return await data.Where(searchCriteria.Predicate)
                             .ToArrayAsync();
        }
    }
}
