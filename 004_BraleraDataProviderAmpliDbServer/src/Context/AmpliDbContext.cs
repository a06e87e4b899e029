/*
 * Defines the EF Core context over the patient, session, test, indicator, user and
 * custom-attribute sets. Whenever a context is configured, two save interceptors are attached: one
 * stamps create and update dates, and the other turns deletions into IsDeleted updates. Model
 * building first applies every entity configuration found in the assembly. It then sets the Guid
 * collation and a global filter that hides rows whose IsDeleted is true, so reads skip
 * soft-deleted rows unless the filter is ignored.
 */
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Bralera.DataProvider.AmpliDbServer.Context.Initializers;

using Bralera.DataProvider.AmpliDbServer.Context.Initializers.Tables;
using Bralera.DataProvider.AmpliDbServer.Context.Initializers.Views;
using Bralera.DataProvider.AmpliDbServer.Context.Interceptors;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Bralera.DataProvider.AmpliDbServer.Context
{
    /// <summary> Internal database context</summary>
    public class AmpliDbContext : DbContext
    {
        public AmpliDbContext(DbContextOptions options)
            : base(options)
        {
        }

        public virtual DbSet<AmpliDbPatientCustomAttribute> CustomPatientAttributes { get; set; }

        public virtual DbSet<AmpliDbPatientCustomAttributeValue> CustomPatientAttributesValues { get; set; }

        public virtual DbSet<AmpliDbExaminer> Examiners { get; set; }

        public virtual DbSet<AmpliDbExtendedPatientView> ExtendedPatientsView { get; set; }

        public virtual DbSet<AmpliDbFireServiceIndicator> FireServiceIndicators { get; set; }

        public virtual DbSet<AmpliDbHseIndicator> HseIndicators { get; set; }

        public virtual DbSet<AmpliDbIndicatorsProxy> IndicatorsProxies { get; set; }

        public virtual DbSet<AmpliDbInstrumentVerification> InstrumentVerifications { get; set; }

        public virtual DbSet<AmpliDbNihlIndicator> NihlIndicators { get; set; }

        public virtual DbSet<AmpliDbPatient> Patients { get; set; }

        public virtual DbSet<AmpliDbPhlIndicator> PhlIndicators { get; set; }

        public virtual DbSet<AmpliDbPtaIndicator> PtaIndicators { get; set; }

        public virtual DbSet<AmpliDbPulheemsIndicator> PulheemsIndicators { get; set; }

        public virtual DbSet<AmpliDbSession> Sessions { get; set; }

        public virtual DbSet<AmpliDbTest> Tests { get; set; }

        public virtual DbSet<AmpliDbUser> Users { get; set; }

        public virtual DbSet<AmpliDbQuestionAnswer> QuestionAnswers { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // They are registered in this order, so the date interceptor runs before the
            // soft-delete one. Entries that the soft-delete interceptor turns from Deleted into
            // Modified are not yet Modified when dates are stamped, so they keep their previous
            // UpdateDate. New interceptor instances are made each time a context is configured.
            optionsBuilder.AddInterceptors(new EntityStateChangeDateProviderInterceptor());
            optionsBuilder.AddInterceptors(new SoftDeleteInterceptor());

            base.OnConfiguring(optionsBuilder);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Applying of all implementations of IEntityTypeConfiguration<TEntity> interface in this assembly.
            modelBuilder.ApplyConfigurationsFromAssembly(typeof(EntityConfiguration.BaseConfiguration<>).Assembly);

            // Runs after the configurations, so the deletion filter sees every entity type they
            // added to the model.
            ApplyGlobalOptions(modelBuilder);
        }

        private static void ApplyEntityDeletedFilter(ModelBuilder modelBuilder)
        {
            // Only the root type of each AmpliDbObject hierarchy is taken, because EF Core accepts
            // query filters only on roots and derived types inherit them; for B deriving from A
            // deriving from AmpliDbObject, only A gets the filter.
            var entityTypes = modelBuilder.Model
                .GetEntityTypes()
                .Where(entityType => typeof(AmpliDbObject).IsAssignableFrom(entityType.ClrType) &&
                                     !typeof(AmpliDbObject).IsAssignableFrom(entityType.BaseType?.ClrType));

            foreach (var entityType in entityTypes)
            {
                // Builds entity => entity.IsDeleted == false for the runtime CLR type, because
                // that type is known only while the model is built; SetQueryFilter replaces any
                // filter already set on that type.
                var parameter = System.Linq.Expressions.Expression.Parameter(entityType.ClrType, "entity");

                var body = System.Linq.Expressions.Expression.Equal(
                    System.Linq.Expressions.Expression.PropertyOrField(parameter, nameof(AmpliDbObject.IsDeleted)),
                    System.Linq.Expressions.Expression.Constant(false));

                var lambda = System.Linq.Expressions.Expression.Lambda(body, parameter);

                entityType.SetQueryFilter(lambda);
            }
        }

        private static void ApplyGlobalOptions(ModelBuilder modelBuilder)
        {
            // Guid columns take the database's character set, as the char(36) values of the
            // initializers' functions do; ascii Guid columns would not compare with those.
            modelBuilder.UseGuidCollation(string.Empty);
            ApplyEntityDeletedFilter(modelBuilder);
        }
    }
}
