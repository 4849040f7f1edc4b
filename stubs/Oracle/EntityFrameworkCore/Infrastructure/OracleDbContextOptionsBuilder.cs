// Stand-in for Oracle's EF Core provider (not used here): the builder handed to UseOracle's action.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Oracle.EntityFrameworkCore.Infrastructure.Internal;

namespace Oracle.EntityFrameworkCore.Infrastructure;

/// <summary>
/// Allows Oracle-specific configuration of a context.
/// </summary>
/// <param name="optionsBuilder">The core options builder.</param>
public class OracleDbContextOptionsBuilder(DbContextOptionsBuilder optionsBuilder)
    : RelationalDbContextOptionsBuilder<OracleDbContextOptionsBuilder, OracleOptionsExtension>(optionsBuilder)
{
    /// <summary>
    /// Sets the database version whose SQL the provider writes.
    /// </summary>
    /// <param name="compatibility">The database version.</param>
    /// <returns>The same builder so that further configuration can be chained.</returns>
    public virtual OracleDbContextOptionsBuilder UseOracleSQLCompatibility(OracleSQLCompatibility compatibility)
        => WithOption(e => e.WithOracleSQLCompatibility(compatibility));
}
