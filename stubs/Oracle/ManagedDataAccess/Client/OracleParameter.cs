// Stand-in for Oracle's ODP.NET driver (not used here): a parameter that can name a database
// object type.
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

namespace Oracle.ManagedDataAccess.Client;

/// <summary>
/// A command parameter; <see cref="UdtTypeName" /> names the object type that an object value binds to.
/// </summary>
public class OracleParameter : DbParameter
{
    /// <summary>
    /// The name of the database object type, such as MDSYS.SDO_GEOMETRY.
    /// </summary>
    public virtual string? UdtTypeName { get; set; }

    /// <inheritdoc />
    public override DbType DbType { get; set; } = DbType.String;

    /// <inheritdoc />
    public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

    /// <inheritdoc />
    public override bool IsNullable { get; set; }

    /// <inheritdoc />
    [AllowNull]
    public override string ParameterName { get; set; } = string.Empty;

    /// <inheritdoc />
    public override int Size { get; set; }

    /// <inheritdoc />
    [AllowNull]
    public override string SourceColumn { get; set; } = string.Empty;

    /// <inheritdoc />
    public override bool SourceColumnNullMapping { get; set; }

    /// <inheritdoc />
    public override object? Value { get; set; }

    /// <inheritdoc />
    public override void ResetDbType()
        => DbType = DbType.String;
}
