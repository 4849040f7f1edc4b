using System.Globalization;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace Oracle.EntityFrameworkCore.Infrastructure.Internal;

/// <summary>
/// Options that make a context use NetTopologySuite types with Oracle.
/// </summary>
public class OracleNetTopologySuiteOptionsExtension : IDbContextOptionsExtension
{
    private DbContextOptionsExtensionInfo? _info;

    /// <summary>
    /// Initializes a new instance of the <see cref="OracleNetTopologySuiteOptionsExtension" /> class with the default tolerance.
    /// </summary>
    public OracleNetTopologySuiteOptionsExtension()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OracleNetTopologySuiteOptionsExtension" /> class as a copy of another.
    /// </summary>
    /// <param name="copyFrom">The instance to copy.</param>
    protected OracleNetTopologySuiteOptionsExtension(OracleNetTopologySuiteOptionsExtension copyFrom)
        => Tolerance = copyFrom.Tolerance;

    /// <summary>
    /// The tolerance that the spatial functions are given.
    /// </summary>
    public virtual double Tolerance { get; private set; } = 0.005;

    /// <inheritdoc />
    public virtual DbContextOptionsExtensionInfo Info
        => _info ??= new ExtensionInfo(this);

    /// <summary>
    /// Returns a copy of this extension with the given tolerance.
    /// </summary>
    /// <param name="tolerance">The tolerance.</param>
    /// <returns>The copy.</returns>
    public virtual OracleNetTopologySuiteOptionsExtension WithTolerance(double tolerance)
        => new OracleNetTopologySuiteOptionsExtension(this) { Tolerance = tolerance };

    /// <inheritdoc />
    public virtual void ApplyServices(IServiceCollection services)
        => services.AddEntityFrameworkOracleNetTopologySuite();

    /// <inheritdoc />
    public virtual void Validate(IDbContextOptions options)
    {
    }

    private sealed class ExtensionInfo(IDbContextOptionsExtension extension) : DbContextOptionsExtensionInfo(extension)
    {
        private new OracleNetTopologySuiteOptionsExtension Extension
            => (OracleNetTopologySuiteOptionsExtension)base.Extension;

        public override bool IsDatabaseProvider
            => false;

        public override string LogFragment
            => "using NetTopologySuite ";

        // The translators read the tolerance from the options, so contexts whose tolerances
        // differ must not share a service provider or its compiled queries.
        public override int GetServiceProviderHashCode()
            => Extension.Tolerance.GetHashCode();

        public override bool ShouldUseSameServiceProvider(DbContextOptionsExtensionInfo other)
            => other is ExtensionInfo info && info.Extension.Tolerance.Equals(Extension.Tolerance);

        public override void PopulateDebugInfo(IDictionary<string, string> debugInfo)
            => debugInfo["Oracle:" + nameof(Tolerance)] = Extension.Tolerance.ToString(CultureInfo.InvariantCulture);
    }
}
