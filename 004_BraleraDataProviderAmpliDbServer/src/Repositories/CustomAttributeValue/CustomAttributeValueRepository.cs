/*
 * Saves patient custom attribute values from an update request, inserting values that have no key
 * yet and overwriting stored ones, in a blocking and an awaitable form that take the same steps.
 * Each entity is tracked by the context and saved on its own, so a batch is not written as one
 * unit.
 */
using Bralera.DataProvider.Api.Requests.Generic;
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Bralera.DataProvider.AmpliDbServer.Context;
using Microsoft.EntityFrameworkCore;

namespace Bralera.DataProvider.AmpliDbServer.Repositories.CustomAttributeValue;
   
    public class CustomAttributeValueRepository : Repository<AmpliDbPatientCustomAttributeValue>
    {
        private readonly AmpliDbContext dbContext;

        public CustomAttributeValueRepository(AmpliDbContext dbContext) : base(dbContext)
        {
            this.dbContext = dbContext;
        }

        /// <summary>
        /// A null request throws, and a null or empty entity list returns without touching the
        /// database. Example: entities [new with default Guid, null, existing] give an Add and a
        /// save, a skip, then a Modified mark and a save, so two separate saves.
        /// </summary>
        public override void Update(UpdateRequest<AmpliDbPatientCustomAttributeValue> updateRequest)

        {
            if (updateRequest == null)
            {
                throw new ArgumentNullException(nameof(updateRequest));
            }

            if (IsCollectionNullOrEmpty(updateRequest.Entities))
            {
                return;
            }

            foreach (var entity in updateRequest.Entities!)
            {
                if (entity == null)
                {
                    continue;
                }

                // A default Guid is taken to mean the row has never been stored, so it is
                // inserted. Otherwise, setting the entry to Modified attaches the instance and
                // marks all of its properties as changed, so every column is written from it.
                if (entity.Guid == default)
                {
                    dbContext.CustomPatientAttributesValues.Add(entity);
                }
                else
                {
                    dbContext.Entry(entity).State = EntityState.Modified;
                }

                // Saving inside the loop commits each entity before the next one is handled, so if
                // a later save throws, the earlier ones stay stored.
                dbContext.SaveChanges();
            }
        }

        public override async Task UpdateAsync(UpdateRequest<AmpliDbPatientCustomAttributeValue> updateRequest)
        {
            if (updateRequest == null)
            {
                throw new ArgumentNullException(nameof(updateRequest));
            }

            if (IsCollectionNullOrEmpty(updateRequest.Entities))
            {
                return;
            }

            foreach (var entity in updateRequest.Entities!)
            {
                if (entity == null)
                {
                    continue;
                }

                if (entity.Guid == default)
                {
                    dbContext.CustomPatientAttributesValues.Add(entity);
                }
                else
                {
                    dbContext.Entry(entity).State = EntityState.Modified;
                }

                // Awaited once per entity, keeping the same save-per-item order as Update.
                await dbContext.SaveChangesAsync();
            }
        }
    }
