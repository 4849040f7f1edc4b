// Stand-in for Oracle's EF Core provider (not used here): its options and the fewest relational
// services that let a context build its model and run ToQueryString().
using System.Data.Common;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Conventions.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Update;
using Microsoft.Extensions.DependencyInjection;
using Oracle.EntityFrameworkCore.Storage.Internal;
using Oracle.ManagedDataAccess.Client;

namespace Oracle.EntityFrameworkCore.Infrastructure.Internal;

/// <summary>
/// The options of the stand-in Oracle provider.
/// </summary>
public class OracleOptionsExtension : RelationalOptionsExtension
{
    private DbContextOptionsExtensionInfo? _info;

    /// <summary>
    /// Creates the options with their defaults.
    /// </summary>
    public OracleOptionsExtension()
    {
    }

    /// <summary>
    /// Copies the options of another instance.
    /// </summary>
    /// <param name="copyFrom">The instance to copy.</param>
    protected OracleOptionsExtension(OracleOptionsExtension copyFrom)
        : base(copyFrom)
        => OracleSQLCompatibility = copyFrom.OracleSQLCompatibility;

    /// <summary>
    /// The database version whose SQL is generated.
    /// </summary>
    public virtual OracleSQLCompatibility OracleSQLCompatibility { get; private set; } = OracleSQLCompatibility.DatabaseVersion23;

    /// <inheritdoc />
    public override DbContextOptionsExtensionInfo Info
        => _info ??= new ExtensionInfo(this);

    /// <summary>
    /// Returns a copy with the given database version.
    /// </summary>
    /// <param name="compatibility">The database version.</param>
    public virtual OracleOptionsExtension WithOracleSQLCompatibility(OracleSQLCompatibility compatibility)
    {
        var clone = (OracleOptionsExtension)Clone();
        clone.OracleSQLCompatibility = compatibility;
        return clone;
    }

    /// <inheritdoc />
    protected override RelationalOptionsExtension Clone()
        => new OracleOptionsExtension(this);

    /// <inheritdoc />
    public override void ApplyServices(IServiceCollection services)
        => new EntityFrameworkRelationalServicesBuilder(services)
            .TryAdd<LoggingDefinitions, OracleLoggingDefinitions>()
            .TryAdd<IDatabaseProvider, DatabaseProvider<OracleOptionsExtension>>()
            .TryAdd<IRelationalTypeMappingSource, OracleTypeMappingSource>()
            .TryAdd<ISqlGenerationHelper, RelationalSqlGenerationHelper>()
            .TryAdd<IProviderConventionSetBuilder, OracleConventionSetBuilder>()
            .TryAdd<IUpdateSqlGenerator, OracleUpdateSqlGenerator>()
            .TryAdd<IModificationCommandBatchFactory, OracleModificationCommandBatchFactory>()
            .TryAdd<IRelationalConnection, OracleRelationalConnection>()
            .TryAddCoreServices();

    private sealed class OracleLoggingDefinitions : RelationalLoggingDefinitions;

    private sealed class OracleConventionSetBuilder(
        ProviderConventionSetBuilderDependencies dependencies,
        RelationalConventionSetBuilderDependencies relationalDependencies)
        : RelationalConventionSetBuilder(dependencies, relationalDependencies);

    private sealed class OracleUpdateSqlGenerator(UpdateSqlGeneratorDependencies dependencies)
        : UpdateSqlGenerator(dependencies);

    private sealed class OracleModificationCommandBatchFactory(ModificationCommandBatchFactoryDependencies dependencies)
        : IModificationCommandBatchFactory
    {
        public ModificationCommandBatch Create()
            => new SingularModificationCommandBatch(dependencies);
    }

    private sealed class OracleRelationalConnection(RelationalConnectionDependencies dependencies)
        : RelationalConnection(dependencies)
    {
        protected override DbConnection CreateDbConnection()
            => new OracleConnection(ConnectionString);
    }

    private sealed class ExtensionInfo(IDbContextOptionsExtension extension) : RelationalExtensionInfo(extension)
    {
        private new OracleOptionsExtension Extension
            => (OracleOptionsExtension)base.Extension;

        public override bool IsDatabaseProvider
            => true;

        // The translators read the version from the options, so contexts that differ in it must
        // not share compiled queries.
        public override int GetServiceProviderHashCode()
            => (int)Extension.OracleSQLCompatibility;

        public override bool ShouldUseSameServiceProvider(DbContextOptionsExtensionInfo other)
            => other is ExtensionInfo info && info.Extension.OracleSQLCompatibility == Extension.OracleSQLCompatibility;

        public override void PopulateDebugInfo(IDictionary<string, string> debugInfo)
            => debugInfo["Oracle:" + nameof(OracleSQLCompatibility)] = Extension.OracleSQLCompatibility.ToString();
    }
}
