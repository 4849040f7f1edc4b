// Stand-in for Oracle's EF Core provider (not used here): the database versions it writes SQL for.
namespace Oracle.EntityFrameworkCore.Infrastructure.Internal;

/// <summary>
/// The Oracle Database version whose SQL is generated.
/// </summary>
public enum OracleSQLCompatibility
{
    /// <summary>Oracle Database 19c.</summary>
    DatabaseVersion19,

    /// <summary>Oracle Database 21c.</summary>
    DatabaseVersion21,

    /// <summary>Oracle Database 23ai.</summary>
    DatabaseVersion23
}
