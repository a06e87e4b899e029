/*
 * Pulls into the change tracker the not-yet-loaded dependents of entities marked for deletion,
 * following cascade-delete navigations recursively, so the soft-delete interceptor can see them.
 * Each visited entry is set to Unchanged while its navigations load, and its original state is put
 * back at the end.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Bralera.DataProvider.AmpliDbServer.Context.Interceptors.Extensions
{
    internal static class EntityEntryExtensions
    {
        public static void ApplyCascadeDeletes(this IEnumerable<EntityEntry> entities)
        {
            // Takes a snapshot of the deleted entries first, because loading adds entries to the
            // tracker being enumerated.
            var entries = entities
                .Where(e => e.State == EntityState.Deleted)
                .ToList();

            foreach (var entry in entries)
            {
                LoadDependentDeleteNavigationsRecursively(entry);
            }
        }

        private static void LoadDependentDeleteNavigationsRecursively(EntityEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            var entityState = entry.State;
            if (entityState == EntityState.Deleted)
            {
                entry.State = EntityState.Unchanged;
            }

            // Keeps cascade foreign keys whose dependent-to-principal navigation type is exactly
            // the entity's runtime type, or that have no principal-to-dependent navigation.
            var dependentCascadeNavigations = entry
                .Metadata
                .GetNavigations()
                .Where(navigation => navigation.ForeignKey.DeleteBehavior == DeleteBehavior.Cascade &&
                                     (navigation.ForeignKey.DependentToPrincipal?.ClrType == entry.Entity.GetType() ||
                                      navigation.ForeignKey.PrincipalToDependent == null));

            foreach (var navigation in dependentCascadeNavigations)
            {
                if (navigation.IsCollection)
                {
                    var collection = entry.Collection(navigation.Name);

                    // Only navigations loaded here are walked; one that is already loaded is
                    // skipped, which also stops recursion from revisiting a navigation in a cycle.
                    if (!collection.IsLoaded)
                    {
                        collection.Load();

                        var collectionValues = collection?.CurrentValue;

                        foreach (var dependentEntry in collectionValues!)
                        {
                            if (dependentEntry == null)
                            {
                                continue;
                            }

                            LoadDependentDeleteNavigationsRecursively(entry.Context.Entry(dependentEntry));
                        }
                    }
                }
                else
                {
                    var reference = entry.Reference(navigation.Name);

                    if (!reference.IsLoaded)
                    {
                        // Clears the entry's state before loading the reference; it is put back at
                        // the end.
                        reference.EntityEntry.State = EntityState.Unchanged;
                        reference.Load();

                        var referenceValue = reference.CurrentValue;

                        if (referenceValue != null)
                        {
                            LoadDependentDeleteNavigationsRecursively(entry.Context.Entry(referenceValue));
                        }
                    }
                }
            }

            // Putting Deleted back lets EF Core's cascade rules reach the dependents that are now
            // tracked, so that they are marked Deleted too.
            if (entry.State != entityState)
            {
                entry.State = entityState;
            }
        }
    }
}
