using Microsoft.EntityFrameworkCore.Storage;
using NetTopologySuite;
using NetTopologySuite.Geometries;

namespace Oracle.EntityFrameworkCore.Storage.Internal;

/// <summary>
/// Provides relational type mappings for NetTopologySuite geometry values used by Oracle.
/// </summary>
/// <remarks>
/// Use <see href="https://learn.microsoft.com/ef/core/modeling/spatial">Modeling spatial data in EF Core</see> for more information.
/// </remarks>
public class OracleNetTopologySuiteTypeMappingSourcePlugin : IRelationalTypeMappingSourcePlugin
{
    private readonly NtsGeometryServices _geometryServices;

    /// <summary>
    /// Initializes a new instance of the <see cref="OracleNetTopologySuiteTypeMappingSourcePlugin" /> class.
    /// </summary>
    /// <param name="geometryServices"> The <see cref="NtsGeometryServices" />.</param>
    public OracleNetTopologySuiteTypeMappingSourcePlugin(
        NtsGeometryServices geometryServices)
    {
        _geometryServices = geometryServices;
    }

    /// <summary>
    /// Finds the best matching relational type mapping for the specified mapping information.
    /// </summary>
    /// <param name="mappingInfo"> The relational mapping information.</param>
    /// <returns>The matching mapping.</returns>
    public virtual RelationalTypeMapping? FindMapping(in RelationalTypeMappingInfo mappingInfo)
    {
        var clrType = mappingInfo.ClrType;

        // A mapping matches a CLR type derived from Geometry, or, when no CLR type is given, the
        // store type name SDO_GEOMETRY in any letter case.
        if ((clrType is not null && typeof(Geometry).IsAssignableFrom(clrType)) || (clrType is null && string.Equals(mappingInfo.StoreTypeName, "SDO_GEOMETRY", StringComparison.OrdinalIgnoreCase)))
        {
            // Builds the mapping for the exact CLR type, so Point yields
            // OracleGeometryTypeMapping<Point>. A null CLR type falls back to Geometry. Each call
            // creates a new instance.
            return (RelationalTypeMapping)Activator.CreateInstance(
                typeof(OracleGeometryTypeMapping<>).MakeGenericType(clrType ?? typeof(Geometry))!, _geometryServices)!;
        }

        return null;
    }
}
