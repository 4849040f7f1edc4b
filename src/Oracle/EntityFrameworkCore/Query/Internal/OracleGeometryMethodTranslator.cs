/*
 * Translates method calls on NetTopologySuite Geometry values in LINQ queries into Oracle Spatial
 * SQL built from SDO_UTIL, SDO_GEOM, SDO_RELATE, SDO_CONTAINS and SDO_WITHIN_DISTANCE calls.
 * Translate first infers one store type from the instance and its geometry arguments and applies
 * it to every geometry operand, so they all share a mapping. It then picks the SQL by method name.
 * Predicate methods are wrapped in a CASE that yields NULL for a null column operand, true when
 * the spatial test holds and false otherwise. Options read at construction supply the tolerance
 * passed to SDO_GEOM functions and the compatibility level that gates Reverse.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;
using Microsoft.EntityFrameworkCore.Storage;
using NetTopologySuite.Geometries;
using Oracle.EntityFrameworkCore.Infrastructure.Internal;
using Oracle.EntityFrameworkCore.Storage.Internal;

namespace Oracle.EntityFrameworkCore.Query.Internal;

public class OracleGeometryMethodTranslator : IMethodCallTranslator
{
    /// <summary>
    /// GetGeometryN(int) is matched by MethodInfo equality before the name switch because its index
    /// argument has to be converted to one-based numbering.
    /// </summary>
    private static readonly MethodInfo GetGeometryN = typeof(Geometry).GetRuntimeMethod(nameof(Geometry.GetGeometryN), new[] { typeof(int) })!;
    /// <summary>
    /// Nullability-propagation flag arrays, indexed by argument count; only the three-element array
    /// is used here, for the three-argument Distance and IsWithinDistance calls.
    /// </summary>
    private static readonly bool[][] TrueArrays =
    {
        new bool[0],
        new[] { true },
        new[] { true, true },
        new[] { true, true, true },
        new[] { true, true, true, true }
    };

    private readonly IRelationalTypeMappingSource _typeMappingSource;
    private readonly ISqlExpressionFactory _sqlExpressionFactory;
    private readonly double _tolerance;
    /// <summary>
    /// The initializer's value is overwritten in the constructor from the options extension; being
    /// internal and writable, it can also be changed later from within the assembly.
    /// </summary>
    internal OracleSQLCompatibility _oracleSQLCompatibility = OracleSQLCompatibility.DatabaseVersion23;

    public OracleGeometryMethodTranslator(
        IRelationalTypeMappingSource typeMappingSource,
        ISqlExpressionFactory sqlExpressionFactory,
        IDbContextOptions options)
    {
        _typeMappingSource = typeMappingSource;
        _sqlExpressionFactory = sqlExpressionFactory;
        // When no Oracle options extension is registered, a freshly constructed extension supplies
        // its default compatibility level.
        var oracleOptions = options.FindExtension<OracleOptionsExtension>() ?? new OracleOptionsExtension();
        _oracleSQLCompatibility = oracleOptions.OracleSQLCompatibility;
        // Same fallback for the geometry options; the tolerance read here becomes the last
        // argument of every SDO_GEOM function emitted below.
        var oracleGeometryOptions = options.FindExtension<OracleNetTopologySuiteOptionsExtension>() ?? new OracleNetTopologySuiteOptionsExtension();
        _tolerance = oracleGeometryOptions.Tolerance;
    }

    public virtual SqlExpression? Translate(
        SqlExpression? instance,
        MethodInfo method,
        IReadOnlyList<SqlExpression> arguments,
        IDiagnosticsLogger<DbLoggerCategory.Query> logger)
    {
        // Static calls have no instance, so this translator declines them and lets other
        // translators try.
        if (instance == null)
        {
            return null;
        }

        // The instance is checked first, then the geometry-typed arguments; if none of them
        // carries a type mapping, the call is left untranslated.
        var typeMapping = Microsoft.EntityFrameworkCore.Query.ExpressionExtensions.InferTypeMapping(arguments.Prepend(instance).Where(e => typeof(Geometry).IsAssignableFrom(e.Type)).ToArray());
        if (typeMapping == null)
        {
            return null;
        }

        var storeType = typeMapping.StoreType;
        // Keeps each operand's own CLR type but forces the inferred store type, so a Point column
        // and a Polygon parameter end up with the same Oracle store type.
        var castTypeMapping = _typeMappingSource.FindMapping(instance.Type, storeType);
        instance = _sqlExpressionFactory.ApplyTypeMapping(instance, castTypeMapping);

        // Geometry arguments get the shared store type; scalar arguments such as an int index or a
        // double distance get their default mapping.
        var args = arguments.Select(arg => _sqlExpressionFactory.ApplyTypeMapping(arg, typeof(Geometry).IsAssignableFrom(arg.Type)
             ? _typeMappingSource.FindMapping(arg.Type, storeType)
             : _typeMappingSource.FindMapping(arg.Type))).ToArray();
        // Holds the instance plus at most the first argument; CreateSpatialCase scans only these
        // for null columns.
        var operands = args != null && args.Length > 0
            ? new SqlExpression[] { instance, args[0] }
            : new SqlExpression[] { instance };

        // Converts a zero-based .NET index to Oracle's one-based numbering: a constant 2 folds to
        // the constant 3, while a column or parameter becomes "arg + 1" in SQL.
        SqlExpression OneBased(SqlExpression arg)
            => arg is SqlConstantExpression c
                ? _sqlExpressionFactory.Constant((int)c.Value! + 1, c.TypeMapping)
                : _sqlExpressionFactory.Add(arg, _sqlExpressionFactory.Constant(1));

        // Oracle spatial operators return the string 'TRUE' rather than a boolean, so their result
        // is compared with that literal.
        SqlExpression IsTrue(SqlExpression expression)
            => _sqlExpressionFactory.Equal(expression, _sqlExpressionFactory.Constant("TRUE"));

        // Only the two geometry arguments propagate nullability; the third argument, the mask
        // string, does not.
        SqlExpression Relate(SqlExpression[] relateArguments)
            => _sqlExpressionFactory.Equal(
                _sqlExpressionFactory.Function("SDO_RELATE", relateArguments, true, new[] { true, true, false }, typeof(string)),
                _sqlExpressionFactory.Constant("TRUE"));

        // Produces CASE WHEN col IS NULL THEN NULL … WHEN test THEN TRUE ELSE FALSE. Only
        // ColumnExpression operands get a null check, so for a.Geom.Intersects(@p) there is a
        // single null check, on a.Geom.
        SqlExpression CreateSpatialCase(SqlExpression[] expressionsToCheck, SqlExpression spatialFunction)
        {
            var whenClauses = new List<CaseWhenClause>();

            foreach (var expression in expressionsToCheck)
            {
                if (expression is ColumnExpression)
                {
                    whenClauses.Add(new CaseWhenClause(
                        _sqlExpressionFactory.IsNull(expression),
                        _sqlExpressionFactory.Constant(null, typeof(bool?))
                    ));
                }
            }

            // The spatial test is added after the null checks, so a null column yields NULL before
            // the operator is evaluated.
            whenClauses.Add(new CaseWhenClause(
                spatialFunction,
                _sqlExpressionFactory.Constant(true, typeof(bool))
            ));

            return _sqlExpressionFactory.Case(whenClauses.ToArray(), _sqlExpressionFactory.Constant(false, typeof(bool)));
        }

        // Example: GetGeometryN(0) becomes SDO_UTIL.EXTRACT(geom, 1), and the result keeps the
        // shared geometry store type.
        if (method.Equals(GetGeometryN))
        {
            return SqlFunction("SDO_UTIL.EXTRACT", new[] { instance, OneBased(args![0]) }, method.ReturnType, _typeMappingSource.FindMapping(storeType));
        }

        if (typeof(Geometry).IsAssignableFrom(method.DeclaringType))
        {
            // Covers and Within pass the argument first: Covers tests whether the argument is
            // INSIDE or ONBOUNDARY of the instance, and Within asks SDO_CONTAINS whether the
            // argument contains the instance. Relate and IsWithinDistance build their 'mask=' or
            // 'distance=' parameter by concatenating a SQL fragment with the argument. Union with
            // no argument becomes a self-union. Reverse is translated only under DatabaseVersion23
            // compatibility; otherwise, like any unmatched name, it yields null.
            return method.Name switch
            {
                nameof(Geometry.AsBinary) => SqlFunction("SDO_UTIL.TO_WKBGEOMETRY", new[] { instance }, typeof(byte[])),
                nameof(Geometry.AsText) => SqlFunction("SDO_UTIL.TO_WKTGEOMETRY", new[] { instance }, typeof(string)),
                nameof(Geometry.ToBinary) => SqlFunction("SDO_UTIL.TO_WKBGEOMETRY", new[] { instance }, typeof(byte[])),
                nameof(Geometry.ToText) => SqlFunction("SDO_UTIL.TO_WKTGEOMETRY", new[] { instance }, typeof(string)),
                nameof(Geometry.ConvexHull) => SqlFunction("SDO_GEOM.SDO_CONVEXHULL", new[] { instance, _sqlExpressionFactory.Constant(_tolerance) }, typeof(Geometry), _typeMappingSource.FindMapping(storeType)),
                nameof(Geometry.Difference) => SqlFunction("SDO_GEOM.SDO_DIFFERENCE", new[] { instance, args![0], _sqlExpressionFactory.Constant(_tolerance) }, typeof(Geometry), _typeMappingSource.FindMapping(storeType)),
                nameof(Geometry.Intersection) => SqlFunction("SDO_GEOM.SDO_INTERSECTION", new[] { instance, args![0], _sqlExpressionFactory.Constant(_tolerance) }, typeof(Geometry), _typeMappingSource.FindMapping(storeType)),
                nameof(Geometry.SymmetricDifference) => SqlFunction("SDO_GEOM.SDO_XOR", new[] { instance, args![0], _sqlExpressionFactory.Constant(_tolerance) }, typeof(Geometry), _typeMappingSource.FindMapping(storeType)),
                nameof(Geometry.Union) when args!.Count() == 0 => SqlFunction("SDO_GEOM.SDO_SELF_UNION", new[] { instance, _sqlExpressionFactory.Constant(_tolerance) }, typeof(Geometry), _typeMappingSource.FindMapping(storeType)),
                nameof(Geometry.Union) when args!.Count() == 1 => SqlFunction("SDO_GEOM.SDO_UNION", new[] { instance, args[0], _sqlExpressionFactory.Constant(_tolerance) }, typeof(Geometry), _typeMappingSource.FindMapping(storeType)),
                nameof(LineString.Reverse) when _oracleSQLCompatibility == OracleSQLCompatibility.DatabaseVersion23 => SqlFunction("SDO_UTIL.REVERSE_LINESTRING", new[] { instance }, typeof(Geometry), _typeMappingSource.FindMapping(storeType)),
                // Ring 1 is the exterior ring, so the 0-based interior ring n is ring n + 2.
                nameof(Polygon.GetInteriorRingN) => SqlFunction("SDO_UTIL.EXTRACT", new[] { instance, _sqlExpressionFactory.Constant(1), OneBased(OneBased(args![0])) }, typeof(Geometry), _typeMappingSource.FindMapping(method.ReturnType, storeType)),
                nameof(Geometry.Relate) when args!.Count() == 2 && args![1].Type == typeof(string) => CreateSpatialCase(operands, Relate(new[] { instance, args![0], _sqlExpressionFactory.Add(_sqlExpressionFactory.Fragment("'mask='"), args![1], new OracleStringTypeMapping(null, null, OracleSQLCompatibility.DatabaseVersion23, false, null, true, null, false, null)) })),
                nameof(Geometry.EqualsExact) => CreateSpatialCase(operands, Relate(new[] { instance, args![0], _sqlExpressionFactory.Constant("mask=EQUAL") })),
                nameof(Geometry.EqualsTopologically) => CreateSpatialCase(operands, Relate(new[] { instance, args![0], _sqlExpressionFactory.Constant("mask=EQUAL") })),
                nameof(Geometry.Disjoint) => CreateSpatialCase(operands, Relate(new[] { args![0], instance, _sqlExpressionFactory.Constant("mask=DISJOINT") })),
                nameof(Geometry.Overlaps) => CreateSpatialCase(operands, Relate(new[] { instance, args![0], _sqlExpressionFactory.Constant("mask=OVERLAPBDYINTERSECT") })),
                nameof(Geometry.Touches) => CreateSpatialCase(operands, Relate(new[] { instance, args![0], _sqlExpressionFactory.Constant("mask=TOUCH") })),
                nameof(Geometry.Crosses) => CreateSpatialCase(operands, Relate(new[] { instance, args![0], _sqlExpressionFactory.Constant("mask=OVERLAPBDYDISJOINT") })),
                nameof(Geometry.Covers) => CreateSpatialCase(operands, Relate(new[] { args![0], instance, _sqlExpressionFactory.Constant("mask=INSIDE+ONBOUNDARY") })),
                nameof(Geometry.CoveredBy) => CreateSpatialCase(operands, Relate(new[] { instance, args![0], _sqlExpressionFactory.Constant("mask=INSIDE+ONBOUNDARY") })),
                nameof(Geometry.Intersects) => CreateSpatialCase(operands, Relate(new[] { instance, args![0], _sqlExpressionFactory.Constant("mask=ANYINTERACT") })),
                nameof(Geometry.Contains) => CreateSpatialCase(operands, IsTrue(SqlFunction("SDO_CONTAINS", new[] { instance, args![0] }, typeof(string)))),
                nameof(Geometry.Within) => CreateSpatialCase(operands, IsTrue(SqlFunction("SDO_CONTAINS", new[] { args![0], instance }, typeof(string)))),
                nameof(Geometry.Distance) => _sqlExpressionFactory.Function("SDO_GEOM.SDO_DISTANCE", new[] { instance, args![0], _sqlExpressionFactory.Constant(_tolerance) }, true, TrueArrays[3], typeof(double)),
                nameof(Geometry.IsWithinDistance) => _sqlExpressionFactory.Equal(_sqlExpressionFactory.Function("SDO_WITHIN_DISTANCE", new[] { instance, args![0], _sqlExpressionFactory.Add(_sqlExpressionFactory.Fragment("'distance='"), args![1], new OracleStringTypeMapping(null, null, OracleSQLCompatibility.DatabaseVersion23, true, null, true, null, false, null)) }, true, TrueArrays[3], typeof(string)), _sqlExpressionFactory.Constant("TRUE")),
                nameof(Geometry.Buffer) => _sqlExpressionFactory.Function("SDO_GEOM.SDO_BUFFER", new[] { instance, args![0], _sqlExpressionFactory.Constant(_tolerance) }, true, new[] { true, true, false }, typeof(Geometry), _typeMappingSource.FindMapping(storeType)),
                _ => null
            };
        }

        // Methods declared outside the Geometry hierarchy are not handled here.
        return null;
    }

    /// <summary>
    /// Marks every argument as propagating nullability, so the SQL result is null whenever any
    /// argument is null; geometry-returning callers pass the shared store-type mapping.
    /// </summary>
    private SqlExpression SqlFunction(string functionName, IReadOnlyList<SqlExpression> arguments, Type returnType, RelationalTypeMapping? typeMapping = null)
        => _sqlExpressionFactory.Function(functionName, arguments, true, arguments.Select(_ => true).ToList(), returnType, typeMapping);
}
