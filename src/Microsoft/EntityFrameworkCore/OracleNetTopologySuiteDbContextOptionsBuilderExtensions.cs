using Microsoft.EntityFrameworkCore.Infrastructure;
using Oracle.EntityFrameworkCore.Infrastructure;
using Oracle.EntityFrameworkCore.Infrastructure.Internal;

namespace Microsoft.EntityFrameworkCore;

/// <summary>
/// NetTopologySuite specific extension methods to configure an <see cref="OracleDbContextOptionsBuilder" />.
/// </summary>
public static class OracleNetTopologySuiteDbContextOptionsBuilderExtensions
{
    /// <summary>
    /// Configures Entity Framework to use NetTopologySuite types.
    /// </summary>
    /// <param name="optionsBuilder">The options builder.</param>
    /// <param name="tolerance">Tolerance value for geometric validation.</param>
    /// <returns>The options builder so that further configuration can be chained.</returns>
    public static OracleDbContextOptionsBuilder UseNetTopologySuite(
        this OracleDbContextOptionsBuilder optionsBuilder,
        double tolerance = 0.005)
    {
        var coreOptionsBuilder = ((IRelationalDbContextOptionsBuilderInfrastructure)optionsBuilder).OptionsBuilder;
        // An extension already on the options is reused, so calling UseNetTopologySuite again
        // updates the tolerance instead of starting over.
        var extension = coreOptionsBuilder.Options.FindExtension<OracleNetTopologySuiteOptionsExtension>()
            ?? new OracleNetTopologySuiteOptionsExtension();

        // Tolerance must be strictly positive: zero, negatives and NaN (NaN > 0 is false) all
        // reach the throw.
        if (tolerance > 0)
        {
            extension = extension.WithTolerance(tolerance);
        }
        else
        {
            throw new ArgumentException();
        }

        ((IDbContextOptionsBuilderInfrastructure)coreOptionsBuilder).AddOrUpdateExtension(extension);
        return optionsBuilder;
    }
}
