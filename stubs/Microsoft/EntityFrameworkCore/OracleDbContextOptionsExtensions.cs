// Stand-in for Oracle's EF Core provider (not used here): the UseOracle entry point.
using Microsoft.EntityFrameworkCore.Infrastructure;
using Oracle.EntityFrameworkCore.Infrastructure;
using Oracle.EntityFrameworkCore.Infrastructure.Internal;

namespace Microsoft.EntityFrameworkCore;

/// <summary>
/// Configures a context to use the stand-in Oracle provider.
/// </summary>
public static class OracleDbContextOptionsExtensions
{
    /// <summary>
    /// Configures the context to connect to an Oracle database; no database stands behind the stand-in.
    /// </summary>
    /// <param name="optionsBuilder">The options builder.</param>
    /// <param name="connectionString">The connection string.</param>
    /// <param name="oracleOptionsAction">Further Oracle-specific configuration.</param>
    /// <returns>The options builder so that further configuration can be chained.</returns>
    public static DbContextOptionsBuilder UseOracle(
        this DbContextOptionsBuilder optionsBuilder,
        string connectionString,
        Action<OracleDbContextOptionsBuilder>? oracleOptionsAction = null)
    {
        var extension = (OracleOptionsExtension)(optionsBuilder.Options.FindExtension<OracleOptionsExtension>() ?? new OracleOptionsExtension())
            .WithConnectionString(connectionString);
        ((IDbContextOptionsBuilderInfrastructure)optionsBuilder).AddOrUpdateExtension(extension);
        oracleOptionsAction?.Invoke(new OracleDbContextOptionsBuilder(optionsBuilder));
        return optionsBuilder;
    }
}
