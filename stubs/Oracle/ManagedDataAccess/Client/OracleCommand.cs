// Stand-in for Oracle's ODP.NET driver (not used here): a command that holds its text and
// parameters and cannot be executed.
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

namespace Oracle.ManagedDataAccess.Client;

/// <summary>
/// A command whose text and parameters can be built; executing it throws.
/// </summary>
public class OracleCommand : DbCommand
{
    /// <inheritdoc />
    [AllowNull]
    public override string CommandText { get; set; } = string.Empty;

    /// <inheritdoc />
    public override int CommandTimeout { get; set; }

    /// <inheritdoc />
    public override CommandType CommandType { get; set; } = CommandType.Text;

    /// <inheritdoc />
    public override bool DesignTimeVisible { get; set; }

    /// <inheritdoc />
    public override UpdateRowSource UpdatedRowSource { get; set; }

    /// <inheritdoc />
    protected override DbConnection? DbConnection { get; set; }

    /// <inheritdoc />
    protected override DbParameterCollection DbParameterCollection { get; } = new OracleParameterCollection();

    /// <inheritdoc />
    protected override DbTransaction? DbTransaction { get; set; }

    /// <inheritdoc />
    public override void Cancel()
    {
    }

    /// <inheritdoc />
    public override int ExecuteNonQuery()
        => throw OracleConnection.NoDatabase();

    /// <inheritdoc />
    public override object? ExecuteScalar()
        => throw OracleConnection.NoDatabase();

    /// <inheritdoc />
    public override void Prepare()
        => throw OracleConnection.NoDatabase();

    /// <inheritdoc />
    protected override DbParameter CreateDbParameter()
        => new OracleParameter();

    /// <inheritdoc />
    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        => throw OracleConnection.NoDatabase();
}
