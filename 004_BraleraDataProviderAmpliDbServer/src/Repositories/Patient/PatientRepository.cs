/*
 * Repository for patient entities of any type T that derives from AmpliDbPatient. Reads send
 * PagePatientsRequest criteria to private overloads that let PatientRepositoryHelper append
 * paging; other criteria take the usual path of filter lifting plus an optional predicate. Updates
 * clear each session's Patient reference, mark the patient Modified and save it. Deletes read the
 * matching patients untracked and attach a fresh stub for each in the Deleted state, then save
 * once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Bralera.DataProvider.Api.Requests.Custom;
using Bralera.DataProvider.Api.Requests.Generic;
using Bralera.DataProvider.AmpliDb.Shared.Helpers.Repository.QueryBuilder;
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;
using Bralera.DataProvider.AmpliDbServer.Context;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Bralera.DataProvider.AmpliDbServer.Repositories.Patient
{
    public class PatientRepository<T> : Repository<T> where T: AmpliDbPatient, new()
    {
        private readonly AmpliDbContext dbContext;

        public PatientRepository(AmpliDbContext dbContext) : base(dbContext)
        {
            this.dbContext = dbContext;
        }


        /// <summary>
        /// Checks the request before touching the context: a null request throws
        /// ArgumentNullException, and a guid list rejected by IsCollectionNullOrEmpty throws
        /// ArgumentOutOfRangeException. Guids that match no patient are skipped without error.
        /// </summary>
        public override void Delete(DeleteRequest deleteRequest)
        {
            if (deleteRequest == null)
            {
                throw new ArgumentNullException(nameof(deleteRequest));
            }

            if (IsCollectionNullOrEmpty(deleteRequest.EntityGuids))
            {
                throw new ArgumentOutOfRangeException("EntityGuids");
            }

            DeleteEntities(deleteRequest.EntityGuids, dbContext, deleteRequest.ShouldDeletePermanently);
            // DeleteEntities only sets entry states; this single SaveChanges writes every pending
            // delete.
            dbContext.SaveChanges();
        }

        public override async Task DeleteAsync(DeleteRequest deleteRequest)
        {
            if (deleteRequest == null)
            {
                throw new ArgumentNullException(nameof(deleteRequest));
            }

            if (IsCollectionNullOrEmpty(deleteRequest.EntityGuids))
            {
                throw new ArgumentOutOfRangeException("EntityGuids");
            }

            DeleteEntities(deleteRequest.EntityGuids, dbContext, deleteRequest.ShouldDeletePermanently);
            await dbContext.SaveChangesAsync();
        }

        public override T[] Get(Api.SearchCriteria<T>? searchCriteria = null)
        {
            // Paging requests are a subtype of SearchCriteria and go to the private overload
            // instead of the predicate path below.
            if (searchCriteria is PagePatientsRequest<T> pagePatientsRequest)
            {
                return Get(pagePatientsRequest);
            }

            // No Include is applied, so related data such as AmpliSessions is not eagerly loaded
            // by this query.
            var data = dbContext.Set<T>().AsQueryable();
            if (searchCriteria?.IncludeDeletedEntities == true)
            {
                data = data.IgnoreQueryFilters();
            }

            if (searchCriteria?.Predicate == null)
            {
                return data.ToArray();
            }

            return data.Where(searchCriteria.Predicate).ToArray();
        }

        public override async Task<T[]> GetAsync(Api.SearchCriteria<T>? searchCriteria = null)
        {
            if (searchCriteria is PagePatientsRequest<T> pagePatientsRequest)
            {
                return await GetAsync(pagePatientsRequest);
            }

            var data = dbContext.Set<T>().AsQueryable();
            if (searchCriteria?.IncludeDeletedEntities ?? false)
            {
                data = data.IgnoreQueryFilters();
            }

            if (searchCriteria?.Predicate == null)
            {
                return await data.ToArrayAsync();
            }

            return await data.Where(searchCriteria.Predicate).ToArrayAsync();
        }

        public override void Update(UpdateRequest<T> updateRequest)
        {
            if (updateRequest == null)
            {
                throw new ArgumentNullException(nameof(updateRequest));
            }

            if (IsCollectionNullOrEmpty(updateRequest.Entities))
            {
                throw new ArgumentOutOfRangeException("Entities");
            }

            // SaveChanges runs inside the loop, so each entity is written by its own save; if a
            // later one fails, the earlier ones are already persisted.
            foreach (var item in updateRequest.Entities)
            {
                AvoidPatientSessionPatientRelationConflict(item);
                // Setting the state attaches the item if it is untracked and marks all of its
                // properties for update.
                dbContext.Entry(item).State = EntityState.Modified;
                dbContext.SaveChanges();
            }
        }

        public override async Task UpdateAsync(UpdateRequest<T> updateRequest)
        {
            if (updateRequest == null)
            {
                throw new ArgumentNullException(nameof(updateRequest));
            }

            if (IsCollectionNullOrEmpty(updateRequest.Entities))
            {
                throw new ArgumentOutOfRangeException("Entities");
            }

            foreach (var item in updateRequest.Entities)
            {
                AvoidPatientSessionPatientRelationConflict(item);
                dbContext.Entry(item).State = EntityState.Modified;
                await dbContext.SaveChangesAsync();
            }
        }


        /// <summary>
        /// Sets Patient to null on every session of the item before it is marked Modified.
        /// AmpliSessions must be non-null, since a foreach over a null collection throws.
        /// </summary>
        private void AvoidPatientSessionPatientRelationConflict(T item)
        {
            foreach (AmpliDbSession s in item.AmpliSessions)
            {
                s.Patient = null;
            }
        }

        /// <summary>
        /// Reads the matching patients, including rows hidden by query filters. Because the read
        /// uses AsNoTracking, attaching the new stubs with the same keys does not clash with the
        /// rows just loaded.
        /// </summary>
        private void DeleteEntities(Guid[] guids, AmpliDbContext dbContext, bool deletePermamently)
        {
            var entitiesToDelete = dbContext.Set<AmpliDbPatient>()
                                            .AsNoTracking()
                                            .IgnoreQueryFilters()
                                            .Where(patient => guids.Contains(patient.Guid))
                                            .ToArray();

            foreach (var patient in entitiesToDelete)
            {
                // The stub carries only Guid and IsDeleted. For example, a patient not yet flagged
                // with ShouldDeletePermanently false gives IsDeleted false. An already flagged
                // patient, or a permanent delete, gives IsDeleted true.
                var patientMarkedAsDeleted = new AmpliDbPatient()
                {
                    Guid = patient.Guid,
                    IsDeleted = patient.IsDeleted || deletePermamently
                };

                dbContext.Entry(patientMarkedAsDeleted).State = EntityState.Deleted;
            }
        }

        /// <summary>
        /// Reached only from the public Get after its type test matched, so searchCriteria is
        /// non-null here. AppendPaginationQuery takes the query by ref and may replace it, which is
        /// why it runs after the filter decision.
        /// </summary>
        private T[] Get(PagePatientsRequest<T> searchCriteria)
        {
            var data = dbContext.Set<T>().AsQueryable();
            if (searchCriteria?.IncludeDeletedEntities == true)
            {
                data = data.IgnoreQueryFilters();
            }

            PatientRepositoryHelper.AppendPaginationQuery(ref data, searchCriteria);
            return data.ToArray();
        }

        /// <summary>
        /// Same steps as the synchronous paging overload, with the query materialized through
        /// ToArrayAsync.
        /// </summary>
        private async Task<T[]> GetAsync(PagePatientsRequest<T> searchCriteria)
        {
            var data = dbContext.Set<T>().AsQueryable();
            if (searchCriteria?.IncludeDeletedEntities ?? false)
            {
                data = data.IgnoreQueryFilters();
            }

            PatientRepositoryHelper.AppendPaginationQuery(ref data, searchCriteria);
            return await data.ToArrayAsync();
        }
    }
}
