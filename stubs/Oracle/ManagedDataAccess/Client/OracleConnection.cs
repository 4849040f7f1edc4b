// Stand-in for Oracle's ODP.NET driver (not used here): a connection with no database behind it.
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

namespace Oracle.ManagedDataAccess.Client;

/// <summary>
/// A connection that makes commands; no Oracle Database stands behind it, so opening it throws.
/// </summary>
public class OracleConnection : DbConnection
{
    /// <summary>
    /// Creates a connection with the given connection string.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    public OracleConnection(string? connectionString)
        => ConnectionString = connectionString;

    /// <inheritdoc />
    [AllowNull]
    public override string ConnectionString { get; set; }

    /// <inheritdoc />
    public override string Database => string.Empty;

    /// <inheritdoc />
    public override string DataSource => string.Empty;

    /// <inheritdoc />
    public override string ServerVersion => string.Empty;

    /// <inheritdoc />
    public override ConnectionState State => ConnectionState.Closed;

    /// <inheritdoc />
    public override void ChangeDatabase(string databaseName)
        => throw NoDatabase();

    /// <inheritdoc />
    public override void Close()
    {
    }

    /// <inheritdoc />
    public override void Open()
        => throw NoDatabase();

    /// <inheritdoc />
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        => throw NoDatabase();

    /// <inheritdoc />
    protected override DbCommand CreateDbCommand()
        => new OracleCommand { Connection = this };

    internal static NotSupportedException NoDatabase()
        => new("No Oracle Database stands behind the stand-in driver.");
}
