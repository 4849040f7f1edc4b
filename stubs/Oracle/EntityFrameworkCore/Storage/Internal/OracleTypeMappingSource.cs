// Stand-in for Oracle's EF Core provider (not used here): the scalar type mappings that queries use.
using System.Data;
using System.Globalization;
using Microsoft.EntityFrameworkCore.Storage;

namespace Oracle.EntityFrameworkCore.Storage.Internal;

/// <summary>
/// Maps the scalar CLR types to Oracle types, after the plugins (such as the geometry one) had their turn.
/// </summary>
/// <param name="dependencies">The core dependencies.</param>
/// <param name="relationalDependencies">The relational dependencies.</param>
public class OracleTypeMappingSource(
    TypeMappingSourceDependencies dependencies,
    RelationalTypeMappingSourceDependencies relationalDependencies)
    : RelationalTypeMappingSource(dependencies, relationalDependencies)
{
    private static readonly Dictionary<Type, RelationalTypeMapping> ClrTypeMappings = new()
    {
        [typeof(int)] = new IntTypeMapping("NUMBER(10)"),
        [typeof(long)] = new LongTypeMapping("NUMBER(19)"),
        [typeof(double)] = new OracleDoubleTypeMapping(),
        [typeof(bool)] = new BoolTypeMapping("NUMBER(1)"),
        [typeof(string)] = new StringTypeMapping("NVARCHAR2(2000)", DbType.String, unicode: true),
        [typeof(byte[])] = new ByteArrayTypeMapping("BLOB"),
    };

    /// <inheritdoc />
    protected override RelationalTypeMapping? FindMapping(in RelationalTypeMappingInfo mappingInfo)
        => base.FindMapping(mappingInfo)
            ?? (mappingInfo.ClrType is { } clrType && ClrTypeMappings.TryGetValue(clrType, out var mapping) ? mapping : null);

    // Writes a double's shortest round-trip form, so 0.005 reads 0.005 in the SQL.
    private sealed class OracleDoubleTypeMapping : DoubleTypeMapping
    {
        public OracleDoubleTypeMapping()
            : base("BINARY_DOUBLE")
        {
        }

        private OracleDoubleTypeMapping(RelationalTypeMappingParameters parameters)
            : base(parameters)
        {
        }

        protected override RelationalTypeMapping Clone(RelationalTypeMappingParameters parameters)
            => new OracleDoubleTypeMapping(parameters);

        protected override string GenerateNonNullSqlLiteral(object value)
            => Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture);
    }
}
