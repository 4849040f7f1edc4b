/*
 * Turns property reads on NetTopologySuite geometry values inside LINQ queries into SQL
 * expressions built from spatial functions and SDO_GEOMETRY attribute accesses. The constructor
 * keeps the type mapping source and the expression factory. It also keeps a tolerance taken from
 * the spatial options extension, or from that extension's defaults when none is registered, and
 * builds two CASE clause tables that map geometry type codes to enum values and to names.
 * Translate declines non-geometry members and untyped instances. It then tries point coordinates,
 * vertex counts, emptiness and ring checks before a general switch on the member name. Local
 * helpers build nullable function calls, "TRUE" comparisons, null-aware boolean CASEs and the type
 * mapping for geometry-valued results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;
using Microsoft.EntityFrameworkCore.Storage;
using NetTopologySuite.Geometries;
using Oracle.EntityFrameworkCore.Infrastructure.Internal;

namespace Oracle.EntityFrameworkCore.Query.Internal;

/// <summary>
/// This class translates all member expressions of the type <see cref="Geometry"/>.
/// </summary>
public class OracleGeometryMemberTranslator : IMemberTranslator
{
    private readonly IRelationalTypeMappingSource _typeMappingSource;
    private readonly ISqlExpressionFactory _sqlExpressionFactory;
    /// <summary>
    /// Passed as the extra argument to the SDO_GEOM calls for area, centroid, length, validation
    /// and point-on-surface. It is read once here, so every query translated by this instance uses
    /// the same value.
    /// </summary>
    private readonly double _tolerance;

    /// <summary>
    /// CASE arms mapping SDO_GTYPE codes 2001 through 2007 to OgcGeometryType values. The CASE is
    /// built with no else, so a code not in this list yields null.
    /// </summary>
    private readonly CaseWhenClause[] _ogcGeometryTypeWhenThenList;
    /// <summary>
    /// Maps the same codes to type name strings for GeometryType. It is built once and shared by
    /// every translation.
    /// </summary>
    private readonly CaseWhenClause[] _geometryTypeWhenThenList;

    /// <summary>
    /// Initializes a new instance of the <see cref="OracleGeometryMemberTranslator"/> class.
    /// </summary>
    /// <param name="typeMappingSource">Type mapping source for the relational database.</param>
    /// <param name="sqlExpressionFactory">The SQL expression factory used to create SQL tree nodes.</param>
    /// <param name="options">Parameter to the context.</param>
    public OracleGeometryMemberTranslator(
        IRelationalTypeMappingSource typeMappingSource,
        ISqlExpressionFactory sqlExpressionFactory,
        IDbContextOptions options
    )
    {
        _typeMappingSource = typeMappingSource;
        _sqlExpressionFactory = sqlExpressionFactory;
        // When no spatial options extension is registered, a new default extension supplies the
        // tolerance, so a missing extension does not stop construction.
        var netTopologySuiteOptions = options.FindExtension<OracleNetTopologySuiteOptionsExtension>() ??
                                      new OracleNetTopologySuiteOptionsExtension();
        _tolerance = netTopologySuiteOptions.Tolerance;
        _ogcGeometryTypeWhenThenList = new[]
        {
            new CaseWhenClause(sqlExpressionFactory.Constant(2001), sqlExpressionFactory.Constant(OgcGeometryType.Point)),
            new CaseWhenClause(sqlExpressionFactory.Constant(2002), sqlExpressionFactory.Constant(OgcGeometryType.LineString)),
            new CaseWhenClause(sqlExpressionFactory.Constant(2003), sqlExpressionFactory.Constant(OgcGeometryType.Polygon)),
            new CaseWhenClause(sqlExpressionFactory.Constant(2004), sqlExpressionFactory.Constant(OgcGeometryType.GeometryCollection)),
            new CaseWhenClause(sqlExpressionFactory.Constant(2005), sqlExpressionFactory.Constant(OgcGeometryType.MultiPoint)),
            new CaseWhenClause(sqlExpressionFactory.Constant(2006), sqlExpressionFactory.Constant(OgcGeometryType.MultiLineString)),
            new CaseWhenClause(sqlExpressionFactory.Constant(2007), sqlExpressionFactory.Constant(OgcGeometryType.MultiPolygon)),
        };
        _geometryTypeWhenThenList = new[]
        {
            new CaseWhenClause(sqlExpressionFactory.Constant(2001), sqlExpressionFactory.Constant("Point")),
            new CaseWhenClause(sqlExpressionFactory.Constant(2002), sqlExpressionFactory.Constant("LineString")),
            new CaseWhenClause(sqlExpressionFactory.Constant(2003), sqlExpressionFactory.Constant("Polygon")),
            new CaseWhenClause(sqlExpressionFactory.Constant(2004), sqlExpressionFactory.Constant("GeometryCollection")),
            new CaseWhenClause(sqlExpressionFactory.Constant(2005), sqlExpressionFactory.Constant("MultiPoint")),
            new CaseWhenClause(sqlExpressionFactory.Constant(2006), sqlExpressionFactory.Constant("MultiLineString")),
            new CaseWhenClause(sqlExpressionFactory.Constant(2007), sqlExpressionFactory.Constant("MultiPolygon")),
        };
    }

    /// <summary>
    /// Translates an instance and member access into a SQL expression representing the member
    /// access.
    /// </summary>
    /// <remarks>
    /// The translator is expected to translate the property or field being accessed, or return
    /// <see langword="null" /> if this translator is not able to do it.  It is also valid for the
    /// translator to return a new instance of <see cref="SqlExpression" /> so long as the new SQL
    /// expression also represents the property access done by this method.
    /// </remarks>
    /// <param name="instance">An instance on which to access the property or field.</param>
    /// <param name="member">The field or property being accessed.</param>
    /// <param name="returnType">The type of value that will be returned by the translated SQL.</param>
    /// <param name="logger">A diagnostics logger for query warnings.</param>
    /// <returns>
    /// The translated SQL or <see langword="null" /> if this translator is not able to translate it.
    /// </returns>
    public virtual SqlExpression? Translate(
        SqlExpression? instance,
        MemberInfo member,
        Type returnType,
        IDiagnosticsLogger<DbLoggerCategory.Query> logger)
    {
        // Which branches apply depends on the type that declares the member, not on the runtime
        // type of the value.
        var geomType = member.DeclaringType;

        // Declines static members, which have no instance, and members of types that are not
        // geometries.
        if (instance == null || !typeof(Geometry).IsAssignableFrom(geomType))
        {
            return null;
        }

        var typeMapping = instance.TypeMapping;
        // Without a type mapping the store type needed for geometry-valued results is unknown, so
        // the member is declined.
        if (typeMapping == null)
        {
            return null;
        }

        // Kept for GetRelationalTypeMapping, so results such as Centroid or Envelope reuse the
        // instance's own store type.
        var storeType = typeMapping.StoreType;

        if (typeof(Point).IsAssignableFrom(geomType))
        {
            // Only X, Y and Z are translated here. Any other member declared on a point type
            // returns null at the next check and never reaches the later branches.
            var memberName = member.Name switch
            {
                nameof(Point.X) => "X",
                nameof(Point.Y) => "Y",
                nameof(Point.Z) => "Z",
                _ => null
            };

            if (memberName == null) return null;

            // Reads the coordinate from the SDO_POINT attribute. The CASE below uses it when it is
            // not null and otherwise falls back to the vertex subquery.
            var function = _sqlExpressionFactory.NiladicFunction(instance, $"SDO_POINT.{memberName}", true, false, returnType, null);
            var isNotEmptyGeometry = _sqlExpressionFactory.IsNotNull(function);
            // The vertex table function gets the instance's type mapping and lets a null geometry
            // propagate as null.
            var getVerticesFunction = _sqlExpressionFactory.Function("SDO_UTIL.GETVERTICES", [instance], nullable: true, argumentsPropagateNullability: [true], typeof(object), typeMapping);
            // Wraps the vertex function as a table source with alias "v" and an empty schema, so
            // its rows can be selected from.
            var tvf = new TableValuedFunctionExpression("v", string.Empty, [getVerticesFunction]);
            // Projects an unqualified column named by upper-casing the member name, for example
            // "Y" from Y, mapped as a double.
            var valueProjectionExpression = new ProjectionExpression(_sqlExpressionFactory.NiladicFunction(memberName.ToUpper(), false, typeof(double), _typeMappingSource.FindMapping(typeof(double))!), string.Empty);
            // ROWNUM = 1 keeps only the first vertex, so the scalar subquery yields at most one
            // value.
            var predicateExpression = _sqlExpressionFactory.Equal(_sqlExpressionFactory.Fragment("ROWNUM", null, null), _sqlExpressionFactory.Constant(1));

            // Roughly CASE WHEN geom.SDO_POINT.X IS NOT NULL THEN geom.SDO_POINT.X ELSE (SELECT X
            // FROM GETVERTICES(geom) v WHERE ROWNUM = 1) END.
            return _sqlExpressionFactory.Case(new[] { new CaseWhenClause(isNotEmptyGeometry, function) },
                new ScalarSubqueryExpression(new SelectExpression(null, [tvf], predicateExpression, [], null, [valueProjectionExpression], false, [], null, null, new HashSet<string>(), null, new SqlAliasManager(), false))
            );
        }

        // Only Count is handled for line strings here. Other line string members continue to the
        // later checks.
        if (typeof(LineString).IsAssignableFrom(geomType))
        {
            if (member.Name == nameof(LineString.Count))
            {
                return Translate("SDO_UTIL.GETNUMVERTICES", [instance], typeof(int), null);
            }
        }

        // This check compares the instance's mapped CLR type exactly, not the declaring type. Only
        // values mapped as MultiPoint count vertices here. Other collections reach the switch,
        // where Count uses GETNUMELEM instead.
        if (typeMapping.ClrType == typeof(MultiPoint))
        {
            if (member.Name.Equals(nameof(MultiPoint.Count)) || member.Name.Equals(nameof(MultiPoint.NumGeometries)))
            {
                return Translate("SDO_UTIL.GETNUMVERTICES", [instance], typeof(int), null);
            }
        }

        // The CASE order matters. A null column yields null before any attribute is tested, so a
        // missing geometry is never reported as empty.
        if (member.Name.Equals("IsEmpty"))
        {
            // IsEmpty means that the arguments passed to the Geometry.factory.CreatePoint or CreatePolygon are null.
            // Hence, SDO_GTYPE returns null, SDO_POINT, SDO_ELEM_INFO and SDO_ORDINATES returns null as well.
            var isInstanceNull = _sqlExpressionFactory.IsNull(instance);
            var sdoGtype = _sqlExpressionFactory.NiladicFunction(instance, "SDO_GTYPE", true, false, typeof(int), null);
            var sdoPoint = _sqlExpressionFactory.NiladicFunction(instance, "SDO_POINT", true, false, typeof(double[]), null);
            var sdoElemInfo = _sqlExpressionFactory.NiladicFunction(instance, "SDO_ELEM_INFO", true, false, typeof(double[]), null);
            var sdoOrdinates = _sqlExpressionFactory.NiladicFunction(instance, "SDO_ORDINATES", true, false, typeof(double[]), null);
            // The second emptiness test needs all three of the point, element info and ordinates
            // attributes to be null. Any single one being present counts as non-empty.
            var arePartsNull = _sqlExpressionFactory.AndAlso(
                _sqlExpressionFactory.IsNull(sdoPoint), _sqlExpressionFactory.AndAlso(
                    _sqlExpressionFactory.IsNull(sdoElemInfo), _sqlExpressionFactory.IsNull(sdoOrdinates)
                )
            );

            // For example: a null column gives null; a null SDO_GTYPE gives true; all three parts
            // null gives true; anything else gives false.
            return _sqlExpressionFactory.Case(new[]
                {
                    new CaseWhenClause(isInstanceNull, _sqlExpressionFactory.Constant(null, typeof(bool?))),
                    new CaseWhenClause(_sqlExpressionFactory.IsNull(sdoGtype), _sqlExpressionFactory.Constant(true)),
                    new CaseWhenClause(arePartsNull, _sqlExpressionFactory.Constant(true))
                },
                _sqlExpressionFactory.Constant(false));
        }

        if (member.Name.Equals("IsRing"))
        {
            var segmentStartPoint = Translate("SDO_LRS.GEOM_SEGMENT_START_PT", [instance], typeof(Point), null);
            var segmentEndPoint = Translate("SDO_LRS.GEOM_SEGMENT_END_PT", [instance], typeof(Point), null);
            // The equality function is compared against the string "TRUE" rather than used as a
            // boolean.
            var isSdoEqual = IsTrue(Translate("SDO_EQUAL", [segmentStartPoint!, segmentEndPoint!], typeof(string), null));
            var isSdoValid = Translate("SDO_GEOM.VALIDATE_GEOMETRY_WITH_CONTEXT", [instance, _sqlExpressionFactory.Constant(_tolerance)], typeof(string), null);
            // The ring result needs the start and end points to match and validation to return
            // "TRUE". A null instance yields null rather than false.
            return CreateSpatialCase(instance, _sqlExpressionFactory.AndAlso(isSdoEqual, IsTrue(isSdoValid)));
        }

        // The member name alone selects the function here. NumInteriorRings is the ring count
        // minus one, so a polygon with three rings gives 2. ExteriorRing extracts element 1,
        // sub-element 0, and converts it to a line. Unmatched names return null.
        return member.Name switch
        {
            nameof(Polygon.Area) => Translate("SDO_GEOM.SDO_AREA", [instance, _sqlExpressionFactory.Constant(_tolerance)], typeof(double), null),
            nameof(Polygon.Centroid) => Translate("SDO_GEOM.SDO_CENTROID", [instance, _sqlExpressionFactory.Constant(_tolerance)], typeof(Point), GetRelationalTypeMapping()),
            nameof(GeometryCollection.Count) => Translate("SDO_UTIL.GETNUMELEM", [instance], typeof(int), null),
            nameof(LineString.EndPoint) => Translate("SDO_LRS.GEOM_SEGMENT_END_PT", [instance], typeof(Point), GetRelationalTypeMapping()),
            nameof(Polygon.Envelope) => Translate("SDO_GEOM.SDO_MBR", [instance], typeof(Geometry), GetRelationalTypeMapping()),
            nameof(Polygon.ExteriorRing) => Translate(
                "SDO_UTIL.POLYGONTOLINE", [
                    Translate("SDO_UTIL.EXTRACT", [instance, _sqlExpressionFactory.Constant(1), _sqlExpressionFactory.Constant(0)], typeof(Polygon), null)!
                ], typeof(LineString), null),
            "GeometryType" => _sqlExpressionFactory.Case(_sqlExpressionFactory.NiladicFunction(instance, "SDO_GTYPE", true, true, typeof(int), null), _geometryTypeWhenThenList, null, null),
            nameof(Polygon.IsSimple) => CreateSpatialCase(instance, IsTrue(Translate("SDO_GEOM.VALIDATE_GEOMETRY_WITH_CONTEXT", [instance, _sqlExpressionFactory.Constant(_tolerance)], typeof(string), null))),
            nameof(Polygon.IsValid) => CreateSpatialCase(instance, IsTrue(Translate("SDO_GEOM.VALIDATE_GEOMETRY_WITH_CONTEXT", [instance, _sqlExpressionFactory.Constant(_tolerance)], typeof(string), null))),
            nameof(Polygon.Length) => Translate("SDO_GEOM.SDO_LENGTH", [instance, _sqlExpressionFactory.Constant(_tolerance)], typeof(double), null),
            nameof(Polygon.NumPoints) => Translate("SDO_UTIL.GETNUMVERTICES", [instance], typeof(int), null),
            nameof(Polygon.PointOnSurface) or nameof(Polygon.InteriorPoint) => Translate("SDO_GEOM.SDO_POINTONSURFACE", [instance, _sqlExpressionFactory.Constant(_tolerance)], typeof(Geometry), GetRelationalTypeMapping()),
            nameof(Polygon.SRID) => _sqlExpressionFactory.NiladicFunction(instance, "SDO_SRID", true, true, typeof(int), null),
            nameof(LineString.StartPoint) => Translate("SDO_LRS.GEOM_SEGMENT_START_PT", [instance], typeof(Point), GetRelationalTypeMapping()),
            nameof(Polygon.OgcGeometryType) => _sqlExpressionFactory.Case(_sqlExpressionFactory.NiladicFunction(instance, "SDO_GTYPE", true, true, typeof(int), null), _ogcGeometryTypeWhenThenList, null, null),
            nameof(Polygon.NumInteriorRings) => _sqlExpressionFactory.Subtract(Translate("SDO_UTIL.GETNUMRINGS", [instance], typeof(int), null)!, _sqlExpressionFactory.Constant(1), null),
            nameof(LineString.IsClosed) => CreateSpatialCase(instance, IsTrue(
                Translate("SDO_EQUAL", [
                            Translate("SDO_LRS.GEOM_SEGMENT_START_PT", [instance], typeof(Point), null)!, Translate("SDO_LRS.GEOM_SEGMENT_END_PT", [instance  ], typeof(Point), null)!
                        ], typeof(string), null)!)),
            nameof(MultiPolygon.NumGeometries) => Translate("SDO_UTIL.GETNUMELEM", [instance], typeof(int), null),
            _ => null
        };

        // Builds expression = 'TRUE'. The argument is assumed non-null.
        SqlExpression IsTrue(SqlExpression? expression)
        {
            return _sqlExpressionFactory.Equal(expression!, _sqlExpressionFactory.Constant("TRUE"));
        }

        // Every argument propagates nullability, so a null argument makes the call null. A type
        // mapping is passed only for calls that return geometries.
        SqlExpression Translate(string name, SqlExpression[] args, Type returnType,
            RelationalTypeMapping? typeMapping = null)
        {
            return _sqlExpressionFactory.Function(
                name, args, nullable: true,
                argumentsPropagateNullability: args.Select(_ => true).ToArray(),
                returnType, typeMapping);
        }

        // Gives null for a null input, true when the condition holds, and false otherwise. False
        // also covers a condition that evaluates to null.
        SqlExpression CreateSpatialCase(SqlExpression sqlExpression, SqlExpression spatialFunction)
        {
            return _sqlExpressionFactory.Case(new[]
                {
                    new CaseWhenClause(_sqlExpressionFactory.IsNull(sqlExpression), _sqlExpressionFactory.Constant(null, typeof(bool?))),
                    new CaseWhenClause(spatialFunction, _sqlExpressionFactory.Constant(true, typeof(bool)))
                },
                _sqlExpressionFactory.Constant(false, typeof(bool)));
        }

        RelationalTypeMapping GetRelationalTypeMapping()
        {
            // Looks up the mapping by the instance's store type. The lookup result is assumed to
            // exist.
            return _typeMappingSource.FindMapping(storeType)!;
        }
    }
}
