/*
 * Maps indicator proxies to the IndicatorsProxies table. Each proxy belongs to exactly one test
 * and holds optional one-to-one links to six kinds of indicator records. Deleting the test deletes
 * its proxy. Each indicator link is kept by its own foreign key column on the proxy.
 */
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Bralera.DataProvider.AmpliDbServer.Context.EntityConfiguration;

internal class AmpliDbIndicatorsProxyConfiguration : BaseConfiguration<AmpliDbIndicatorsProxy>
{
    public override void Configure(EntityTypeBuilder<AmpliDbIndicatorsProxy> modelBuilder)
    {
        base.Configure(modelBuilder);

        // The test link is required, and because the foreign key is on the proxy, a test has at
        // most one proxy. Cascade means removing a test in the database removes its proxy row as
        // well.
        modelBuilder.ToTable("IndicatorsProxies")
            .HasOne(proxy => proxy.AmpliDbTest)
            .WithOne(test => test.IndicatorsProxy)
            .HasForeignKey<AmpliDbIndicatorsProxy>(x => x.TestGuid)
            .IsRequired(required: true)
            .OnDelete(DeleteBehavior.Cascade);

        // Each indicator link is optional; the foreign key sits on the proxy, so deleting an
        // indicator clears that link and keeps the proxy with its other links.
        modelBuilder.HasOne(proxy => proxy.AmpliDbHseIndicator)
            .WithOne(indicator => indicator.AmpliDbIndicatorsProxy)
            .HasForeignKey<AmpliDbIndicatorsProxy>(x => x.HseIndicatorGuid)
            .IsRequired(required: false)
            .OnDelete(DeleteBehavior.SetNull);

        // The NIHL, PHL, PTA, PULHEEMS and fire-service links repeat the HSE pattern, each with
        // its own column. Any subset of the six can be set, from none to all of them.
        modelBuilder.HasOne(proxy => proxy.AmpliDbNihlIndicator)
            .WithOne(indicator => indicator.AmpliDbIndicatorsProxy)
            .HasForeignKey<AmpliDbIndicatorsProxy>(x => x.NihlIndicatorGuid)
            .IsRequired(required: false)
            .OnDelete(DeleteBehavior.SetNull);

        modelBuilder.HasOne(proxy => proxy.AmpliDbPhlIndicator)
            .WithOne(indicator => indicator.AmpliDbIndicatorsProxy)
            .HasForeignKey<AmpliDbIndicatorsProxy>(x => x.PhlIndicatorGuid)
            .IsRequired(required: false)
            .OnDelete(DeleteBehavior.SetNull);

        modelBuilder.HasOne(proxy => proxy.AmpliDbPtaIndicator)
            .WithOne(indicator => indicator.AmpliDbIndicatorsProxy)
            .HasForeignKey<AmpliDbIndicatorsProxy>(x => x.PtaIndicatorGuid)
            .IsRequired(required: false)
            .OnDelete(DeleteBehavior.SetNull);

        modelBuilder.HasOne(proxy => proxy.AmpliDbPulheemsIndicator)
            .WithOne(indicator => indicator.AmpliDbIndicatorsProxy)
            .HasForeignKey<AmpliDbIndicatorsProxy>(x => x.PulheemsIndicatorGuid)
            .IsRequired(required: false)
            .OnDelete(DeleteBehavior.SetNull);

        modelBuilder.HasOne(proxy => proxy.AmpliDbFireServiceIndicator)
            .WithOne(indicator => indicator.AmpliDbIndicatorsProxy)
            .HasForeignKey<AmpliDbIndicatorsProxy>(x => x.FireServiceIndicatorGuid)
            .IsRequired(required: false)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
