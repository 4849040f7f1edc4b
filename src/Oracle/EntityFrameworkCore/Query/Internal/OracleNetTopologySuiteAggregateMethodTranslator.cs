using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;
using Microsoft.EntityFrameworkCore.Storage;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.Operation.Union;
using Oracle.EntityFrameworkCore.Infrastructure.Internal;

namespace Oracle.EntityFrameworkCore.Query.Internal;

/// <summary>
/// Translates NetTopologySuite's aggregate methods over a group's geometries into Oracle Spatial's aggregates.
/// </summary>
public class OracleNetTopologySuiteAggregateMethodTranslator : IAggregateMethodCallTranslator
{
    private static readonly MethodInfo UnionMethod
        = typeof(UnaryUnionOp).GetRuntimeMethod(nameof(UnaryUnionOp.Union), [typeof(IEnumerable<Geometry>)])!;

    private static readonly MethodInfo ConvexHullMethod
        = typeof(ConvexHull).GetRuntimeMethod(nameof(ConvexHull.Create), [typeof(IEnumerable<Geometry>)])!;

    private static readonly MethodInfo EnvelopeCombineMethod
        = typeof(EnvelopeCombiner).GetRuntimeMethod(nameof(EnvelopeCombiner.CombineAsGeometry), [typeof(IEnumerable<Geometry>)])!;

    private readonly ISqlExpressionFactory _sqlExpressionFactory;
    private readonly IRelationalTypeMappingSource _typeMappingSource;
    private readonly double _tolerance;

    /// <summary>
    /// Initializes a new instance of the <see cref="OracleNetTopologySuiteAggregateMethodTranslator" /> class.
    /// </summary>
    /// <param name="sqlExpressionFactory">A factory for SQL expressions.</param>
    /// <param name="typeMappingSource">The relational type mapping source.</param>
    /// <param name="options">The context's options, which give the tolerance.</param>
    public OracleNetTopologySuiteAggregateMethodTranslator(
        ISqlExpressionFactory sqlExpressionFactory,
        IRelationalTypeMappingSource typeMappingSource,
        IDbContextOptions options)
    {
        _sqlExpressionFactory = sqlExpressionFactory;
        _typeMappingSource = typeMappingSource;
        _tolerance = (options.FindExtension<OracleNetTopologySuiteOptionsExtension>() ?? new OracleNetTopologySuiteOptionsExtension()).Tolerance;
    }

    /// <summary>
    /// Translates an aggregate method over a group's geometries.
    /// </summary>
    /// <param name="method">The called method.</param>
    /// <param name="source">The group's elements, with their filter.</param>
    /// <param name="arguments">The other arguments.</param>
    /// <param name="logger">The query diagnostics logger.</param>
    /// <returns>The aggregate, or <see langword="null" /> for any other method.</returns>
    public virtual SqlExpression? Translate(
        MethodInfo method,
        EnumerableExpression source,
        IReadOnlyList<SqlExpression> arguments,
        IDiagnosticsLogger<DbLoggerCategory.Query> logger)
    {
        if (source.Selector is not SqlExpression { TypeMapping: { } sourceMapping } geometry
            || (method != UnionMethod && method != ConvexHullMethod && method != EnvelopeCombineMethod))
        {
            return null;
        }

        // A filtered group keeps its filter: rows that fail it give NULL, which the aggregate skips.
        if (source.Predicate is not null)
        {
            geometry = _sqlExpressionFactory.Case([new CaseWhenClause(source.Predicate, geometry)], elseResult: null);
        }

        // Union and convex hull take the geometry and the tolerance as one SDOAGGRTYPE, which
        // carries the geometry's mapping since it is no value of its own.
        var (name, argument) = method == EnvelopeCombineMethod
            ? ("SDO_AGGR_MBR", geometry)
            : (method == UnionMethod ? "SDO_AGGR_UNION" : "SDO_AGGR_CONVEXHULL",
                _sqlExpressionFactory.Function(
                    "SDOAGGRTYPE", [geometry, _sqlExpressionFactory.Constant(_tolerance)], nullable: false,
                    argumentsPropagateNullability: [false, false], geometry.Type, sourceMapping));

        return _sqlExpressionFactory.Function(
            name, [argument], nullable: true, argumentsPropagateNullability: [false], method.ReturnType,
            _typeMappingSource.FindMapping(sourceMapping.StoreType));
    }
}
