/*
 * Turns deletions into updates before each save. Dependents are first loaded so that cascades
 * reach them. Then every Deleted AmpliDbObject not yet flagged gets IsDeleted true and a
 * local-time DeletionTimestamp, and its row stays for the global query filter to hide.
 */
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Bralera.DataProvider.AmpliDbServer.Context.Interceptors.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Bralera.DataProvider.AmpliDbServer.Context.Interceptors
{
    internal class SoftDeleteInterceptor : SaveChangesInterceptor
    {
        public override InterceptionResult<int> SavingChanges(
            DbContextEventData eventData,
            InterceptionResult<int> result)
        {
            OverrideDeletionState(eventData);
            return base.SavingChanges(eventData, result);
        }

        public override async ValueTask<InterceptionResult<int>> SavingChangesAsync(
            DbContextEventData eventData,
            InterceptionResult<int> result,
            CancellationToken cancellationToken = new CancellationToken())
        {
            OverrideDeletionState(eventData);
            return await base.SavingChangesAsync(eventData, result, cancellationToken);
        }

        private void OverrideDeletionState(DbContextEventData eventData)
        {
            var context = eventData.Context;

            if (context == null)
            {
                return;
            }

            context.ChangeTracker.Entries().ApplyCascadeDeletes();

            foreach (var entryEntity in context.ChangeTracker.Entries())
            {
                if (entryEntity.State != EntityState.Deleted)
                {
                    continue;
                }

                // Other entities, and AmpliDbObjects already flagged, stay Deleted and are removed
                // from the table, so deleting a soft-deleted row deletes it for good.
                if (entryEntity.Entity is not AmpliDbObject { IsDeleted: false } ampliDbObject)
                {
                    continue;
                }

                // Setting Unchanged first and then marking only these two properties makes the
                // entry Modified, with an UPDATE of just those two columns.
                entryEntity.State = EntityState.Unchanged;
                ampliDbObject.DeletionTimestamp = DateTime.Now;
                ampliDbObject.IsDeleted = true;

                entryEntity.Property(nameof(AmpliDbObject.DeletionTimestamp)).IsModified = true;
                entryEntity.Property(nameof(AmpliDbObject.IsDeleted)).IsModified = true;
            }
        }
    }
}
