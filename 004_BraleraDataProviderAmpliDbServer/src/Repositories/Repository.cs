/*
 * A generic Entity Framework Core repository that inserts, reads, updates and deletes entities of
 * one model type through a single AmpliDbContext. Each write method validates its request, stages
 * changes on the context, then saves. The sync and async versions follow the same steps. Reads
 * start from the type's DbSet, can bypass global query filters, and then apply an optional
 * predicate. Deletion looks each Guid up with Find, then falls back to a query that ignores
 * filters, so filtered-out entities can still be removed.
 */
using Bralera.DataProvider.Api;
using Bralera.DataProvider.Api.Requests.Generic;
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Bralera.DataProvider.AmpliDbServer.Context;
using Bralera.DataProvider.Repository;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Bralera.DataProvider.AmpliDbServer.Repositories
{
    public class Repository<T> : AmpliDbOperation, IRepository<T> where T : AmpliDbObject
    {
        /// <summary>
        /// Every method stages and saves through this one context, so tracked state is shared
        /// across calls on the same instance.
        /// </summary>
        private readonly AmpliDbContext dbContext;

        public Repository(AmpliDbContext dbContext)
        {
            this.dbContext = dbContext;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null request and ArgumentOutOfRangeException when the
        /// entity check on Entities fails. It adds every entity first and then saves once, so all
        /// rows go out in a single SaveChanges call. It returns the same array instance it was
        /// given.
        /// </summary>
        public virtual T[] Insert(InsertRequest<T> insertRequest)
        {
            if (insertRequest == null)
            {
                throw new ArgumentNullException(nameof(insertRequest));
            }
            if (IsCollectionNullOrEmpty(insertRequest.Entities))
            {
                throw new ArgumentOutOfRangeException(nameof(insertRequest.Entities));
            }

            AddItems(insertRequest.Entities, dbContext);

            dbContext.SaveChanges();

            return insertRequest.Entities;
        }

        /// <summary>
        /// This is the async form of Insert, with the same validation and the same single save.
        /// </summary>
        public virtual async Task<T[]> InsertAsync(InsertRequest<T> insertRequest)
        {
            if (insertRequest == null)
            {
                throw new ArgumentNullException(nameof(insertRequest));
            }
            if (IsCollectionNullOrEmpty(insertRequest.Entities))
            {
                throw new ArgumentOutOfRangeException(nameof(insertRequest.Entities));
            }

            AddItems(insertRequest.Entities, dbContext);

            await dbContext.SaveChangesAsync();

            return insertRequest.Entities;

        }

        /// <summary>
        /// Each item is tracked as Added, and nothing reaches the database until the caller saves.
        /// </summary>
        private void AddItems(T[] items, AmpliDbContext dbContext)
        {
            foreach (var item in items)
            {
                dbContext.Set<T>().Add(item);
            }
        }

        /// <summary>
        /// A null searchCriteria returns every row that the type's query filters let through.
        /// </summary>
        public virtual T[] Get(SearchCriteria<T>? searchCriteria = null)
        {
            var query = dbContext.Set<T>().AsQueryable();

            // IgnoreQueryFilters drops all global filters configured for the type, not just one.
            if (searchCriteria?.IncludeDeletedEntities == true)
            {
                query = query.IgnoreQueryFilters();
            }

            return searchCriteria?.Predicate == null ? query.ToArray() : query.Where(searchCriteria.Predicate).ToArray();
        }

        public virtual async Task<T[]> GetAsync(SearchCriteria<T>? searchCriteria = null)
        {
            var query = dbContext.Set<T>().AsQueryable();

            // `?? false` behaves the same as the `== true` test in Get.
            if (searchCriteria?.IncludeDeletedEntities ?? false)
            {
                query = query.IgnoreQueryFilters();
            }

            return searchCriteria?.Predicate == null ? await query.ToArrayAsync() : await query.Where(searchCriteria.Predicate).ToArrayAsync();
        }

        /// <summary>
        /// Each entity is attached as Modified, so all of its properties are written. The save
        /// happens inside the loop, so if a later entity fails, the entities before it are already
        /// saved.
        /// </summary>
        public virtual void Update(UpdateRequest<T> updateRequest)
        {
            if (updateRequest == null)
            {
                throw new ArgumentNullException(nameof(updateRequest));
            }

            if (IsCollectionNullOrEmpty(updateRequest.Entities))
            {
                throw new ArgumentOutOfRangeException(nameof(updateRequest.Entities));
            }

            foreach (var entity in updateRequest.Entities)
            {
                dbContext.Entry(entity).State = EntityState.Modified;
                dbContext.SaveChanges();
            }
        }

        public virtual async Task UpdateAsync(UpdateRequest<T> updateRequest)
        {
            if (updateRequest == null)
            {
                throw new ArgumentNullException(nameof(updateRequest));
            }

            if (IsCollectionNullOrEmpty(updateRequest.Entities))
            {
                throw new ArgumentOutOfRangeException(nameof(updateRequest.Entities));
            }

            foreach (var entity in updateRequest.Entities)
            {
                dbContext.Entry(entity).State = EntityState.Modified;

                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// All removals are staged before the single save. An unknown Guid therefore throws before
        /// anything is written.
        /// </summary>
        public virtual void Delete(DeleteRequest deleteRequest)
        {
            if (deleteRequest == null)
            {
                throw new ArgumentNullException(nameof(deleteRequest));
            }
            if (IsCollectionNullOrEmpty(deleteRequest.EntityGuids))
            {
                throw new ArgumentOutOfRangeException(nameof(deleteRequest.EntityGuids));
            }

            DeleteEntities(deleteRequest, dbContext);

            dbContext.SaveChanges();
        }

        public virtual async Task DeleteAsync(DeleteRequest deleteRequest)
        {
            if (deleteRequest == null)
            {
                throw new ArgumentNullException(nameof(deleteRequest));
            }
            if (IsCollectionNullOrEmpty(deleteRequest.EntityGuids))
            {
                throw new ArgumentOutOfRangeException(nameof(deleteRequest.EntityGuids));
            }

            DeleteEntities(deleteRequest, dbContext);

            await dbContext.SaveChangesAsync();
        }

        private void DeleteEntities(DeleteRequest deleteRequest, AmpliDbContext dbContext)
        {
            foreach (var guid in deleteRequest.EntityGuids)
            {
                // Find passes the Guid as the primary key value. It returns an already tracked
                // instance before querying the database.
                var entry = dbContext.Set<T>().Find(guid);

                // Try to find entity with ignored filters - find doesn't support this option
                if (entry == null)
                {
                    entry = dbContext.Set<T>()
                        .IgnoreQueryFilters()
                        .FirstOrDefault(entity => entity.Guid == guid);
                    // A Guid that matches nothing even with filters ignored throws
                    // ArgumentNullException here. This stops the loop before the caller's
                    // SaveChanges runs.
                    if (entry == null)
                    {
                        throw new ArgumentNullException(nameof(entry));
                    }

                }

                if (deleteRequest.ShouldDeletePermanently)
                {
                    entry.IsDeleted = true;
                }

                // Stages the entry as Deleted, to be applied by the caller's SaveChanges.
                dbContext.Entry(entry).State = EntityState.Deleted;
            }
        }
    }
}
