/*
 * Reads indicator proxy rows from the Entity Framework context with six related indicator
 * navigations eagerly loaded. Get and GetAsync build the same query. They start from
 * IndicatorsProxies with the includes, lift the model's global query filters when deleted entities
 * are requested, and then apply the caller's predicate if there is one. The two methods differ
 * only in whether the array is materialized synchronously or with ToArrayAsync.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Bralera.DataProvider.Api;
using Bralera.DataProvider.Api.Requests.Generic;
using Bralera.DataProvider.AmpliDb.Shared;
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;
using Bralera.DataProvider.AmpliDbServer.Context;
using Bralera.Audiometry.StaticData.Model;

namespace Bralera.DataProvider.AmpliDbServer.Repositories.Indicators
{
    public class IndicatorsRepository : Repository<AmpliDbIndicatorsProxy>
    {
        /// <summary>
        /// The same context passed to the base constructor; the overrides use it to reach the typed
        /// IndicatorsProxies set.
        /// </summary>
        private readonly AmpliDbContext dbContext;

        public IndicatorsRepository(AmpliDbContext dbContext) : base(dbContext)
        {
            this.dbContext = dbContext;
        }


        public override AmpliDbIndicatorsProxy[] Get(SearchCriteria<AmpliDbIndicatorsProxy>? searchCriteria = null)
        {
            var data = dbContext.IndicatorsProxies
                                .Include(indicators => indicators.AmpliDbFireServiceIndicator)
                                .Include(indicators => indicators.AmpliDbHseIndicator)
                                .Include(indicators => indicators.AmpliDbNihlIndicator)
                                .Include(indicators => indicators.AmpliDbPhlIndicator)
                                .Include(indicators => indicators.AmpliDbPtaIndicator)
                                .Include(indicators => indicators.AmpliDbPulheemsIndicator)
                                .AsQueryable();

            // IgnoreQueryFilters drops every global filter the model defines for this query, not
            // just one; a null searchCriteria counts as false, so the filters stay.
            if (searchCriteria?.IncludeDeletedEntities == true)
            {
                data = data.IgnoreQueryFilters();
            }

            // With null criteria or a null predicate, every row that passes the remaining filters
            // is returned.
            if (searchCriteria?.Predicate == null)
            {
                return data.ToArray();
            }

            return data.Where(searchCriteria.Predicate).ToArray();
        }

        public override async Task<AmpliDbIndicatorsProxy[]> GetAsync(SearchCriteria<AmpliDbIndicatorsProxy>? searchCriteria = null)
        {
            var data = dbContext.IndicatorsProxies
                                .Include(indicators => indicators.AmpliDbFireServiceIndicator)
                                .Include(indicators => indicators.AmpliDbHseIndicator)
                                .Include(indicators => indicators.AmpliDbNihlIndicator)
                                .Include(indicators => indicators.AmpliDbPhlIndicator)
                                .Include(indicators => indicators.AmpliDbPtaIndicator)
                                .Include(indicators => indicators.AmpliDbPulheemsIndicator)
                                .AsQueryable();

            // The ?? false form gives the same result as the == true test in Get: null criteria
            // leave the filters in place.
            if (searchCriteria?.IncludeDeletedEntities ?? false)
            {
                data = data.IgnoreQueryFilters();
            }

            if (searchCriteria?.Predicate == null)
            {
                return await data.ToArrayAsync();
            }

            return await data.Where(searchCriteria.Predicate)
                             .ToArrayAsync();
        }
    }
}
