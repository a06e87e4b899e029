/*
 * Before each save, sync or async, stamps local-time dates on added or modified AmpliDbObject
 * entries. Modified entries always get a new UpdateDate. Added entries get UpdateDate and
 * CreateDate only where these are still DateTime.MinValue, so supplied values are kept.
 */
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;

using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Bralera.DataProvider.AmpliDbServer.Context.Interceptors
{
    internal class EntityStateChangeDateProviderInterceptor : SaveChangesInterceptor
    {
        public override InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result)
        {
            SetEntityStateDates(eventData);
            return base.SavingChanges(eventData, result);
        }

        public override ValueTask<InterceptionResult<int>> SavingChangesAsync(
            DbContextEventData eventData,
            InterceptionResult<int> result,
            CancellationToken cancellationToken = new CancellationToken())
        {
            SetEntityStateDates(eventData);
            return base.SavingChangesAsync(eventData, result, cancellationToken);
        }

        private void SetEntityStateDates(DbContextEventData eventData)
        {
            var context = eventData.Context;

            // Without a context there are no entries to stamp.
            if (context == null)
            {
                return;
            }

            var entries = context
                .ChangeTracker
                .Entries()
                .Where(e => e.Entity is AmpliDbObject && (
                    e.State == EntityState.Added
                    || e.State == EntityState.Modified));

            foreach (var entityEntry in entries)
            {
                // Read once per entry, so entries saved together can carry slightly different
                // times.
                var now = DateTime.Now;
                var entity = (AmpliDbObject)entityEntry.Entity;

                // For a Modified entry the first test is true, so the date is always replaced; for
                // an Added entry it is replaced only when unset.
                if (entityEntry.State != EntityState.Added || entity.UpdateDate == DateTime.MinValue)
                {
                    entity.UpdateDate = now;
                }

                if (entityEntry.State == EntityState.Added && entity.CreateDate == DateTime.MinValue)
                {
                    entity.CreateDate = now;
                }
            }
        }
    }
}
