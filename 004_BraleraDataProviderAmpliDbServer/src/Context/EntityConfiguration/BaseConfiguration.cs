using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Bralera.DataProvider.AmpliDbServer.Context.EntityConfiguration;

/// <summary>
/// Shared mapping of every stored record: the Guid is the primary key.
/// </summary>
internal abstract class BaseConfiguration<T> : IEntityTypeConfiguration<T> where T : AmpliDbObject
{
    public virtual void Configure(EntityTypeBuilder<T> modelBuilder)
    {
        modelBuilder.HasKey(entity => entity.Guid);
    }
}
