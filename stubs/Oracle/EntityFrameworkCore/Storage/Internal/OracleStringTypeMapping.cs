// Stand-in for Oracle's EF Core provider (not used here): its string type mapping.
using System.Data;
using Microsoft.EntityFrameworkCore.Storage;
using Oracle.EntityFrameworkCore.Infrastructure.Internal;

namespace Oracle.EntityFrameworkCore.Storage.Internal;

/// <summary>
/// Maps strings to Oracle's character types.
/// </summary>
/// <param name="storeType">The store type; when null, one is chosen from the other arguments.</param>
/// <param name="dbType">The parameter's DbType.</param>
/// <param name="oracleSQLCompatibility">The database version whose SQL is generated.</param>
/// <param name="unicode">Whether the type holds national (Unicode) characters.</param>
/// <param name="size">The size, or null for none.</param>
/// <param name="fixedLength">Whether the type is fixed length.</param>
/// <param name="precision">The precision, or null for none.</param>
/// <param name="keyOrIndex">Whether the column is part of a key or index.</param>
/// <param name="scale">The scale, or null for none.</param>
public class OracleStringTypeMapping(
    string? storeType,
    DbType? dbType,
    OracleSQLCompatibility oracleSQLCompatibility,
    bool unicode,
    int? size,
    bool fixedLength,
    int? precision,
    bool keyOrIndex,
    int? scale)
    : StringTypeMapping(new RelationalTypeMappingParameters(
        new CoreTypeMappingParameters(typeof(string)),
        storeType ?? (unicode ? "N" : "") + (fixedLength ? "CHAR" : "VARCHAR2") + (size is null ? "" : $"({size})"),
        StoreTypePostfix.None,
        dbType,
        unicode,
        size,
        fixedLength,
        precision,
        scale))
{
    /// <summary>
    /// The database version whose SQL is generated.
    /// </summary>
    public virtual OracleSQLCompatibility OracleSQLCompatibility { get; } = oracleSQLCompatibility;

    /// <summary>
    /// Whether the column is part of a key or index.
    /// </summary>
    public virtual bool KeyOrIndex { get; } = keyOrIndex;
}
